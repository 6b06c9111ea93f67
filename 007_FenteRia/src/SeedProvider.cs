/*
 * Derives a 64-bit seed from this assembly's identity and keeps it scrambled inside one shared
 * SeedCipher. ComputeSeed hashes the public key token, the UTF-16 bytes of the simple name and
 * eight bytes interleaved from a metadata token and the TypeHash chain, then stores the result
 * through Encrypt. ComputeSeed, Decrypt and Encrypt each check the calling assembly and a stack
 * frame first. NoInlining keeps each such method in its own frame, which GetCallingAssembly and
 * the fixed frame index in CheckCallingFrame depend on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

internal static class SeedProvider
{
	private static SeedProvider.SeedCipher cipher = new SeedProvider.SeedCipher();

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static long ComputeSeed()
	{
		// Another calling assembly or a failed frame check gets 0 instead of the seed.
		if (Assembly.GetCallingAssembly() != typeof(SeedProvider).Assembly || !SeedProvider.IsTrustedCaller())
		{
			return 0L;
		}
		SeedProvider.SeedCipher obj = SeedProvider.cipher;
		Monitor.Enter(obj);
		long result;
		try
		{
			long num3 = SeedProvider.cipher.Decrypt();
			// A zero from Decrypt triggers computing and storing the seed; any other value is
			// returned as it is.
			if (num3 == 0L)
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				List<byte> list = new List<byte>();
				AssemblyName name;
				try
				{
					name = assembly.GetName();
				}
				catch
				{
					name = new AssemblyName(assembly.FullName);
				}
				byte[] array = name.GetPublicKeyToken();
				// An empty token counts as missing, so an assembly without one adds no token
				// bytes.
				if (array != null && array.Length == 0)
				{
					array = null;
				}
				if (array != null)
				{
					list.AddRange(array);
				}
				list.AddRange(Encoding.Unicode.GetBytes(name.Name));
				int metadataToken = SeedProvider.GetTypeToken(typeof(SeedProvider));
				int num4 = SeedProvider.TypeHashA.ComputeHashA();
				// The metadata-token and ComputeHashA bytes alternate in a fixed shuffled order;
				// reordering them changes the seed.
				list.Add((byte)(metadataToken >> 8));
				list.Add((byte)num4);
				list.Add((byte)(metadataToken >> 16));
				list.Add((byte)(num4 >> 16));
				list.Add((byte)metadataToken);
				list.Add((byte)(num4 >> 8));
				list.Add((byte)(metadataToken >> 24));
				list.Add((byte)(num4 >> 24));
				int count = list.Count;
				ulong num5 = 0UL;
				// Each byte is added, then mixed by a left shift-add and a right shift-xor, and
				// its list entry is overwritten with zero.
				for (int i = 0; i != count; i++)
				{
					num5 += unchecked((ulong)list[i]);
					num5 += num5 << 20;
					num5 ^= num5 >> 12;
					list[i] = 0;
				}
				num5 += num5 << 6;
				num5 ^= num5 >> 22;
				num5 += num5 << 30;
				num3 = (long)num5;
				num3 ^= -2759543377376858636L;
				SeedProvider.cipher.Encrypt(num3);
			}
			result = num3;
		}
		finally
		{
			Monitor.Exit(obj);
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller()
	{
		return SeedProvider.CheckCallingFrame();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool CheckCallingFrame()
	{
		// Frame 0 is this method, 1 IsTrustedCaller, 2 the method doing the check and 3 that
		// method's caller, which is the frame examined.
		StackTrace stackTrace = new StackTrace();
		StackFrame frame = stackTrace.GetFrame(3);
		MethodBase methodBase = (frame != null) ? frame.GetMethod() : null;
		Type type = (methodBase != null) ? methodBase.DeclaringType : null;
		bool result;
		// A frame declared by RuntimeMethodHandle, one with no method or declaring type, or one
		// from another assembly fails; only a method of this assembly passes.
		if (type == typeof(RuntimeMethodHandle))
		{
			result = false;
		}
		else if (type == null)
		{
			result = false;
		}
		else if (type.Assembly != typeof(SeedProvider).Assembly)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}

	private static int GetTypeToken(Type t)
	{
		return t.MetadataToken;
	}

	/// <summary>
	/// The TypeHash chain runs one way: A calls C, C calls B, B calls D and E, D calls E, E calls
	/// F, so it never recurses, and each result depends only on nested-type metadata tokens and
	/// fixed constants.
	/// </summary>
	private sealed class TypeHashA
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeHashA()
		{
			return SeedProvider.HashMixer.Fold(SeedProvider.HashMixer.Blend(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashE)), SeedProvider.HashMixer.Fold(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashA)), SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashB)))), SeedProvider.TypeHashC.ComputeHashC());
		}
	}

	private sealed class TypeHashB
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeHashB()
		{
			return SeedProvider.HashMixer.Blend(SeedProvider.HashMixer.Blend(SeedProvider.TypeHashD.ComputeHashD(), SeedProvider.HashMixer.Combine(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashB)), SeedProvider.TypeHashE.ComputeHashE())), SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashC)));
		}
	}

	/// <summary>
	/// Subtraction and addition bind tighter than XOR, so Combine is a ^ (b - k), Blend is (a - k1)
	/// ^ (b + k2) and Fold is a ^ ((b - k) ^ (a - b)).
	/// </summary>
	private static class HashMixer
	{
		internal static int Combine(int a, int b)
		{
			return a ^ b - ~unchecked(-(-~~-(-~~-~-137251178)));
		}

		internal static int Blend(int a, int b)
		{
			int shifted = a - unchecked(-~~-~-~-~-680749993);
			return shifted ^ b + unchecked(-~~-(-~-~~583532009));
		}

		internal static int Fold(int a, int b)
		{
			int shifted = b - unchecked(-~~-~-~-~-~1927555543);
			return a ^ (shifted ^ a - b);
		}
	}

	private sealed class TypeHashC
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeHashC()
		{
			return SeedProvider.HashMixer.Combine(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashC)), SeedProvider.HashMixer.Fold(SeedProvider.HashMixer.Blend(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashB)), SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashA))), SeedProvider.HashMixer.Fold(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashD)) ^ ~unchecked(-(-~~-~-~-~1235416875)), SeedProvider.TypeHashB.ComputeHashB())));
		}
	}

	private sealed class TypeHashD
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeHashD()
		{
			return unchecked(SeedProvider.HashMixer.Fold(SeedProvider.HashMixer.Combine(SeedProvider.TypeHashE.ComputeHashE() ^ ~-(-~~-~-~-~-527758450), SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashF))), SeedProvider.HashMixer.Blend(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashA)) ^ SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashC)), ~-~-(-~-~~-~78834349))));
		}
	}

	private sealed class TypeHashE
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeHashE()
		{
			return SeedProvider.HashMixer.Combine(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashD)), SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashF)) ^ SeedProvider.HashMixer.Blend(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashE)), SeedProvider.HashMixer.Fold(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashC)), SeedProvider.TypeHashF.ComputeHashF())));
		}
	}

	/// <summary>
	/// Holds a 64-bit value as two scrambled 32-bit halves in low and high.
	/// </summary>
	private sealed class SeedCipher
	{
		private int low;

		private int high;

		internal SeedCipher()
		{
			this.Encrypt(0L);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal long Decrypt()
		{
			// A rejected caller gets a fixed number, not an exception or the stored halves.
			if (Assembly.GetCallingAssembly() != typeof(SeedProvider.SeedCipher).Assembly)
			{
				return 2918384L;
			}
			if (!SeedProvider.IsTrustedCaller())
			{
				return 2918384L;
			}
			int[] array = new int[]
			{
				0x11111111,
				0x22222222,
				0x33333333,
				0x44444444
			};
			int num = this.low;
			int num2 = this.high;
			int num3 = unchecked(-~-~-~~-~-~1640531527);
			int num4 = unchecked(-~~-(-~-~-~~957401314));
			// Thirty-two rounds mirror Encrypt's rounds in reverse order: the high half first,
			// then the sum steps down, then the low half.
			for (int i = 0; i != 32; i++)
			{
				num2 -= (num << 4 ^ num >> 5) + num ^ num4 + array[num4 >> 11 & 3];
				num4 -= num3;
				num -= (num2 << 4 ^ num2 >> 5) + num2 ^ num4 + array[num4 & 3];
			}
			for (int j = 0; j != 4; j++)
			{
				array[j] = 0;
			}
			// The low half goes through uint so its sign does not fill the upper word; num = -1
			// sets only the lower 32 bits.
			ulong num5 = (ulong)num2 << 32;
			num5 |= (ulong)((uint)num);
			return (long)num5;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void Encrypt(long value)
		{
			// A failed check returns without touching the stored halves.
			if (Assembly.GetCallingAssembly() == typeof(SeedProvider.SeedCipher).Assembly && SeedProvider.IsTrustedCaller())
			{
				int[] array = new int[]
				{
					0x11111111,
					0x22222222,
					0x33333333,
					0x44444444
				};
				int num = unchecked(-~-~~-(-~-~~1640531529));
				// The value splits into its low and high 32 bits; 0x0000000100000002 gives 2 and
				// 1.
				int num2 = (int)value;
				int num3 = (int)(value >> 32);
				int num4 = 0;
				for (int i = 0; i != 32; i++)
				{
					num2 += (num3 << 4 ^ num3 >> 5) + num3 ^ num4 + array[num4 & 3];
					num4 += num;
					num3 += (num2 << 4 ^ num2 >> 5) + num2 ^ num4 + array[num4 >> 11 & 3];
				}
				for (int j = 0; j != 4; j++)
				{
					array[j] = 0;
				}
				this.low = num2;
				this.high = num3;
			}
		}
	}

	private sealed class TypeHashF
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeHashF()
		{
			return SeedProvider.HashMixer.Fold(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashF)), SeedProvider.HashMixer.Combine(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashA)), SeedProvider.HashMixer.Blend(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashE)), SeedProvider.HashMixer.Fold(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashD)), SeedProvider.HashMixer.Combine(SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashB)), SeedProvider.GetTypeToken(typeof(SeedProvider.TypeHashC)))))));
		}
	}
}
