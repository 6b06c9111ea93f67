/*
 * Static helpers used around native calls. They map .NET 2-D and 3-D arrays and System.Drawing
 * structs onto the interop size, point and rectangle structs. They check argument arrays for null,
 * size, layer count and length before use, and turn dictionaries and booleans into plain arrays
 * and integers. Arrays are read as images: dimension 0 is height, dimension 1 is width and
 * dimension 2 is layers. The validators throw ArgumentException or a subtype, with a message
 * naming the argument and function; where CallerMemberName is declared, the function name defaults
 * to the calling member.
 */
using System;
using Cyvirel.ImageMath.Interop;
using System.Linq;

namespace Cyvirel.ImageMath {
	/// <summary>
	/// Provides utilities for working with exposing functionality with C-style calling conventions.
	/// </summary>
	internal static class InteropUtils {

		public const string DLLName = "ImageMathNative";


		/// <summary>
		/// Width comes from dimension 1 and height from dimension 0, so a [480, 640] array gives a
		/// size of 640 x 480.
		/// </summary>
		public static SizePI Size<T>(T[,] a) {
			return new SizePI(a.GetLength(1), a.GetLength(0));
		}

		public static RectanglePI Rectangle<T>(T[,] a) {
			return new RectanglePI(0, 0, a.GetLength(1), a.GetLength(0));
		}

		/// <summary>
		/// Same mapping as the 2-D overload; the layer count in dimension 2 is not part of the
		/// size.
		/// </summary>
		public static SizePI Size<T>(T[,,] a) {
			return new SizePI(a.GetLength(1), a.GetLength(0));
		}

		public static RectanglePI Rectangle<T>(T[,,] a) {
			return new RectanglePI(0, 0, a.GetLength(1), a.GetLength(0));
		}

		public static PointPI ToPointPI(this System.Drawing.Point a) {
			return new PointPI(a.X, a.Y);
		}

		public static SizePI ToSizePI(this System.Drawing.Size a) {
			return new SizePI(a.Width, a.Height);
		}

		public static FPointPI ToFPointPI(this System.Drawing.PointF a) {
			return new FPointPI(a.X, a.Y);
		}

		public static RectanglePI ToRectPI(this System.Drawing.Rectangle a) {
			return new RectanglePI(a.X, a.Y, a.Width, a.Height);
		}

		/// <summary>
		/// Same width and height mapping as Rectangle, but returns a System.Drawing rectangle
		/// anchored at the origin.
		/// </summary>
		public static System.Drawing.Rectangle ToRectangle<T>(this T[,] a) {
			return new System.Drawing.Rectangle(0, 0, a.GetLength(1), a.GetLength(0));
		}

		/// <summary>
		/// A 2-D array always counts as one layer, even when it is null.
		/// </summary>
		public static uint Layers<T>(T[,] a) {
			return 1;
		}

		/// <summary>
		/// A null array yields 0 layers instead of throwing; a [10, 20, 3] array yields 3.
		/// </summary>
		public static uint Layers<T>(T[,,] a) {
			return (uint)(a != null ? a.GetLength(2) : 0);
		}

		/// <summary>
		/// When func is not passed, the compiler supplies the name of the calling member, so the
		/// message names where the check failed.
		/// </summary>
		public static void ValidateNotNull(this IntPtr a, string name = null, [System.Runtime.CompilerServices.CallerMemberName] string func = null) {
			if (a == IntPtr.Zero) throw new ArgumentNullException(string.Format("{0} is null in function {1}", name, func));
		}

		public static void ValidateNotNull<T>(this System.Collections.Generic.IEnumerable<T> a, string name = null, [System.Runtime.CompilerServices.CallerMemberName] string func = null) {
			if (a == null) throw new ArgumentNullException(string.Format("{0} is null in function {1}", name, func));
		}

		public static void ValidateNotNull<T>(this T[][] a, string name = null, [System.Runtime.CompilerServices.CallerMemberName] string func = null) {
			if (a == null) throw new ArgumentNullException(string.Format("{0} is null in function {1}", name, func));
		}

