/*
 * Cleans a ushort image for differential-z sample detection in a fixed sequence. It applies
 * repeated box dilation, Gaussian smoothing, max-resampling by postBinFactor, and then an equal
 * number of erosions followed by dilations. The returned array is the reduced image, not the
 * input.
 */
using Mango.Data;
using FenteRia;
using Cyvirel.ImageMath;

namespace Lego.Data
{
    /// <summary>
    /// A class containing methods needed for detecting a sample on a 
    /// glass slide using the differential-z method.
    /// </summary>
    public static class DifferentialZSampleDetector
    {
        #region Post Processing

        public static ushort[,] ApplyPostProcessing(this ushort[,] image, int maxPix, int gaussFilterPix, int postBinFactor, int postOpen)
        {
            RemoveSingularities(image, maxPix);

            // The kernel length is capped at 23 taps (2 * 11 + 1).
            float[] kernel = Transform.Gaussian1DKernel(gaussFilterPix, maxLength: 2 * 11 + 1);
            Transform.ConvolveImageWithKernel(ref image, image, kernel, kernel);

            ushort[,] smallImage = null;
            // Maximum resampling keeps the brightest pixel of each bin, so small bright regions
            // survive the size reduction.
            Extent.ReSample(ref smallImage, image, postBinFactor, RESAMPLETYPES.MAXIMUM);

            ClosingOperation(smallImage, postOpen);

            return smallImage;
        }

        /// <summary>
        /// Runs all the erosions before any dilation, each binaryErosionCount times. A count of
        /// zero leaves the image unchanged.
        /// </summary>
        private static void ClosingOperation(ushort[,] image, int binaryErosionCount)
        {
            for (int i = 0; i < binaryErosionCount; i++)
            {
                NonlinearFilters.ErodeBoxInPlace(ref image);
            }
            for (int i = 0; i < binaryErosionCount; i++)
            {
                NonlinearFilters.DilateBoxInPlace(ref image);
            }
        }


        private static void RemoveSingularities(ushort[,] image, int removalCount)
        {
            for (int i = 0; i < removalCount; i++)
            {
                NonlinearFilters.DilateBoxInPlace(ref image);
            }
        }

        #endregion
    }
}
