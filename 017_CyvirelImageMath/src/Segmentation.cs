using System;
using System.Collections.Generic;
using System.Drawing;

namespace Cyvirel.ImageMath {
	/// <summary>
	/// Thresholding to masks (255 where a pixel is above the threshold, 0 elsewhere), connected-
	/// component labelling and perimeter tracing.
	/// </summary>
	public static class Segmentation {
		const byte MaskOn = 255;

		#region Threshold
		static void ThresholdCore<T>(ref byte[,] mask, T[,] im, T threshold) where T : IComparable<T> {
			InteropUtils.ValidateNotNull(im, "im", "Threshold");
			int h = im.GetLength(0), w = im.GetLength(1);
			// The mask may be the image itself (byte images thresholded in place).
			var result = mask == null || mask.GetLength(0) != h || mask.GetLength(1) != w ? new byte[h, w] : mask;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					result[y, x] = im[y, x].CompareTo(threshold) > 0 ? MaskOn : (byte)0;
			mask = result;
		}

		public static void Threshold(ref byte[,] mask, byte[,] im, byte threshold) { ThresholdCore(ref mask, im, threshold); }
		public static void Threshold(ref byte[,] mask, sbyte[,] im, sbyte threshold) { ThresholdCore(ref mask, im, threshold); }
		public static void Threshold(ref byte[,] mask, ushort[,] im, ushort threshold) { ThresholdCore(ref mask, im, threshold); }
		public static void Threshold(ref byte[,] mask, short[,] im, short threshold) { ThresholdCore(ref mask, im, threshold); }
		public static void Threshold(ref byte[,] mask, uint[,] im, uint threshold) { ThresholdCore(ref mask, im, threshold); }
		public static void Threshold(ref byte[,] mask, int[,] im, int threshold) { ThresholdCore(ref mask, im, threshold); }
		public static void Threshold(ref byte[,] mask, float[,] im, float threshold) { ThresholdCore(ref mask, im, threshold); }
		public static void Threshold(ref byte[,] mask, double[,] im, double threshold) { ThresholdCore(ref mask, im, threshold); }

		/// <summary>
		/// Cube form: a pixel is set when any layer is above its threshold. thresholds holds one value
		/// per layer; a shorter array repeats its last value for the remaining layers.
		/// </summary>
		public static void Threshold<T>(ref byte[,] mask, T[,,] cube, T[] thresholds) where T : IComparable<T> {
			InteropUtils.ValidateNotNull(cube, "cube", "Threshold");
			InteropUtils.ValidateNotEmpty(thresholds, "thresholds", "Threshold");
			int h = cube.GetLength(0), w = cube.GetLength(1), layers = cube.GetLength(2);
			var result = mask == null || mask.GetLength(0) != h || mask.GetLength(1) != w ? new byte[h, w] : mask;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++) {
					byte v = 0;
					for (int l = 0; l < layers; l++)
						if (cube[y, x, l].CompareTo(thresholds[Math.Min(l, thresholds.Length - 1)]) > 0) { v = MaskOn; break; }
					result[y, x] = v;
				}
			mask = result;
		}

		/// <summary>
		/// Flat form over imSize pixels in row order; mask may be the same array as im.
		/// </summary>
		public static void Threshold(ref byte[] mask, byte[] im, Size imSize, byte threshold) {
			ThresholdFlat(ref mask, im, imSize, threshold, "Threshold");
		}

		/// <summary>
		/// Flat form over float data held as raw bytes, 4 per pixel (as the flat
		/// Transform.DistanceTransform writes it): mask gets imSize pixels, set where the float is
		/// above threshold.
		/// </summary>
		public static void ThresholdFloat(ref byte[] mask, byte[] im, Size imSize, float threshold) {
			int n = imSize.Width * imSize.Height;
			InteropUtils.ValidateVectorLength(im, n * sizeof(float), "im", "ThresholdFloat");
			if (mask == null || mask.Length != n) mask = new byte[n];
			for (int i = 0; i < n; i++)
				mask[i] = BitConverter.ToSingle(im, i * sizeof(float)) > threshold ? MaskOn : (byte)0;
		}

