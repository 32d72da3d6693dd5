/*
 * XORs data in place with a keystream and returns the same array. Each byte mixes key[1], the
 * previous input byte plus 3, and generator output seeded from key[0], key[2] and the length, so
 * the key needs at least three bytes.
 */
#pragma warning disable 1591

internal static class ByteScrambler
{
    public static byte[] ApplyKeyStream(byte[] key, byte[] data)
    {
        byte seedByte = key[1];
        int length = data.Length;
        byte previous = (byte)(length + 11 ^ seedByte + 7);
        uint state = (key[0] | ((uint)key[2] << 8)) + (((uint)previous) << 3);
        ushort random = 0;
        for (int index = 0; index < length; index++)
        {
            // Each 16-bit draw serves two bytes, low byte first, then high.
            if ((index & 1) == 0)
            {
                state = (state * 214013) + 2531011;
                random = (ushort)(state >> 16);
            }
            byte low = (byte)random;
            random >>= 8;
            byte current = data[index];
            data[index] = (byte)(current ^ seedByte ^ previous + 3 ^ low);
            previous = current;
        }
        return data;
    }
}
#pragma warning restore 1591
