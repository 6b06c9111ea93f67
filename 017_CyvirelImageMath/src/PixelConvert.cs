using System;

namespace Cyvirel.ImageMath {
	/// <summary>
	/// Pixel values to and from double for the managed region/resample code: integer types round to
	/// nearest and saturate at their range.
	/// </summary>
	internal static class PixelConvert<T> {
		public static readonly Func<T, double> ToDouble;
		public static readonly Func<double, T> FromDouble;

		static PixelConvert() {
			object to, from;
			var t = typeof(T);
			if (t == typeof(byte)) { to = (Func<byte, double>)(v => v); from = (Func<double, byte>)(d => (byte)Clamp(d, byte.MinValue, byte.MaxValue)); }
			else if (t == typeof(sbyte)) { to = (Func<sbyte, double>)(v => v); from = (Func<double, sbyte>)(d => (sbyte)Clamp(d, sbyte.MinValue, sbyte.MaxValue)); }
			else if (t == typeof(ushort)) { to = (Func<ushort, double>)(v => v); from = (Func<double, ushort>)(d => (ushort)Clamp(d, ushort.MinValue, ushort.MaxValue)); }
			else if (t == typeof(short)) { to = (Func<short, double>)(v => v); from = (Func<double, short>)(d => (short)Clamp(d, short.MinValue, short.MaxValue)); }
			else if (t == typeof(uint)) { to = (Func<uint, double>)(v => v); from = (Func<double, uint>)(d => (uint)Clamp(d, uint.MinValue, uint.MaxValue)); }
			else if (t == typeof(int)) { to = (Func<int, double>)(v => v); from = (Func<double, int>)(d => (int)Clamp(d, int.MinValue, int.MaxValue)); }
			else if (t == typeof(float)) { to = (Func<float, double>)(v => v); from = (Func<double, float>)(d => (float)d); }
			else if (t == typeof(double)) { to = (Func<double, double>)(v => v); from = (Func<double, double>)(d => d); }
			else if (t == typeof(bool)) { to = (Func<bool, double>)(v => v ? 1 : 0); from = (Func<double, bool>)(d => d >= 0.5); }
			else throw new NotSupportedException("Pixel type " + t.Name + " is not supported.");
			ToDouble = (Func<T, double>)to;
			FromDouble = (Func<double, T>)from;
		}

		static double Clamp(double d, double min, double max) {
			if (double.IsNaN(d)) return 0;
			d = Math.Round(d, MidpointRounding.AwayFromZero);
			return d < min ? min : (d > max ? max : d);
		}
	}
}
