/// <summary>
/// Decrypts data in place and returns the same array. Each byte is XORed with key[1], the previous
/// encrypted byte plus 3, and one byte of a generator seeded from key[0], key[2] and the length.
/// </summary>
internal static class PayloadCipher {
    public static byte[] Decrypt(byte[] key, byte[] data) {
        byte seed = key[1];
        int length = data.Length;
        byte previous = (byte)(length + 11 ^ seed + 7);
        uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
        ushort bits = 0;
        for (int index = 0; index < length; index++) {
            if ((index & 1) == 0) {
                state = state * 214013u + 2531011u;
                bits = (ushort)(state >> 16);
            }
            byte mask = (byte)bits;
            bits >>= 8;
            byte current = data[index];
            data[index] = (byte)(current ^ seed ^ previous + 3 ^ mask);
            previous = current;
        }
        return data;
    }
}
