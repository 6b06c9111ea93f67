using System;
using System.IO;
using System.Linq;
using System.Drawing;
using Cyvirel.ImageMath;
using Cyvirel;
using FenteRia;
using Mango.Tiff;

namespace PelbeTor
{
	/// <summary>
	/// A class to encapsulate a Tiff image with spatial location and extent.
	/// </summary>
	public class Field : IDisposable
    {
		private Rectangle fullExtent;
		private Rectangle validExtent;
		private IArrayPool<Byte> arrayPool;

		/// <summary>
		/// Create a field from a TIFF raster in a file
		/// </summary>
		/// <param name="source">The TIFF file name</param>
		/// <param name="origin">The pixel space location of the upper left pixel in 
		/// the TIFF (this defines the origin of the field).</param>
		/// <param name="ifd">The Image File Directory index. Optional. Defaults to 0.</param>
		/// <param name="typeCode">The code to override the default interpretation of the 
		/// TIFF.</param>
		/// <param name="arrayPool">The ArrayPool to use to manage memory allocation. Optional.</param>
		public Field(string source, Point origin, int ifd = 0, TypeCode typeCode = TypeCode.Empty, IArrayPool<Byte> arrayPool = null)
		{
			SetArrayPool(arrayPool);

			// Tiff.Open yields null on failure rather than throwing, so the null check must come
			// before any use of the handle.
			using (Tiff tiff = Tiff.Open(source, "r"))
			{
				if (tiff == null)
				{
					throw new Exception("Could not read the TIFF file.");
				}

				// Only strip-organised images are read; ReadStrips walks strips, and tiled files
				// would need a different read path.
				if (tiff.IsTiled) throw new Exception("Code only handles untiled images.");

				// Directory 0 is current after opening, so the switch is needed only for later
				// directories.
				if (ifd != 0) tiff.SetDirectory(ifd);

				Info = new TiffInfo(tiff);

				int height = tiff.ImageLength; 
				int width = tiff.ImageWidth;
				fullExtent = new Rectangle(origin.X, origin.Y, width, height);
				validExtent = FullExtent;

				Spp = tiff.SamplesPerPixel;
				// Bits are turned into whole bytes, so a 12-bit sample gives Bps of 1 and a 1-bit
				// sample gives 0.
				Bps = tiff.BitsPerSample / 8;

				if (typeCode == TypeCode.Empty)
				{
					typeCode = CalculateTypeCode(tiff);
				}

				TypeCode = typeCode;

				// The product is formed in long so that, for example, 50000 x 50000 x 1 x 1 =
				// 2,500,000,000 can be rejected instead of wrapping negative.
				long imageSize = (long)height * width * Spp * Bps;
				if (height < 0 || width < 0 || Spp < 0 || Bps < 0 || imageSize > int.MaxValue)
				{
					throw new Exception($"Unsupported TIFF dimensions: {width} x {height} with {Spp} samples per pixel and {Bps} bytes per sample.");
				}

				// The buffer may come from a pool, so the image must later be returned through
				// Dispose or one of the resampling methods.
				Image = ArrayPool.Alloc((int)imageSize);

				ReadStrips(tiff);
			}
		}

		/// <summary>
		/// Wrap an already-read Tiff into a Field object.
		/// </summary>
		/// <param name="image">The image buffer</param>
		/// <param name="fullExtent">The full extent of the field</param>
		/// <param name="validExtent">The valid extent of the field</param>
		/// <param name="spp">Samples-per-pixel </param>
		/// <param name="bps">Bytes-per-sample (per component)</param>
		/// <param name="typeCode">A enumerated identifier to indicate how to interpret the pixel data.</param>
		/// <param name="arrayPool">An optional ArrayPool to use to manage memory allocation</param>
		public Field(Byte[] image, Rectangle fullExtent, Rectangle validExtent,
				int spp, int bps, TypeCode typeCode, IArrayPool<Byte> arrayPool = null)
		{
			SetArrayPool(arrayPool);

			ValidateImageAndExtent(image, fullExtent, spp, bps);

			Image = image;

			Spp = spp;
			Bps = bps;
			TypeCode = typeCode;

			this.fullExtent = fullExtent;
			this.validExtent = validExtent;
		}

		/// <summary>
		/// The full extent of the field.
		/// </summary>
		public Rectangle FullExtent { get { return fullExtent; } }

		/// <summary>
		/// The valid extent of the field.
		/// </summary>
		public Rectangle ValidExtent {
			get
			{ 
				return validExtent;
			}
			set
			{
				// An assigned valid extent must lie inside the full extent, or ExtractTo would
				// read outside the buffer.
				if (!FullExtent.Contains(value))
				{
					// One special case is when the value is Rectangle.Empty. In that case
					// skip the test, since the Full Extent typically won't contain an empty rectangle.
					if (value != Rectangle.Empty)
					{
						throw new ArgumentException($"{value} is not contained in the full extent {FullExtent}");
					}
				}

				validExtent = value;
			}
		}

