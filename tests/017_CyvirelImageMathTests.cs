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
    }
}
