/*
 * Finds the left and right edges of a sample and blanks what lies outside them. The image is cut
 * into eight horizontal bands. Each band's column means are convolved with a centre-minus-flanks
 * kernel, and the strongest peak in the outer 120 columns at each end is kept only if it passes
 * absolute and relative level tests. When at least three bands report a line on a side, the image
 * beyond the innermost line plus a margin is filled with a population-limit value.
 */
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Lego.Data
{
    public static class SampleEdgeLineDetector
    {
        /// <summary>
        /// A side is trimmed only when at least this many of the eight bands report a line on it.
        /// </summary>
        private const int MinLineCount = 3;
        private const int LineMargin = 6;
        private const int EdgeLineSliceCount = 8;
        private const int LineDetectSearchEdgeWidth = 120;
        private const int ConvolveFlankWidth = 8;

        /// <summary>
        /// Returns the per-band pairs rather than the image; trimming happens through
        /// General.SetAllRegion writes on the image.
        /// </summary>
        public static List<(int? frontLineX, int? backLineX)> TrimSampleToEdges(ushort[,] image)
        {
            var lineCoordinatePairs = GetLineCoordinates(image);

            var frontDominantCount = lineCoordinatePairs.Count(a => a.frontLineX.HasValue);
            int frontEdgeX;
            if (frontDominantCount >= MinLineCount)
            {
                // The largest front position makes the trim cover every band's line; lines at 40,
                // 42 and 45 give frontEdgeX = 51, filling columns 0 to 50.
                frontEdgeX = lineCoordinatePairs.Where(a => a.frontLineX.HasValue).Max(a => a.frontLineX.Value) + LineMargin;
            }
            else
            {
                frontEdgeX = 0;
            }

            var backDominantCount = lineCoordinatePairs.Count(a => a.backLineX.HasValue);
            int backEdgeX;
            if (backDominantCount >= MinLineCount)
            {
                // The smallest back position mirrors this; lines at 975, 980 and 990 in a
                // 1024-wide image give backEdgeX = 969 and a filled strip 55 columns wide.
                backEdgeX = lineCoordinatePairs.Where(a => a.backLineX.HasValue).Min(a => a.backLineX.Value) - LineMargin;
            }
            else
            {
                backEdgeX = image.Width() - 1;
            }

            // Population limits are computed only if a side needs trimming, and popLimits[0] fills
            // both regions.
            if (frontEdgeX > 0 || backEdgeX < image.Width() - 1)
            {
                ushort[] popLimits = null;
                Inspect.PopulationLimits(ref popLimits, image, 0.2f, 0.5f);

                var imageSize = image.Size();

                if (frontEdgeX > 0)
                {
                    var frontRegion = new Rectangle(Point.Empty, new Size(frontEdgeX, imageSize.Height));
                    General.SetAllRegion(ref image, frontRegion, popLimits[0]);
                }
                if (backEdgeX < image.Width() - 1)
                {
                    var backRegion = new Rectangle(backEdgeX, 0, imageSize.Width - backEdgeX, imageSize.Height);
                    General.SetAllRegion(ref image, backRegion, popLimits[0]);
                }
            }

            return lineCoordinatePairs;
        }

        // Take 8 slices along the Y axis of the image.  Look for black lines in the 120 pixels at each end of each slice.
        private static List<(int? frontLineX, int? backLineX)> GetLineCoordinates(ushort[,] image)
        {
            var sliceCoordinatePairs = new List<(int? frontLineX, int? backLineX)>();

            // Integer division: a height of 1000 gives 125-row bands, and any remainder rows at
            // the bottom are never examined.
            int sliceHeightInPixels = image.Height() / EdgeLineSliceCount;
            for (var sliceNumber = 0; sliceNumber < EdgeLineSliceCount; sliceNumber++)
            {
                ushort[,] imageSlice = null;
                var sliceRect = new Rectangle(0, sliceNumber * sliceHeightInPixels, image.Width(), sliceHeightInPixels);

                Extent.ExtractRegion(ref imageSlice, image, sliceRect);
                var frontBackPair = CoordinatesForVerticalSlice(imageSlice);
                sliceCoordinatePairs.Add(frontBackPair);
            }

            return sliceCoordinatePairs;
        }

        // Examine 120 pixels at both ends of the slice.
        // If we find a dark line there, its position marks the edge of the sample.
        private static (int? frontLineX, int? backLineX) CoordinatesForVerticalSlice(ushort[,] imageSlice)
        {
            // Sum pixels in each column
            double[] columnSums = null;
            Inspect.ColumnSum(ref columnSums, imageSlice);

            // Turn the column values into 1D image of average column pixel values.
            var height = imageSlice.Height();
            columnSums = columnSums.Select(a => a / height).ToArray();

            // Convolve it with the line detection kernel.
            var convolved = ConvolveVector(columnSums, ConvolveFlankWidth);

            var leftSkipToPeakIndex = ArrayUtil.MaxIndex(convolved.Take(LineDetectSearchEdgeWidth).ToArray());
            int? leftLineIndex;
            if (ConvolvedIndexPassesCriteria(convolved, leftSkipToPeakIndex, EdgeSide.LeftSide))
            {
                leftLineIndex = leftSkipToPeakIndex;
            }
            else
            {
                leftLineIndex = null;
            }

            // Adding rightSkipCount converts the index within the last 120 columns back to a
            // column index; a width of 1024 gives an offset of 904.
            var rightSkipCount = imageSlice.Width() - LineDetectSearchEdgeWidth;
            var rightSkipToPeakIndex = ArrayUtil.MaxIndex(convolved.Skip(rightSkipCount).ToArray()) + rightSkipCount;
            int? rightLineIndex;
            if (ConvolvedIndexPassesCriteria(convolved, rightSkipToPeakIndex, EdgeSide.RightSide))
            {
                rightLineIndex = rightSkipToPeakIndex;
            }
            else
            {
                rightLineIndex = null;
            }

            return (frontLineX: leftLineIndex, backLineX: rightLineIndex);
        }

        // A value in the convolved array is significant if it is at least 8 times higher than the values just inside it
        // and 1.5 times higher than any value further out.
        private static bool ConvolvedIndexPassesCriteria(double[] convolved, int convolvedIndex, EdgeSide side)
        {
            // The amount of black we are looking for is the absolute indication of the presence of a black border
            double levelMeasured = convolved[convolvedIndex];
            // The first test is absolute: below the configured threshold the side reports no line.
            if (levelMeasured >= ConfigHelper.OverviewFlowCellLineThreshold)
            {
                Range<int> central;
                int otherIndex;
                if (side == EdgeSide.LeftSide)
                {
                    // The inside neighbourhood lies 8 to 24 samples from the peak toward the image
                    // centre, which is right of a left peak and left of a right peak.
                    central = new Range<int>(convolvedIndex + 8, convolvedIndex + 24);
                }
                else
                {
                    central = new Range<int>(convolvedIndex - 24, convolvedIndex - 8);
                }

                // The window starts one before central.Min and holds 16 samples; a left peak at 50
                // checks indices 57 to 72 and must be at least eight times their maximum.
                otherIndex = central.Min - 1;
                int tempVal1 = central.Max - central.Min;
                double maxTemp = convolved.Skip(otherIndex).Take(tempVal1).Max();

                if (levelMeasured >= maxTemp * 8d)
                {
                    int maxIndex = convolved.Length - 1;
                    Range<int> outer;
                    if (side == EdgeSide.LeftSide)
                    {
                        // The outside window runs from the peak to the image end, skipping the
                        // samples right next to the peak; a left peak at 50 checks indices 0 to
                        // 41.
                        outer = new Range<int>(0, Math.Max(0, convolvedIndex - 8));
                    }
                    else
                    {
                        outer = new Range<int>(Math.Min(maxIndex, convolvedIndex + 8), maxIndex);
                    }

                    otherIndex = outer.Min; 
                    tempVal1 = outer.Max - outer.Min;
                    // An empty outside window counts as 0, so in that case the peak only needs to
                    // be positive.
                    double max2 = tempVal1 > 0 ? convolved.Skip(otherIndex).Take(tempVal1).Max() : 0;
                    return levelMeasured > max2 * 1.5;
                }
            }

            return false;
        }

        // Convolve the input signal with a kernel that is +1 in the center and -1 on the flanks,
        // reflecting the signal at its ends.  Returns the convolved signal.
        private static double[] ConvolveVector(double[] inputSignal, int convolveMaskFlankWidth)
        {
            // With flank width 8, centralOffset is 4: indices 4 to 12 become +1 and indices 0 to 3
            // and 13 to 16 stay −1. The kernel therefore sums to 1, and a flat signal of value v
            // convolves to v.
            int centralOffset = convolveMaskFlankWidth / 2;

            var kernelSize = 2 * convolveMaskFlankWidth + 1;
            var convolveKernel = new double[kernelSize];
            ArrayUtil.AssignAll(convolveKernel, -1d);
            int kernelIndex;
            for (kernelIndex = centralOffset; kernelIndex <= 3 * centralOffset; kernelIndex++)
            {
                convolveKernel[kernelIndex] = 1.0;
            }

            int inputMaxIndex = inputSignal.Length - 1;
            var result = new double[inputSignal.Length];
            int sample;

            for (sample = 0; sample < inputSignal.Length; sample++)
            {
                double sum = default;
                int kernel = default;
                int flankOffset;
                int offset;

                for (flankOffset = -convolveMaskFlankWidth; flankOffset <= convolveMaskFlankWidth; flankOffset++)
                {
                    // Indices are mirrored at both ends without repeating the edge sample: −3
                    // becomes 3, and with inputMaxIndex 999 an index of 1002 becomes 996.
                    offset = Math.Abs(flankOffset + sample);
                    offset = offset > inputMaxIndex ? inputMaxIndex - (offset - inputMaxIndex) : offset;

                    sum += inputSignal[offset] * convolveKernel[kernel++];
                }

                result[sample] = sum;
            }

            return result;
        }

        private enum EdgeSide { LeftSide, RightSide };
    }
}
