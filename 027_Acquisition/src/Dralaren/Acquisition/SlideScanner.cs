/*
 * Turns integer ids into strings kept in an embedded resource, and uses two of them to build a
 * configuration key and a spectral band. LookupString serves ids from a shared cache and on a miss
 * calls DecryptString. Under a lock on that cache, DecryptString opens the resource once, derives
 * a key through KeyDerivation and the seed iterator, seeks to the entry the id maps to, and reads
 * its salt, header and body. Outside the lock the body is unmasked, optionally decompressed and
 * turned into text, then interned and cached unless its header forbids it. HpMinusLpOffset keeps a
 * 3D offset per name through ConfigUtils, and MonoStreamHelper reduces a filter pair to one narrow
 * emission band.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class StringResources
{
    private const string ResourceName = "\u2004\u2005\u200B\u200B\u2002\u2003\u2006\u200B\u2005\u2009\u2005\u2007\u2002";

    /// <summary>
    /// Value that state reaches after the first resource open: from zero, OR with 0x189282 gives
    /// 0x189282, masking with 0x0FFFFF72 leaves 0x189202, and XOR with 0x1A84 yields 0x188886; text
    /// decoding is checked against it.
    /// </summary>
    private const int ExpectedState = 0x188886;

    /// <summary>
    /// Seed for the derived key, read and set to zero the first time the resource is opened.
    /// </summary>
    private static int initialKey;

    /// <summary>
    /// Null before first use and again after the cache fills; a null reader is what sends
    /// DecryptString into its setup block.
    /// </summary>
    private static ResourceReader reader;

    /// <summary>
    /// Salt size shared by every entry when there is no fixed salt; -1 means each entry stores its
    /// own size.
    /// </summary>
    private static short saltLength;

    /// <summary>
    /// Salt read once from the resource head and reused for every entry; stays null when the head
    /// declares size zero.
    /// </summary>
    private static byte[] fixedSalt;

    /// <summary>
    /// Must equal ExpectedState for text to come back as stored.
    /// </summary>
    private static int state;

    /// <summary>
    /// Public key token of this assembly, or null when it is empty; when present it adds a second
    /// XOR layer to each body.
    /// </summary>
    private static byte[] publicKeyToken;

    /// <summary>
    /// Besides holding decoded strings by id, this instance is the lock guarding the reader and
    /// every key and salt field.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;

    /// <summary>
    /// Key computed on the first open and reused by later lookups while the reader stays open.
    /// </summary>
    private static int derivedKey;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResources()
    {
        cache = new ConcurrentDictionary<int, string>();
        initialKey = -2053713844;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string LookupString(int id)
    {
        if (cache.TryGetValue(id, out var value))
        {
            return value;
        }
        return DecryptString(id, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string DecryptString(int id, bool cacheResult)
    {
        string result;
        bool redirected = false;
        while (true)
        {
            // After a redirect the target id may already be cached, so the resource is not read
            // again.
            if (redirected && cache.TryGetValue(id, out result))
            {
                return result;
            }
            int header;
            int length;
            int currentState;
            byte[] salt;
            byte[] data;
            byte[] token;
            // The stream position is shared by all callers, so every seek and read, and the key
            // setup, happen inside this lock.
            lock (cache)
            {
                int key;
                if (reader == null)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    state |= 0x189282;
                    reader = new ResourceReader(assembly.GetManifestResourceStream(ResourceName));
                    // The resource head starts with a fixed salt size XORed with a constant;
                    // nonzero means one salt for all entries, zero means a salt length for entries
                    // follows.
                    short fixedSaltSize = (short)(reader.ReadInt16() ^ 22630);
                    if (fixedSaltSize != 0)
                    {
                        fixedSalt = reader.ReadBytes(fixedSaltSize);
                    }
                    else
                    {
                        saltLength = (short)(reader.ReadInt16() ^ -24520);
                    }
                    publicKeyToken = GetPublicKeyToken(GetAssemblyName(assembly));
                    key = initialKey;
                    initialKey = 0;
                    // The cast to int keeps only the low 32 bits of DeriveKey's 64-bit value.
                    key ^= (int)KeyDerivation.DeriveKey();
                    key ^= 165290605;
                    key ^= 1397284325;
                    // C# remainder keeps the dividend's sign, so mixed may be negative; the
                    // enumerator then feeds seven values, two of them built from mixed, into mixed
                    // and a running carry.
                    int mixed = 5293 * key % 27741677;
                    int carry = 0;
                    IEnumerator<int> seeds = ((IEnumerable<int>)new Iterators.SeedEnumerable(-2) { Seed = mixed }).GetEnumerator();
                    try
                    {
                        while (seeds.MoveNext())
                        {
                            int seed = seeds.Current;
                            mixed ^= carry + seed;
                            carry += mixed >> 3;
                        }
                    }
                    finally
                    {
                        if (seeds != null)
                        {
                            seeds.Dispose();
                        }
                    }
                    key ^= 715364;
                    key ^= -1579486591;
                    key += (mixed - 370639314) ^ -968411423;
                    // With state starting at zero this lands exactly on ExpectedState, as traced
                    // at that constant.
                    state = (state & 0x0FFFFF72) ^ 0x1A84;
                    derivedKey = key;
                }
                else
                {
                    key = derivedKey;
                }
                // The entry offset comes from the id, the derived key and two constants, so one id
                // maps to a different offset under a different key.
                int position = id ^ 1359546834 ^ key;
                position ^= 93761321;
                reader.GetBaseStream().Position = position;
                if (fixedSalt != null)
                {
                    salt = fixedSalt;
                }
                else
                {
                    // A per-entry size is itself masked with the position; a size of zero means
                    // the entry has no salt.
                    short saltSize = saltLength == -1 ? (short)(reader.ReadInt16() ^ 22423 ^ position) : saltLength;
                    if (saltSize == 0)
                    {
                        salt = null;
                    }
                    else
                    {
                        salt = reader.ReadBytes(saltSize);
                        for (int i = 0; i != salt.Length; i++)
                        {
                            // Salt bytes are XORed with the key's bytes in little-endian order,
                            // cycling every four: byte 0 with key bits 0-7, byte 1 with bits 8-15,
                            // byte 4 with bits 0-7 again.
                            salt[i] ^= (byte)(key >> ((i & 3) << 3));
                        }
                    }
                }
                // The header holds the body length in its low 28 bits and three flags above them;
                // a value of -2 instead marks a redirect.
                header = reader.ReadInt32() ^ position ^ 738827045 ^ key;
                if (header == -2)
                {
                    // The next four bytes give the target id with bytes 1, 3, 0, 2 from most to
                    // least significant; it is XORed with the negated key term and the loop
                    // restarts with it.
                    byte[] target = reader.ReadBytes(4);
                    id = 738827045 ^ key;
                    id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -id;
                    redirected = true;
                    continue;
                }
                // State and token are copied while locked so the decoding below works on one
                // snapshot without holding the lock.
                currentState = state;
                length = header & 0x0FFFFFFF;
                data = reader.ReadBytes(length);
                token = publicKeyToken;
            }
            // Bit 30 asks for one byte per character, bit 29 for decompression, bit 31 for
            // skipping the cache.
            bool asciiText = (header & 0x40000000) != 0;
            bool compressed = (header & 0x20000000) != 0;
            bool skipCache = (header & unchecked((int)0x80000000)) != 0;
            byte saltMiddle = salt[1];
            int dataLength = data.Length;
            // The chain starts from the body length and the middle salt byte; each later byte uses
            // the previous ciphertext byte, so bytes must be processed in order from index zero.
            byte previous = (byte)((dataLength + 11) ^ (saltMiddle + 7));
            uint random = (salt[0] | (uint)salt[2] << 8) + ((uint)previous << 3);
            ushort stream = 0;
            for (int i = 0; i < dataLength; i++)
            {
                if ((i & 1) == 0)
                {
                    // A linear congruential step yields 16 bits for every two bytes: the low byte
                    // masks the even index and the high byte the odd one, so stream 0xABCD gives
                    // 0xCD and then 0xAB.
                    random = random * 214013u + 2531011u;
                    stream = (ushort)(random >> 16);
                }
                byte mask = (byte)stream;
                stream >>= 8;
                byte cipher = data[i];
                data[i] = (byte)(cipher ^ saltMiddle ^ (3 + previous) ^ mask);
                previous = cipher;
            }
            // With state equal to ExpectedState the right side is false, so the layer applies
            // exactly when a token exists; each byte is XORed with token byte i mod 8 rotated left
            // by three, e.g. 0x81 becomes 0x0C.
            if ((token != null) != (currentState != ExpectedState))
            {
                for (int i = 0; i < length; i++)
                {
                    byte rotated = token[i & 7];
                    rotated = (byte)(rotated << 3 | rotated >> 5);
                    data[i] = (byte)(data[i] ^ rotated);
                }
            }
            int textLength;
            byte[] text;
            if (!compressed)
            {
                textLength = length;
                text = data;
            }
            else
            {
                // A compressed body begins with its expanded length, bytes 1, 0, 3, 2 from most to
                // least significant, and the packed data follows at offset 4.
                textLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                text = new byte[textLength];
                Decompress(data, 4, text);
            }
            int checkState = currentState - 12;
            // One byte per character is used only when the state check holds; otherwise the bytes
            // are read as UTF-16 little-endian.
            if (asciiText && checkState == ExpectedState - 12)
            {
                char[] chars = new char[textLength];
                for (int i = 0; i < textLength; i++)
                {
                    chars[i] = (char)text[i];
                }
                result = new string(chars);
            }
            else
            {
                result = Encoding.Unicode.GetString(text, 0, text.Length);
            }
            // Both sides apply the same transform, which matches only when currentState equals
            // ExpectedState; any other state replaces the text with a hexadecimal number built
            // from length and id.
            checkState += (127 + (checkState & 3)) << 5;
            if (checkState != ExpectedState - 12 + ((127 + ((ExpectedState - 12) & 3)) << 5))
            {
                int fallback = (length + id) ^ 936568 ^ (checkState & 1293);
                result = fallback.ToString("X");
            }
            // Cached strings are interned so repeated lookups return one shared instance.
            if (!skipCache & cacheResult)
            {
                result = string.Intern(result);
                cache[id] = result;
                // At exactly 45 cached entries the reader is closed and the salt and token
                // dropped; the null check inside the lock stops a second thread from disposing it
                // again.
                if (cache.Count == 45)
                {
                    lock (cache)
                    {
                        if (reader != null)
                        {
                            reader.Dispose();
                            reader = null;
                            fixedSalt = null;
                            publicKeyToken = null;
                        }
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Falls back to parsing FullName when GetName throws.
    /// </summary>
    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        try
        {
            return assembly.GetName();
        }
        catch
        {
            return new AssemblyName(assembly.FullName);
        }
    }

    /// <summary>
    /// Turns an empty token into null so callers test only for null.
    /// </summary>
    private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
    {
        byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
        if (publicKeyToken != null && publicKeyToken.Length == 0)
        {
            publicKeyToken = null;
        }
        return publicKeyToken;
    }

    /// <summary>
    /// Fills destination from packed data: a control byte precedes each group of eight items, and
    /// its bits from lowest to highest pick a literal byte (0) or a two-byte back reference (1);
    /// mask starts at 128 so the first shift reaches 256 and loads the first control byte.
    /// </summary>
    private static void Decompress(byte[] source, int offset, byte[] destination)
    {
        int written = 0;
        int control = 0;
        int mask = 128;
        int length = destination.Length;
        while (written < length)
        {
            mask <<= 1;
            if (mask == 256)
            {
                mask = 1;
                control = source[offset++];
            }
            if ((control & mask) != 0)
            {
                // Count is the first byte's top six bits plus 3 and distance its low two bits
                // joined with the next byte; 0x09 0x05 copies 5 bytes from 261 back.
                int count = (source[offset] >> 2) + 3;
                int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
                offset += 2;
                int from = written - distance;
                // A distance reaching before the start ends decoding, leaving the rest of
                // destination as zeros.
                if (from < 0)
                {
                    return;
                }
                // Copying one byte at a time lets a reference overlap its own output, so distance
                // 1 with count 5 repeats the last byte five times.
                while (--count >= 0 && written < length)
                {
                    destination[written++] = destination[from++];
                }
            }
            else
            {
                destination[written++] = source[offset++];
            }
        }
    }

    /// <summary>
    /// Small little-endian reader over the resource stream using a four-byte scratch buffer.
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

        public Stream GetBaseStream()
        {
            return stream;
        }

        public short ReadInt16()
        {
            FillBuffer(2);
            return (short)(buffer[0] | buffer[1] << 8);
        }

        public int ReadInt32()
        {
            FillBuffer(4);
            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }

        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops until count bytes arrive
        /// and throws EndOfStreamException if the stream ends first.
        /// </summary>
        private void FillBuffer(int count)
        {
            int offset = 0;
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
                read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    ThrowEndOfStream();
                }
                offset += read;
            }
            while (offset < count);
        }

        /// <summary>
        /// Both stream and buffer become null, so any later read on this instance fails.
        /// </summary>
        public void Dispose()
        {
            Stream current = stream;
            stream = null;
            if (current != null)
            {
                current.Close();
            }
            buffer = null;
        }

        /// <summary>
        /// Unlike FillBuffer, end of stream does not throw here; the array is trimmed to the bytes
        /// actually read.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] result = new byte[count];
            int total = 0;
            do
            {
                int read = stream.Read(result, total, count);
                if (read == 0)
                {
                    break;
                }
                total += read;
                count -= read;
            }
            while (count > 0);
            if (total != result.Length)
            {
                byte[] shortened = new byte[total];
                Buffer.BlockCopy(result, 0, shortened, 0, total);
                result = shortened;
            }
            return result;
        }
    }
}
namespace Dralaren.Acquisition
{
    using FenteRia;
    using Mango.Data;

    public static class HpMinusLpOffset
    {
        /// <summary>
        /// Passes PointD_3D.Empty to ConfigUtils as the default value.
        /// </summary>
        public static PointD_3D Get(string hpName)
        {
            return ConfigUtils.Get<PointD_3D>(GetConfigKey(hpName), PointD_3D.Empty);
        }

        public static void Set(string hpName, PointD_3D offset)
        {
            ConfigUtils.Set<PointD_3D>(GetConfigKey(hpName), offset);
        }

        /// <summary>
        /// Prefix from the resource plus the name lowercased, trimmed and with spaces as
        /// underscores, so " HP One " and "hp one" both become "hp_one".
        /// </summary>
        private static string GetConfigKey(string hpName)
        {
            return global::StringResources.LookupString(1765657130) + hpName.ToLowerInvariant().Trim().Replace(' ', '_');
        }
    }

    internal static class MonoStreamHelper
    {
        /// <summary>
        /// Builds a segment with a single rule from a one-band copy of the filter pair centred on
        /// the emission wavelength, and a one-element array holding 10.
        /// </summary>
        public static SpectralSegmentBasis MakeMonoSegment(EImagingMode mode, FilterPair filterPair)
        {
            float centroid = GetCenterWavelength(filterPair);
            return new SpectralSegmentBasis(new SpectralSegmentRules(getFilterPair(filterPair, centroid, mode), 0, 0, true), new float[] { 10f });
        }

        /// <summary>
        /// Takes the second emission band when there is more than one, otherwise the first.
        /// </summary>
        private static float GetCenterWavelength(FilterPair filterPair)
        {
            return filterPair.EmissionFilter.Bands[filterPair.EmissionFilter.Bands.Count > 1 ? 1 : 0].HomeWavelength;
        }

        /// <summary>
        /// Keeps the excitation filter and fixed emission filter but swaps the bands for one narrow
        /// band at cf; auto exposure is enabled only in FL_AND_BRIGHTFIELD mode.
        /// </summary>
        private static FilterPair getFilterPair(FilterPair filterPair, float cf, EImagingMode mode)
        {
            Band band = new Band(cf, new WavelengthGroup(TunableFilterBandwidth.Narrow, new float[] { cf }), (mode == EImagingMode.FL_AND_BRIGHTFIELD) ? AutoExposeType.Enabled : AutoExposeType.Disabled, global::StringResources.LookupString(1765657144), false);
            EmissionFilter emission = new EmissionFilter(filterPair.EmissionFilter.FixedFilter, new Band[] { band });
            return new FilterPair(filterPair.ExcitationFilter, emission, false);
        }
    }
}
