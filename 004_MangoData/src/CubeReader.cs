using Cyvirel.ImageMath;
using FenteRia;
using Mango.Tiff;
using System;
using Norvevik.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PelbeTor;

namespace Mango.Data
{
	/// <summary>
	/// file specific stuff should not go here
	/// </summary>
	public static class CubeReader
	{
		/// <summary>
		/// If you say human, grey-scale, you should probably get this.
		/// </summary>
		public static readonly float[] HumanGreyScaleSpectrum = { 650f };

		/// <summary>
		/// If you say human, blue-green-red, in that order, you should probably get this.
		/// </summary>
		public static readonly float[] HumanBGRSpectra = { 475f, 525f, 650f };

		/// <summary>
		/// Read the contents of a file into a cube.  Here, we allow bmpFiles that are either greyscale or have three
		/// bytes per pixel.
		/// </summary>
		/// <param name="filename"></param>
		/// <remarks>
		/// One thing I don't like here is that we cannot read some bmpFiles as single-band image data
		/// in an efficient manner.  In some ways, this suggests that we need a first pass approach to
		/// reading an image where the format can be polled and the image can
		/// be appropriately interpreted further down the pipeline.
		/// </remarks>
		/// <returns></returns>
		public static ICube Read(string filename)
		{
			Log.TraceInformation($"CubeReader.Read(\"{filename:06.06}\")");
			string extToLower = Path.GetExtension(filename).ToLowerInvariant();
			if (extToLower == ".im3")
			{
				return Cube.FromIm3(filename);
			}

			if (extToLower == FileTypes.QPSlideExtension)
			{
				// An empty extent asks ReadDralaren for the whole slide at pyramid layer 0. A
				// width granularity of 1 keeps every column.
				return ReadDralaren(filename, 0, RectangleD.Empty, Path.GetFileNameWithoutExtension(filename), 1);
			}

			if (FileTypes.TiffFileExtensions.Contains(extToLower))
			{
				using (Mango.Tiff.Tiff tiff = Mango.Tiff.Tiff.Open(filename, "r"))
				{
					if (tiff.BitsPerSample > 16)
					{
						throw new NotImplementedException("We do not yet support image format greater than 16 bits per sample.");
					}

					// Only exactly 8 bits per sample goes through System.Drawing. Depths 9 through
					// 16 are read as ushort by ReadTiff, and depths below 8 also reach ReadTiff
					// but are read as bytes.
					if (tiff.BitsPerSample == 8)
					{
						return LoadTiffUsingDotNet(filename, tiff);
					}
					return ReadTiff(filename, tiff);
				}
			}
			// Files that match no known extension are opened by System.Drawing. Pixel formats that
			// PixelFormatToBytes does not list throw an ArgumentException.
			return ReadBitmap(filename);
		}

		/// <summary>
		/// Read a rectangular region from the file
		/// </summary>
		/// <param name="filename">Name of the file to load</param>
		/// <param name="pyramidLayer">Pyramid layer to read</param>
		/// <param name="location">Location, in image coordinates for this pyramid layer.</param>
		/// <param name="regionSizePixels">Width and Height of the region to read</param>
		/// <returns></returns>
		public static Array ReadRegion(string filename, int pyramidLayer, PointD location, Size regionSizePixels)
		{
			if (Path.GetExtension(filename) != FileTypes.QPSlideExtension) { throw new ArgumentException("This method can only read dralaren files"); };
			return ReadRegionFromSlide(filename, pyramidLayer, location, regionSizePixels);
		}

		/// <summary>
		/// Read the contents of a bitmap file into a cube.  Here, we allow bmpFiles that are either greyscale or have three
		/// bytes per pixel.
		/// </summary>
		/// <param name="filename"></param>
		/// <remarks>
		/// One thing I don't like here is that we cannot read some bmpFiles as single-band image data
		/// in an efficient manner.  In some ways, this suggests that we need a first pass approach to
		/// reading an image where the format can be polled and the image can
		/// be appropriately interpreted further down the pipeline.
		/// </remarks>
		/// <returns></returns>
		private static ICube ReadBitmap(string filename)
		{
			byte[,,] imageData = null;
			DateTime fileCreationTime = File.GetCreationTimeUtc(filename);
			using (Bitmap bitmap = new Bitmap(filename))
			{
				byte[,,] temp = BitmapToByteArray(bitmap);
				// When every pixel has equal B, G and R, the three identical layers are collapsed
				// to one layer. Otherwise the BGR layers are kept.
				if (TransformToBgr(temp))
				{
					imageData = temp;
				}
				else
				{
					imageData = SubtractArtifactsInImages(temp);
				}

				// TransformToBgr scans the whole array again here and on the next line. A
				// collapsed one-layer array returns false, so it gets the greyscale spectrum and
				// monochrome format.
				float[] spectrum = TransformToBgr(imageData) ? HumanBGRSpectra : HumanGreyScaleSpectrum;
				EImageFormat format = TransformToBgr(imageData) ? EImageFormat.cft_RGB : EImageFormat.cft_Monochrome;
				return Cube.FromImageArray(imageData, filename, spectrum, typeof(byte), format, fileCreationTime);
			}
		}

