/*
 * Maps integer ids to strings stored in an embedded resource and caches each result. The first
 * call opens the resource and reads a header that picks either one shared key or a key for each
 * entry. The entry's offset is derived from the id. Its bytes go through XorCipher and, when the
 * assembly has a public key token, through a further mask. Once all 58 entries are cached, the
 * reader and keys are released and lookups read the cache without locking.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

#pragma warning disable 1591

internal static class StringDecoder
{
	private static BinaryReader reader;
	private static byte[] sharedKey;
	private static short sharedKeyLength;
	private static bool hashMode;
	private static byte[] publicKeyToken;
	private static bool allLoaded;
	/// <summary>
	/// The capacity equals the entry count at which loading finishes.
	/// </summary>
	private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(58);

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string DecodeString(int stid)
	{
		string str;
		if (allLoaded)
		{
			// After loading ends, an id missing from the cache returns null.
			cache.TryGetValue(stid, out str);
			return str;
		}
		// The lock keeps the shared reader position and the cache consistent across threads.
		lock (cache)
		{
			if (cache.TryGetValue(stid, out str))
			{
				return str;
			}
			if (reader == null)
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				hashMode = false;
				reader = new BinaryReader(executingAssembly.GetManifestResourceStream("\u2007\u2002\u2004\u200B\u200A\u2007\u2009\u200B\u200B\u2004\u2001\u2003\u2005\u2006"));
				// A zero header means there is no shared key, and a key length follows instead.
				short num = (short)(reader.ReadInt16() ^ -10137);
				if (num == 0)
				{
					sharedKeyLength = (short)(reader.ReadInt16() ^ 2672);
				}
				else
				{
					sharedKey = reader.ReadBytes((int)num);
				}
				Assembly assembly = executingAssembly;
				AssemblyName name = assembly.GetName();
				publicKeyToken = name.GetPublicKeyToken();
				// An empty token is treated like no token, so the mask step is skipped.
				if (publicKeyToken != null && publicKeyToken.Length == 0)
				{
					publicKeyToken = null;
				}
			}
			int num2 = stid ^ -1459642878;
			reader.BaseStream.Position = (long)num2;
			byte[] key;
			if (sharedKey != null)
			{
				key = sharedKey;
			}
			else
			{
				short num3;
				// A length of -1 means each entry stores its own key length before its data.
				if (sharedKeyLength == -1)
				{
					num3 = (short)(reader.ReadInt16() ^ -25202 ^ num2);
				}
				else
				{
					num3 = sharedKeyLength;
				}
				if (num3 == 0)
				{
					key = null;
				}
				else
				{
					key = reader.ReadBytes((int)num3);
				}
			}
			int num4 = reader.ReadInt32() ^ num2 ^ 405869872;
			// The top bit marks one byte per character; it is cleared to leave the byte count.
			bool flag = (num4 & -2147483648) != 0;
			if (flag)
			{
				num4 &= 2147483647;
			}
			byte[] array = XorCipher.Decrypt(key, reader.ReadBytes(num4));
			if ((publicKeyToken != null) != hashMode)
			{
				for (int i = 0; i < num4; i++)
				{
					// Cycles over the first eight token bytes, each rotated left by three bits.
					byte mask = publicKeyToken[i & 7];
					mask = (byte)(mask << 3 | mask >> 5);
					array[i] ^= mask;
				}
			}
			if (flag && !hashMode)
			{
				char[] array2 = new char[num4];
				for (int i = 0; i < num4; i++)
				{
					array2[i] = (char)array[i];
				}
				str = new string(array2);
			}
			else
			{
				str = Encoding.Unicode.GetString(array, 0, array.Length);
			}
			if (hashMode)
			{
				str = (stid + num4 ^ 936568).ToString("X");
			}
			str = string.Intern(str);
			cache.Add(stid, str);
			// Loading ends when the last distinct id is added; no further reads need the resource.
			if (cache.Count == 58)
			{
				reader.Close();
				reader = null;
				publicKeyToken = null;
				sharedKey = null;
				allLoaded = true;
			}
			return str;
		}
	}
}

internal static class XorCipher
{
	/// <summary>
	/// Decrypts in place and returns the same array. The state is seeded from key bytes 0 and 2
	/// plus a value mixed from the length and key byte 1, so the key needs at least three bytes.
	/// Each LCG step yields 16 bits: the low byte is used for the even index and the high byte for
	/// the next. Each output byte also depends on the previous input byte.
	/// </summary>
	public static byte[] Decrypt(byte[] xorWith, byte[] data)
	{
		byte b = xorWith[1];
		int num = data.Length;
		byte b2 = (byte)(num + 11 ^ b + 7);
		uint num2 = ((uint)xorWith[0] | ((uint)xorWith[2] << 8)) + ((uint)b2 << 3);
		ushort num3 = 0;
		for (int i = 0; i < num; i++)
		{
			if ((i & 1) == 0)
			{
				num2 = num2 * 214013u + 2531011u;
				num3 = (ushort)(num2 >> 16);
			}
			byte b3 = (byte)num3;
			num3 >>= 8;
			byte b4 = data[i];
			data[i] = (byte)(b4 ^ b ^ (b2 + 3) ^ b3);
			b2 = b4;
		}
		return data;
	}
}
