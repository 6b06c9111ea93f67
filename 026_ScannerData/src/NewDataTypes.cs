/*
 * Carries focus-height readings, native image buffers handed along an acquisition pipeline, and
 * stateless extension helpers that work on those buffers and on mask and cube images. A reading
 * pairs a 3-D site with its validity, image size, error estimate and objective name, and two
 * readings are equal only when every one of these matches. Pipeline records hold a native pointer
 * plus size, index and dark offset; the helpers read them into managed arrays or measure
 * sharpness. The other helpers shade-correct cube planes, build blank images, erode masks, log and
 * measure contrast, and tile watermarks, sharing no state.
 */
using System;
using System.Drawing;
using Mango.Data;
using System.Collections.Generic;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Dralaren.Acquisition;
using SlideScanner.Resource_Strings;

namespace Scanner.Data
{
	public class HsoReading : IHaveXYZ<double>, IEquatable<HsoReading>
	{
		#region Properties
		/// <summary>
		/// Fixed at construction from the XY site plus z. The other fields are public and mutable,
		/// and changing any of them changes equality and the hash code, so do not mutate a reading
		/// kept in a hashed collection.
		/// </summary>
		protected readonly PointD_3D m_readingSite;

		public double X => m_readingSite.X;
		public double Y => m_readingSite.Y;
		public double Z => m_readingSite.Z;
		public bool Valid;
		public Size ImageSize;
		public double ErrorEstimateMicrons;
		public string ObjectiveName;
		#endregion

		#region Interfaces
		public HsoReading(IHaveXY<double> site, double z, double errorEstimateMicrons,
			string objectiveName, Size imageSize, bool readingIsValid)
		{
			m_readingSite = new PointD_3D(site.X, site.Y, z);
			this.Valid = readingIsValid;
			this.ErrorEstimateMicrons = errorEstimateMicrons;
			this.ObjectiveName = objectiveName;
			this.ImageSize = imageSize;
		}

		public static bool operator ==(HsoReading a, HsoReading b)
		{
			// Two nulls are equal, and a null left side never equals a non-null right side.
			// Otherwise this defers to Equals, which returns false for a null argument.
			if (ReferenceEquals(a, null))
				return ReferenceEquals(b, null);
			return a.Equals(b);
		}

		public static bool operator !=(HsoReading a, HsoReading b)
		{
			return !(a == b);
		}
		public override bool Equals(object a)
		{
			// Null or any other type yields false.
			if (a is HsoReading)
				return Equals((HsoReading)a);
			return false;
		}
		public bool Equals(HsoReading a)
		{
			if (ReferenceEquals(a, null))
				return false;
			// Uses PointD_3D's own inequality operator, so site equality is whatever that type
			// defines.
			if (a.m_readingSite != m_readingSite)
				return false;
			if (a.Valid != Valid)
				return false;
			if (   a.ImageSize != ImageSize
				|| a.ErrorEstimateMicrons != ErrorEstimateMicrons)
				return false;
			// String equality by value; two null names count as equal.
			return a.ObjectiveName == ObjectiveName;
		}
		public override int GetHashCode()
		{
			// XOR of the member hashes, so readings that are equal by Equals hash alike.
			return
				  m_readingSite.GetHashCode()
				^ Valid.GetHashCode()
				^ ImageSize.GetHashCode()
				^ ErrorEstimateMicrons.GetHashCode()
				^ ObjectiveName.GetHashCode();
		}
		#endregion
	}
	//**************************************************************
	public class ImagePipelineInfo
	{
		/// <summary>
		/// Native pixel buffer whose layout is given by ImageSize; GetSharpness reads it as 16-bit
		/// pixels.
		/// </summary>
		public IntPtr Image;
		public Size ImageSize;
		public int ImageIndex;
		public ushort DarkOffset;
		public ImagePipelineInfo(IntPtr image, Size size, int index, ushort offset)
		{
			Image = image;
			ImageSize = size;
			ImageIndex = index;
			DarkOffset = offset;
		}
	}

	public class ImagePipelineInfoBF : ImagePipelineInfo
	{
		public ushort LampSignal;
		public ColorWheelColor Color;
		/// <summary>
		/// Copies the base fields from an existing record, so both records point at the same native
		/// buffer.
		/// </summary>
		public ImagePipelineInfoBF(
			ImagePipelineInfo ip,
			ushort lamp,
			ColorWheelColor color) : base(ip.Image, ip.ImageSize, ip.ImageIndex, ip.DarkOffset)
		{
			LampSignal = lamp;
			Color = color;
		}
	}