		/// <summary>
		/// Load any tiff file using the .NET Bitmap object.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static ICube LoadTiffUsingDotNet(string filename, Mango.Tiff.Tiff tiff)
		{
			byte[,,] imageData = null;

			if (tiff.BitsPerSample != 8)
			{
				throw new ArgumentException("Cannot read greater than 8 bits per sample using LoadImage.");
			}
			DateTime fileCreationTime = File.GetCreationTimeUtc(filename);
			using (Bitmap bitmap = new Bitmap(filename))
			{
				byte[,,] temp = BitmapToByteArray(bitmap);
				// The sample count in the TIFF header decides greyscale versus color here. The
				// pixel contents are not inspected, so a 1-sample TIFF is reduced to plane 0 by
				// SubtractArtifactsInImages.
				if (tiff.SamplesPerPixel != 1)
				{
					imageData = temp;
				}
				else
				{
					imageData = SubtractArtifactsInImages(temp);
				}

				float[] spectrum = (tiff.SamplesPerPixel == 1) ? HumanGreyScaleSpectrum : HumanBGRSpectra;
				EImageFormat format = (tiff.SamplesPerPixel == 1) ? EImageFormat.cft_Monochrome : EImageFormat.cft_RGB;
				return Cube.FromImageArray(imageData, filename, spectrum, typeof(byte), format, fileCreationTime);
			}
		}

		/// <summary>
		/// Read contents of a tiff file into a cube.  All precisions supported by
		/// the Cyvirel.ImageMath.FromTiff can be handled using this method.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		private static ICube ReadTiff(string filename, Mango.Tiff.Tiff tiff)
		{
			Array imageArray;
			EImageFormat format;
			float[] spectrum;

			// Any depth above 8 is stored as ushort. With Read's guard, this covers 9 to 16 bits.
			bool isUInt16Tiff = tiff.BitsPerSample > 8;

			switch (tiff.SamplesPerPixel)
			{
				case 1:
					format = EImageFormat.cft_Monochrome;
					spectrum = HumanGreyScaleSpectrum;
					imageArray = DecodeSingleChannelTiffData(filename, isUInt16Tiff);
					break;
				case 3:
					format = EImageFormat.cft_RGB;
					spectrum = HumanBGRSpectra;
					imageArray = DecodeTripleChannelData(filename, isUInt16Tiff);
					break;
				default:
					throw new ArgumentOutOfRangeException("Tiff files are expected to have either 1 or 3 samples per pixel.");
			}
			DateTime fileCreationTime = File.GetCreationTimeUtc(filename);
			// The width is validated before the pixel type is chosen, and the array is passed by
			// ref so it may be replaced.
			ImageOperations.ValidateCubeWidth(ref imageArray);
			Type pv = isUInt16Tiff ? typeof(ushort) : typeof(byte);
			return Cube.FromImageArray(imageArray, filename, spectrum, pv, format, fileCreationTime);
		}

		private static Array DecodeSingleChannelTiffData(string filename, bool isU16tiff)
		{
			if (isU16tiff == true)
			{
				ushort[,] u16 = null;
				Support.Read(filename, out u16);
				ushort[,,] u16Cubed = null;
				General.InsertPlane(ref u16Cubed, u16, 0);
				return u16Cubed;
			}
			else
			{
				byte[,] bMono = null;
				Support.Read(filename, out bMono);
				byte[,,] bCubed = null;
				General.InsertPlane(ref bCubed, bMono, 0);
				return bCubed;
			}
		}
		private static Array DecodeTripleChannelData(string filename, bool isU16tiff)
		{
			if (isU16tiff == true)
			{
				ushort[,,] u16Mono = null;
				Support.ReadRgb(filename, out u16Mono);
				// Support.ReadRgb yields RGB order. Swapping makes layer 0 blue, which matches the
				// BGR order used by HumanBGRSpectra.
				General.SwapRedAndBlue(ref u16Mono, u16Mono);
				return u16Mono;
			}
			else
			{
				byte[,,] bMono = null;
				Support.ReadRgb(filename, out bMono);
				General.SwapRedAndBlue(ref bMono, bMono);
				return bMono;
			}
		}
		private static byte[,,] SubtractArtifactsInImages(byte[,,] inputArray)
		{
			// first check if inputArray is not null
			// then Need the height and width of the input array.  Size has to come before allocation.
			if (inputArray == null)
			{
				return inputArray;
			}
			// One-layer input is returned as is. Any multi-layer input is reduced to plane 0
			// alone, which for BitmapToByteArray output is the blue channel.
			if (ArrayUtil.Layers(inputArray) == 1)
			{
				return inputArray;
			}

			else
			{
				byte[,] plane = null;
				byte[,,] outArray = null;
				// pull out plane zero
				General.ExtractPlane(ref plane, inputArray, 0);
				// this needs to become plane zero, band zero
				General.InsertPlane(ref outArray, plane, 0);
				return outArray;
			}
		}

