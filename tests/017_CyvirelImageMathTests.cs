using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using Xunit;

namespace Tests
{
    public class CyvirelImageMathTests
    {
        [Fact]
        public void NelderMeadSimplex_FindsMinimumOfQuadratic()
        {
            var result = NelderMeadSimplex.Optimize(new[] { 0.0, 0.0 }, 1e-12, 5000,
                p => (p[0] - 3) * (p[0] - 3) + 2 * (p[1] + 1) * (p[1] + 1) + 5);

            Assert.Equal(SimplexTerminationReason.Converged, result.TerminationReason);
            Assert.Equal(3.0, result.Constants[0], 3);
            Assert.Equal(-1.0, result.Constants[1], 3);
            Assert.Equal(5.0, result.ErrorValue, 6);
        }

        [Fact]
        public void NelderMeadSimplex_StopsAtEvaluationLimit()
        {
            var result = NelderMeadSimplex.Optimize(new[] { 10.0 }, 0, 20, p => p[0] * p[0]);

            Assert.Equal(SimplexTerminationReason.MaxFunctionEvaluations, result.TerminationReason);
            Assert.True(result.EvaluationCount >= 20);
        }

        [Fact]
        public void PureSpectrumErrorOfAnExactFitWithADarkChannelIsZero()
        {
            // The first channel measures 0; the fit explains every channel, so nothing is left.
            Assert.Equal(0.0, ComputePureSpectrum.CPSError(new[] { 0.0, 1.0 }, new List<double[]> { new[] { 0.0, 1.0 } }, new[] { 1.0 }, 1.0));
        }

        [Fact]
        public void Centers_CentroidIsMeanColumnAndRowPerLabel()
        {
            var labels = new int[3, 5];
            labels[0, 2] = 1; labels[2, 4] = 1;
            labels[1, 0] = 2;

            Dictionary<int, PointF> coords = null;
            Centers.CentroidCoords(ref coords, labels, out var valid);

            Assert.Equal(new[] { 1, 2 }, coords.Keys.OrderBy(k => k));
            Assert.Equal(new PointF(3, 1), coords[1]);
            Assert.Equal(new PointF(0, 1), coords[2]);
            Assert.Equal(255, valid[1]);

            var mask = new byte[3, 5];
            mask[0, 2] = 1;
            Centers.CentroidCoordsMask(ref coords, labels, mask, out valid);
            Assert.Equal(new PointF(2, 0), coords[1]);
            Assert.False(coords.ContainsKey(2));
        }

        [Fact]
        public void Gaussian1DKernel_SumsToOneAndIsCappedByMaxLength()
        {
            float[] kernel = Transform.Gaussian1DKernel(1.5f, 21);
            Assert.Equal(17, kernel.Length);
            Assert.Equal(1.0, kernel.Sum(), 5);
            Assert.Equal(kernel[0], kernel[16]);
            Assert.True(kernel[8] > kernel[7]);

            Assert.Equal(9, Transform.Gaussian1DKernel(1.5f, 9).Length);
        }

        [Fact]
        public void LabelImageWithBackground_LabelsTwoBlobsAsTwo()
        {
            var mask = new byte[6, 6];
            mask[0, 0] = mask[0, 1] = mask[1, 0] = 255;
            mask[4, 4] = mask[4, 5] = mask[5, 5] = 7;

            ushort[,] labels = null;
            int count = Segmentation.LabelImageWithBackground(ref labels, mask, (byte)0, true);

            Assert.Equal(2, count);
            Assert.Equal(labels[0, 0], labels[1, 0]);
            Assert.NotEqual(labels[0, 0], labels[5, 5]);
            Assert.Equal(labels[4, 4], labels[5, 5]);
            Assert.Equal(0, labels[3, 3]);
        }

        [Fact]
        public void LabelImageWithBackground_DiagonalNeighboursJoinOnlyWhenEightConnected()
        {
            var mask = new byte[2, 2];
            mask[0, 0] = mask[1, 1] = 1;

            uint[,] labels = null;
            Assert.Equal(1, Segmentation.LabelImageWithBackground(ref labels, mask, (byte)0, true));
            Assert.Equal(2, Segmentation.LabelImageWithBackground(ref labels, mask, (byte)0, false));
        }

