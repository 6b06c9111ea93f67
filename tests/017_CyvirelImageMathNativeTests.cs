using System.Collections.Generic;
using System.Drawing;
using Cyvirel.ImageMath;
using Xunit;

namespace Tests
{
    // The native ImageMathNative and SmilNative libraries through 017's public wrappers; every
    // expected value is worked out by hand from the small input.
    public class CyvirelImageMathNativeTests
    {
        [Fact]
        public void CopyConvertRoundsAndSaturates()
        {
            byte[,] b = null;
            General.ToByte(ref b, new float[,] { { -3.2f, 1.5f }, { 254.6f, 300f } });
            Assert.Equal(new byte[,] { { 0, 2 }, { 255, 255 } }, b);
            float[,] f = null;
            General.ToFloat(ref f, new ushort[,] { { 7, 65535 } });
            Assert.Equal(new float[,] { { 7f, 65535f } }, f);
        }

        [Fact]
        public void PlanesAndRegionsGoToTheirPlaces()
        {
            var cube = new byte[2, 2, 3];
            General.InsertPlane(ref cube, new byte[,] { { 1, 2 }, { 3, 4 } }, 1);
            Assert.Equal(4, cube[1, 1, 1]);
            Assert.Equal(0, cube[1, 1, 0]);
            byte[,] plane = null;
            General.ExtractPlane(ref plane, cube, 1);
            Assert.Equal(new byte[,] { { 1, 2 }, { 3, 4 } }, plane);

            // 2x2 inserted at (2, 1) into 3x3: its right column falls outside and is clipped.
            var outIm = new byte[3, 3];
            Insert.Region(ref outIm, new byte[,] { { 5, 6 }, { 7, 8 } }, new Point(2, 1));
            Assert.Equal(new byte[,] { { 0, 0, 0 }, { 0, 0, 5 }, { 0, 0, 7 } }, outIm);
            // Background mode writes only the input pixels that differ from bkgVal (0).
            var labels = new ushort[,] { { 1, 1 }, { 1, 1 } };
            Insert.RegionToBackground(ref labels, new ushort[,] { { 0, 9 }, { 0, 0 } }, new Point(0, 0), 0);
            Assert.Equal(new ushort[,] { { 1, 9 }, { 1, 1 } }, labels);
        }

        [Fact]
        public void SetAllMaskFollowsTheMaskOrItsComplement()
        {
            var im = new ushort[,] { { 1, 2 }, { 3, 4 } };
            var mask = new byte[,] { { 0, 255 }, { 1, 0 } };
            General.SetAllMask(ref im, mask, 9);
            Assert.Equal(new ushort[,] { { 1, 9 }, { 9, 4 } }, im);
            General.SetAllMask(ref im, mask, 0, invertMask: true);
            Assert.Equal(new ushort[,] { { 0, 9 }, { 9, 0 } }, im);
            // No pixels (as PixelsFromMask gives for an all-zero mask) make an empty mask.
            byte[,] fromPixels = null;
            General.MaskFromPixels(ref fromPixels, new Point[0], new Size(2, 1));
            Assert.Equal(new byte[1, 2], fromPixels);
        }

        [Fact]
        public void MinMaxPerLayerAndHistogramBins()
        {
            var cube = new byte[,,] { { { 5, 100 }, { 7, 3 } }, { { 2, 50 }, { 9, 60 } } };
            byte[,] mm = null;
            Inspect.MinMaxCube(ref mm, cube);
            Assert.Equal(new byte[,] { { 2, 9 }, { 3, 100 } }, mm);

            // Bins of 2 from 0 to 7: [0,1] [2,3] [4,5] [6,7]; 9 is above the range.
            int[] hist = null;
            Inspect.HistogramSelectBin(ref hist, new byte[,] { { 0, 1, 2, 5 }, { 7, 6, 9, 3 } }, 0, 7, 2);
            Assert.Equal(new[] { 2, 2, 1, 2 }, hist);
        }

