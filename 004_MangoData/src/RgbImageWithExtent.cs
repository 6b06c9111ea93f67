using System;
using System.Drawing;

using Cyvirel.ImageMath;
using FenteRia;

namespace Mango.Data
{
	public class RgbImageWithExtent : ImageWithExtent<byte[,,]>
	{
		public override Size ImageSizePixels { get { return FenteRia.ArrayUtil.Size(Image); } }

		/// <summary>
		/// Crops a rectangular region within this Image. The region must intersect this Image.
		/// The Image of the new object will be a copy of the cropped portion of this image.
		/// </summary>
		/// <param name="toSampleRegion">A rectangle in sample coordinates</param>
		/// <returns>A new RgbImageWithExtent containing the specfied rectangle</returns>
		/// <exception cref="System.ArgumentException">Thrown when the provided Rectangle does not intersect the source region</exception>
		public RgbImageWithExtent Crop(RectangleD toSampleRegion)
		{
			if (!toSampleRegion.IntersectsWith(Extent))
				throw new System.ArgumentException("Cropped region is not within image.");

			// The crop is clamped to the image extent, so a rectangle that only partly overlaps
			// yields just the overlapping part.
			toSampleRegion.IntersectWith(Extent);

			// Calculate the location and cropping in pixels
			Point pixelPoint = MapToPixel(toSampleRegion.Location);
			// Dividing the microns by the pixel size gives pixels, e.g. 10 µm at 0.5 µm per pixel
			// gives 20 pixels.
			System.Drawing.Size pixelSize = (toSampleRegion.Size / PixelSizeMicrons).ToSize;
			System.Drawing.Rectangle pixelRect = new System.Drawing.Rectangle(pixelPoint, pixelSize);
			// Copy the image data, cropping it
			byte[,,] newImage = Image;
			// When the crop covers the whole array the original array is reused rather than
			// copied.
			if (pixelRect != ArrayUtil.Rectangle(newImage))
			{
				byte[,,] cropped = newImage;
				Cyvirel.ImageMath.Extent.ExtractRegion(ref cropped, cropped, pixelRect, Cyvirel.ImageMath.BORDER.Zero);
				newImage = cropped;
			}
			// The extent is rebuilt from whole pixels, so it can differ slightly from the
			// requested rectangle.
			return new RgbImageWithExtent() { Image = newImage, Extent = new RectangleD(MapToSample(new Point(pixelPoint.X, pixelPoint.Y)), PixelSizeMicrons * pixelSize) };
		}

		/// <summary>
		/// Downsamples this image by the given binFactor.  Not to be confused with the device binFactor, these are actual pixels.  Example:  giving a binFactor of 4 will average a 4x4 set of pixels into one pixel.
		/// </summary>
		/// <param name="binFactor"></param>
		/// <returns></returns>
		public RgbImageWithExtent Bin(int binFactor)
		{
			// Binning by 1 returns a new wrapper that shares the same pixel array.
			if (binFactor == 1)
				return new RgbImageWithExtent() { Image = this.Image, Extent = this.Extent };
			// The size of the binned image - will be smaller than this by binFactor
			SizeD binnedSizeMicrons = DrawingUtil.SnapToGrid(this.ImageSizePixels, binFactor) * PixelSizeMicrons;
			RectangleD binnedExtent = new RectangleD(this.Extent.Location, binnedSizeMicrons);
			byte[,,] binned = null;
			Cyvirel.ImageMath.Extent.ReSample(ref binned, Image, binFactor, Cyvirel.ImageMath.RESAMPLETYPES.DownBin);
			return new RgbImageWithExtent() { Image = binned, Extent = binnedExtent };
		}

		/// <summary>
		/// Extracts a single plane into its own Image.  Defaults to the green plane if no plane is specified
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public MonoImageWithExtent<byte> MonoPlane(int index=1)
		{
			byte[,] bband = null;
			// The default index 1 is the green plane, according to the summary; the result keeps
			// the same extent as the colour image.
			Cyvirel.ImageMath.General.ExtractPlane(ref bband, Image, index);
			return new MonoImageWithExtent<byte>() { Image = bband, Extent = this.Extent };
		}
	}
}
