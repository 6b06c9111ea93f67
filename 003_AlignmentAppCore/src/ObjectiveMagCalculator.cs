/*
 * Turns three overlapping brightfield images (a base image, one shifted in X and one shifted in Y)
 * into measured X and Y magnifications for one objective. It then grades how well the two agree.
 * The nominal stage shifts come from the image extents. Image registration measures the leftover
 * offset, and each magnification is the nominal value scaled by nominal shift over total shift.
 * The Y result is then checked against tolerance bands built around the X result.
 */
using System;
using System.Linq;
using Cyvirel.ImageMath;
using Lego.Data;
using Lego.Acquisition;
using Mango.Data;
using Scanner.Data;
using FenteRia;
using Dralaren.Acquisition;

namespace AlignmentApp.Core
{
    /// <summary>
    /// Helper class for <see cref="ObjectiveMagModel"/>
    /// </summary>

    public static class ObjectiveMagCalculator
    {
        /// <summary>
        /// Calculates the objective magnification.
        /// </summary>
        /// <param name="scanner">The <paramref name="scanner"/>.</param>
        /// <param name="baseImage">The <paramref name="baseImage"/>.</param>
        /// <param name="shiftInXImage">The <paramref name="shiftInXImage"/>.</param>
        /// <param name="shiftInYImage">The <paramref name="shiftInYImage"/>.</param>
        /// <param name="obj">The <paramref name="obj"/>.</param>
        /// <returns>The <see cref="MagCalculationResult"/>.</returns>

        public static MagCalculationResult Calculate(
            ILegoSlideScanner scanner, MonoImageWithExtent<UInt16> baseImage,
            MonoImageWithExtent<UInt16> shiftInXImage, MonoImageWithExtent<UInt16> shiftInYImage,
            Objective obj)
        {
            MagCalculationResult.CalculationStatus magCalcResult;

            // Both shifts come from the extents the caller assigned, so they equal the stage
            // offsets used to place the shifted images.
            double shiftInX = shiftInXImage.Extent.Left - baseImage.Extent.Left;
            double shiftInY = shiftInYImage.Extent.Top - baseImage.Extent.Top;
            // Registration may search at most 5% of each nominal shift. For example, a 0.6 shift
            // allows 0.03.
            var margin = 0.05;
            double expectedMag = obj.NominalMag;
            double maxDsInPix = shiftInX * margin;
            double maxDsInPixY = shiftInY * margin;
            double maxDangleInDegs = 0.0003;
            int imageBorderTrim = 3;

            double anErr;
            // The same anErr variable receives the error from both registrations and is only
            // logged.
            SizeD size = ImageRegistration.Coregister(baseImage, shiftInXImage, maxDsInPix, maxDangleInDegs,
                    imageBorderTrim, out anErr);
            Log.TraceDebug(string.Format("Distance error for {0} = {1}", obj.Name, anErr));
            Log.TraceDebug(string.Format("Size is for {0} = {1}", obj.Name, size));
            SizeD sizeY = ImageRegistration.Coregister(baseImage, shiftInYImage, maxDsInPixY, maxDangleInDegs,
                imageBorderTrim, out anErr);
            Log.TraceDebug(string.Format("Distance error for Y {0} = {1}", obj.Name, anErr));
            Log.TraceDebug(string.Format("Size of Y {0} = {1}", obj.Name, sizeY));
            // The registered X offset is added to the nominal shift. For example, with nominal mag
            // 10, shift 0.6 and size.Width 0.03, the result is 10 * 0.6 / 0.63 ≈ 9.52; a zero
            // offset leaves it at 10.
            double actualMagX = expectedMag * shiftInX / (size.Width + shiftInX);
            double actualMagY = expectedMag * shiftInY / (sizeY.Height + shiftInY);
            Log.TraceDebug(string.Format("Actual mag for {0} = {1}", obj, actualMagX));
            Log.TraceDebug(string.Format("Actual mag for Y {0} = {1}", obj, actualMagY));

            double xMPP = 1.0;
            // The tolerance is actualMagX divided by the sensor patch width, and the marginal band
            // is five times that. With a width of 1000 and actualMagX of 10, the bands are
            // 9.99–10.01 and 9.95–10.05.
            double pixelize = xMPP / scanner.VirtualSensorPatch.Width;
            double marginX = actualMagX * pixelize;
            var rangeX = new Range<double>(actualMagX - marginX, actualMagX + marginX);
            double pixelize2 = 5.0 / scanner.VirtualSensorPatch.Width;
            double marginX2 = actualMagX * pixelize2;
            var rangeX2 = new Range<double>(actualMagX - marginX2, actualMagX + marginX2);

            // The narrow band is tested first, so a Y value inside both bands counts as Success
            // rather than Marginal.
            if (rangeX.Contains(actualMagY))
            {
                magCalcResult = MagCalculationResult.CalculationStatus.Success;
            }
            else if (rangeX2.Contains(actualMagY))
            {
                magCalcResult = MagCalculationResult.CalculationStatus.Marginal;
            }
            else
            {
                magCalcResult = MagCalculationResult.CalculationStatus.XYMismatchExcessive;
            }

            return new MagCalculationResult(magCalcResult, actualMagX, actualMagY);
        }
    }
}