		/// <summary>
		/// Samples-per-pixel.
		/// </summary>
		public int Spp { get; set; }

		/// <summary>
		/// Bytes-per-sample.
		/// </summary>
		public int Bps { get; set; }

		/// <summary>
		/// The number of bytes in one row of the image.
		/// </summary>
		public int Stride { get { return FullExtent.Width * Spp * Bps; } }

		/// <summary>
		/// The image buffer.
		/// </summary>
		public byte[] Image { get; private set; }

		/// <summary>
		/// How to interpret the pixel data.
		/// </summary>
		public TypeCode TypeCode { get; set; }

		/// <summary>
		/// The TiffInfo record for this image.
		/// </summary>
		public TiffInfo Info { get; private set; }

		/// <summary>
		/// The caller can optionally set the ArrayPool to be used. Default is to use no array-pool
		/// at all.
		/// </summary>
		internal IArrayPool<Byte> ArrayPool { get { return arrayPool; } }

		private void SetArrayPool(IArrayPool<byte> arrayPool = null)
		{
			// With no pool given, a DummyArrayPool is used, so ArrayPool is never null and Alloc
			// and Free can always be called.
			this.arrayPool = arrayPool == null ? new DummyArrayPool<Byte>() : arrayPool;
		}

		#region - MyField -
		/// <summary>
		/// Interpret a the TIFF contents, returning a datatype code.
		/// </summary>
		/// <param name="tiff">The TIFF.</param>
		/// <returns></returns>
		private TypeCode CalculateTypeCode(Tiff tiff)
		{
#pragma warning disable CS0618 // Type or member is obsolete
			// With an IEEE floating-point sample format, 32 bits maps to Single and 64 to Double;
			// every other case is read as unsigned integers.
			if (tiff.HasFieldUInt16(LibTIFF.TiffTag.SAMPLEFORMAT) &&
				tiff.SampleFormat == LibTIFF.SampleFormatType.IEEEFP)
			{
				if (tiff.BitsPerSample == 32) return TypeCode.Single;

				if (tiff.BitsPerSample == 64) return TypeCode.Double;
			}
			else
			{
#pragma warning restore CS0618 // Type or member is obsolete
				if (tiff.BitsPerSample == 8) return TypeCode.Byte;

				if (tiff.BitsPerSample == 16) return TypeCode.UInt16;

				if (tiff.BitsPerSample == 32) return TypeCode.UInt32;
			}


			// Any bit depth not matched above ends here, including 64-bit integers and 8- or 16-bit floats.
			throw new ArgumentException($"I don't know what to make of {tiff.BitsPerSample} bits/sample and {tiff.SampleFormat} as a sample format.");
		}

		#endregion Table

		/// <summary>
		/// Generate a string used to help with debugging.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return "ValidExtent = " + ValidExtent.ToString();
		}

		/// <summary>
		/// Extract a window of the image into the dest byte array
		/// </summary>
		/// <param name="dest"></param>
		/// <param name="window"></param>
		public virtual Rectangle ExtractTo(Byte[] dest, Rectangle window)
        {
            // When the window misses the valid data, dest is left untouched and Rectangle.Empty is
            // returned.
            if (IntersectionIsEmpty(window, ValidExtent)) return Rectangle.Empty;

            int outStride = window.Width * Spp * Bps;

			// dest must be exactly window height x width x Spp x Bps bytes; for a 10 x 4 window
			// with 3 samples of 2 bytes, that is 240.
			if (window.Height * outStride != dest.Length)
			{
				throw new Exception($"Expecting dest to be {window.Size} with {Spp} samples per pixel and {Bps} bytes per sample. Cannot get there from {dest.Length}");
			}

			// When the whole buffer is both wanted and valid, a single copy replaces the region
			// extraction and insertion.
			if (window.Equals(FullExtent) && window.Equals(ValidExtent))
            {
                Array.Copy(Image, dest, Image.Length);
                return window;
            }

			Rectangle valid = Rectangle.Intersect(window, ValidExtent);

			Rectangle intersectInFieldSpace = valid.RelativeTo(FullExtent.Location);

			Rectangle intersectInWindowSpace = valid.RelativeTo(window.Location);

			Byte[] subRegion = null;

			// subRegion stays null unless the intersection is the full field (used directly as
			// source) or the whole window (extracted straight into dest).
			if (valid.Equals(FullExtent))
			{
				subRegion = Image;
			}
			else if (valid.Equals(window))
			{
				subRegion = dest;
			}

			// With null as the ref argument, ExtractRegion must supply the buffer for the
			// extracted pixels.
			if (subRegion != Image)
			{
				Extent.ExtractRegion(ref subRegion, Image, FullExtent.Size,
																   Spp * Bps,
																   intersectInFieldSpace);
			}

			// When extraction wrote directly into dest, the insertion step is skipped.
			if (subRegion != dest) Insert.Region(dest, subRegion, window.Size, Spp * Bps, intersectInWindowSpace);

			// The part of the window that held valid data is returned, in field coordinates.
			return valid;
		}