		/// <summary>
		/// Convert the contents of the bitmap into a 3-layer array of bytes.
		/// For color bitmaps the layers keep the bitmap's byte order:
		/// Layer 0 is Blue
		/// Layer 1 is Green
		/// Layer 2 is Red
		/// Currently we are relying on a few properties of the bitmaps we generate.
		/// I am also afraid of endianness being involved, but I have not encountered
		/// problems that have suggested such yet.  This has been tested for
		/// each of the PixelFormat types supported.
		/// </summary>
		/// <param name="bitmap"></param>
		/// <returns></returns>
		private unsafe static byte[,,] BitmapToByteArray(Bitmap bitmap)
		{
			int pixelWidth = PixelFormatToBytes(bitmap.PixelFormat);
			bool isColorImage = pixelWidth >= 3;

			int height = bitmap.Height;
			int width = bitmap.Width;

			// -- MAGIC 4 ALERT!! We need to normalize all widths to 4 pixels - important for RGB bmp but needed everywhere.
			width = width - (width % 4);
			// Widths are cut down to a multiple of 4 pixels, so the rightmost width % 4 columns
			// are dropped. A 1023-pixel-wide bitmap yields 1020 columns, and the stride loop below
			// never reads past that.
			byte[,,] returnValue = new byte[height, width, 3];

			bool isIndexed = (bitmap.PixelFormat == PixelFormat.Format8bppIndexed);
			Color[] palette = null;
			if (isIndexed) palette = bitmap.Palette.Entries;

			Rectangle lockRect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			// The lock covers the full bitmap width, even though only the trimmed width is read.
			BitmapData bitmapData =
				bitmap.LockBits(lockRect, ImageLockMode.ReadOnly, bitmap.PixelFormat);
			byte* bmpPtr = (byte*)bitmapData.Scan0.ToPointer();

			// Do the transformation.
			for (int i = 0; i < height; ++i)
			{
				int strideIndex = i * bitmapData.Stride;
				for (int j = 0; j < width; ++j)
				{
					if (isColorImage)
					{
						// Color layouts keep the bitmap's byte order, so layer 0 holds blue. For
						// 32bpp formats pixelWidth is 4, which skips the fourth byte of each
						// pixel.
						returnValue[i, j, 0] = (bmpPtr + strideIndex)[pixelWidth * j];    // B (BGR order)
						returnValue[i, j, 1] = (bmpPtr + strideIndex)[pixelWidth * j + 1];  // G
						returnValue[i, j, 2] = (bmpPtr + strideIndex)[pixelWidth * j + 2];  // R
					}
					else if (isIndexed)
					{
						// Indexed pixels are looked up in the palette and stored as B, G, R in
						// layers 0, 1, 2, like the direct color pixels above.
						Color color = palette[(bmpPtr + strideIndex)[pixelWidth * j]];
						returnValue[i, j, 0] = color.B;
						returnValue[i, j, 1] = color.G;
						returnValue[i, j, 2] = color.R;
					}
					else
					{
						// This branch is reached only when a format maps to fewer than 3 bytes and
						// is not 8bpp indexed. PixelFormatToBytes throws for every such format, so
						// the branch is never taken with the formats it accepts.
						byte greyscaleValue = (bmpPtr + strideIndex)[pixelWidth * j];
						returnValue[i, j, 0] = greyscaleValue;
						returnValue[i, j, 1] = greyscaleValue;
						returnValue[i, j, 2] = greyscaleValue;
					}
				}
			}

			// Unlock the bits.
			bitmap.UnlockBits(bitmapData);

			return returnValue;
		}

		/// <summary>
		/// Currently, all color bitmaps are expected to be BGR.
		/// </summary>
		private static bool TransformToBgr(byte[,,] unprocessedImageData)
		{
			// if r, g, b are all the same everywhere, the image is treated as greyscale.
			bool isTransformRequired = false;
			int height = ArrayUtil.Height(unprocessedImageData);
			int width = ArrayUtil.Width(unprocessedImageData);
			if (ArrayUtil.Layers(unprocessedImageData) < 3)
			{
				// Arrays with fewer than 3 layers are reported as greyscale without being scanned.
				return false;
			}
			else
			{
				for (int i = 0; i < height; ++i)
				{
					for (int j = 0; j < width; ++j)
					{
						// One differing channel in one pixel is enough to treat the image as
						// color. Break exits only the inner loop, so the outer loop keeps scanning
						// rows, but the result can no longer change.
						if ((unprocessedImageData[i, j, 0] != unprocessedImageData[i, j, 1]) || (unprocessedImageData[i, j, 0] != unprocessedImageData[i, j, 2]) || (unprocessedImageData[i, j, 1] != unprocessedImageData[i, j, 2]))
						{
							isTransformRequired = true;
							break;
						}
					}
				}
				return isTransformRequired;
			}
		}

		private static int PixelFormatToBytes(PixelFormat format)
		{
			if (format == PixelFormat.Format24bppRgb)
			{
				// Like Format32bppRgb, but then we have to ignore an extra byte
				// in there to get to the correct location.
				return 3; // Not 4
			}
			else if (format == PixelFormat.Format32bppArgb ||
				format == PixelFormat.Format32bppPArgb ||
				format == PixelFormat.Format32bppRgb)
			{
				return 4;
			}
			else if (format == PixelFormat.Format8bppIndexed)
			{
				return 1;
			}

			// Got this far?
			throw new ArgumentException(
				string.Format("Don't know how to handle pixel format of type '{0}'", format.ToString()));
		}

		/// <summary>
		/// Reads a region of a slide pyramid layer into a cube.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="pyramidLayerNdx"></param>
		/// <param name="extent"></param>
		/// <param name="regionName"></param>
		/// <param name="widthGranularity"></param>
		/// <returns>ICube</returns>
		private static ICube ReadDralaren(string path, int pyramidLayerNdx,
            RectangleD extent, string regionName, int widthGranularity)
		{

			// The reader is disposed when the block exits, so both the cube data and the cube info
			// are built inside it.
			using (PelbeTorReader reader = new PelbeTorReader(path, 200))
			{
				// Special case: if the request is for an empty extent, then
				// load the whole image - this is a convenience added to simplify
				// loading entire slides elsewhere in the code
				if (extent.IsEmpty)
				{
					extent = reader.SlideInfo.ImageExtent;
				}
				else
				{
					// Clip to the maximum extent
					RectangleD maxExtent = reader.SlideInfo.ImageExtent;

					extent.IntersectWith(maxExtent);
				}

				// create the cube
				return new Cube(ExtractCubeData(reader, pyramidLayerNdx, extent, widthGranularity),
						   CreateCubeInfo(path, reader.SlideInfo, pyramidLayerNdx, extent, regionName,
												widthGranularity));

			} // end using
		}

		private static Array ExtractCubeData(PelbeTorReader reader, int pyramidLayerNdx, RectangleD regionInPixels, int widthGranularity)
		{
			// exctract the imge data
			Rectangle pyramidImageBounds = PelbeTor.Utilities.GetImageExtent(reader, regionInPixels, pyramidLayerNdx);
			Rectangle normalizedBounds = NormalizeToWidthGranularity(pyramidImageBounds, widthGranularity);
			return ExtractCubeData(reader, pyramidLayerNdx, normalizedBounds);
		}