		public static void ValidateNotNull<T>(this T[,] a, string name = null, [System.Runtime.CompilerServices.CallerMemberName] string func = null) {
			if (a == null) throw new ArgumentNullException(string.Format("{0} is null in function {1}", name, func));
		}

		public static void ValidateNotNull<T>(this T[,,] a, string name = null, [System.Runtime.CompilerServices.CallerMemberName] string func = null) {
			if (a == null) throw new ArgumentNullException(string.Format("{0} is null in function {1}", name, func));
		}

		/// <summary>
		/// Returns the caller's array only when it is non-null and as long as b; otherwise it
		/// returns a new zeroed array, so callers must use the return value.
		/// </summary>
		public static T[] ValidateOutArray<T, R>(this T[] a, R[] b) {
			return a == null || a.Length != b.Length ? new T[b.Length] : a;
		}

		/// <summary>
		/// Same rule as the overload above, with the required length given directly.
		/// </summary>
		public static T[] ValidateOutArray<T>(this T[] a, uint v) {
			return a == null || a.Length != v ? new T[v] : a;
		}

		/// <summary>
		/// Unlike the CallerMemberName overloads, func must be passed explicitly here.
		/// </summary>
		public static void ValidateVectorLength<T>(this T[] a, int v, string name, string func) {
			a.ValidateNotNull(name, func);
			if (a.Length != v) throw new ArgumentException(string.Format("Vector in {0} has length {1}, not required length {2}.", func, a.Length, v));
		}

		public static void ValidateVectorLengthsMatch<T, R>(this T[] a, R[] b, string namea, string nameb, string func) {
			a.ValidateNotNull(namea, func);
			b.ValidateNotNull(nameb, func);
			if (a.Length != b.Length) throw new ArgumentException(string.Format("Length {1} does not match length {2} (in {0})", func, a.Length, b.Length));
		}


		/// <summary>
		/// Only b is null-checked here, and only width and height are compared.
		/// </summary>
		public static void ValidateSizeMatches<T, R>(this T[,] a, R[,] b, string namea, string nameb, [System.Runtime.CompilerServices.CallerMemberName] string func = null) {
			b.ValidateNotNull(nameb, func);
			var asize = a.Size();
			var bsize = b.Size();
			if (!asize.ValueEquals(bsize)) throw new ArgumentException(string.Format("Dimensions do not match in ({0})\n{1} x {2} vs {3} x {4}", func, asize.Width, asize.Height, bsize.Width, bsize.Height));
		}

		/// <summary>
		/// Compares width and height only; the layer count of the 3-D array is not compared.
		/// </summary>
		public static void ValidateSizesMatch<T, R>(this T[,,] a, R[,] b, string namea, string nameb, [System.Runtime.CompilerServices.CallerMemberName] string func = null) {
			a.ValidateNotNull(namea, func);
			b.ValidateNotNull(nameb, func);
			var asize = a.Size();
			var bsize = b.Size();
			if (!asize.ValueEquals(bsize)) throw new ArgumentException(string.Format("Dimensions do not match in ({0})\n{1} x {2} vs {3} x {4}", func, asize.Width, asize.Height, bsize.Width, bsize.Height));
		}

		public static void ValidateSizesMatch<T, R>(this T[,,] a, R[,,] b, string namea, string nameb, [System.Runtime.CompilerServices.CallerMemberName] string func = null) {
			a.ValidateNotNull(namea, func);
			b.ValidateNotNull(nameb, func);
			var asize = a.Size();
			var bsize = b.Size();
			if (!asize.ValueEquals(bsize)) throw new ArgumentException(string.Format("Dimensions do not match in ({0})\n{1} x {2} vs {3} x {4}", func, asize.Width, asize.Height, bsize.Width, bsize.Height));
		}

		public static void ValidateSize<T>(this T[,] a, SizePI sizes, string name, string func) {
			a.ValidateNotNull(name, func);
			var asize = a.Size();
			if (!asize.ValueEquals(sizes)) throw new ArgumentException(string.Format("{3} dimensions do not match in ({0})\n{1} x {2} vs {4} x {5}", func, asize.Width, asize.Height, name, sizes.Width, sizes.Height));
		}