		/// <summary>
		/// Re-location of the field. Allows me to use the Field class to hold a
		/// block of input image where the location of the block is awkward to 
		/// nail down beforehand.
		/// </summary>
		public void MoveTo(Point origin)
		{
			Size diff = origin.Subtract(FullExtent.Location);

			// Both rectangles move by the same offset, so the valid extent keeps its place
			// relative to the full extent.
			fullExtent.Location = origin;

			validExtent.Location += diff;
		}

		/// <summary>
		/// Scale the image down by a factor.
		/// </summary>
		/// <param name="factor"></param>
		public void Downsample(int factor)
		{

			// Bps and TypeCode must agree before dispatch, since each resampler reads the buffer
			// as its own element type.
			if (Bps == 1 && TypeCode != TypeCode.Byte) throw new Exception("This call requires the TypeCode be a byte code.");

			if (Bps == 2 && TypeCode != TypeCode.UInt16 && TypeCode != TypeCode.Int16) throw new Exception("This call requires the TypeCode be a 16-bit integer code.");

			if (Bps == 4 && TypeCode != TypeCode.UInt32 && TypeCode != TypeCode.Single) throw new Exception("This call requires the TypeCode be a 32-bit code.");

			if (TypeCode == TypeCode.Byte) Resample(factor);
            else if (TypeCode == TypeCode.UInt16) Resample16U(factor);
            else if (TypeCode == TypeCode.Int16) Resample16S(factor);
            else if (TypeCode == TypeCode.UInt32) Resample32U(factor);
            else if (TypeCode == TypeCode.Single) Resample32F(factor);
            else
            {
                throw new NotImplementedException($"Differencing not implemented for Bps = {Bps}");
            }

            // Sizes are truncated; a 1001-pixel width with a factor of 2 gives 500.
            var width = FullExtent.Width / factor;
            var height = FullExtent.Height / factor;
            fullExtent.Size = new Size(width, height);
            // The valid extent's offset and size are scaled about the new origin; an offset of
            // (10, 6) with a factor of 2 becomes (5, 3).
            Size diff = ValidExtent.Location.Subtract(FullExtent.Location).DivideBy(factor);
			validExtent = new Rectangle(FullExtent.Location + diff, ValidExtent.Size.DivideBy(factor));
        }

        /// <summary>
        /// Sanity checks on image buffer length and Extent sizes
        /// </summary>
        /// <param name="image"></param>
        /// <param name="fullExtent"></param>
        /// <param name="spp"></param>
        /// <param name="bps"></param>
        protected virtual void ValidateImageAndExtent(byte[] image, Rectangle fullExtent, int spp, int bps)
        {
            if (image.Length != fullExtent.Size.Area() * spp * bps)
				throw new ArgumentException($"Image length is {image.Length}. Extent size is {fullExtent.Size}. "
							 + $"Should have {spp} samples per pixel and {bps} bytes per sample.");
		}

        #region - Downsampling -

        private void Resample(int factor)
        {
            // The new byte count is the reduced area x Spp; each 16- and 32-bit variant also
            // multiplies by its sample size.
            var mod = (FullExtent.Size).DivideBy(factor).Area() * Spp;
            var temp = ArrayPool.Alloc(mod);
            Extent.ReSample(ref temp, Image, FullExtent.Size, Spp, new Rectangle(Point.Empty, FullExtent.Size),
                factor, RESAMPLETYPES.MEDIUM_LINEAR);
            // The old buffer is freed only after resampling has read it.
            ArrayPool.Free(Image);
            Image = temp;
            CheckSize(mod);
        }

        private void Resample16U(int factor)
        {
            var mod = (FullExtent.Size).DivideBy(factor).Area() * Spp * 2;
            var temp = ArrayPool.Alloc(mod);
            Extent.ReSampleAsUInt16(ref temp, Image, FullExtent.Size, Spp,
                new Rectangle(Point.Empty, FullExtent.Size),
                factor, RESAMPLETYPES.MEDIUM_LINEAR);
            ArrayPool.Free(Image);
            Image = temp;
            CheckSize(mod);
        }

        private void Resample16S(int factor)
        {
            var mod = (FullExtent.Size).DivideBy(factor).Area() * Spp * 2;
            var temp = ArrayPool.Alloc(mod);
            Extent.ReSampleAsInt16(ref temp, Image, FullExtent.Size, Spp, new Rectangle(Point.Empty, FullExtent.Size),
                factor, RESAMPLETYPES.MEDIUM_LINEAR);
            ArrayPool.Free(Image);
            Image = temp;
            CheckSize(mod);
        }

