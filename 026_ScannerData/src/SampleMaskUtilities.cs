/*
 * Pastes a sample mask onto the pixel grid of a force-scan mask, then raises every force-scan
 * pixel to at least 1. The result has the force mask's extent and size. A sample mask that
 * overruns the force mask is logged as an error and clipped to the overlap before it is inserted.
 */
using System.Drawing;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;

namespace Scanner.Data
{
    public static class SampleMaskUtilities
    {
        public static MonoImageWithExtent<byte> MergeSampleAndForceScanMask(MonoImageWithExtent<byte> sampleMask, MonoImageWithExtent<byte> forceMask)
        {
            byte[,] multiplyMask = null;
            General.SetAllMask(ref multiplyMask, forceMask.Image, 1);

            byte[,] source = new byte[forceMask.ImageSizePixels.Height, forceMask.ImageSizePixels.Width];

            Point startPixel = forceMask.MapToPixel(sampleMask.Extent.Location);
            // endPixel is inclusive: a 100 by 50 sample starting at (10, 5) ends at (109, 54).
            Point endPixel = startPixel + sampleMask.ImageSizePixels - new Size(1, 1);

            byte[,] image = sampleMask.Image;

            if (!ArrayUtil.Rectangle(source).Contains(startPixel) ||
                !ArrayUtil.Rectangle(source).Contains(endPixel))
            {
                Log.TraceError(string.Format("Scan region {0} extends beyond force scan mask {1}",
                    sampleMask.Extent, forceMask.Extent));

                Log.TraceError(string.Format("startPixel {0}, endPixel {1}, forceScanSize {2}",
                    startPixel, endPixel, ArrayUtil.Rectangle(source)));

                Point loc = startPixel.FitWithin(ArrayUtil.Rectangle(source));
                Point point = endPixel.FitWithin(ArrayUtil.Rectangle(source));
                // The ROI is the overlap in the sample image's own coordinates. For a start of
                // (-10, 20) and an end of (39, 69) in a 100 by 100 grid, loc is (0, 20), so the
                // ROI starts at (10, 0) and is 40 wide, dropping the 10 columns past the left
                // edge.
                Rectangle roi =
                    new Rectangle(loc - new Size(startPixel),
                        new Size(point) - new Size(loc) + new Size(1, 1));

                Extent.ExtractRegion(ref image, image, roi, BORDER.ZERO);
                startPixel = loc;
            }

            Insert.Region(ref source, image, startPixel);
            Combine.GreaterOf(ref source, source, multiplyMask);

            return new MonoImageWithExtent<byte>()
            {
                Extent = forceMask.Extent, 
                Image = source
            };
        }
    }
}
