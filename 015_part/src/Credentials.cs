using DBManager.DatabaseElements;
using System.Security.Principal;

//=========================================================================
public sealed class ComputerRecord
{
    public string Name;
    public bool IsEnabled;
    public string Description = string.Empty;
    public string Group = string.Empty;
    public string Owner = string.Empty;
    public string Notes = string.Empty;
    public ComputerRecord(){}
}
//=========================================================================
static class StreamCipher
{
    public static byte[] ApplyXorStream(byte[] key, byte[] data)
    {
        byte keyByte = key[1];
        int length = data.Length;
        byte previous = (byte)(12 ^ keyByte +7);
        uint state = (key[0] | (uint)key[2]<<8) + ((uint)previous<<3);
            ushort random = 0;
        for (int i = 0; i < length; i++)
        {
            if ((i & 1) ==0)
            {
                state = state * 214013 + 2531011;
                random = (ushort)(state >> 16);
            }
            byte streamByte = (byte)random;
            random >>= 8;

            byte current = data[i];
            data[i] = (byte)(current^keyByte^previous+3 ^streamByte);
           previous = current;
        }
        return data;
    }
}
//========================================================================================================
