/*
 * Wraps two-dimensional pixel arrays with their physical extent so they can be cropped and binned
 * in micron coordinates. Crop turns a micron rectangle into a pixel rectangle through MapToPixel
 * and PixelSizeMicrons, extracts that region with Cyvirel.ImageMath, and rebuilds the extent from
 * the whole pixels kept. Bin shrinks the array by an integer factor and rescales the extent to
 * match. Both methods dispatch on the runtime pixel type. They route T[,] through object casts to
 * the concrete short, ushort, byte or float array that the library call needs.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using FenteRia;
using Cyvirel.ImageMath;

namespace Mango.Data
{
    public partial class MonoImageTile : ImageTile<byte[,]>
    {
        public override Size Size
        {
            // The tile size is read from the dimensions of the byte array itself.
            get { return FenteRia.ArrayUtil.Size(Image); }
        }
    }

    public class MonoImageWithExtent<T> : ImageWithExtent<T[,]>
    {
        #region Overridden

        public override System.Drawing.Size ImageSizePixels
        {
            get { return FenteRia.ArrayUtil.Size(Image); }
        }

        #endregion

        /// <summary>
        /// Crop and image to a user-specified region on the scanned slide.
        /// Note that the image is only cropped to the pixel level, so if requested
        /// region spans parts of pixels, the resulting image will be larger than requested.
        /// </summary>
        /// <param name="toSampleRegion"></param>
        /// <returns></returns>
        public MonoImageWithExtent<T> Crop(RectangleD toSampleRegion)
        {
            // A region wholly outside the image is rejected before any pixel math; a partial
            // overlap is allowed and clipped on the next step.
            if (!toSampleRegion.IntersectsWith(Extent)) throw new ArgumentException("Requested crop region does not intersect image.");

            // Clips the requested region to the image extent so that the pixel rectangle built
            // below does not reach past the array.
            toSampleRegion.IntersectWith(Extent);
            Point p = MapToPixel(toSampleRegion.Location);
            // Converts the micron size to pixels; for example, a 10 x 4 micron region at 0.5
            // microns per pixel gives 20 x 8 pixels.
            SizeD s = toSampleRegion.Size / PixelSizeMicrons;
            Rectangle r = new Rectangle(p, s.ToSize);
            T[,] a = Image;


            // conditionally avoid cropping a copy:
            if (r != FenteRia.ArrayUtil.Rectangle(a))
            {
                // Only Int16, UInt16 and Byte pixels can be cropped, and any other element type
                // throws. ExtractRegion writes into its ref argument, which is then cast back to
                // T[,].
                switch (System.Type.GetTypeCode(typeof(T)))
                {
                    case TypeCode.Int16:
                        short[,] image16s = (object)a as short[,];
                        Cyvirel.ImageMath.Extent.ExtractRegion(ref image16s, image16s, r, Cyvirel.ImageMath.BORDER.Nearest);
                        a = (object)image16s as T[,];
                        break;
                    case TypeCode.UInt16:
                        ushort[,] image16u = (object)a as ushort[,];
                        Cyvirel.ImageMath.Extent.ExtractRegion(ref image16u, image16u, r, Cyvirel.ImageMath.BORDER.Nearest);
                        a = (object)image16u as T[,];

                        break;
                    case TypeCode.Byte:
                        byte[,] image08 = (object)a as byte[,];
                        Cyvirel.ImageMath.Extent.ExtractRegion(ref image08, image08, r, Cyvirel.ImageMath.BORDER.Nearest);
                        a = (object)image08 as T[,];
                        break;
                    default:
                        throw new InvalidOperationException("this pixel format is not supported.");
                }
            }

            // The new extent is rebuilt from the pixel rectangle rather than from the requested
            // region, so it covers whole pixels.
            return new MonoImageWithExtent<T>() {
                Image = a,
                Extent = new RectangleD(MapToSample(r.Location), this.PixelSizeMicrons * r.Size)
            };
        }


        public MonoImageWithExtent<T> Bin(int binFactor)
        {
            // A factor of 1 returns a new wrapper that shares the same pixel array and extent
            // instead of copying them.
            if (binFactor == 1)
            {
                return new MonoImageWithExtent<T>()
                {
                    Image = this.Image,
                    Extent = this.Extent
                };
            }

            // The binned extent keeps the original origin. Its size is the pixel size snapped by
            // SnapToGrid with binFactor, multiplied by the original pixel size in microns.
            SizeD newSizeMicrons = DrawingUtil.SnapToGrid(this.ImageSizePixels, binFactor) *
                this.PixelSizeMicrons;
            RectangleD newExtent = this.Extent;
            RectangleD extent = new RectangleD(newExtent.Location, newSizeMicrons);
            RESAMPLETYPES resampleOptions = RESAMPLETYPES.DownBin;


            // Binning supports Byte, UInt16 and Single pixels, which is a different set from Crop.
            // Any other element type falls through to the exception after the switch.
            switch (System.Type.GetTypeCode(this.Image.GetType().GetElementType()))
            {
                case TypeCode.Byte:
                    byte[,] outputY08 = null;
                    // ReSample fills the output array passed by ref, which starts as null, using
                    // DownBin resampling.
                    Cyvirel.ImageMath.Extent.ReSample(ref outputY08, (object)this.Image as byte[,], binFactor, resampleOptions);
                    return new MonoImageWithExtent<T>()
                    {
                        Image = (object)outputY08 as T[,],
                        Extent = extent,
                    };
                case TypeCode.UInt16:
                    ushort[,] outputY16 = null;
                    Cyvirel.ImageMath.Extent.ReSample(ref outputY16, (object)this.Image as ushort[,], binFactor, resampleOptions);
                    return new MonoImageWithExtent<T>()
                    {
                        Image = (object)outputY16 as T[,],
                        Extent = extent,
                    };
                case TypeCode.Single:
                    float[,] outputYSP = null;
                    Cyvirel.ImageMath.Extent.ReSample(ref outputYSP, (object)this.Image as float[,], binFactor, resampleOptions);
                    return new MonoImageWithExtent<T>()
                    {
                        Image = (object)outputYSP as T[,],
                        Extent = extent,
                    };
            }

            throw FenteRia.EnumUtils.UnrecognizedException(System.Type.GetTypeCode(this.Image.GetType().GetElementType()), "image element type");
        }
    }
}
