using System.Drawing;
using System.Runtime.InteropServices;
using FenteRia;

namespace Cyvirel.ImageMath {
	/// <summary>
	/// An image size as passed by value to ImageMathNative: struct { int Width; int Height; }.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SizePI : IValueEqualityComparable<SizePI> {
		public int Width;
		public int Height;

		public SizePI(int width, int height) {
			Width = width;
			Height = height;
		}

		public bool ValueEquals(SizePI other) {
			return Width == other.Width && Height == other.Height;
		}

		public static bool operator ==(SizePI a, SizePI b) { return a.ValueEquals(b); }
		public static bool operator !=(SizePI a, SizePI b) { return !a.ValueEquals(b); }
		public override bool Equals(object obj) { return obj is SizePI && ValueEquals((SizePI)obj); }
		public override int GetHashCode() { return Width * 397 ^ Height; }
		public override string ToString() { return string.Format("{{Width={0}, Height={1}}}", Width, Height); }

		public static implicit operator Size(SizePI a) { return new Size(a.Width, a.Height); }
	}

	/// <summary>
	/// A pixel position as passed by value to ImageMathNative: struct { int X; int Y; }.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct PointPI : IValueEqualityComparable<PointPI> {
		public int X;
		public int Y;

		public PointPI(int x, int y) {
			X = x;
			Y = y;
		}

		public bool ValueEquals(PointPI other) {
			return X == other.X && Y == other.Y;
		}

		public static bool operator ==(PointPI a, PointPI b) { return a.ValueEquals(b); }
		public static bool operator !=(PointPI a, PointPI b) { return !a.ValueEquals(b); }
		public override bool Equals(object obj) { return obj is PointPI && ValueEquals((PointPI)obj); }
		public override int GetHashCode() { return X * 397 ^ Y; }
		public override string ToString() { return string.Format("{{X={0}, Y={1}}}", X, Y); }

		public static implicit operator Point(PointPI a) { return new Point(a.X, a.Y); }
	}

	/// <summary>
	/// A sub-pixel position as passed by value to ImageMathNative: struct { float X; float Y; }.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct FPointPI : IValueEqualityComparable<FPointPI> {
		public float X;
		public float Y;

		public FPointPI(float x, float y) {
			X = x;
			Y = y;
		}

		public bool ValueEquals(FPointPI other) {
			return X == other.X && Y == other.Y;
		}

		public static bool operator ==(FPointPI a, FPointPI b) { return a.ValueEquals(b); }
		public static bool operator !=(FPointPI a, FPointPI b) { return !a.ValueEquals(b); }
		public override bool Equals(object obj) { return obj is FPointPI && ValueEquals((FPointPI)obj); }
		public override int GetHashCode() { return X.GetHashCode() * 397 ^ Y.GetHashCode(); }
		public override string ToString() { return string.Format("{{X={0}, Y={1}}}", X, Y); }

		public static implicit operator PointF(FPointPI a) { return new PointF(a.X, a.Y); }
	}

	/// <summary>
	/// A region as passed by value to ImageMathNative: struct { int X; int Y; int Width; int Height; }.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RectanglePI : IValueEqualityComparable<RectanglePI> {
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public RectanglePI(int x, int y, int width, int height) {
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public bool ValueEquals(RectanglePI other) {
			return X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
		}

		public static bool operator ==(RectanglePI a, RectanglePI b) { return a.ValueEquals(b); }
		public static bool operator !=(RectanglePI a, RectanglePI b) { return !a.ValueEquals(b); }
		public override bool Equals(object obj) { return obj is RectanglePI && ValueEquals((RectanglePI)obj); }
		public override int GetHashCode() { return ((X * 397 ^ Y) * 397 ^ Width) * 397 ^ Height; }
		public override string ToString() { return string.Format("{{X={0}, Y={1}, Width={2}, Height={3}}}", X, Y, Width, Height); }

		public static implicit operator Rectangle(RectanglePI a) { return new Rectangle(a.X, a.Y, a.Width, a.Height); }
	}
}
