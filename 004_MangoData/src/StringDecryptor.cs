/*
 * Turns integer ids into strings read from an embedded resource, caching each result. GetString
 * checks the cache, then Decrypt lazily opens the resource under a lock and derives a key from
 * seed, mode and options. It seeks to a position computed from the id and reads a header and
 * payload, following redirect entries to other ids. Outside the lock it unmasks the bytes,
 * optionally applies the public key token, decompresses and builds the text.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class StringDecryptor
{
	[Flags]
	private enum Options
	{
		None = 0,
		Default = 16
	}

	/// <summary>
	/// Set by the static constructor, then read once and zeroed during the first resource setup.
	/// </summary>
	private static int seed;

	private static ResourceReader reader;

	private static Options options;

	private static short keyLength;

	private static byte[] sharedKey;

	private static int mode;

	private static byte[] publicKeyToken;

	/// <summary>
	/// Maps id to finished string; also serves as the lock object for all reader state.
	/// </summary>
	private static ConcurrentDictionary<int, string> cache;

	/// <summary>
	/// Holds the derived state so calls after setup skip the key computation.
	/// </summary>
	private static int key;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static StringDecryptor()
	{
		int baseValue = -1877970546;
		int offset = -143608642 - baseValue;
		cache = new ConcurrentDictionary<int, string>();
		seed += ~-~-(-~-~~-~(baseValue + -1112166985 + offset));
		options |= Options.Default;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int id)
	{
		string value;
		// Lock-free fast path; misses fall through to Decrypt with interning on.
		if (cache.TryGetValue(id, out value))
		{
			return value;
		}
		return Decrypt(id, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string Decrypt(int id, bool intern)
	{
		int baseValue = -1882094894;
		int offset = -1298314996 - baseValue;
		string result = null;
		StringBuilder builder;
		int part;
		int header = 0;
		int rawHeader = 0;
		int expectedMode = 0;
		int currentMode = 0;
		int check = 0;
		byte[] keyBytes = null;
		byte[] data = null;
		byte[] token = null;
		// Repeats only when an entry redirects to another id; other entries break out after one
		// pass.
		for (;;)
		{
			bool redirected = false;
			lock (cache)
			{
				int state;
				// First-use setup: the resource name is assembled from character pairs packed into
				// ints.
				if (reader == null)
				{
					Assembly assembly = Assembly.GetExecutingAssembly();
					mode |= (baseValue ^ -1388979602) - offset;
					builder = new StringBuilder();
					part = -1928536932 - baseValue + offset;
					builder.Append((char)(part >> 16)).Append((char)part);
					part = -1928239892 ^ baseValue ^ offset;
					builder.Append((char)part).Append((char)(part >> 16));
					part = -760780531 - baseValue - offset;
					builder.Append((char)part).Append((char)(part >> 16));
					part = baseValue ^ -1927453470 ^ offset;
					builder.Append((char)part).Append((char)(part >> 16));
					part = -761042666 - baseValue - offset;
					builder.Append((char)(part >> 16)).Append((char)part);
					part = 1835718396 + baseValue + offset;
					builder.Append((char)part).Append((char)(part >> 16));
					Stream stream = assembly.GetManifestResourceStream(builder.ToString());
					reader = new ResourceReader(stream);
					// A nonzero first value means one shared key of that length follows; zero
					// means a fixed key length follows, where -1 makes each entry carry its own.
					short sharedKeyLength = (short)(reader.ReadInt16() ^ (short)(-~-~~-(-~-~~((-1390560345 ^ baseValue) - offset))));
					if (sharedKeyLength == 0)
					{
						keyLength = (short)(reader.ReadInt16() ^ (short)(-~-~-~~-~-~(baseValue + -1829091804 ^ offset)));
					}
					else
					{
						sharedKey = reader.ReadBytes(sharedKeyLength);
					}
					AssemblyName assemblyName = GetAssemblyName(assembly);
					publicKeyToken = GetPublicKeyToken(assemblyName);
					state = seed;
					seed = 0;
					state ^= (int)(uint)m.kj();
					state ^= (-1552651659 ^ baseValue) - offset;
					state ^= -1068590467 - baseValue + offset;
					int hash = (baseValue + -1829089339 ^ offset) * state % (-1270573319 - baseValue - offset);
					int shift = 0;
					// Each value is XORed in with an accumulating shift, so the order of
					// KeySequence values matters.
					foreach (int item in KeySequence.Values(hash))
					{
						hash ^= item + shift;
						shift += hash >> 3;
					}
					state ^= (-1391415846 ^ baseValue ^ offset) + -~-~-~~-~(1829092199 - baseValue + offset);
					int mixed = hash + (1526020838 - baseValue ^ offset) ^ baseValue + 329903573 + offset;
					state ^= -~~-(-~~-~-~((-302088512 ^ baseValue) - offset));
					state += mixed;
					mode = mode & (-1123697638 - baseValue ^ offset) ^ (baseValue ^ -1390779796) - offset;
					key = state;
					if (((int)options & ~-~-(-~~-~-~(1829092520 - baseValue ^ offset))) == 0)
					{
						mode = baseValue + 1298358958 + offset;
					}
				}
				else
				{
					state = key;
				}
				if (mode == (-1298337710 - baseValue ^ offset))
				{
					return new string(new char[3]
					{
						(char)((1390786764 ^ baseValue) + offset),
						'0',
						(char)(-1829092464 + baseValue ^ offset)
					});
				}
				// The stream offset depends on the id and the derived state, so ids are not plain
				// offsets.
				int position = id ^ (712504547 ^ baseValue) + offset ^ state;
				position ^= baseValue + -1752439231 ^ offset;
				reader.BaseStream().Position = position;
				if (sharedKey != null)
				{
					keyBytes = sharedKey;
				}
				else
				{
					short entryKeyLength = (keyLength == -1) ? (short)(reader.ReadInt16() ^ -1298288115 - baseValue - offset ^ position) : keyLength;
					if (entryKeyLength == 0)
					{
						keyBytes = null;
					}
					else
					{
						keyBytes = reader.ReadBytes(entryKeyLength);
						// Key bytes cycle through key's bytes from low to high: index 5 uses (5 &
						// 3) << 3 = 8, so bits 8 to 15.
						for (int index = 0; index != keyBytes.Length; index++)
						{
							keyBytes[index] ^= (byte)(key >> ((index & 3) << 3));
						}
					}
				}
				header = reader.ReadInt32() ^ position ^ ~-~-(-~~-~(-1700462412 + baseValue + offset)) ^ state;
				// A redirect: the next four bytes form a new id, with target[2] as its lowest byte
				// and target[1] as its highest.
				if (header == (baseValue ^ 1390787350 | offset))
				{
					byte[] target = reader.ReadBytes(4);
					id = 532902613 - baseValue + offset ^ state;
					id = (target[2] | (target[3] << 16) | (target[0] << 8) | (target[1] << 24)) ^ -id;
					redirected = true;
				}
				else
				{
					expectedMode = (-1388983278 ^ baseValue) - offset;
					currentMode = mode;
					check = currentMode - 12;
					rawHeader = header;
					// The low bits give the payload length; the high bits of rawHeader carry the
					// flags read below.
					header &= -1654475021 + baseValue ^ offset;
					data = reader.ReadBytes(header);
					token = publicKeyToken;
				}
			}
			if (!redirected)
			{
				break;
			}
			// A redirected id already in the cache ends the loop without reading again.
			if (cache.TryGetValue(id, out result))
			{
				return result;
			}
		}
		bool asciiText = (rawHeader & (baseValue ^ -317045528) - offset) != 0;
		bool compressed = (rawHeader & baseValue + 1835185908 + offset) != 0;
		bool noCache = (rawHeader & (baseValue ^ 756696296) - offset) != 0;
		// The keystream seed uses key bytes 0 to 2, so at least three are needed.
		byte first = keyBytes[1];
		int count = data.Length;
		byte previous = (byte)(count + 11 ^ 7 + first);
		uint generator = (keyBytes[0] | ((uint)keyBytes[2] << 8)) + ((uint)previous << 3);
		ushort bits = 0;
		for (int i = 0; i < count; i++)
		{
			if ((i & 1) == 0)
			{
				// The generator advances on even indexes; its upper 16 bits supply the low byte
				// for that index and the high byte for the next.
				generator = generator * (uint)(1829306517 - baseValue + offset) + (uint)((baseValue ^ -1390156241) - offset);
				bits = (ushort)(generator >> 16);
			}
			byte mask = (byte)bits;
			bits >>= 8;
			byte current = data[i];
			// Precedence makes this current ^ first ^ (previous + 3) ^ mask, and previous keeps
			// the unmasked input byte, so each output depends on the byte before it.
			data[i] = (byte)(current ^ first ^ previous + 3 ^ mask);
			previous = current;
		}
		// Runs when exactly one holds: a token exists, or mode differs from the expected value.
		if ((token != null) != (currentMode != expectedMode))
		{
			for (int j = 0; j < header; j++)
			{
				byte tokenByte = token[7 & j];
				// Rotates left by three bits, for example 0x81 becomes 0x0C; 7 & j cycles through
				// the token's eight bytes.
				tokenByte = (byte)((tokenByte << 3) | (tokenByte >> 5));
				data[j] = (byte)(data[j] ^ tokenByte);
			}
		}
		byte[] output;
		int length;
		if (compressed)
		{
			// The first four bytes give the expanded length, with data[1] highest and data[2]
			// lowest; decompression starts after them.
			length = data[2] | (data[0] << 16) | (data[3] << 8) | (data[1] << 24);
			output = new byte[length];
			Decompress(data, 4, output);
		}
		else
		{
			length = header;
			output = data;
		}
		// Single-byte text widens each byte to a char; otherwise the bytes are read as UTF-16
		// little-endian.
		if (asciiText && check == expectedMode - 12)
		{
			char[] chars = new char[length];
			for (int k = 0; k < length; k++)
			{
				chars[k] = (char)output[k];
			}
			result = new string(chars);
		}
		else
		{
			result = Encoding.Unicode.GetString(output, 0, output.Length);
		}
		check += 1829092631 - baseValue + offset + (check & 3) << 5;
		// Matches whenever mode kept its expected value; otherwise the text is replaced by a
		// number formatted with a one-character format string.
		if (check != expectedMode - 12 + ((-1390787433 ^ baseValue ^ offset) + (expectedMode - 12 & 3) << 5))
		{
			int number = header + id ^ -1297378428 - baseValue - offset ^ check & (-1829093275 + baseValue ^ offset);
			builder = new StringBuilder();
			part = (-1390787520 ^ baseValue) - offset;
			builder.Append((char)(byte)part);
			result = number.ToString(builder.ToString());
		}
		// Entries flagged as uncached are returned without interning or storing.
		if (noCache || !intern)
		{
			return result;
		}
		result = string.Intern(result);
		cache[id] = result;
		// Exact equality, so this cleanup runs only when the cache reaches that one count.
		if (cache.Count == (-1298315873 - baseValue ^ offset))
		{
			lock (cache)
			{
				if (reader != null)
				{
					reader.Close();
					reader = null;
					sharedKey = null;
					publicKeyToken = null;
				}
			}
		}
		return result;
	}

	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		try
		{
			return assembly.GetName();
		}
		catch
		{
			// Falls back to parsing FullName when GetName throws.
			return new AssemblyName(assembly.FullName);
		}
	}

	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
		// An empty token is normalized to null, so the token pass depends only on the mode
		// comparison.
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	/// <summary>
	/// Each flag byte controls the next eight items, starting from its lowest bit. A set bit means
	/// a two-byte back-reference: the top six bits plus 3 give the count (3 to 66) and the low ten
	/// bits give the distance. Copies go byte by byte, so distance 1 with count 5 repeats the last
	/// byte five times.
	/// </summary>
	private static void Decompress(byte[] input, int inputOffset, byte[] output)
	{
		int outputIndex = 0;
		int flag = 128;
		int flags = 0;
		int outputLength = output.Length;
		while (outputIndex < outputLength)
		{
			// flag starts at 128, so the first shift reaches 256 and loads a flag byte before any
			// item.
			if ((flag <<= 1) == 256)
			{
				flag = 1;
				flags = input[inputOffset++];
			}
			if ((flags & flag) != 0)
			{
				int copyCount = (input[inputOffset] >> 2) + 3;
				int distance = ((input[inputOffset] << 8) | input[inputOffset + 1]) & 0x3FF;
				inputOffset += 2;
				int source = outputIndex - distance;
				if (source < 0)
				{
					// A reference before the start stops decoding, leaving the rest of output
					// zero.
					return;
				}
				while (--copyCount >= 0 && outputIndex < outputLength)
				{
					output[outputIndex++] = output[source++];
				}
			}
			else
			{
				output[outputIndex++] = input[inputOffset++];
			}
		}
	}

	/// <summary>
	/// Reads little-endian integers and byte runs from the resource stream through a four-byte
	/// scratch buffer.
	/// </summary>
	private sealed class ResourceReader
	{
		private Stream stream;

		private byte[] buffer;

		public ResourceReader(Stream stream)
		{
			this.stream = stream;
			buffer = new byte[4];
		}

		public Stream BaseStream()
		{
			return stream;
		}

		public short ReadInt16()
		{
			Fill(2);
			return (short)(buffer[0] | (buffer[1] << 8));
		}

		public int ReadInt32()
		{
			Fill(4);
			return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
		}

		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		private void Fill(int count)
		{
			int filled = 0;
			int read;
			if (count == 1)
			{
				read = stream.ReadByte();
				if (read == -1)
				{
					ThrowEndOfStream();
				}
				buffer[0] = (byte)read;
				return;
			}
			do
			{
				// Loops over short reads until count bytes arrive, throwing if the stream ends
				// first.
				read = stream.Read(buffer, filled, count - filled);
				if (read == 0)
				{
					ThrowEndOfStream();
				}
				filled += read;
			}
			while (filled < count);
		}

		public void Close()
		{
			Stream current = stream;
			// The stream is cleared before closing, so a second Close does nothing to it.
			stream = null;
			if (current != null)
			{
				current.Close();
			}
			buffer = null;
		}

		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] bytes = new byte[count];
			int total = 0;
			do
			{
				int read = stream.Read(bytes, total, count);
				if (read == 0)
				{
					break;
				}
				total += read;
				count -= read;
			}
			while (count > 0);
			// A short read at the end of the stream returns fewer bytes instead of throwing.
			if (total != bytes.Length)
			{
				byte[] trimmed = new byte[total];
				Buffer.BlockCopy(bytes, 0, trimmed, 0, total);
				bytes = trimmed;
			}
			return bytes;
		}
	}
}
