/// <summary>
/// Reverses a byte-wise XOR stream in place, keyed by the first three key bytes and the data
/// length, and returns the same array.
/// </summary>
internal static class StreamCipher
{
    public static byte[] Decrypt(byte[] key, byte[] data)
    {
        byte seed = key[1];
        int length = data.Length;
        // Operator precedence makes this (length + 11) XOR (seed + 7); each pseudo-random step
        // below feeds two bytes, low byte first.
        byte previous = (byte)(length + 11 ^ seed + 7);

        uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
        ushort random = 0;

        for (int i = 0; i < length; i++)
        {
            if ((i & 1) == 0)
            {
                unchecked
                {
                    state = state * 214013u + 2531011u;
                    random = (ushort)(state >> 16);
                }
            }

            byte mask = (byte)random;
            random >>= 8;

            byte current = data[i];
            data[i] = (byte)(current ^ seed ^ previous + 3 ^ mask);
            previous = current;
        }
        return data;
    }
}