        private void Resample32U(int factor)
        {
            var mod = (FullExtent.Size).DivideBy(factor).Area() * Spp * 4;
            var temp = ArrayPool.Alloc(mod);
            Extent.ReSampleAsUInt32(ref temp, Image, FullExtent.Size, Spp,
                new Rectangle(Point.Empty, FullExtent.Size),
                factor, RESAMPLETYPES.MEDIUM_LINEAR);
            ArrayPool.Free(Image);
            Image = temp;
            CheckSize(mod);
        }

        private void Resample32F(int factor)
        {
            var mod = (FullExtent.Size).DivideBy(factor).Area() * Spp * 4;
            var temp = ArrayPool.Alloc(mod);
            Extent.ReSampleAsFloat(ref temp, Image, FullExtent.Size, Spp,
                new Rectangle(Point.Empty, FullExtent.Size),
                factor, RESAMPLETYPES.MEDIUM_LINEAR);
            ArrayPool.Free(Image);
            Image = temp;
            CheckSize(mod);
        }

        /// <summary>
        /// A size mismatch is only logged at debug level and never thrown.
        /// </summary>
        public void CheckSize(int size)
        {
            if (size != Image.Length)
            {
                Log.TraceDebug(
                    $"Very strange. Array is {Image.Length} bytes long but calculated size is {size}");
            }
        }
        #endregion

        #region - Band-subset -

        /// <summary>
        /// Take 1/x the size of buffer containing B "BGR" images.
        /// Get result as 1 "B" image.
        /// </summary>
        /// <param name="plane">The output band to create.</param>
        public void ExtractPlane(int plane)
        {
            if (Bps != 1) throw new NotImplementedException($"Bytes per sample must be 1, not {Bps}");

            // plane is zero-based, so valid values run from 0 to Spp - 1.
            if (plane >= Spp) throw new ArgumentOutOfRangeException($"Requested plane {plane} but there are only {Spp} samples per pixel.");

            // Bps is always 1 at this point, so the single band needs width x height bytes.
            var mod = FullExtent.Size.Area() * Bps;
            var temp = ArrayPool.Alloc(mod);
            General.ExtractPlane(ref temp, Image, FullExtent.Size, Spp, plane);
            ArrayPool.Free(Image);
            Image = temp;
            Spp = 1;
            CheckSize(mod);
        }
        #endregion

        /// <summary>
        /// Ask of the Field intersects the given rectangle at all done simply
        /// by checking to see if the intersect is the Empty rectangle.
        /// </summary>
        /// <param name="rect">Any rectangle in the same coordinate space as the Field's FullExtent</param>
        /// <returns></returns>
        public bool IntersectsWith(Rectangle rect)
        {
            return !IntersectionIsEmpty(FullExtent, rect);
        }

        #region - IO -

        private void ReadStrips(Tiff tiff)
        {
            int count = tiff.NumberOfStrips;
            bool compressed = !(tiff.Compression == LibTIFF.CompressionType.Uncompressed);
            int i;
            ulong position = 0;
            // A single buffer is reused for every strip; each strip is at most StripSize bytes.
            byte[] strip = new byte[tiff.StripSize];

            for (i = 0; i < count; i++)
            {
			    int bytesRead = ReadEncodedOrRawStrip(tiff, i, strip, compressed);

				if (bytesRead < 0)
				{
					throw new Exception($"Could not read strip {i} of the TIFF file.");
				}

				long remaining = Image.LongLength - (long)position;
				// The last strip can be padded past the image end, so copying stops at the
				// buffer's length.
				if (remaining <= 0) break;
				if (bytesRead > remaining) bytesRead = (int)remaining;

				Array.Copy(strip, 0, Image, (long)position, bytesRead);

                position += (ulong)bytesRead;
            }
        }

        private int ReadEncodedOrRawStrip(Tiff tiff, int i, byte[] strip, bool compressed)
        {
            // Compressed strips are decoded, while uncompressed strips are read raw to skip the
            // codec.
            if (compressed) return tiff.ReadEncodedStrip(i, strip, strip.Length);

            return tiff.ReadRawStrip(i, strip, strip.Length);
        }

        protected static bool IntersectionIsEmpty(Rectangle r1, Rectangle r2)
        {
            var rect = Rectangle.Intersect(r1, r2);
            // A zero-width or zero-height overlap counts as empty, even when Intersect returns a
            // non-empty Location.
            return (rect.Width == 0 || rect.Height == 0);
        }

        public void Dispose()
        {
            // Image is cleared so that nothing uses the buffer once it has gone back to the pool.
            ArrayPool.Free(Image);
            Image = null;
        }

        #endregion
    }
}