		/// <summary>
		/// Checks width and height first and then the layer count, so a size mismatch is reported
		/// before a layer mismatch.
		/// </summary>
		public static void ValidateSize<T>(this T[,,] a, SizePI sizes, int layers, string name, string func) {
			a.ValidateSize(sizes, name, func);
			a.ValidateLayers(layers, name, func);
		}

		public static void ValidateSize<T>(this T[,,] a, SizePI sizes, string name, string func) {
			a.ValidateNotNull(name, func);
			var asize = a.Size();
			if (!asize.ValueEquals(sizes)) throw new ArgumentException(string.Format("{3} dimensions do not match in ({0})\n{1} x {2} vs {4} x {5}", func, asize.Width, asize.Height, name, sizes.Width, sizes.Height));
		}

		/// <summary>
		/// Layers is a uint and layers an int, so both are widened to long; a negative requirement
		/// can therefore never match.
		/// </summary>
		public static void ValidateLayers<T>(this T[,,] a, int layers, string name, string func) {
			var Layers = a.Layers();
			if (Layers != layers) throw new ArgumentException(string.Format("{2} has {1} layers which does not equal {3} layers in ({0}).", func, Layers, name, layers));
		}

		/// <summary>
		/// Any stops after the first element, so only the null check and at most one element are
		/// evaluated.
		/// </summary>
		public static void ValidateNotEmpty<T>(this System.Collections.Generic.IEnumerable<T> a, string name, string func) {
			a.ValidateNotNull(name, func);
			if (!a.Any()) throw new ArgumentException(string.Format("{0} is empty in ({1})", name, func));
		}

		/// <summary>
		/// The top-left corner must lie strictly inside the size, while the right/bottom edge may
		/// equal it. For a 100 x 50 size, region (90, 0, 10, 50) passes and (90, 0, 11, 50) fails.
		/// </summary>
		public static void ValidateRegion(this SizePI a, RectanglePI b) {
			if (b.X < 0 || b.X >= a.Width || b.Y < 0 || b.Y >= a.Height) throw new ArgumentException("Left in region is out of bounds.");
			var p = new PointPI(b.X + b.Width, b.Y + b.Height);
			if (p.X < 0 || p.X > a.Width || p.Y < 0 || p.Y > a.Height) throw new ArgumentException("Right/bottom in region is out of bounds.");
		}

		public static void ValidateNonNegative(this int a, string name, string func) {
			if (a < 0) throw new ArgumentOutOfRangeException(string.Format("{1} must not be negative, but was passed {0} in {2}", a, name, func));
		}

		/// <summary>
		/// Zero is rejected as well as negative values.
		/// </summary>
		public static void ValidatePositive(this int a, string name, string func) {
			if (a < 1) throw new ArgumentOutOfRangeException(string.Format("{1} must be positive, but was passed {0} in {2}", a, name, func));
		}

		/// <summary>
		/// Existing entries are cleared first. A duplicate key keeps its last value, and a values
		/// array shorter than keys throws IndexOutOfRangeException.
		/// </summary>
		public static void AddEntries<T, U>(this System.Collections.Generic.Dictionary<T, U> a, T[] keys, U[] values) {
			a.Clear();
			for (int i = 0; i != keys.Length; ++i) {
				a[keys[i]] = values[i];
			}
		}

		/// <summary>
		/// Keys and values come from a single enumeration, so keys[i] pairs with values[i]; passing
		/// both arrays to AddEntries rebuilds the same content.
		/// </summary>
		public static FenteRia.Pair<T[], U[]> ToArrays<T, U>(this System.Collections.Generic.Dictionary<T, U> a) {
			var keys = new T[a.Count];
			var values = new U[a.Count];
			int i = 0;
			foreach (var k in a) {
				keys[i] = k.Key;
				values[i] = k.Value;
				++i;
			}
			return new FenteRia.Pair<T[], U[]>(keys, values);
		}

		/// <summary>
		/// Booleans cross the boundary as 1 or 0, and ToBool reads any non-zero integer as true.
		/// </summary>
		public static int ToBoolPI(this bool a) {
			return a ? 1 : 0;
		}
		public static bool ToBool(this int a) {
			return a != 0;
		}

	}

}
