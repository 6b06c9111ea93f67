/*
 * Returns strings by integer id, reading each from a manifest resource stream on first use and
 * caching it afterwards. On a cache miss, DecryptString, under a lock on the cache, lazily opens
 * the stream, reads its header, derives a seed from SeedProvider, SequenceEnumerator and
 * constants, then seeks to an offset computed from the id. The bytes read are unscrambled outside
 * the lock with a keystream, may be XORed with the public key token and decompressed, then become
 * text. After a set number of cached entries the stream is closed.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class StringResources
{
	private static int seedAdjust;

	private static StringResources.ResourceReader reader;

	private static StringResources.CacheFlags cacheFlags;

	private static short keyLength;

	private static byte[] sharedKey;

	private static int state;

	private static byte[] publicKeyToken;

	/// <summary>
	/// Also the lock object guarding the reader and the setup state.
	/// </summary>
	private static ConcurrentDictionary<int, string> cache;

	private static int cachedSeed;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static StringResources()
	{
		int num = 1543166116;
		int num2 = num ^ 905036658;
		StringResources.cache = new ConcurrentDictionary<int, string>();
		StringResources.seedAdjust += -~-~~-(-~~(802866550 + num - num2));
		StringResources.cacheFlags = (StringResources.CacheFlags)16 | StringResources.cacheFlags;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int id)
	{
		string text;
		if (StringResources.cache.TryGetValue(id, out text))
		{
			return text;
		}
		return StringResources.DecryptString(id, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string DecryptString(int id, bool intern)
	{
		int num = -1756940449;
		int num2 = 494425461 ^ num;
		string text;
		byte[] key = null;
		byte[] data = null;
		byte[] token = null;
		int length = 0;
		int flags = 0;
		int stateSnapshot = 0;
		int expectedState = 0;
		int check = 0;
		while (true)
		{
			bool redirected = false;
			lock (StringResources.cache)
			{
				int seed;
				if (StringResources.reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					StringResources.state |= -220153527 + num ^ num2;
					StringBuilder stringBuilder2 = new StringBuilder();
					int num3 = (num ^ 42896004) + num2;
					stringBuilder2.Append((char)(num3 >> 16)).Append((char)num3);
					int num4 = num + 318180041 ^ num2;
					stringBuilder2.Append((char)num4).Append((char)(num4 >> 16));
					int num5 = (num ^ 42764931) + num2;
					stringBuilder2.Append((char)num5).Append((char)(num5 >> 16));
					int num6 = 1100003723 - num - num2;
					stringBuilder2.Append((char)num6).Append((char)(num6 >> 16));
					int num7 = 317852353 + num ^ num2;
					stringBuilder2.Append((char)(num7 >> 16)).Append((char)num7);
					int num8 = (num ^ 1024308597) - num2;
					stringBuilder2.Append((char)num8).Append((char)(num8 >> 16));
					Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(stringBuilder2.ToString());
					StringResources.reader = new StringResources.ResourceReader(manifestResourceStream);
					// The first Int16 is a shared key length; nonzero means one key for every
					// entry, zero means a second Int16 follows with the per-entry key length.
					short num9 = (short)(StringResources.reader.ReadInt16() ^ (short)~-~-~-(-~~-~(218639936 - num + num2)));
					if (num9 != 0)
					{
						StringResources.sharedKey = StringResources.reader.ReadBytes((int)num9);
					}
					else
					{
						StringResources.keyLength = (short)(StringResources.reader.ReadInt16() ^ (short)~-~-(-~~-~((494519300 ^ num) - num2)));
					}
					AssemblyName assemblyName = StringResources.GetAssemblyName(executingAssembly);
					StringResources.publicKeyToken = StringResources.GetPublicKeyToken(assemblyName);
					seed = StringResources.seedAdjust;
					StringResources.seedAdjust = 0;
					seed ^= (int)(uint)SeedProvider.ComputeSeed();
					seed ^= 383907746 - num + num2;
					seed ^= num + 1110476912 ^ num2;
					int sum = 0;
					int mixed = ((num ^ 494420360) - num2) * seed % (num + -196020120 ^ num2);
					// The seven sequence values fold into mixed: each is XORed in together with
					// the running sum, which then grows by mixed >> 3.
					EnumeratorHost.SequenceEnumerator sequence = new EnumeratorHost.SequenceEnumerator(218617139 - num | num2);
					sequence.Source = mixed;
					IItemIterator<int> iterator = ((SequenceBase<int>)sequence).GetEnumerator();
					try
					{
						while (iterator.MoveNext())
						{
							int value = iterator.GetCurrent();
							mixed ^= sum + value;
							sum += mixed >> 3;
						}
					}
					finally
					{
						if (iterator != null)
						{
							iterator.Dispose();
						}
					}
					seed ^= (-219262023 + num ^ num2) + -~-~~-(-~~((num ^ -494425094) + num2));
					int offset = mixed + (-862985051 + num ^ num2) ^ -749794282 - num + num2;
					seed ^= ~-~-(-~~-~(-234007979 - num - num2));
					seed = offset + seed;
					StringResources.cachedSeed = seed;
					StringResources.state = StringResources.state & -294033943 + num + num2 ^ 562476045 - num - num2;
					if (((int)StringResources.cacheFlags & -~-~-~~-~(num ^ -494425468 ^ num2)) == 0)
					{
						StringResources.state = -218573179 + num - num2;
					}
				}
				else
				{
					seed = StringResources.cachedSeed;
				}
				// In this state a fixed three-character string is returned and nothing is read
				// from the stream.
				if (StringResources.state == 218661103 - num + num2)
				{
					char[] array = new char[]
					{
						(char)(num + -218617069 ^ num2),
						'0',
						(char)((num ^ 494425565) - num2)
					};
					return new string(array);
				}
				// An entry's offset is the id XORed with the seed and constants, so one id lands
				// elsewhere if the seed changes.
				int position = id ^ 819365545 + num + num2 ^ seed;
				position ^= 656230578 - num - num2;
				StringResources.reader.GetStream().Position = (long)position;
				if (StringResources.sharedKey != null)
				{
					key = StringResources.sharedKey;
				}
				else
				{
					// A per-entry length of -1 means each entry stores its own Int16 length, XORed
					// with its position; a length of 0 means no key.
					short size = (StringResources.keyLength == -1)
						? (short)(StringResources.reader.ReadInt16() ^ num + -562479595 + num2 ^ position)
						: StringResources.keyLength;
					if (size == 0)
					{
						key = null;
					}
					else
					{
						key = StringResources.reader.ReadBytes((int)size);
						for (int i = 0; i != key.Length; i++)
						{
							// i & 3 picks a byte of cachedSeed and << 3 turns it into a shift, so
							// i = 5 uses bits 8 to 15.
							key[i] ^= (byte)(StringResources.cachedSeed >> ((3 & i) << 3));
						}
					}
				}
				length = StringResources.reader.ReadInt32() ^ position ^ ~-~-~-(-~~-~(1973386948 - num ^ num2)) ^ seed;
				if (length == (num ^ -494425461 | num2))
				{
					// A redirect holds another id in bytes ordered 2, 0, 3, 1 from least
					// significant; the loop tries the cache for it, then reads it.
					byte[] array2 = StringResources.reader.ReadBytes(4);
					int num16 = -853576650 - num - num2 ^ seed;
					id = (int)(array2[2] | (int)array2[3] << 16 | (int)array2[0] << 8 | (int)array2[1] << 24) ^ -num16;
					redirected = true;
				}
				else
				{
					stateSnapshot = StringResources.state;
					expectedState = -560861443 + num + num2;
					// The raw word keeps the flag bits tested after the lock; only the masked part
					// is the byte count.
					flags = length;
					check = stateSnapshot - 12;
					length &= 830904712 - num - num2;
					data = StringResources.reader.ReadBytes(length);
					token = StringResources.publicKeyToken;
				}
			}
			if (!redirected)
			{
				break;
			}
			if (StringResources.cache.TryGetValue(id, out text))
			{
				return text;
			}
		}
		bool asciiText = (flags & (855124683 + num ^ num2)) != 0;
		bool compressed = (flags & (42445449 ^ num) + num2) != 0;
		bool skipIntern = (flags & (num + 1928866507 ^ num2)) != 0;
		// key[0], key[1] and key[2] are read, so the key needs at least three bytes.
		byte keyByte = key[1];
		int dataLength = data.Length;
		// E.g. length 5 and key[1] = 2 give (5 + 11) ^ (7 + 2) = 16 ^ 9 = 25.
		byte previous = (byte)(dataLength + 11 ^ 7 + keyByte);
		uint generator = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
		ushort pending = 0;
		// One linear congruential step on each even index yields 16 bits: the low byte serves that
		// index, the high byte the next. Each output XORs the key byte, the cipher byte, 3 plus
		// the previous cipher byte and the keystream byte.
		for (int j = 0; j < dataLength; j = 1 + j)
		{
			if ((1 & j) == 0)
			{
				generator = generator * (uint)(218831154 - num + num2) + (uint)(num + -221067894 ^ num2);
				pending = (ushort)(generator >> 16);
			}
			byte streamByte = (byte)pending;
			pending >>= 8;
			byte cipherByte = data[j];
			data[j] = (byte)(keyByte ^ cipherByte ^ 3 + previous ^ streamByte);
			previous = cipherByte;
		}
		// With a token and a matching state snapshot, each byte is XORed with token byte k & 7
		// rotated left three bits; 0x81 becomes 0x0C.
		if (token != null != !(expectedState == stateSnapshot))
		{
			for (int k = 0; k < length; k++)
			{
				byte tokenByte = token[k & 7];
				tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
				data[k] = (byte)(data[k] ^ tokenByte);
			}
		}
		byte[] array5;
		int num15;
		if (!compressed)
		{
			array5 = data;
			num15 = length;
		}
		else
		{
			// The output length is stored in bytes ordered 2, 3, 0, 1 from least significant, and
			// packed data starts at offset 4.
			num15 = (int)(data[2] | (int)data[0] << 16 | (int)data[3] << 8 | (int)data[1] << 24);
			array5 = new byte[num15];
			StringResources.Decompress(data, 4, array5);
		}
		// Single-byte text widens each byte to a char; otherwise the bytes are read as UTF-16
		// little-endian.
		if (asciiText && check == expectedState - 12)
		{
			char[] array6 = new char[num15];
			for (int m = 0; m < num15; m = 1 + m)
			{
				array6[m] = (char)array5[m];
			}
			text = new string(array6);
		}
		else
		{
			text = Encoding.Unicode.GetString(array5, 0, array5.Length);
		}
		check += (num ^ 494425590) - num2 + (3 & check) << 5;
		// The right side is built from expectedState as check is built from the snapshot; on a
		// mismatch the text becomes a number formatted from length, id and check.
		if (check != expectedState - 12 + (218617268 - num + num2 + (expectedState - 12 & 3) << 5))
		{
			int value = length + id ^ -217680573 + num - num2 ^ check & 218618434 - num + num2;
			StringBuilder stringBuilder = new StringBuilder();
			int num19 = num + -218617053 - num2;
			stringBuilder.Append((char)(byte)num19);
			text = value.ToString(stringBuilder.ToString());
		}
		if (!skipIntern & intern)
		{
			text = string.Intern(text);
			// The cache key is the final id, which after a redirect is the target id.
			StringResources.cache[id] = text;
			if (StringResources.cache.Count == (494425488 ^ num ^ num2))
			{
				lock (StringResources.cache)
				{
					// Rechecked under the lock because another thread may already have closed the
					// reader.
					if (StringResources.reader != null)
					{
						StringResources.reader.CloseStream();
						StringResources.reader = null;
						StringResources.sharedKey = null;
						StringResources.publicKeyToken = null;
					}
				}
			}
		}
		return text;
	}

	private static AssemblyName GetAssemblyName(Assembly a)
	{
		AssemblyName result;
		try
		{
			result = a.GetName();
		}
		catch
		{
			result = new AssemblyName(a.FullName);
		}
		return result;
	}

	private static byte[] GetPublicKeyToken(AssemblyName a)
	{
		byte[] publicKeyToken = a.GetPublicKeyToken();
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	/// <summary>
	/// A control byte gives eight flags from its lowest bit up; a clear bit copies a literal byte,
	/// a set bit reads two bytes giving a copy length of 3 to 66 and a distance of 0 to 1023.
	/// </summary>
	private static void Decompress(byte[] source, int sourceOffset, byte[] dest)
	{
		int num = 0;
		int control = 0;
		int num3 = 128;
		int length = dest.Length;
		while (num < length)
		{
			// num3 starts at 128 so the first shift loads a control byte before any data.
			if ((num3 <<= 1) == 256)
			{
				num3 = 1;
				control = source[sourceOffset++];
			}
			if ((control & num3) != 0)
			{
				// E.g. 0x09 0x03 give length (9 >> 2) + 3 = 5 and distance 0x0903 & 1023 = 259.
				int elementCount = (source[sourceOffset] >> 2) + 3;
				int num4 = (source[sourceOffset] << 8 | source[sourceOffset + 1]) & 1023;
				sourceOffset += 2;
				int num5 = num - num4;
				// A distance before the output start ends decoding, leaving the rest of dest zero.
				if (num5 < 0)
				{
					return;
				}
				while (--elementCount >= 0 && num < length)
				{
					dest[num++] = dest[num5++];
				}
			}
			else
			{
				dest[num++] = source[sourceOffset++];
			}
		}
	}

	private sealed class ResourceReader
	{
		private Stream stream;

		private byte[] buffer;

		public ResourceReader(Stream stream)
		{
			this.stream = stream;
			this.buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return this.stream;
		}

		public short ReadInt16()
		{
			this.FillBuffer(2);
			// Little-endian: 0x34 then 0x12 give 0x1234.
			return (short)((int)this.buffer[0] | (int)this.buffer[1] << 8);
		}

		public int ReadInt32()
		{
			this.FillBuffer(4);
			return (int)this.buffer[0] | (int)this.buffer[1] << 8 | (int)this.buffer[2] << 16 | (int)this.buffer[3] << 24;
		}

		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		private void FillBuffer(int count)
		{
			int num = 0;
			int num2 = 0;
			if (count == 1)
			{
				num2 = this.stream.ReadByte();
				if (num2 == -1)
				{
					StringResources.ResourceReader.ThrowEndOfStream();
				}
				this.buffer[0] = (byte)num2;
				return;
			}
			do
			{
				// Read may return fewer bytes than asked, so it loops; a 0 before count bytes
				// throws EndOfStreamException.
				num2 = this.stream.Read(this.buffer, num, count - num);
				if (num2 == 0)
				{
					StringResources.ResourceReader.ThrowEndOfStream();
				}
				num += num2;
			}
			while (num < count);
		}

		public void CloseStream()
		{
			Stream stream = this.stream;
			this.stream = null;
			if (stream != null)
			{
				stream.Close();
			}
			this.buffer = null;
		}

		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] array = new byte[count];
			int num = 0;
			do
			{
				// A short stream is not an error here: the result is trimmed to the bytes actually
				// read.
				int num2 = this.stream.Read(array, num, count);
				if (num2 == 0)
				{
					break;
				}
				num += num2;
				count -= num2;
			}
			while (count > 0);
			if (num != array.Length)
			{
				byte[] array2 = new byte[num];
				Buffer.BlockCopy(array, 0, array2, 0, num);
				array = array2;
			}
			return array;
		}
	}
}