		private static Rectangle NormalizeToWidthGranularity(Rectangle bounds, int widthGranularity)
		{
			// Widths are rounded down to a multiple of widthGranularity. For example, a width of
			// 1023 with a granularity of 4 becomes 1020. CreateCubeInfo applies the same rounding,
			// so the info size matches the data.
			int numPixelInRow = MathExtensions.RoundDown(bounds.Width, widthGranularity);
			return new Rectangle(bounds.Location, new Size(numPixelInRow, bounds.Height));
		}

		private static Array ReadRegionFromSlide(string path, int pyramidLayerNdx, PointD location, Size regionSizePixels)
		{

			using (var reader = new PelbeTorReader(path, 0))
			{
				// retrieve image extent
				var extent = reader.SlideInfo;
				var scale = extent.GetPixelScale(pyramidLayerNdx);
				// The location is given in slide coordinates and is converted to pixels of the
				// requested pyramid layer. The offset from the extent origin is divided by that
				// layer's pixel scale.
				var origin = ((location - extent.ImageExtent.Location) / scale).ToPointD.ToPoint;
				return ExtractCubeData(reader, pyramidLayerNdx, new Rectangle(origin, regionSizePixels));
			}
		}

		private static Array ExtractCubeData(PelbeTorReader reader, int pyramidLayerNdx, Rectangle bounds)
		{
			// exctract the imge data
			DRALARENFileType imagingMode = reader.SlideInfo.Type;
			var pixelType = reader.SlideInfo.FrameInfo[0].PixelType;
			// For fluorescence the cube is extracted a second time below and this first read is
			// discarded. Only the brightfield path uses this array.
			Array imageArray = ExtractImageCube(reader, pyramidLayerNdx, bounds);

			if (imagingMode == DRALARENFileType.pft_wholeSlideBF)
			{
				var tc = Type.GetTypeCode(pixelType);
				switch (tc)
				{
					case TypeCode.Byte:
						var a = (byte[,,])imageArray;
						// Brightfield pixels are swapped from RGB to BGR in place, matching the
						// order of HumanBGRSpectra. Int16 brightfield data is rejected here even
						// though ExtractImageCube can read it.
						General.SwapRedAndBlue(ref a, a);
						break;

					case TypeCode.UInt16:
						var b = (ushort[,,])imageArray;
						General.SwapRedAndBlue(ref b, b);
						break;

					default:
						throw new NotSupportedException("Pixel type " + pixelType.Name + " is not supported");
				}
				return imageArray;

			}
			else if (imagingMode == DRALARENFileType.pft_wholeSlideMemMask || imagingMode == DRALARENFileType.pft_wholeSlideFL)
			{
				var tc = Type.GetTypeCode(pixelType);

				switch (tc)
				{
					case TypeCode.Byte:
					case TypeCode.UInt16:
					case TypeCode.Int16:
						return ExtractImageCube(reader, pyramidLayerNdx, bounds);

					default:
						throw new NotSupportedException("Pixel type " + pixelType.Name + " is not supported");
				}
			}
			else
				throw new ArgumentException("Incorrect imaging mode defined");

		}

		/// <summary>
		/// Extracts the contents of an image pyramid layer into an array.  This method
		/// differs slightly from ExtractCubeData, because we omit the widthGranularity parameter.
		/// That step is assumed to have been done prior to the call.
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="pyramidLayerNdx"></param>
		/// <param name="bounds"></param>
		/// <returns></returns>
		internal static Array ExtractImageCube(PelbeTorReader reader, int pyramidLayerNdx, Rectangle bounds)
		{
			var slideInfo = reader.SlideInfo;
			int bits = slideInfo.FrameInfo[0].BitsPerSample;
			if (!Enum.IsDefined(typeof(DRALARENFileType), slideInfo.Type)) { throw new InvalidOperationException("Ambiguous imaging mode"); };
			var frm = slideInfo.FrameInfo[0];
			// frm.Length is the frame height in TIFF terms. Bounds are clipped to the first
			// frame's size in pixels.
			Rectangle imageDims = new System.Drawing.Rectangle(0, 0, frm.Width, frm.Length);
			var cropField = bounds;
			cropField.Intersect(imageDims);
			// A crop with zero width or zero height returns null instead of an empty array.
			// Callers that cast the result must handle null.
			if (cropField.Size.IsEmpty)
			{
				return null;
			}
			// brightfield images carry three samples per band
			int numLayers = slideInfo.Type == DRALARENFileType.pft_wholeSlideBF ? slideInfo.NumberOfBands * 3 : slideInfo.NumberOfBands;

			switch (Type.GetTypeCode(slideInfo.FrameInfo[0].PixelType))
			{
				case TypeCode.Byte:
					return reader.ExtractCubeDataByte(pyramidLayerNdx, cropField, numLayers);

				case TypeCode.Int16:
					return reader.ExtractCubeDataShort(pyramidLayerNdx, cropField, numLayers);

				case TypeCode.UInt16:
					return reader.ExtractCubeDataUShort(pyramidLayerNdx, cropField, numLayers);

				default:
					// The message reports bit depths, but the switch selects on PixelType. Any
					// type other than Byte, Int16 or UInt16 lands here, including float.
					throw new InvalidOperationException(string.Format("Unsupported bit depth: {0}" +
																	  ", supported values: 8, 12, 14, 16", bits));
			}
		}
		private static byte[,,] ExtractCubeDataByte(this PelbeTorReader reader, int pyramidLayer, Rectangle regionInPixels, int numLayers)
		{
			// extract the respective scanlines and slice the data
			byte[,,] cube = new byte[regionInPixels.Height, regionInPixels.Width, numLayers];
			// The rectangle coordinate system is based on the slide (image in pyramid layer 0).
			// Adjust the rectangles to reflect the size of the cube being filled.
			Size relativeOrigin = regionInPixels.Location.ToSize();
			for (int layer = 0; layer < reader.SlideInfo.NumberOfBands; layer++)
			{
				var rows = PelbeTor.Utilities.ExtractImageRows(reader, pyramidLayer, layer, regionInPixels);

				if (reader.SlideInfo.Type == DRALARENFileType.pft_wholeSlideBF)
				{
					foreach (var row in rows)
					{
						foreach (var element in row)
						{
							Point relativeExtent = element.FullExtent.Location - relativeOrigin;
							Rectangle destination = new Rectangle(relativeExtent, element.FullExtent.Size);
							// Brightfield tiles already carry all their layers, so they are
							// written straight into the cube rather than into a single plane.
							Insert.Region(cube, element.Image, destination);
						}
					}
				}
				else
				{
					// Each fluorescence band is gathered into its own plane and then stored at its
					// layer index. The plane must match the cube's height and width.
					byte[,] plane = new byte[cube.Height(), cube.Width()];
					foreach (var row in rows)
					{
						foreach (var element in row)
						{
							Point relativeExtent = element.FullExtent.Location - relativeOrigin;
							Rectangle destination = new Rectangle(relativeExtent, element.FullExtent.Size);
							Insert.Region(plane, element.Image, destination);
						}
					}
					General.InsertPlane(ref cube, plane, layer);
				}
			}
			return cube;
		}