	public static partial class ImageProcessingUtils
	{
		public static ushort[,] GetManagedImage(this ImagePipelineInfo info)
		{
			ushort[,] image = null;
			// Copies the native pixels into a managed array shaped by ImageSize.
			General.FromNative(ref image, info.Image, info.ImageSize);
			return image;
		}

		public static AutoFocusBase.SharpnessReading GetSharpness(this ImagePipelineInfo info)
		{
			double nv = Inspect.NormalizedVariance(info.Image, info.ImageSize, TypeCode.UInt16, info.DarkOffset);
			ushort[] limits = null;
			// Limits span fractions 0 to 0.998, so limits[1] is the 99.8th-percentile signal
			// stored below.
			Inspect.PopulationLimits(ref limits, info.Image, info.ImageSize, 0, 0.998f);
			AutoFocusBase.SharpnessReading sr = new AutoFocusBase.SharpnessReading
				{ NormalizedVariance = nv, Signal99p8thPercentile = limits[1] };
			return sr;
		}

		#region Shading
		/// <summary>
		/// Pulls one plane out, normalizes it with the dark offset and shading image, and writes it
		/// back into the cube's own data array. Any element type other than byte takes the ushort
		/// path, where the cast throws InvalidCastException if the data isn't ushort.
		/// </summary>
		public static void ApplyShadingCorrectionImpl(this ICube c, int layer, byte[,] shading, byte bNorm)
		{
			double offset = c.Info.OffsetForShading();
			if (c.Info.ElementType == typeof(byte))
			{
				byte[,] ofImg = null;
				General.ExtractPlane(ref ofImg, (byte[,,])c.Data, layer);
				// The double offset is truncated to byte here, so a fractional offset loses its
				// fraction.
				Combine.NormalizeWithOffset(ref ofImg, ofImg, (byte)offset, shading, bNorm);
				byte[,,] buf = (byte[,,])c.Data;
				General.InsertPlane(ref buf, ofImg, layer);
			}
			else
			{
				ushort[,] ofImg = null;
				General.ExtractPlane(ref ofImg, (ushort[,,])c.Data, layer);
				Combine.NormalizeWithOffset(ref ofImg, ofImg, (ushort)offset, shading, bNorm);
				ushort[,,] buf = (ushort[,,])c.Data;
				General.InsertPlane(ref buf, ofImg, layer);
			}
		}

		public static double OffsetForShading<T>(this T imageInfo)
			where T : IImageInfo
		{
			// Negates the dark-mean-subtract offset and clamps at zero: an offset of -100 gives
			// 100, while +20 gives 0.
			return Math.Max(0, -imageInfo.ConversionToUnits(EPixelUnitType.pu_DarkMeanSubtract).Offset);
		}
		#endregion

		#region New Imaging means
		public static byte[,,] MakeBlankRGB(this Size imageSize, byte white)
		{
			// Laid out as [height, width, channel], with every channel set to the same value.
			byte[,,] image = new byte[imageSize.Height, imageSize.Width, 3];
			byte[] buf = new byte[3];
			General.SetAll(ref buf, white);
			General.SetAll(ref image, buf);
			return image;
		}
		public static byte[,] MakeBlankMono(this Size imageSize, byte signal)
		{
			byte[,] img = new byte[imageSize.Height, imageSize.Width];
			General.SetAll(ref img, signal);
			return img;
		}
		public static ushort[,] MakeBlankMonoWord(this Size imageSize, ushort signal)
		{
			ushort[,] img = new ushort[imageSize.Height, imageSize.Width];
			General.SetAll(ref img, signal);
			return img;
		}
		#endregion

		#region Coverslip Interior Bounding Box
		public static MonoImageWithExtent<byte> CreateCoverslipInteriorMask(
			this MonoImageWithExtent<byte> coverslipMask)
		{
			return coverslipMask
				.ErodeByDistanceTransform(ConfigHelperBase.EntireCoverSlipTrimByMm);
		}
		