        [Fact]
        public void Threshold_SetsOnlyPixelsStrictlyAboveThreshold()
        {
            var im = new float[,] { { 0.5f, 1f, 1.5f } };
            byte[,] mask = null;
            Segmentation.Threshold(ref mask, im, 1f);
            Assert.Equal(new byte[] { 0, 0, 255 }, mask.Cast<byte>());
        }

        [Fact]
        public void ExtractRegion_FillsOutsidePixelsByBorderRule()
        {
            var im = new byte[,] { { 1, 2, 3 } };
            var region = new Rectangle(-2, 0, 7, 1);
            byte[,] outIm = null;

            Extent.ExtractRegion(ref outIm, im, region, BORDER.Zero);
            Assert.Equal(new byte[] { 0, 0, 1, 2, 3, 0, 0 }, outIm.Cast<byte>());
            Extent.ExtractRegion(ref outIm, im, region, BORDER.Nearest);
            Assert.Equal(new byte[] { 1, 1, 1, 2, 3, 3, 3 }, outIm.Cast<byte>());
            Extent.ExtractRegion(ref outIm, im, region, BORDER.Mirror);
            Assert.Equal(new byte[] { 2, 1, 1, 2, 3, 3, 2 }, outIm.Cast<byte>());
        }

        [Fact]
        public void ReSample_BinsToBlockMeanOrTakesTopLeftPixel()
        {
            var im = new ushort[,] { { 1, 3, 10, 10, 7 }, { 5, 7, 20, 20, 7 } };
            ushort[,] outIm = null;

            Extent.ReSample(ref outIm, im, 2, RESAMPLETYPES.DownBin);
            Assert.Equal(new ushort[] { 4, 15 }, outIm.Cast<ushort>());
            Extent.ReSample(ref outIm, im, 2, RESAMPLETYPES.DownSample);
            Assert.Equal(new ushort[] { 1, 10 }, outIm.Cast<ushort>());
        }