		private static ushort[,,] ExtractCubeDataUShort(this PelbeTorReader reader,
														  int pyramidLayer, Rectangle regionInPixels, int numLayers)
		{
			// extract the respective scanlines and slice the data
			var cube = new ushort[regionInPixels.Height, regionInPixels.Width, numLayers];
			// The rectangle coordinate system is based on the slide (image in pyramid layer 0).
			// Adjust the rectangles to reflect the size of the cube being filled.
			var relativeOrigin = regionInPixels.Location.ToSize();
			for (var layer = 0; layer < reader.SlideInfo.NumberOfBands; layer++)
			{
				var rows = PelbeTor.Utilities.ExtractImageRows(reader, pyramidLayer, layer, regionInPixels);

				if (reader.SlideInfo.Type == DRALARENFileType.pft_wholeSlideBF)
				{
					foreach (var row in rows)
					{
						foreach (var element in row)
						{
							var relativeExtent = element.FullExtent.Location - relativeOrigin;
							Rectangle destination = new Rectangle(relativeExtent, element.FullExtent.Size);
							Insert.Region(cube, element.Image, destination);
						}
					}
				}
				else
				{
					var plane = new ushort[cube.Height(), cube.Width()];
					foreach (var row in rows)
					{
						foreach (var element in row)
						{
							var relativeExtent = element.FullExtent.Location - relativeOrigin;
							Rectangle destination = new Rectangle(relativeExtent, element.FullExtent.Size);
							Insert.Region(plane, element.Image, destination);
						}
					}
					General.InsertPlane(ref cube, plane, layer);
				}
			}

			return cube;
		}

		private static short[,,] ExtractCubeDataShort(this PelbeTorReader reader,
														  int pyramidLayer, Rectangle regionInPixels, int numLayers)
		{
			// extract the respective scanlines and slice the data
			var cube = new short[regionInPixels.Height, regionInPixels.Width, numLayers];
			// The rectangle coordinate system is based on the slide (image in pyramid layer 0).
			// Adjust the rectangles to reflect the size of the cube being filled.
			var relativeOrigin = regionInPixels.Location.ToSize();
			for (var layer = 0; layer < reader.SlideInfo.NumberOfBands; layer++)
			{
				var rows = PelbeTor.Utilities.ExtractImageRows(reader, pyramidLayer, layer, regionInPixels);

				if (reader.SlideInfo.Type == DRALARENFileType.pft_wholeSlideBF)
				{
					foreach (var row in rows)
					{
						foreach (var element in row)
						{
							var relativeExtent = element.FullExtent.Location - relativeOrigin;
							Rectangle destination = new Rectangle(relativeExtent, element.FullExtent.Size);
							Insert.Region(cube, element.Image, destination);
						}
					}
				}
				else
				{
					var plane = new short[cube.Height(), cube.Width()];
					foreach (var row in rows)
					{
						foreach (var element in row)
						{
							var relativeExtent = element.FullExtent.Location - relativeOrigin;
							Rectangle destination = new Rectangle(relativeExtent, element.FullExtent.Size);
							Insert.Region(plane, element.Image, destination);
						}
					}
					General.InsertPlane(ref cube, plane, layer);
				}
			}

			return cube;
		}


		#region DRALAREN related methods