		static void ThresholdFlat(ref byte[] mask, byte[] im, Size imSize, float threshold, string func) {
			int n = imSize.Width * imSize.Height;
			InteropUtils.ValidateVectorLength(im, n, "im", func);
			if (mask == null || mask.Length != n) mask = new byte[n];
			for (int i = 0; i < n; i++)
				mask[i] = im[i] > threshold ? MaskOn : (byte)0;
		}
		#endregion Threshold

		#region Labelling
		static readonly int[] Dy8 = { -1, -1, -1, 0, 0, 1, 1, 1 }, Dx8 = { -1, 0, 1, -1, 1, -1, 0, 1 };
		static readonly int[] Dy4 = { -1, 0, 0, 1 }, Dx4 = { 0, -1, 1, 0 };

		/// <summary>
		/// Labels 1..n, in raster order of each component's first pixel, the connected regions of
		/// pixels for which include is true; joins needs two neighbours to belong together. Other
		/// pixels get 0.
		/// </summary>
		static int[,] Label<T>(T[,] im, Func<T, bool> include, Func<T, T, bool> joins, bool eightConnected, out int count) {
			int h = im.GetLength(0), w = im.GetLength(1);
			var labels = new int[h, w];
			int[] dy = eightConnected ? Dy8 : Dy4, dx = eightConnected ? Dx8 : Dx4;
			var stack = new Stack<int>();
			count = 0;
			for (int y0 = 0; y0 < h; y0++)
				for (int x0 = 0; x0 < w; x0++) {
					if (labels[y0, x0] != 0 || !include(im[y0, x0])) continue;
					int label = ++count;
					labels[y0, x0] = label;
					stack.Push(y0 * w + x0);
					while (stack.Count > 0) {
						int p = stack.Pop(), y = p / w, x = p % w;
						for (int k = 0; k < dy.Length; k++) {
							int ny = y + dy[k], nx = x + dx[k];
							if (ny < 0 || ny >= h || nx < 0 || nx >= w || labels[ny, nx] != 0) continue;
							if (!include(im[ny, nx]) || !joins(im[y, x], im[ny, nx])) continue;
							labels[ny, nx] = label;
							stack.Push(ny * w + nx);
						}
					}
				}
			return labels;
		}

