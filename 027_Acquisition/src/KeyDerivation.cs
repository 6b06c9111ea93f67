/*
 * Computes a 64-bit value from this assembly's identity and type metadata tokens and keeps it
 * enciphered, so the work happens only once. DeriveKey checks that its calling assembly and the
 * method three frames up belong to this assembly. Under a lock it then loads the held value and,
 * if that is zero, hashes the public key token, the UTF-16 simple name and eight bytes interleaved
 * from two token-derived numbers. The Salt classes combine each other's metadata tokens through
 * HashMixer along a chain that ends at Salt2, and KeyVault stores the result using a fixed key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class KeyDerivation
{
    /// <summary>
    /// Shared holder, also used as the lock for DeriveKey.
    /// </summary>
    private static KeyVault data = new KeyVault();

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long DeriveKey()
    {
        // Any caller from another assembly, or one failing the frame check, gets zero and the
        // stored value is not touched.
        if (Assembly.GetCallingAssembly() != typeof(KeyDerivation).Assembly || !IsCallerTrusted())
        {
            return 0L;
        }
        lock (data)
        {
            // Zero from Load means nothing has been stored yet, so the hash is computed and saved.
            long num = data.Load();
            if (num == 0L)
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                List<byte> list = new List<byte>();
                AssemblyName argument;
                try
                {
                    argument = executingAssembly.GetName();
                }
                catch
                {
                    argument = new AssemblyName(executingAssembly.FullName);
                }
                byte[] argument2 = argument.GetPublicKeyToken();
                if (argument2 != null && argument2.Length == 0)
                {
                    argument2 = null;
                }
                if (argument2 != null)
                {
                    list.AddRange(argument2);
                }
                // Encoding.Unicode adds two little-endian bytes per character of the simple name.
                list.AddRange(Encoding.Unicode.GetBytes(argument.Name));
                int argument3 = GetMT(typeof(KeyDerivation));
                int argument4 = Salt4.ComputeSalt4();
                // Bytes alternate between the KeyDerivation token and Salt4's value: token bits
                // 8-15, salt 0-7, token 16-23, salt 16-23, token 0-7, salt 8-15, token 24-31, salt
                // 24-31.
                list.Add((byte)(argument3 >> 8));
                list.Add((byte)argument4);
                list.Add((byte)(argument3 >> 16));
                list.Add((byte)(argument4 >> 16));
                list.Add((byte)argument3);
                list.Add((byte)(argument4 >> 8));
                list.Add((byte)(argument3 >> 24));
                list.Add((byte)(argument4 >> 24));
                int count = list.Count;
                ulong num2 = 0uL;
                int num3 = 0;
                // Each byte is added, then mixed by a shift-add of 20 and a shift-XOR of 12, and
                // its list slot is zeroed once it is used.
                while (num3 != count)
                {
                    num2 += list[num3];
                    num2 += num2 << 20;
                    num2 ^= num2 >> 12;
                    list[num3] = 0;
                    num3 = 1 + num3;
                }
                // Final shift steps, then XOR with a constant before storing.
                num2 += num2 << 6;
                num2 ^= num2 >> 22;
                num2 += num2 << 30;
                num = (long)num2;
                num ^= 3326126292516475648L;
                data.Store(num);
            }
            return num;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsCallerTrusted()
    {
        if (!IsCalledFromOwnAssembly())
        {
            return false;
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsCalledFromOwnAssembly()
    {
        StackTrace stackTrace = new StackTrace();
        // Frame 0 is this method, 1 is IsCallerTrusted, 2 is its caller (DeriveKey, Load or Store)
        // and 3 is that method's caller; NoInlining on each keeps this count stable.
        StackFrame frame = stackTrace.GetFrame(3);
        MethodBase methodBase = ((frame != null) ? frame.GetMethod() : null);
        Type type = ((methodBase != null) ? methodBase.DeclaringType : null);
        // A frame declared by RuntimeMethodHandle is rejected, as are a missing frame, a missing
        // type or a type from another assembly.
        if (type == typeof(RuntimeMethodHandle))
        {
            return false;
        }
        if (type == null)
        {
            return false;
        }
        if (type.Assembly != typeof(KeyDerivation).Assembly)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Metadata tokens are fixed within one compiled assembly, so every value built from them is
    /// constant for it.
    /// </summary>
    private static int GetMT(Type type)
    {
        return type.MetadataToken;
    }

    private sealed class Salt1
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeSalt1()
        {
            return HashMixer.MixSubtract(GetMT(typeof(Salt1)), HashMixer.MixXorAdd(HashMixer.MixAddXor(GetMT(typeof(Salt3)), GetMT(typeof(Salt4))), HashMixer.MixXorAdd(GetMT(typeof(Salt5)) ^ 80342863, Salt3.ComputeSalt3())));
        }
    }

    private sealed class Salt2
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeSalt2()
        {
            return HashMixer.MixXorAdd(GetMT(typeof(Salt2)), HashMixer.MixSubtract(GetMT(typeof(Salt4)), HashMixer.MixAddXor(GetMT(typeof(Salt6)), HashMixer.MixXorAdd(GetMT(typeof(Salt5)), HashMixer.MixSubtract(GetMT(typeof(Salt3)), GetMT(typeof(Salt1)))))));
        }
    }

    private sealed class Salt3
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeSalt3()
        {
            return HashMixer.MixAddXor(HashMixer.MixAddXor(Salt5.ComputeSalt5(), HashMixer.MixSubtract(GetMT(typeof(Salt3)), Salt6.ComputeSalt6())), GetMT(typeof(Salt1)));
        }
    }

    /// <summary>
    /// Entry of the chain: Salt4 calls Salt1, Salt1 calls Salt3, Salt3 calls Salt5 and Salt6, Salt5
    /// calls Salt6, and Salt6 calls Salt2, so no call recurses.
    /// </summary>
    private sealed class Salt4
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeSalt4()
        {
            return HashMixer.MixXorAdd(HashMixer.MixAddXor(GetMT(typeof(Salt6)), HashMixer.MixXorAdd(GetMT(typeof(Salt4)), GetMT(typeof(Salt3)))), Salt1.ComputeSalt1());
        }
    }

    private sealed class Salt5
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeSalt5()
        {
            return HashMixer.MixXorAdd(HashMixer.MixSubtract(Salt6.ComputeSalt6() ^ 527758446, GetMT(typeof(Salt2))), HashMixer.MixAddXor(GetMT(typeof(Salt4)) ^ GetMT(typeof(Salt1)), -695891016));
        }
    }

    private sealed class Salt6
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeSalt6()
        {
            return HashMixer.MixSubtract(GetMT(typeof(Salt5)), GetMT(typeof(Salt2)) ^ HashMixer.MixAddXor(GetMT(typeof(Salt6)), HashMixer.MixXorAdd(GetMT(typeof(Salt1)), Salt2.ComputeSalt2())));
        }
    }

    /// <summary>
    /// Three two-input mixes built from add, subtract and XOR with constants; with equal inputs
    /// MixXorAdd reduces to x ^ (y + 1257155018), since x - y is zero.
    /// </summary>
    private static class HashMixer
    {
        internal static int MixSubtract(int x, int y)
        {
            return x ^ (y - 415566684);
        }

        internal static int MixAddXor(int x, int y)
        {
            return (x - 1911975179) ^ (y + 1605586061);
        }

        internal static int MixXorAdd(int x, int y)
        {
            return x ^ ((y + 1257155018) ^ (x - y));
        }
    }

    /// <summary>
    /// Holds a 64-bit value as two ints enciphered by 32 rounds under a fixed four-word key; Load
    /// runs the rounds backwards from a sum of 32 times Delta, which wraps to -957401312, so it
    /// returns what Store last saved.
    /// </summary>
    private sealed class KeyVault
    {
        private const int Delta = -1640531527;

        private int low;

        private int high;

        internal KeyVault()
        {
            // Stores zero so that, when the caller checks pass, a fresh vault loads as zero and
            // DeriveKey treats it as not yet computed.
            Store(0L);
        }

        private static int[] CreateKey()
        {
            return new int[4] { 0x11111111, 0x22222222, 0x33333333, 0x44444444 };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long Load()
        {
            // A caller from another assembly, or one failing the frame check, gets a constant
            // instead of the stored value.
            if (Assembly.GetCallingAssembly() != typeof(KeyVault).Assembly)
            {
                return 2918384L;
            }
            if (!IsCallerTrusted())
            {
                return 2918384L;
            }
            int[] array = CreateKey();
            int num = low;
            int i = high;
            int sum = -957401312;
            for (int round = 0; round != 32; round++)
            {
                i -= (((num << 4) ^ (num >> 5)) + num) ^ (sum + array[(sum >> 11) & 3]);
                sum -= Delta;
                num -= (((i << 4) ^ (i >> 5)) + i) ^ (sum + array[sum & 3]);
            }
            // The working key copy is zeroed after each use.
            int num3 = 0;
            while (num3 != 4)
            {
                array[num3] = 0;
                num3 = 1 + num3;
            }
            ulong num4 = (ulong)i << 32;
            num4 |= (uint)num;
            return (long)num4;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Store(long key)
        {
            // A failed check leaves the stored words unchanged.
            if (Assembly.GetCallingAssembly() != typeof(KeyVault).Assembly)
            {
                return;
            }
            if (!IsCallerTrusted())
            {
                return;
            }
            int[] array = CreateKey();
            int num = (int)key;
            int i = (int)(key >> 32);
            int sum = 0;
            for (int round = 0; round != 32; round++)
            {
                num += (((i << 4) ^ (i >> 5)) + i) ^ (sum + array[sum & 3]);
                sum += Delta;
                i += (((num << 4) ^ (num >> 5)) + num) ^ (sum + array[(sum >> 11) & 3]);
            }
            int num4 = 0;
            while (num4 != 4)
            {
                array[num4] = 0;
                num4 = 1 + num4;
            }
            low = num;
            high = i;
        }
    }
}