		public static ICubeInfo CreateCubeInfo(string path,
											   DRALARENSlideInfo slideInfo,
											   int pyramidLayerNdx,
											   RectangleD extent,
											   string regionName,
											   int widthGranularity)
		{
			// Get the actual extent of the image in pixels
			Rectangle regionInPixels = PelbeTor.Utilities.GetImageExtent(slideInfo, extent, pyramidLayerNdx);
			regionInPixels = NormalizeToWidthGranularity(regionInPixels, widthGranularity);

			var size = regionInPixels.Size;
			// The channel count is the first frame's samples per pixel times the number of bands.
			// It assumes every band frame has the same sample count.
			uint expectedNumChannels = (uint)(slideInfo.FrameInfo[0].SamplesPerPixel * slideInfo.NumberOfBands);

			var imageId = slideInfo.FrameInfo[0].Identifier;
			var acquisitionTime = slideInfo.FrameInfo[0].DateTime;
			var location = extent.Location;

			string barcode = slideInfo.FrameInfo[0].Barcode;

			string name = regionName;
			EImagingMode modality = (slideInfo.Type == DRALARENFileType.pft_wholeSlideBF) ? EImagingMode.im_Brightfield
                                                                                : EImagingMode.im_Fluorescence;
            bool isUnmixedComponent = slideInfo.FrameInfo[0].IsUnmixedComponent;
			var format = isUnmixedComponent ? EImageFormat.cft_UnmixedData :
				(modality == EImagingMode.im_Fluorescence) ? EImageFormat.cft_MultiBand : EImageFormat.cft_RGB;
			bool requiredInitialBaselineCorrection = false;
			bool requiredInitialUntyping = false;

			Type dataType = slideInfo.FrameInfo[0].PixelType;
			EPixelUnitType pixelUnitType = EPixelUnitType.pu_Raw;

			var spectralSegmentBasis = GetSpectralSegmentInfos(slideInfo);
			var cameraSettings = GetCameraSettings(slideInfo);
			var instrumentConfiguration = GetInstrumentConfiguration(slideInfo, modality);
			instrumentConfiguration.AttachReferenceCalibrationTable(
				GetReferenceCalibrationTable(slideInfo, spectralSegmentBasis, cameraSettings, instrumentConfiguration.Objective));

			// Each pyramid layer halves the resolution, so the resample factor is 2 to the power
			// of the layer. Layer 3 gives a factor of 8.
			ResampleSettings resampleSettings = new ResampleSettings(1 << pyramidLayerNdx, SampleType.Area);
			ICubeInfo cubeInfo = null;

			if (format == EImageFormat.cft_RGB)
			{
				var rawUnitConversionTable = GetUnitConversionTable(
					modality == EImagingMode.im_Brightfield,
					pixelUnitType,
					spectralSegmentBasis,
					cameraSettings,
					instrumentConfiguration,
					null,
					slideInfo.FrameInfo[0].BitsPerSample);

				cubeInfo = new CubeInfo(size, expectedNumChannels, resampleSettings, path, name, requiredInitialBaselineCorrection, requiredInitialUntyping,
					format, modality, dataType, pixelUnitType, rawUnitConversionTable, spectralSegmentBasis, cameraSettings, instrumentConfiguration,
					acquisitionTime, imageId, new PointD_3D(location, 0), barcode);

			}
			else if (format == EImageFormat.cft_MultiBand || format == EImageFormat.cft_UnmixedData)
			{
				// Take the infos associated with this image.
				var infos = slideInfo.FrameInfo.Take(slideInfo.NumberOfBands);

				// Note that we manufacture a filter name if one was not provided for this version
				var versionInt = 0;
				// If the version is missing or does not parse, TryParse leaves 0. That selects the
				// filter names taken from the spectral segments.
				Int32.TryParse(slideInfo.FrameInfo[0].DescriptionVersion, out versionInt);
				// Version 3 and later take the filter names from the band frames. Older files
				// build them from the excited band of each spectral segment.
				var filterNames= versionInt < 3 ? spectralSegmentBasis.Select(x => x.ExcitedFilterPair.ExcitedBand) : infos.Select(x => x.Name);
				var bioMarkerNames = infos.Select(x => x.Biomarker);

				string[] keys = BandProperties.MakeColorTableKeys(filterNames, bioMarkerNames);

				IEnumerable<Color> colors = infos.Select(x => x.Color);

				var colorTable = new Dictionary<string, Color>();
				
				// Zip stops at the shorter sequence. Any later duplicate key overwrites the
				// earlier color rather than throwing.
				foreach (Pair<string, Color> pair in keys.Zip(colors, (k, c) => new Pair<string, Color>(k, c)))
				{
					colorTable[pair.First] = pair.Second;
				}

				double[] unmixingScaleFactor = infos.Select(x => (double)x.ScaleFactor).ToArray();
				var rawUnitConversionTable = GetUnitConversionTable(
						modality == EImagingMode.im_Brightfield,
						pixelUnitType,
						spectralSegmentBasis,
						cameraSettings,
						instrumentConfiguration,
						unmixingScaleFactor,
						slideInfo.FrameInfo[0].BitsPerSample);

				var unmixedComponentScanProperties = isUnmixedComponent ? new UnmixedScanProperties(infos.Select(x => x.NormalizedUnitsFactor)) : null;

				cubeInfo = new MultiBandCubeInfo(size, 
					expectedNumChannels,
					resampleSettings,
					path, 
					name, 
					requiredInitialBaselineCorrection,
					requiredInitialUntyping,
					format, 
					modality, 
					dataType, 
					pixelUnitType,
					rawUnitConversionTable, 
					spectralSegmentBasis, 
					cameraSettings, 
					instrumentConfiguration,
					acquisitionTime, 
					imageId, 
					new PointD_3D(location, 0),
					colorTable, 
					filterNames,
					infos.Select(x => x.AutofluorescenceSubtracted),
					bioMarkerNames,
					infos.Select(x => x.ImagingCycle),
					infos.Select(x => (double)x.ScaleFactor),
					unmixedComponentScanProperties,
					infos.First().Barcode);
			}

			return cubeInfo;
		}