        [Fact]
        public void ScaleStretchAndClip()
        {
            ushort[,] s = null;
            // x * 3 / 2 rounded, held to [0, 10]: 1.5 -> 2, 3, 7.5 -> 8, 13.5 -> 10.
            Transform.Scale(ref s, new ushort[,] { { 1, 2, 5, 9 } }, 3, 2, 0, 10, true);
            Assert.Equal(new ushort[,] { { 2, 3, 8, 10 } }, s);
            Transform.Scale(ref s, new ushort[,] { { 1, 5 } }, 3, 2, 0, 10, false);
            Assert.Equal(new ushort[,] { { 1, 7 } }, s);

            byte[,] st = null;
            // [10, 20] onto [0, 100]: 15 -> 50, 12 -> 20; 5 and 30 clip to 0 and 100.
            Transform.Stretch(ref st, new byte[,] { { 15, 12, 5, 30 } }, 0, 100, 10, 20, true);
            Assert.Equal(new byte[,] { { 50, 20, 0, 100 } }, st);

            float[,] c = null;
            Transform.Clip(ref c, new float[,] { { -1f, 0.5f, 2f } }, 0f, 1f);
            Assert.Equal(new float[,] { { 0f, 0.5f, 1f } }, c);
        }

        [Fact]
        public void RankOrderFilterTakesMedianAndMaximum()
        {
            var im = new byte[,] { { 1, 2, 3 }, { 4, 50, 6 }, { 7, 8, 9 } };
            byte[,] med = null;
            NonlinearFilters.DiscRankOrder(ref med, im, 1, 0.5f);
            // Centre: median of all nine (6). Corner (0,0): {1,2,4,50} -> index round(1.5) = 2 -> 4.
            Assert.Equal(6, med[1, 1]);
            Assert.Equal(4, med[0, 0]);
            byte[,] max = null;
            NonlinearFilters.BoxRankOrder(ref max, im, 1, 1f);
            Assert.Equal(new byte[,] { { 50, 50, 50 }, { 50, 50, 50 }, { 50, 50, 50 } }, max);
        }

        [Fact]
        public void LabelAreasCountsAndBoundingRects()
        {
            var labels = new ushort[,] { { 0, 3, 3 }, { 7, 0, 3 }, { 7, 7, 0 } };
            Dictionary<ushort, int> sizes = null;
            Inspect.RegionSizes(ref sizes, labels, true, 0);
            Assert.Equal(new Dictionary<ushort, int> { { 3, 3 }, { 7, 3 } }, sizes);
            Assert.Equal(3u, Inspect.DistinctLabelCount(labels, null));
            Assert.Equal(2u, Inspect.DistinctLabelCount(labels, null, true, 0));
            Assert.Equal(new Rectangle(0, 1, 2, 2), Inspect.LabelBoundingRect(labels, 7));
        }

        [Fact]
        public void DistanceTransformByNorm()
        {
            // Pixels equal to bkVal (1: all but the centre) get their distance to the nearest other
            // pixel (the centre); the centre gets 0.
            var mask = new byte[,] { { 1, 1, 1 }, { 1, 0, 1 }, { 1, 1, 1 } };
            float[,] dt = null;
            Transform.DistanceTransform(ref dt, mask, 1, NORMTYPES.Chessboard);
            Assert.Equal(1f, dt[0, 0]);
            Transform.DistanceTransform(ref dt, mask, 1, NORMTYPES.Manhattan);
            Assert.Equal(new float[,] { { 2, 1, 2 }, { 1, 0, 1 }, { 2, 1, 2 } }, dt);
            Transform.DistanceTransform(ref dt, mask, 1, NORMTYPES.Euclidean);
            Assert.Equal(1.41421354f, dt[2, 2], 5);
            Assert.Equal(1f, dt[1, 2]);
            // bkVal 0: only the centre is measured, 1 from its neighbours.
            Transform.DistanceTransform(ref dt, mask, 0, NORMTYPES.Manhattan);
            Assert.Equal(new float[,] { { 0, 0, 0 }, { 0, 1, 0 }, { 0, 0, 0 } }, dt);
            // Two-argument form: distance of each zero pixel to the nearest nonzero one.
            Transform.DistanceTransform(ref dt, new byte[,] { { 9, 0, 0, 0 } });
            Assert.Equal(new float[,] { { 0, 1, 2, 3 } }, dt);
        }

