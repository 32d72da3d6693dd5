/*
 * XORs each data byte in place with a keystream from a linear congruential generator seeded by
 * header bytes 0 to 2 and the length, also mixing in the previous input byte.
 */
using System;

internal static class KeystreamXor
{

    public static byte[] ApplyKeystream(byte[] header, byte[] data)
    {
        byte h = header[1];
        int m = data.Length;
        byte t = (byte)((h + 7) ^ (m + 11));
        UInt32 c = (UInt32)((header[0] + (header[2] << 8)) + (t << 3));
        UInt16 V = 0;
        for (int i = 0; i < m; i++)
        {
            // Each generator step yields two bytes, bits 16 to 23 first, then bits 24 to 31.
            if ((i & 1) == 0)
            {
                c = (UInt32)((c * 214013) + 2531011);
                V = (ushort)(c >> 16);
            }
            byte v = (byte)V;
            V = (ushort)(V >> 8);
            byte tmp = data[i];
            data[i] = (byte)(tmp ^ h ^ (byte)(t + 3) ^ v);
            t = tmp;
        }
        return data;
    }
}