		private static IEnumerable<SpectralSegmentBasis> GetSpectralSegmentInfos(
			DRALARENSlideInfo slideInfo)
		{
			if (slideInfo.Type == DRALARENFileType.pft_wholeSlideBF)
			{
				var segmentBasis = SpectralHelpers.SegmentBasisFromPartialInformation(HumanBGRSpectra, null,
												 TunableFilterBandwidth.Narrow); // should be similar to bandpass
				return new[] { segmentBasis };
			}

			IEnumerable<SpectralSegmentBasis>
				spectralSegmentBasis = HasNewTags(slideInfo.FrameInfo[0]) ? GetSpectralSegmentInfosFromTags(slideInfo)
							: GetSpectralSegmentInfosFromCyclePropertiesXml(slideInfo.FrameInfo[0]);

			// If the signalLevels array contains any zero values, the signal levels
			// for that channel will be left unchanged (see SpectralHelpers.ApplySignalLevels).
			float[] signalLevels = new float[spectralSegmentBasis.Count()];
			signalLevels.AssignAll(1.0f);
			var spectralSegmentInfo = SpectralHelpers.ApplySignalLevels(spectralSegmentBasis, signalLevels).ToArray();

			return spectralSegmentInfo;
		}

		private static bool HasNewTags(PelbeTorInfo frame)
		{
			// All three filter and camera objects must be present and the exposure must be
			// nonzero. Otherwise the spectral segments are read from the scan-profile XML.
			return frame.ExcitationFilter != null &&
						frame.EmissionFilter != null &&
						   frame.CameraSettings != null &&
							frame.ExposureTime != 0;
		}

		private static IEnumerable<SpectralSegmentBasis> GetSpectralSegmentInfosFromTags(DRALARENSlideInfo slideInfo)
		{
			var spectralSegmentBases = new List<SpectralSegmentBasis>();

			foreach (var tiffInfo in slideInfo.FrameInfo.Take(slideInfo.NumberOfBands))
			{
				var excitationFilter = tiffInfo.ExcitationFilter;
				string exBandName = excitationFilter.Name;
				string exBandMfg = excitationFilter.Manufacturer;
				string exBandPN = excitationFilter.PartNumber;
				List<PelbeTorInfo.ExcitationBandInfo> srcBands = excitationFilter.Bands;

				ExcitationFilter excitation = new ExcitationFilter(new FixedFilter(exBandName, exBandMfg, exBandPN,
																  srcBands.Select(x => x.TransmissionRange).ToArray()),
					excitationFilter.Bands.Select(x => x.Name));

				// The active band index is the count of inactive bands before the first active
				// one. When no band is active, it equals the band count.
				var activeBand = excitationFilter.Bands.TakeWhile(x => !x.Active).Count();

				var emissionFilter = tiffInfo.EmissionFilter;
				var emission = new EmissionFilter(new FixedFilter(emissionFilter.Name, emissionFilter.Manufacturer, emissionFilter.PartNumber,
													   emissionFilter.Bands.Select(x => x.TransmissionRange).ToArray()),
					new List<Band>());
				var ruleBasedFilterPair = new SpectralSegmentRules(new ExcitedFilterPair(new FilterPair(excitation, emission, true), activeBand));
				// ExposureTime is multiplied by 0.001. For example, 250 becomes 0.25.
				spectralSegmentBases.Add(ruleBasedFilterPair.ApplyExposureTime(tiffInfo.ExposureTime * .001f));
			}
			return spectralSegmentBases;
		}

		private static IEnumerable<SpectralSegmentBasis> GetSpectralSegmentInfosFromCyclePropertiesXml(PelbeTorInfo frame)
		{
			var bases = frame.GetChildFromScanProfile<List<SpectralSegmentBasis>>("CyclePropertiesArray");
			return bases.Select(x =>
			{
				var rrsp = new SpectralSegmentRules(x.ExcitedFilterPair);
				// Only the first exposure value of each segment is kept.
				return new SpectralSegmentBasis(rrsp, x.Exposure.Take(1).ToArray());
			});
		}

		private static UnitConversionTable GetUnitConversionTable(bool isBf, EPixelUnitType pixelUnitType,
											IEnumerable<SpectralSegmentBasis> spectralSegmentInfo,
											CameraSettings cameraSettings,
											InstrumentConfiguration instrumentConfiguration,
											double[] unmixingScaleFactor, int bitsPerSample)
		{
			UnitConversionTable rawUnitConversionTable = null;
			if (isBf)
				rawUnitConversionTable = spectralSegmentInfo.UnitScalingForSegments(pixelUnitType);
			else
			{
				// The bit depth is capped by both the file and the camera. A 16-bit file from a
				// 12-bit camera uses 12.
				var maxZscanBits = Math.Min(bitsPerSample, cameraSettings.Bits);
				rawUnitConversionTable = cameraSettings.MakeUnitConversionTable(spectralSegmentInfo.ExposureTimes(), 0,
					maxZscanBits, unmixingScaleFactor, instrumentConfiguration);
			}
			return rawUnitConversionTable;
		}

		private static CameraSettings GetCameraSettings(DRALARENSlideInfo slideInfo)
		{
			PelbeTorInfo frame = slideInfo.FrameInfo[0];
			// This selects the camera settings of the first channel whose exposure time is not
			// "0.0000".
			string propertiesPath = "CyclePropertiesArray/CubeCyclePropertiesData/CubeChannelInfo" + "[" + "CubeChannelInfoData/ExposureTime != " +"\"0.0000\"]/CubeCameraSettings";

			if(frame.CameraSettings == null)
			{
				return frame.GetChildFromScanProfile<CameraSettings>(propertiesPath);
			}
			return GetCameraSettings(frame);
		}