        [Fact]
        public void MaskInflateAndDeflateGrowAndShrinkByRadius()
        {
            // One pixel grown by radius 1 (Euclidean) gains its four side neighbours, not the
            // diagonals (1.414 away).
            var dot = new byte[5, 5];
            dot[2, 2] = 255;
            byte[,] grown = null;
            Morphology.MaskInflate(ref grown, dot, 1);
            Assert.Equal(new byte[,] {
                { 0, 0, 0, 0, 0 }, { 0, 0, 255, 0, 0 }, { 0, 255, 255, 255, 0 }, { 0, 0, 255, 0, 0 }, { 0, 0, 0, 0, 0 } }, grown);
            // A 5x5 block (rows and columns 1..5 of 7x7) shrunk by 1 keeps the inner 3x3: its outer
            // ring is 1 from the background, the next ring 2.
            var block = new byte[7, 7];
            for (int y = 1; y <= 5; y++) for (int x = 1; x <= 5; x++) block[y, x] = 1;
            byte[,] shrunk = null;
            Morphology.MaskDeflate(ref shrunk, block, 1);
            var expected = new byte[7, 7];
            for (int y = 2; y <= 4; y++) for (int x = 2; x <= 4; x++) expected[y, x] = 255;
            Assert.Equal(expected, shrunk);
        }

        [Fact]
        public void UnmixKeepsCoefficientsNonNegativeByRefitting()
        {
            // s1 = (1, 1, 0), s2 = (0, 1, 1); the cube pixel (-2, -1, 1) with offset 1 is y = (-1, 0, 2).
            // Least squares: G = [[2, 1], [1, 2]], b = (-1, 2), c = (-4/3, 5/3). Non-negative: c1 = 0
            // and s2 alone gives c2 = 2 / 2 = 1 (not the clamped 5/3), residual y - s2 = (-1, -1, 1).
            var spectra = new float[,] { { 1, 1, 0 }, { 0, 1, 1 } };
            var cube = new float[,,] { { { -2, -1, 1 } } };
            var one = new[] { 1.0, 1.0, 1.0 };
            var spectraScale = new[] { new LinearScaleInfo<double>(0, one), new LinearScaleInfo<double>(0, one) };
            float[,,] c = null, fit = null;
            float[,] scaled = null;
            PixelMath.UnmixToCoefficients(ref c, spectra, cube, spectraScale, new LinearScaleInfo<double>(1, one), one, true);
            Assert.Equal(-4.0 / 3, c[0, 0, 0], 5);
            Assert.Equal(5.0 / 3, c[0, 0, 1], 5);
            PixelMath.UnmixWithFitError(ref c, ref fit, ref scaled, spectra, cube, spectraScale, new LinearScaleInfo<double>(1, one), one, false);
            Assert.Equal(new float[] { 0, 1 }, new[] { c[0, 0, 0], c[0, 0, 1] });
            Assert.Equal(new float[] { -1, -1, 1 }, new[] { fit[0, 0, 0], fit[0, 0, 1], fit[0, 0, 2] });
        }

        [Fact]
        public void BaselineSubtractRemovesTheLargestMultipleThatFits()
        {
            // Cube units x 2: y = (20, 40, 80); baseline (0, 1, 1) + offset 1 = (1, 2, 2); k = min(20,
            // 20, 40) = 20; y - 20 b = (0, 0, 40), back in cube units (0, 0, 20).
            var cube = new ushort[,,] { { { 10, 20, 40 } } };
            PixelMath.BaselineSubtract(ref cube, cube, new float[] { 0, 1, 1 },
                new LinearScaleInfo<double>(0, new[] { 2.0 }), new LinearScaleInfo<double>(1, new[] { 1.0, 1.0, 1.0 }));
            Assert.Equal(new ushort[,,] { { { 0, 0, 20 } } }, cube);
        }