		public static MonoImageWithExtent<byte>
		ErodeByDistanceTransform
		(this MonoImageWithExtent<byte> mask, double trimByMm)
		{
			// Uses only the X pixel size: at 2 µm per pixel this is 500 px/mm, so a 0.1 mm trim is
			// 50 pixels.
			double pixelsPerMmX = 1000 / mask.PixelSizeMicrons.Width;
			double
			trimByPixels = trimByMm * pixelsPerMmX;
			// Trims under one pixel return the input mask object itself rather than a copy.
			if (trimByPixels < 1.0)
				return mask;
			byte[,] byImg = null;
			Cyvirel.ImageMath.Segmentation.Threshold(ref byImg, mask.Image, 0);
			float[,] distance = null;
			// Manhattan distance makes the erosion diamond-shaped rather than round.
			Transform.DistanceTransform(ref distance, byImg,
				255, NORMTYPES.MANHATTAN);
			// Keeps pixels farther from the mask edge than the trim; the result reuses the
			// original extent.
			Segmentation.Threshold(ref byImg, distance, (float)trimByPixels);
			return new MonoImageWithExtent<byte>()
		{ Image = byImg, Extent = mask.Extent };
		}
		#endregion

		#region Debugging
		public static void LogLocationAndBrightness(
			this List<StripImagePipelineInfoBF> infos,
			ColorWheelColor color,
			int row)
		{
			// Skips building the joined strings entirely unless debug logging is on.
			if (Log.IsDebug)
			{
				Log.TraceDebug(Messages.Row___2___brightness___0,
					color,
					row,
					string.Join(", ",
					infos.Select(a => a.SampleExtent.Location.X.ToString(Messages.PadValue__7___3218)
					.PadLeft(7))));

				Log.TraceDebug(Messages.Row___2___mean___0,
					color,
					row,
					string.Join(", ",
					infos.Select(a => ((int)a.LampSignal).ToString().PadLeft(7))));
			}
		}

		public static List<double> GetContrastByPlane(this ushort[,,] image)
		{
			ushort[,] limits = null;
			// 10e-3 is 0.01, so each plane's low and high limits are its 1st and 99th percentiles.
			Inspect.PopulationLimits(ref limits, image, 10e-3f, 1f - 10e-3f);
			return Enumerable.Range(0, image.Layers())
				.Select(a => limits[a, 1] / Math.Max(1.0, limits[a, 0]))
				.ToList();
		}

		public static List<double> GetContrastByPlane(this byte[,,] image)
		{
			byte[,] limits = null;
			Inspect.PopulationLimits(ref limits, image, 10e-3f, 1f - 10e-3f);
			return Enumerable.Range(0, image.Layers())
				.Select(a => limits[a, 1] / Math.Max(1.0, limits[a, 0]))
				.ToList();
		}
		#endregion

		#region Watermarks
		public static byte[,] ApplyWatermark(
			this float[,] im, byte[,] pattern, Range<byte> watermarkRange)
		{
			// Restricts pattern values to the watermark range before tiling.
			Transform.Clip(ref pattern, pattern, watermarkRange.Min, watermarkRange.Max);

			Size patSize = pattern.Size();
			Size imSize = im.Size();
			//	Raster application of the pattern
			byte[,] result = new byte[imSize.Height, imSize.Width];
			float[,] extract = null;
			// Tiles the pattern from the top-left corner and crops edge tiles. With a
			// 100-pixel-wide image and a 64-pixel pattern, the tiles start at x=0 (64 wide) and
			// x=64 (36 wide).
			for (int y = 0; y < imSize.Height; y += patSize.Height)
			{
				int cHeight = Math.Min(patSize.Height, imSize.Height - y);
				for (int x = 0; x < imSize.Width; x += patSize.Width)
				{
					int cWidth = Math.Min(patSize.Width, imSize.Width - x);
					var chipSize = new Size(cWidth, cHeight);
					var chipInImage = new Rectangle(new Point(x, y), chipSize);
					// Extract chip from given image
					Extent.ExtractRegion(ref extract, im, chipInImage);
					byte[,] scratch = null;
					Extent.ExtractRegion(ref scratch, pattern,
						new Rectangle(Point.Empty, chipSize));
					float[,] scratchFl = null;
					General.ToFloat(ref scratchFl, scratch);
					// Multiplies the pattern chip by the image chip, with 0 and 255 as the bounds,
					// before converting back to bytes.
					Combine.Multiply(ref scratchFl, scratchFl, extract, 0f, 255f);
					General.ToByte(ref scratch, scratchFl);
					//  Insert scratch into result at given chip
					Insert.Region(
						ref result,
						scratch,
						chipInImage.Location);
				}
			}
			return result;
		}
		#endregion
	}
}
