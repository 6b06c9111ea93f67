namespace Cyvirel.ImageMath.Interop {
	/// <summary>
	/// Extension forms of InteropUtils.Size/Rectangle/Layers (array shape as SizePI, RectanglePI and
	/// uint layers). They live outside Cyvirel.ImageMath, so that callers of that namespace in other
	/// assemblies keep FenteRia's ArrayUtil.Size/Rectangle/Layers(this Array).
	/// </summary>
	internal static class ArrayShape {
		public static SizePI Size<T>(this T[,] a) { return InteropUtils.Size(a); }
		public static RectanglePI Rectangle<T>(this T[,] a) { return InteropUtils.Rectangle(a); }
		public static SizePI Size<T>(this T[,,] a) { return InteropUtils.Size(a); }
		public static RectanglePI Rectangle<T>(this T[,,] a) { return InteropUtils.Rectangle(a); }
		public static uint Layers<T>(this T[,] a) { return InteropUtils.Layers(a); }
		public static uint Layers<T>(this T[,,] a) { return InteropUtils.Layers(a); }
	}
}