        [Fact]
        public void LookUpTablesAndOffsetCorrelation()
        {
            // 12-bit style table of 2 entries: an input past its end gives defaultOut (0).
            float[,,] od = null;
            PixelMath.ApplyLut(ref od, new ushort[,,] { { { 0 }, { 1 }, { 5 } } }, new[] { 0.5f, 0.25f }, 0, true);
            Assert.Equal(new float[,,] { { { 0.5f }, { 0.25f }, { 0f } } }, od);
            // Gamma 2 against the image maximum 100: 100 * (50 / 100)^2 = 25.
            ushort[,] g = null;
            PixelMath.ApplyGamma(ref g, new ushort[,] { { 0, 50, 100 } }, 2);
            Assert.Equal(new ushort[,] { { 0, 25, 100 } }, g);
            // B is A moved right by one column, so A(x) pairs with B(x + 1) exactly.
            var a = new ushort[,] { { 1, 5, 2, 8, 3 } };
            var b = new ushort[,] { { 0, 1, 5, 2, 8 } };
            Assert.Equal(1.0, Combine.Correlation(a, b, 1, 0), 9);
            Assert.True(Combine.Correlation(a, b, 0, 0) < 0.5);
        }

        [Fact]
        public void SpectralDotProductAndPseudoInverse()
        {
            // (10 + 1) * 0.5 + (20 + 1) * 2 = 47.5 and (0 + 1) * 0.5 + (4 + 1) * 2 = 10.5.
            var cube = new byte[,,] { { { 10, 20 }, { 0, 4 } } };
            float[,] dot = null;
            PixelMath.SpectralDotProduct(ref dot, cube, 1.0, new[] { 0.5, 2.0 });
            Assert.Equal(new float[,] { { 47.5f, 10.5f } }, dot);

            double[,] inv = null;
            Algebra.PInvert(ref inv, new double[,] { { 2, 1 }, { 1, 1 } });
            Assert.Equal(1, inv[0, 0], 9);
            Assert.Equal(-1, inv[0, 1], 9);
            Assert.Equal(2, inv[1, 1], 9);
        }

        [Fact]
        public void SmilMorphologyUsesTheStructuringElement()
        {
            var im = new byte[5, 5];
            im[2, 2] = 9;
            byte[,] dil = null;
            Morphology.DiscDilation(ref dil, im, 1, MORPHO_SE.Cross);
            Assert.Equal(new byte[,] {
                { 0, 0, 0, 0, 0 }, { 0, 0, 9, 0, 0 }, { 0, 9, 9, 9, 0 }, { 0, 0, 9, 0, 0 }, { 0, 0, 0, 0, 0 } }, dil);
            Morphology.DiscDilation(ref dil, im, 2, MORPHO_SE.Box);
            Assert.Equal(9, dil[0, 0]);
            byte[,] er = null;
            Morphology.DiscErosion(ref er, dil, 1, MORPHO_SE.HorLine);
            // The full 5x5 block of 9 stays 9 under a horizontal 3-pixel erosion at the image edge.
            Assert.Equal(9, er[0, 0]);
            Morphology.DiscErosion(ref er, new byte[,] { { 9, 9, 0 } }, 1, MORPHO_SE.HorLine);
            Assert.Equal(new byte[,] { { 9, 0, 0 } }, er);
        }

        [Fact]
        public void RegionCompactnessCountsOnlyTheBoundaryAsPerimeter()
        {
            // A 10 x 10 square: only its outer ring (36 pixels) has a gradient, so 4 pi 100 / 36^2.
            var square = new byte[14, 14];
            for (int y = 2; y < 12; y++) for (int x = 2; x < 12; x++) square[y, x] = 255;
            Assert.Equal(4 * System.Math.PI * 100 / (36 * 36), ShapeDescriptors.RegionCompactness(square, 100, 1.0), 6);
        }