        [Fact]
        public void ValidateOutArray_ReallocatesWhenOutputMustNotAliasInput()
        {
            var im = new byte[2, 2];
            var outIm = im;
            Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref outIm, im);
            Assert.Same(im, outIm);
            Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref outIm, im, arraysMustDiffer: true);
            Assert.NotSame(im, outIm);
        }

        [Fact]
        public void ValidateRegion_AcceptsRightEdgeButRejectsLeftEdgeOutside()
        {
            var size = new SizePI(10, 10);
            InteropUtils.ValidateRegion(size, new RectanglePI(2, 2, 8, 8));
            Assert.Throws<ArgumentException>(() => InteropUtils.ValidateRegion(size, new RectanglePI(10, 0, 0, 1)));
            Assert.Throws<ArgumentException>(() => InteropUtils.ValidateRegion(size, new RectanglePI(2, 2, 9, 8)));
        }

        [Fact]
        public void ObjectStatistics_PerLabelMedianAndMeanLeaveOutBackground()
        {
            var labels = new[,] { { 0, 2, 2, 2, 2 }, { 5, 5, 5, 0, 0 } };
            var data = new[,] { { 100, 4, 1, 3, 2 }, { 9, 7, 8, 50, 60 } };
            Dictionary<int, int> medians = null;
            // Four values 1..4: the upper middle (3), no averaging; 7, 8, 9: 8; 50, 60, 100: 60.
            ShapeDescriptors.ObjectMedian(ref medians, data, labels, false);
            Assert.Equal(new Dictionary<int, int> { { 0, 60 }, { 2, 3 }, { 5, 8 } }, medians);
            ShapeDescriptors.ObjectMedian(ref medians, data, labels, true);
            Assert.Equal(new Dictionary<int, int> { { 2, 3 }, { 5, 8 } }, medians);

            var fdata = new float[,] { { 100, 4, 1, 3, 2 }, { 9, 7, 8, 50, 60 } };
            var mask = new byte[,] { { 1, 1, 1, 0, 0 }, { 1, 1, 1, 1, 1 } };
            Dictionary<int, float> means = null;
            ShapeDescriptors.ObjectMeanMask(ref means, fdata, labels, mask, true);
            Assert.False(means.ContainsKey(0));
            Assert.Equal(2.5f, means[2]);
            Assert.Equal(8f, means[5]);
            Dictionary<int, float> fmedians = null;
            ShapeDescriptors.ObjectMedian(ref fmedians, fdata, labels, true);
            Assert.Equal(new[] { 3f, 8f }, new[] { fmedians[2], fmedians[5] });
        }

        [Fact]
        public void GetMinMaxAxes_NearestAndFarthestPixelFromCentreWithinMask()
        {
            var labels = new[,] { { 1, 1, 1, 1 }, { 0, 0, 0, 3 } };
            var centers = new Dictionary<int, PointF> { { 1, new PointF(0, 0) }, { 3, new PointF(3, 1) } };
            Dictionary<int, float> min = null, max = null;
            // The mask keeps background pixels (whose label has no centre) out.
            ShapeDescriptors.GetMinMaxAxesMask(ref min, ref max, labels, centers, new byte[,] { { 1, 1, 1, 1 }, { 0, 0, 0, 1 } });
            Assert.Equal(new[] { 0f, 3f, 0f, 0f }, new[] { min[1], max[1], min[3], max[3] });
            // Only masked pixels count: label 1 keeps columns 1 and 2.
            var mask = new byte[,] { { 0, 1, 1, 0 }, { 0, 0, 0, 1 } };
            ShapeDescriptors.GetMinMaxAxesMask(ref min, ref max, labels, centers, mask);
            Assert.Equal(new[] { 1f, 2f }, new[] { min[1], max[1] });
            Assert.Equal(0f, max[0]);
        }

        [Fact]
        public void RegionArithmetic_PairsRegionWithOffsetInBAndClampsOnlyInside()
        {
            var a = new byte[,] { { 10, 20, 30, 40 } };
            var b = new byte[,] { { 5, 25, 1, 1 } };
            byte[,] outIm = null;
            // a's columns 1..2 pair with b's columns 0..1: 20 - 5 = 15, 30 - 25 = 5 held at 6.
            Combine.SubtractRegion(ref outIm, a, b, new Rectangle(1, 0, 2, 1), Point.Empty, 6, 200);
            Assert.Equal(new byte[,] { { 10, 15, 6, 40 } }, outIm);
            Assert.Throws<ArgumentException>(() => Combine.SubtractRegion(ref outIm, a, b, new Rectangle(1, 0, 2, 1), new Point(3, 0), 0, 255));
            // Division by zero gives the upper limit, 0 / 0 the lower one.
            float[,] q = null;
            Combine.Divide(ref q, new float[,] { { 6, 3, 0 } }, new float[,] { { 2, 0, 0 } }, -1f, 100f);
            Assert.Equal(new float[,] { { 3, 100, -1 } }, q);
        }

        [Fact]
        public unsafe void StripAccumulate_FillsColumnsUpToTileCountThenNormalizes()
        {
            var strip = new ushort[1, 4];
            var weights = new byte[4];
            var tile = new ushort[] { 10, 20 };
            fixed (ushort* t = tile)
            {
                // Tiles at columns 1 and 2 overlap at column 2; a third at 1 adds to column 1 only,
                // column 2 having taken its two tiles.
                Combine.StripAccumulate(strip, weights, (IntPtr)t, new Size(2, 1), 1, 2);
                Combine.StripAccumulate(strip, weights, (IntPtr)t, new Size(2, 1), 2, 2);
                Combine.StripAccumulate(strip, weights, (IntPtr)t, new Size(2, 1), 1, 2);
            }
            Assert.Equal(new byte[] { 0, 2, 2, 1 }, weights);
            Assert.Equal(new ushort[,] { { 0, 20, 30, 20 } }, strip);
            ushort[,] norm = null;
            Combine.StripNormalizeByColumn(ref norm, strip, weights);
            Assert.Equal(new ushort[,] { { 0, 10, 15, 20 } }, norm);
        }
    }
}