		static void Store(ref ushort[,] outIm, int[,] labels, int count) {
			if (count > ushort.MaxValue) throw new InvalidOperationException("More than 65535 labels do not fit a 16-bit label image.");
			int h = labels.GetLength(0), w = labels.GetLength(1);
			if (outIm == null || outIm.GetLength(0) != h || outIm.GetLength(1) != w) outIm = new ushort[h, w];
			for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) outIm[y, x] = (ushort)labels[y, x];
		}

		static void Store(ref uint[,] outIm, int[,] labels, int count) {
			int h = labels.GetLength(0), w = labels.GetLength(1);
			if (outIm == null || outIm.GetLength(0) != h || outIm.GetLength(1) != w) outIm = new uint[h, w];
			for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) outIm[y, x] = (uint)labels[y, x];
		}

		static void Store(ref int[,] outIm, int[,] labels, int count) {
			outIm = labels;
		}

		static int[,] LabelEqual<T>(T[,] im, bool eightConnected, out int count) where T : IEquatable<T> {
			InteropUtils.ValidateNotNull(im, "im", "LabelImage");
			return Label(im, v => true, (a, b) => a.Equals(b), eightConnected, out count);
		}

		static int[,] LabelForeground<T>(T[,] im, T background, bool eightConnected, out int count) where T : IEquatable<T> {
			InteropUtils.ValidateNotNull(im, "im", "LabelImageWithBackground");
			return Label(im, v => !v.Equals(background), (a, b) => true, eightConnected, out count);
		}

		/// <summary>
		/// Every pixel is labelled: each connected region of equal value gets its own label, 1..n.
		/// Returns n.
		/// </summary>
		public static int LabelImage(ref ushort[,] labels, byte[,] im, bool eightConnected = true) { int n; Store(ref labels, LabelEqual(im, eightConnected, out n), n); return n; }
		public static int LabelImage(ref uint[,] labels, byte[,] im, bool eightConnected = true) { int n; Store(ref labels, LabelEqual(im, eightConnected, out n), n); return n; }
		public static int LabelImage(ref int[,] labels, byte[,] im, bool eightConnected = true) { int n; Store(ref labels, LabelEqual(im, eightConnected, out n), n); return n; }

		/// <summary>
		/// Pixels equal to background get 0; each connected region of the other pixels (whatever their
		/// values) gets its own label, 1..n. Returns n.
		/// </summary>
		public static int LabelImageWithBackground(ref ushort[,] labels, byte[,] im, byte background = 0, bool eightConnected = true) { int n; Store(ref labels, LabelForeground(im, background, eightConnected, out n), n); return n; }
		public static int LabelImageWithBackground(ref uint[,] labels, byte[,] im, byte background = 0, bool eightConnected = true) { int n; Store(ref labels, LabelForeground(im, background, eightConnected, out n), n); return n; }
		public static int LabelImageWithBackground(ref int[,] labels, byte[,] im, byte background = 0, bool eightConnected = true) { int n; Store(ref labels, LabelForeground(im, background, eightConnected, out n), n); return n; }
		public static int LabelImageWithBackground(ref ushort[,] labels, ushort[,] im, ushort background = 0, bool eightConnected = true) { int n; Store(ref labels, LabelForeground(im, background, eightConnected, out n), n); return n; }
		public static int LabelImageWithBackground(ref uint[,] labels, uint[,] im, uint background = 0, bool eightConnected = true) { int n; Store(ref labels, LabelForeground(im, background, eightConnected, out n), n); return n; }
		#endregion Labelling

		#region Perimeter
		/// <summary>
		/// Traces one path along the set pixels of perimeterMask, starting at the first set pixel in
		/// raster order and stepping to unvisited 8-neighbours (edge neighbours first). The path is
		/// closed by repeating the start point when the walk ends next to it. region, when given, must
		/// be the size of perimeterMask; a step is preferred along pixels that are set in it.
		/// </summary>
		public static void ClosedPerimeterPath(ref List<Point> path, byte[,] perimeterMask, byte[,] region) {
			InteropUtils.ValidateNotNull(perimeterMask, "perimeterMask", "ClosedPerimeterPath");
			if (region != null) InteropUtils.ValidateSizeMatches(perimeterMask, region, "perimeterMask", "region", "ClosedPerimeterPath");
			if (path == null) path = new List<Point>(); else path.Clear();
			int h = perimeterMask.GetLength(0), w = perimeterMask.GetLength(1);
			Point start = Point.Empty;
			bool found = false;
			for (int y = 0; y < h && !found; y++)
				for (int x = 0; x < w && !found; x++)
					if (perimeterMask[y, x] != 0) { start = new Point(x, y); found = true; }
			if (!found) return;
			var visited = new bool[h, w];
			int[] order = { 1, 3, 4, 6, 0, 2, 5, 7 };
			Point cur = start;
			visited[cur.Y, cur.X] = true;
			path.Add(cur);
			while (true) {
				int best = -1;
				foreach (int k in order) {
					int ny = cur.Y + Dy8[k], nx = cur.X + Dx8[k];
					if (ny < 0 || ny >= h || nx < 0 || nx >= w || visited[ny, nx] || perimeterMask[ny, nx] == 0) continue;
					if (best < 0) best = k;
					if (region == null || region[ny, nx] != 0) { best = k; break; }
				}
				if (best < 0) break;
				cur = new Point(cur.X + Dx8[best], cur.Y + Dy8[best]);
				visited[cur.Y, cur.X] = true;
				path.Add(cur);
			}
			if (path.Count > 2 && Math.Abs(cur.X - start.X) <= 1 && Math.Abs(cur.Y - start.Y) <= 1)
				path.Add(start);
		}
		#endregion Perimeter
	}
}