        [Fact]
        public void QuadraticDistortionStretchShrinksTheImageByItsFactor()
        {
            // Stretch 2 gives half the size (as ImageRegistration rescales): output column x reads
            // input column 4 + 2 (x - 2) of a ramp 10 x.
            var ramp = new ushort[8, 8];
            for (int y = 0; y < 8; y++) for (int x = 0; x < 8; x++) ramp[y, x] = (ushort)(10 * x);
            ushort[,] half = null;
            Warp.QuadraticDistortion(ref half, new Size(4, 4), ramp, 0, 2, 0);
            Assert.Equal(new ushort[] { 0, 20, 40, 60 }, new[] { half[2, 0], half[2, 1], half[2, 2], half[2, 3] });
        }

        [Fact]
        public void HistogramSelectBinHasABinStartingAtMax()
        {
            // Bins of 10 from 0 to 30 start at 0, 10, 20 and 30 (as the view's bin spec counts
            // them), so 30 is counted apart from 25.
            int[] hist = null;
            Inspect.HistogramSelectBin(ref hist, new ushort[,] { { 0, 5, 25, 30 } }, 0, 30, 10);
            Assert.Equal(new[] { 2, 0, 1, 1 }, hist);
        }

        [Fact]
        public void StretchOfAnEmptyRangeKeepsADarkImageDark()
        {
            // A dark frame stretched from 0 to its 99.9% level (0 here, as the live display does it)
            // stays black; only pixels above the range go to the top.
            byte[,] st = null;
            Transform.Stretch(ref st, new ushort[,] { { 0, 0, 3 } }, 0, 255, 0, 0, true);
            Assert.Equal(new byte[,] { { 0, 0, 255 } }, st);
        }

        [Fact]
        public void NearestNeighborFillWithAFullMaskSpreadsLabelsOutToTheRadius()
        {
            // As the focus region helper does it: every pixel masked, so each background pixel
            // within 2 of a label takes that label; the one 3 away stays 0.
            var labels = new ushort[,] { { 0, 3, 0, 0, 0 } };
            var fullMask = new byte[,] { { 255, 255, 255, 255, 255 } };
            ushort[,] trusted = null;
            NearestNeighbor.WithinRadiusChooseBackground(ref trusted, labels, fullMask, 2, ReplaceBackgroundWith: 0);
            Assert.Equal(new ushort[,] { { 3, 3, 3, 3, 0 } }, trusted);
        }

        [Fact]
        public void ConvolutionWithAnIntegerKernelSumsTheNeighbours()
        {
            // The grid processor's hole fill: a cross kernel counts set 4-neighbours, 255 each, so
            // a pixel with all four set gets 4 * 255 (not their mean).
            var mask = new ushort[,] { { 0, 255, 0 }, { 255, 0, 255 }, { 0, 255, 0 } };
            ushort[,] sum = null;
            Transform.ConvolveImageWithKernel(ref sum, mask, new[,] { { 0, 1, 0 }, { 1, 0, 1 }, { 0, 1, 0 } });
            Assert.Equal(4 * 255, sum[1, 1]);
        }

        [Fact]
        public void ErosionEdgesWithClearFrameEdgesOutlineAMaskThatFillsItsFrame()
        {
            // As a Region traces a part cut to its bounding box: with clearFrameEdges the space
            // past the frame counts as clear, so the box's own border is the outline. Without it
            // that space takes no part (callers pad the mask themselves).
            var box = new byte[,] { { 255, 255, 255 }, { 255, 255, 255 }, { 255, 255, 255 } };
            byte[,] edges = null;
            Edges.ByErosion(ref edges, box, true);
            Assert.Equal(new byte[,] { { 255, 255, 255 }, { 255, 0, 255 }, { 255, 255, 255 } }, edges);
            Edges.ByErosion(ref edges, box);
            Assert.Equal(new byte[3, 3], edges);
        }
    }
}
