using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Cyvirel.ImageMath {
	/// <summary>
	/// Region copy, borders and resampling of [row, column] images and [row, column, layer] cubes.
	/// Pixels that a region takes from outside the source are filled by the BORDER rule: Zero gives 0,
	/// Nearest repeats the edge pixel, Mirror reflects about the edge, MaskTrue gives 255 (a set mask
	/// pixel).
	/// </summary>
	public static class Extent {

		#region Border rule
		/// <summary>
		/// Source index for index i of an axis of length n, or -1 when the border rule fills it.
		/// </summary>
		static int SourceIndex(int i, int n, BORDER border) {
			if (i >= 0 && i < n) return i;
			if (n <= 0) return -1;
			switch (border) {
				case BORDER.Nearest:
					return i < 0 ? 0 : n - 1;
				case BORDER.Mirror:
					if (n == 1) return 0;
					int period = 2 * n;
					int m = ((i % period) + period) % period;
					return m < n ? m : period - 1 - m;
				default:
					return -1;
			}
		}

		static T FillValue<T>(BORDER border) {
			return border == BORDER.MaskTrue ? PixelConvert<T>.FromDouble(255) : default(T);
		}
		#endregion Border rule

		#region ExtractRegion
		/// <summary>
		/// Copies region of inIm into outIm (region.Height rows by region.Width columns). outIm may be
		/// the same array as inIm. The region is also returned.
		/// </summary>
		public static T[,] ExtractRegion<T>(ref T[,] outIm, T[,] inIm, Rectangle region, BORDER border = BORDER.Zero) {
			InteropUtils.ValidateNotNull(inIm, "inIm", "ExtractRegion");
			if (region.Width < 0 || region.Height < 0) throw new ArgumentOutOfRangeException("region");
			int h = inIm.GetLength(0), w = inIm.GetLength(1);
			var result = ReferenceEquals(outIm, inIm) || outIm == null || outIm.GetLength(0) != region.Height || outIm.GetLength(1) != region.Width
				? new T[region.Height, region.Width] : outIm;
			T fill = FillValue<T>(border);
			for (int y = 0; y < region.Height; y++) {
				int sy = SourceIndex(region.Y + y, h, border);
				for (int x = 0; x < region.Width; x++) {
					int sx = SourceIndex(region.X + x, w, border);
					result[y, x] = sy < 0 || sx < 0 ? fill : inIm[sy, sx];
				}
			}
			return outIm = result;
		}

		/// <summary>
		/// Cube form: every layer is cut to region.
		/// </summary>
		public static void ExtractRegion<T>(ref T[,,] outIm, T[,,] inIm, Rectangle region, BORDER border = BORDER.Zero) {
			InteropUtils.ValidateNotNull(inIm, "inIm", "ExtractRegion");
			if (region.Width < 0 || region.Height < 0) throw new ArgumentOutOfRangeException("region");
			int h = inIm.GetLength(0), w = inIm.GetLength(1), layers = inIm.GetLength(2);
			var result = ReferenceEquals(outIm, inIm) || outIm == null || outIm.GetLength(0) != region.Height || outIm.GetLength(1) != region.Width || outIm.GetLength(2) != layers
				? new T[region.Height, region.Width, layers] : outIm;
			T fill = FillValue<T>(border);
			for (int y = 0; y < region.Height; y++) {
				int sy = SourceIndex(region.Y + y, h, border);
				for (int x = 0; x < region.Width; x++) {
					int sx = SourceIndex(region.X + x, w, border);
					for (int l = 0; l < layers; l++)
						result[y, x, l] = sy < 0 || sx < 0 ? fill : inIm[sy, sx, l];
				}
			}
			outIm = result;
		}

		/// <summary>
		/// Raw form: inIm holds imSize.Height rows of imSize.Width pixels of bytesPerPixel bytes each.
		/// outIm receives the region's rows packed (region.Width * bytesPerPixel bytes per row); an
		/// existing buffer at least that long is reused.
		/// </summary>
		public static void ExtractRegion(ref byte[] outIm, byte[] inIm, Size imSize, int bytesPerPixel, Rectangle region, BORDER border = BORDER.Zero) {
			InteropUtils.ValidateNotNull(inIm, "inIm", "ExtractRegion");
			InteropUtils.ValidatePositive(bytesPerPixel, "bytesPerPixel", "ExtractRegion");
			if (region.Width < 0 || region.Height < 0) throw new ArgumentOutOfRangeException("region");
			if (inIm.Length < (long)imSize.Width * imSize.Height * bytesPerPixel) throw new ArgumentException("inIm is smaller than imSize in ExtractRegion");
			int needed = region.Width * region.Height * bytesPerPixel;
			var result = ReferenceEquals(outIm, inIm) || outIm == null || outIm.Length < needed ? new byte[needed] : outIm;
			int inRow = imSize.Width * bytesPerPixel, outRow = region.Width * bytesPerPixel;
			byte fill = border == BORDER.MaskTrue ? (byte)255 : (byte)0;
			for (int y = 0; y < region.Height; y++) {
				int sy = SourceIndex(region.Y + y, imSize.Height, border);
				for (int x = 0; x < region.Width; x++) {
					int sx = SourceIndex(region.X + x, imSize.Width, border);
					int o = y * outRow + x * bytesPerPixel;
					if (sy < 0 || sx < 0) {
						for (int b = 0; b < bytesPerPixel; b++) result[o + b] = fill;
					} else {
						Buffer.BlockCopy(inIm, sy * inRow + sx * bytesPerPixel, result, o, bytesPerPixel);
					}
				}
			}
			outIm = result;
		}
		#endregion ExtractRegion

		#region AddBorder
		/// <summary>
		/// outIm is inIm with border.Width columns added left and right and border.Height rows added
		/// top and bottom, filled by the border rule.
		/// </summary>
		public static void AddBorder<T>(ref T[,] outIm, T[,] inIm, Size border, BORDER borderType = BORDER.Zero) {
			InteropUtils.ValidateNotNull(inIm, "inIm", "AddBorder");
			if (border.Width < 0 || border.Height < 0) throw new ArgumentOutOfRangeException("border");
			var region = new Rectangle(-border.Width, -border.Height,
				inIm.GetLength(1) + 2 * border.Width, inIm.GetLength(0) + 2 * border.Height);
			ExtractRegion(ref outIm, inIm, region, borderType);
		}
		#endregion AddBorder

		#region ReSample
		static bool IsUp(RESAMPLETYPES type) {
			return type == RESAMPLETYPES.UpSample || type == RESAMPLETYPES.UpSampleSparse || type == RESAMPLETYPES.UpPyramid;
		}

		/// <summary>
		/// Resamples by an integer factor. Down types shrink each axis by factor (partial blocks at the
		/// right and bottom are dropped): DownSample takes the top-left pixel of each block, DownBin and
		/// DownPyramid its mean, DownBinUnnormalized its (saturated) sum, DownBinVertical and
		/// DownBinHorizontal the mean along one axis only. Up types grow each axis by factor: UpSample
		/// repeats pixels, UpSampleSparse puts each pixel at the block's top-left with zeros elsewhere,
		/// UpPyramid interpolates bilinearly.
		/// </summary>
		public static void ReSample<T>(ref T[,] outIm, T[,] inIm, int factor, RESAMPLETYPES type = RESAMPLETYPES.DownSample) {
			InteropUtils.ValidateNotNull(inIm, "inIm", "ReSample");
			InteropUtils.ValidatePositive(factor, "factor", "ReSample");
			int h = inIm.GetLength(0), w = inIm.GetLength(1);
			var toD = PixelConvert<T>.ToDouble;
			var fromD = PixelConvert<T>.FromDouble;
			T[,] result;
			if (IsUp(type)) {
				result = new T[h * factor, w * factor];
				for (int y = 0; y < h * factor; y++)
					for (int x = 0; x < w * factor; x++) {
						if (type == RESAMPLETYPES.UpSample)
							result[y, x] = inIm[y / factor, x / factor];
						else if (type == RESAMPLETYPES.UpSampleSparse)
							result[y, x] = (y % factor == 0 && x % factor == 0) ? inIm[y / factor, x / factor] : default(T);
						else
							result[y, x] = fromD(Bilinear(inIm, (y + 0.5) / factor - 0.5, (x + 0.5) / factor - 0.5, toD));
					}
			} else {
				int fy = type == RESAMPLETYPES.DownBinHorizontal ? 1 : factor;
				int fx = type == RESAMPLETYPES.DownBinVertical ? 1 : factor;
				int oh = h / fy, ow = w / fx;
				result = new T[oh, ow];
				for (int y = 0; y < oh; y++)
					for (int x = 0; x < ow; x++) {
						if (type == RESAMPLETYPES.DownSample) {
							result[y, x] = inIm[y * fy, x * fx];
							continue;
						}
						double sum = 0;
						for (int by = 0; by < fy; by++)
							for (int bx = 0; bx < fx; bx++)
								sum += toD(inIm[y * fy + by, x * fx + bx]);
						result[y, x] = fromD(type == RESAMPLETYPES.DownBinUnnormalized ? sum : sum / (fy * fx));
					}
			}
			outIm = result;
		}

		/// <summary>
		/// Cube form: each layer is resampled as a plane.
		/// </summary>
		public static void ReSample<T>(ref T[,,] outIm, T[,,] inIm, int factor, RESAMPLETYPES type = RESAMPLETYPES.DownSample) {
			InteropUtils.ValidateNotNull(inIm, "inIm", "ReSample");
			int layers = inIm.GetLength(2);
			T[,,] result = null;
			for (int l = 0; l < layers; l++) {
				T[,] plane = PlaneOf(inIm, l), outPlane = null;
				ReSample(ref outPlane, plane, factor, type);
				if (result == null) result = new T[outPlane.GetLength(0), outPlane.GetLength(1), layers];
				for (int y = 0; y < outPlane.GetLength(0); y++)
					for (int x = 0; x < outPlane.GetLength(1); x++)
						result[y, x, l] = outPlane[y, x];
			}
			outIm = result ?? new T[0, 0, 0];
		}

		/// <summary>
		/// Resamples region of inIm by factor (see the integer-factor form).
		/// </summary>
		public static void ReSample<T>(ref T[,] outIm, T[,] inIm, Rectangle region, int factor, RESAMPLETYPES type = RESAMPLETYPES.DownSample) {
			T[,] cut = null;
			ExtractRegion(ref cut, inIm, region, BORDER.Zero);
			ReSample(ref outIm, cut, factor, type);
		}

		public static void ReSample<T>(ref T[,,] outIm, T[,,] inIm, Rectangle region, int factor, RESAMPLETYPES type = RESAMPLETYPES.DownSample) {
			T[,,] cut = null;
			ExtractRegion(ref cut, inIm, region, BORDER.Zero);
			ReSample(ref outIm, cut, factor, type);
		}

		/// <summary>
		/// Scales by zoom (output size = input size * zoom, rounded, at least one pixel). Whole-number
		/// zooms above one and whole-number reductions go through the integer-factor form with type;
		/// other zooms take the nearest pixel.
		/// </summary>
		public static void ReSample<T>(ref T[,] outIm, T[,] inIm, double zoom, RESAMPLETYPES type = RESAMPLETYPES.DownSample) {
			InteropUtils.ValidateNotNull(inIm, "inIm", "ReSample");
			if (!(zoom > 0) || double.IsInfinity(zoom)) throw new ArgumentOutOfRangeException("zoom");
			const double eps = 1e-9;
			if (Math.Abs(zoom - Math.Round(zoom)) < eps && zoom >= 1) {
				int f = (int)Math.Round(zoom);
				if (f == 1) { outIm = (T[,])inIm.Clone(); return; }
				ReSample(ref outIm, inIm, f, IsUp(type) ? type : RESAMPLETYPES.UpSample);
				return;
			}
			double inv = 1 / zoom;
			if (Math.Abs(inv - Math.Round(inv)) < eps) {
				ReSample(ref outIm, inIm, (int)Math.Round(inv), IsUp(type) ? RESAMPLETYPES.DownSample : type);
				return;
			}
			int h = inIm.GetLength(0), w = inIm.GetLength(1);
			int oh = Math.Max(1, (int)Math.Round(h * zoom)), ow = Math.Max(1, (int)Math.Round(w * zoom));
			var result = new T[oh, ow];
			for (int y = 0; y < oh; y++) {
				int sy = Math.Min(h - 1, (int)((y + 0.5) * h / oh));
				for (int x = 0; x < ow; x++)
					result[y, x] = inIm[sy, Math.Min(w - 1, (int)((x + 0.5) * w / ow))];
			}
			outIm = result;
		}

		/// <summary>
		/// Resizes to size by bilinear interpolation (DownSample and the Up/sparse types take the
		/// nearest pixel instead).
		/// </summary>
		public static void ReSample<T>(ref T[,] outIm, T[,] inIm, Size size, RESAMPLETYPES type = RESAMPLETYPES.DownBin) {
			InteropUtils.ValidateNotNull(inIm, "inIm", "ReSample");
			if (size.Width < 0 || size.Height < 0) throw new ArgumentOutOfRangeException("size");
			int h = inIm.GetLength(0), w = inIm.GetLength(1);
			var toD = PixelConvert<T>.ToDouble;
			var fromD = PixelConvert<T>.FromDouble;
			bool nearest = type == RESAMPLETYPES.DownSample || type == RESAMPLETYPES.UpSample || type == RESAMPLETYPES.UpSampleSparse;
			var result = new T[size.Height, size.Width];
			for (int y = 0; y < size.Height; y++)
				for (int x = 0; x < size.Width; x++) {
					double sy = (y + 0.5) * h / size.Height - 0.5, sx = (x + 0.5) * w / size.Width - 0.5;
					result[y, x] = nearest
						? inIm[Math.Min(h - 1, Math.Max(0, (int)Math.Round(sy))), Math.Min(w - 1, Math.Max(0, (int)Math.Round(sx)))]
						: fromD(Bilinear(inIm, sy, sx, toD));
				}
			outIm = result;
		}

		static double Bilinear<T>(T[,] im, double y, double x, Func<T, double> toD) {
			int h = im.GetLength(0), w = im.GetLength(1);
			y = Math.Max(0, Math.Min(h - 1, y));
			x = Math.Max(0, Math.Min(w - 1, x));
			int y0 = (int)Math.Floor(y), x0 = (int)Math.Floor(x);
			int y1 = Math.Min(h - 1, y0 + 1), x1 = Math.Min(w - 1, x0 + 1);
			double fy = y - y0, fx = x - x0;
			double top = toD(im[y0, x0]) * (1 - fx) + toD(im[y0, x1]) * fx;
			double bottom = toD(im[y1, x0]) * (1 - fx) + toD(im[y1, x1]) * fx;
			return top * (1 - fy) + bottom * fy;
		}

		static T[,] PlaneOf<T>(T[,,] cube, int layer) {
			int h = cube.GetLength(0), w = cube.GetLength(1);
			var plane = new T[h, w];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					plane[y, x] = cube[y, x, layer];
			return plane;
		}

		/// <summary>
		/// Raw form: inIm holds imSize pixels of samplesPerPixel interleaved byte samples. region is
		/// resampled by factor and written packed into outIm (reused when it is long enough).
		/// </summary>
		public static void ReSample(ref byte[] outIm, byte[] inIm, Size imSize, int samplesPerPixel, Rectangle region, int factor, RESAMPLETYPES type = RESAMPLETYPES.DownSample) {
			ReSampleRaw<byte>(ref outIm, inIm, imSize, samplesPerPixel, region, factor, type);
		}

		/// <summary>Raw form with 16-bit unsigned samples (native byte order).</summary>
		public static void ReSampleAsUInt16(ref byte[] outIm, byte[] inIm, Size imSize, int samplesPerPixel, Rectangle region, int factor, RESAMPLETYPES type = RESAMPLETYPES.DownSample) {
			ReSampleRaw<ushort>(ref outIm, inIm, imSize, samplesPerPixel, region, factor, type);
		}

		/// <summary>Raw form with 16-bit signed samples (native byte order).</summary>
		public static void ReSampleAsInt16(ref byte[] outIm, byte[] inIm, Size imSize, int samplesPerPixel, Rectangle region, int factor, RESAMPLETYPES type = RESAMPLETYPES.DownSample) {
			ReSampleRaw<short>(ref outIm, inIm, imSize, samplesPerPixel, region, factor, type);
		}

		/// <summary>Raw form with 32-bit unsigned samples (native byte order).</summary>
		public static void ReSampleAsUInt32(ref byte[] outIm, byte[] inIm, Size imSize, int samplesPerPixel, Rectangle region, int factor, RESAMPLETYPES type = RESAMPLETYPES.DownSample) {
			ReSampleRaw<uint>(ref outIm, inIm, imSize, samplesPerPixel, region, factor, type);
		}

		/// <summary>Raw form with 32-bit float samples (native byte order).</summary>
		public static void ReSampleAsFloat(ref byte[] outIm, byte[] inIm, Size imSize, int samplesPerPixel, Rectangle region, int factor, RESAMPLETYPES type = RESAMPLETYPES.DownSample) {
			ReSampleRaw<float>(ref outIm, inIm, imSize, samplesPerPixel, region, factor, type);
		}

		static void ReSampleRaw<T>(ref byte[] outIm, byte[] inIm, Size imSize, int spp, Rectangle region, int factor, RESAMPLETYPES type) where T : struct {
			InteropUtils.ValidateNotNull(inIm, "inIm", "ReSample");
			InteropUtils.ValidatePositive(spp, "samplesPerPixel", "ReSample");
			int bytesPerSample = Marshal.SizeOf(typeof(T));
			if (inIm.Length < (long)imSize.Width * imSize.Height * spp * bytesPerSample) throw new ArgumentException("inIm is smaller than imSize in ReSample");
			// The interleaved samples become a [row, column, sample] cube, so each sample is binned
			// on its own.
			var cube = new T[imSize.Height, imSize.Width, spp];
			Buffer.BlockCopy(inIm, 0, cube, 0, imSize.Width * imSize.Height * spp * bytesPerSample);
			T[,,] result = null;
			ReSample(ref result, cube, region, factor, type);
			int needed = result.Length * bytesPerSample;
			if (outIm == null || outIm.Length < needed) outIm = new byte[needed];
			Buffer.BlockCopy(result, 0, outIm, 0, needed);
		}
		#endregion ReSample

		#region BinWordInPlace
		/// <summary>
		/// image holds imSize 16-bit pixels. The pixels of extent are binned binning x binning (mean,
		/// rounded) and written packed from the start of the same buffer, (extent.Width / binning)
		/// columns by (extent.Height / binning) rows; partial blocks are dropped.
		/// </summary>
		public static void BinWordInPlace(IntPtr image, Size imSize, Rectangle extent, int binning) {
			BinWord(image, imSize, extent, binning, true);
		}

		/// <summary>
		/// As BinWordInPlace, but each output pixel is the block sum, saturated at 65535.
		/// </summary>
		public static void BinWordInPlaceUnnormalized(IntPtr image, Size imSize, Rectangle extent, int binning) {
			BinWord(image, imSize, extent, binning, false);
		}

		static unsafe void BinWord(IntPtr image, Size imSize, Rectangle extent, int binning, bool normalize) {
			InteropUtils.ValidateNotNull(image, "image", "BinWordInPlace");
			InteropUtils.ValidatePositive(binning, "binning", "BinWordInPlace");
			if (!new Rectangle(Point.Empty, imSize).Contains(extent)) throw new ArgumentException("extent must lie within the image in BinWordInPlace");
			ushort* p = (ushort*)image.ToPointer();
			int ow = extent.Width / binning, oh = extent.Height / binning;
			int n = binning * binning;
			// Output pixel (y, x) is written at index y * ow + x, which never passes the first pixel
			// of its own block, so every block is read before it is overwritten.
			for (int y = 0; y < oh; y++)
				for (int x = 0; x < ow; x++) {
					long sum = 0;
					for (int by = 0; by < binning; by++) {
						ushort* row = p + (long)(extent.Y + y * binning + by) * imSize.Width + extent.X + x * binning;
						for (int bx = 0; bx < binning; bx++) sum += row[bx];
					}
					long v = normalize ? (sum + n / 2) / n : sum;
					p[(long)y * ow + x] = (ushort)(v > ushort.MaxValue ? ushort.MaxValue : v);
				}
		}
		#endregion BinWordInPlace
	}
}