		private static CameraSettings GetCameraSettings(PelbeTorInfo tiff)
		{
			PelbeTorInfo.CameraSettingsInfo cameraSettingsInfo = tiff.CameraSettings;

			// An empty ROI defaults to one tile scaled by binning. For example, 512x512 tiles at
			// binning 2 give 1024x1024.
			Rectangle roi = (cameraSettingsInfo.ROI.Size == Size.Empty) ? new Rectangle(0, 0, tiff.TileWidth * cameraSettingsInfo.Binning,
																				   tiff.TileLength * cameraSettingsInfo.Binning)
																	   : cameraSettingsInfo.ROI;

			return new CameraSettings(cameraSettingsInfo.Gain, cameraSettingsInfo.Offset, cameraSettingsInfo.BitDepth,
				ReadoutSpeed.Unknown, cameraSettingsInfo.Binning, roi);
		}

		private static InstrumentConfiguration GetInstrumentConfiguration(
			DRALARENSlideInfo slideInfo, EImagingMode modality)
		{
			var frameInfo = slideInfo.FrameInfo[0];
			var objective = frameInfo.Objective;
			var resPower = slideInfo.BaselineResolution;
			// A null AcquisitionSoftware would throw here.
			var acquisitionSoftware = frameInfo.AcquisitionSoftware.ToLowerInvariant();

			InstrumentType instrumentType = slideInfo.FrameInfo[0].InstrumentType.ToMangoEnum();
			FluorescenceLampType flType = slideInfo.FrameInfo[0].FLLampType.ToMangoEnum();
			SensorType sensorType = slideInfo.FrameInfo[0].CameraType.ToMangoEnum();

			TunableFilterType tunableFilterType = TunableFilterType.NotPresent;

			// Each acquisition software name fills in defaults only where the file left the
			// instrument as Unknown or the sensor as NotPresent. Values the file supplies are
			// kept.
			if (acquisitionSoftware.Contains("synco"))
			{
				if (instrumentType == InstrumentType.Unknown)
				{
					instrumentType = InstrumentType.Jenga;
					if (modality == EImagingMode.im_Fluorescence)
					{
						flType = FluorescenceLampType.MultiBandLed;
					}
				}
				if (sensorType.Equals(SensorType.NotPresent))
				{
					sensorType = SensorType.HamamatsuC11440;
				}
			}
			else if (acquisitionSoftware.Contains("lacewing"))
			{
				if (instrumentType == InstrumentType.Unknown)
				{
					instrumentType = InstrumentType.Vectra;
					if (modality == EImagingMode.im_Fluorescence)
					{
						flType = FluorescenceLampType.PriorLumen200;
					}
				}
				if (sensorType.Equals(SensorType.NotPresent))
				{
					sensorType = SensorType.SonyICX285AL;
				}
			}
			else if (acquisitionSoftware.Contains("lotus"))
			{
				if (instrumentType == InstrumentType.Unknown)
				{
					instrumentType = InstrumentType.Mantra;
					if (modality == EImagingMode.im_Fluorescence)
					{
						flType = FluorescenceLampType.PriorLumen220;
					}
				}
				if (sensorType.Equals(SensorType.NotPresent))
				{
					sensorType = SensorType.SonyICX285AL;
				}
			}

            // If this is an unmixed component, pick the tunable filter type from the acquisition software.
            if (frameInfo.IsUnmixedComponent && frameInfo.PixelType == typeof(float))
            {
                tunableFilterType
                    = acquisitionSoftware.Contains("synco") || acquisitionSoftware.Contains("lotus")
                        ? TunableFilterType.HyperspectralAndNb
                        : TunableFilterType.HyperspectralOnly;
            }

			return new InstrumentConfiguration(
				new Objective(objective),
				(float)resPower,
				flType,
				tunableFilterType,
				instrumentType,
				sensorType
			);
		}

		private static ReferenceCalibrationTable GetReferenceCalibrationTable(
				DRALARENSlideInfo slideInfo,
				IEnumerable<SpectralSegmentBasis> basis,
				CameraSettings cameraSettings,
				Objective objective)
		{
			var extracts = new Dictionary<ExcitedFilterPair, FluorescenceReferenceExtract>();
			var i = 0;
			foreach (var ssinfo in basis)
			{
				// Bases and frames are paired by position. This assumes there are at least as many
				// frames as bases.
				var frameInfo = slideInfo.FrameInfo[i++];
				if (frameInfo.CalibrationResponse != null && frameInfo.CalibrationResponse.Count > 0)
				{
					// The reference image is all zeros and sized to the camera ROI. Only the
					// central signal carries the calibration value.
					byte[,] referenceData = new byte[cameraSettings.ROI.Height, cameraSettings.ROI.Width];

					// the response we read from the file is for the camera gain only. Apply real gain from SpectralSegmentBasis for real response.
					double cameraResponse = frameInfo.CalibrationResponse.First().Response;
					// The stored response reflects the camera gain only. Exposure is combined here
					// to get the central signal.
					double centralSignal = FluorescenceReferenceExtract.CalculateCentralSignal(cameraSettings, cameraResponse, ssinfo.Exposure[0]);
					FluorescenceReferenceExtract extract =
						FluorescenceReferenceExtract.CreateExtract(new FluorescenceReferenceStore.FluorescenceReference(referenceData, objective, ssinfo.ExcitedFilterPair, 
						ssinfo.Exposure[0], cameraSettings, false, ssinfo.ExcitedFilterPair.ExcitedBand, "from file", frameInfo.DateTime, (float)centralSignal),
						ssinfo.ExcitedFilterPair, cameraSettings, Rectangle.Empty, (byte)cameraSettings.Binning);
					extracts[ssinfo.ExcitedFilterPair] = extract;
				}
			}
			if (extracts.Keys.Count != 0)
			{
				return new ReferenceCalibrationTable(extracts, ReferenceCalibrationTable.ReferenceArtifactType.BluePlastic);
			}
			// Returns null when no frame has calibration responses. The attach call receives that
			// null.
			return null;
		}
		#endregion
	}
}
