/*
 * Builds a dense signed focus map, the same size as a sample image, from scattered XYZ focus
 * readings. MakeSurface dispatches on the number of readings. None leaves no map and throws. One
 * or two take the point or line path. Three or more take a Delaunay path after readings that
 * disagree with a fitted plane are removed. Both paths draw into a coarse ushort map from
 * CreateSurfaceMap and store pedestalCounts plus scale times Z, so 0 marks pixels not yet set.
 * FillHoles fills those pixels, ResampleToSampleSizeWithSmoothing scales the map up to sample
 * size, and subtracting the pedestal gives signed values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;

namespace Scanner.Data
{
    public static class SurfaceFromPoints
    {
        public static MonoImageWithExtent<short> MakeSurface<T,Q>(this IEnumerable<T> readings,
            MonoImageWithExtent<Q> sampleMap,
            double maxDeviation,
            Func<PointD, T> makeReadingFunctor,
            short pedestalCounts,
            double scale)
            where T : IHaveXYZ<double>, IEquatable<T>
        {
            ushort[,] ucFocalMap = null;

            // Count enumerates the readings, and the chosen builder enumerates them again, so a
            // lazy sequence is evaluated more than once.
            switch (readings.Count())
            {
                case 0:
                    break;
                case 1:
                case 2:
                    ucFocalMap = MakeFocusMap_LessThan3(readings, sampleMap, pedestalCounts, scale);
                    break;
                default:
                    ucFocalMap = MakeFocusMap_3Plus(readings, sampleMap, pedestalCounts, scale, maxDeviation, makeReadingFunctor);
                    break;
            }

            // check if ok
            if (ucFocalMap == null || Inspect.PixelsAboveThresh(ucFocalMap, (ushort)0) == 0)
                throw new InvalidOperationException("SurfaceFromEnum--> Failed to create Focus Map");

            // fill holes
            FillHoles(ref ucFocalMap);

            // resample to the sample image size.  
            ushort[,] focalMapInSampleSpace = ResampleToSampleSizeWithSmoothing(ucFocalMap, sampleMap);

            // for now, convert this back to the foccal deviation real map

            // BUG: this leads to overflow if the bestz is not constant.
            short[,] fmFocPos = new short[focalMapInSampleSpace.Height(), focalMapInSampleSpace.Width()];
            // The byte count is 2 × pixel count. The copy keeps the ushort bit patterns unchanged
            // and reads them as short.
            Buffer.BlockCopy(focalMapInSampleSpace, 0, fmFocPos, 0, sizeof(ushort) * focalMapInSampleSpace.Size().Area());

            for (int y = 0; y < fmFocPos.Height(); y++)
            {
                for (int x = 0; x < fmFocPos.Width(); x++)
                {
                    // For example, pedestal 1000, scale 10 and Z 2.5 are stored as 1025 and come
                    // out here as 25.
                    fmFocPos[y, x] -= pedestalCounts;
                }
            }

            return new MonoImageWithExtent<short> { Image = fmFocPos, Extent = sampleMap.Extent };
        }

        private static ushort[,] MakeFocusMap_3Plus<T, Q>(IEnumerable<T> sampledPoints,
            MonoImageWithExtent<Q> sampleMap,
            short pedestalCounts,
            double scale,
            double maxDeviation,
            Func<PointD, T> makeReadingFunctor)
            where T : IHaveXYZ<double>, IEquatable<T>
        {
            // This triangulation covers all readings and is used only to find readings that do not
            // fit the plane.
            DelaunayTriangulation<T> sampledTriangulation = new DelaunayTriangulation<T>(sampledPoints, makeReadingFunctor);
            PointD_3D trend;
            SizeD_3D regressedPlane = GeometryHelpers.FitPlane(sampledPoints, out trend);

            IEnumerable<T> flaggedInconsistant = GeometryHelpers.FindInconsistentPoints(
                sampledTriangulation.Triangles,
                maxDeviation,
                regressedPlane,
                5000.0);

            if (flaggedInconsistant.Count() > 0)
            {
                Log.TraceInformation(string.Format(@"Number of focal points out of plane {0} :", flaggedInconsistant.Count()) + string.Format(@"From trend, max focal point deviation is set to {0} ", maxDeviation));
            }

            // Except compares with IEquatable<T>, which is why T must implement it. Except also
            // drops duplicate readings.
            T[] notOOF = sampledPoints.Except(flaggedInconsistant).ToArray();
            // A triangle needs at least three points.
            if (notOOF.Count() < 3)
                throw new InvalidOperationException("SurfaceFromEnum--> Not enough points in focus map");

            // The surface is triangulated again from the kept readings only. Its triangles
            // interpolate Z inside each face.
            DelaunayTriangulation<T> focalExtrapolator = new DelaunayTriangulation<T>(notOOF, makeReadingFunctor);
            TriangleWithZ<T>[] triangles = focalExtrapolator.Triangles.Select(a => new TriangleWithZ<T>(a.Vertices)).ToArray();

            if (triangles.Length < 1)
                throw new InvalidOperationException(String.Format("Failed to triangulate focal points, too few points: {0}", notOOF.Count()));

            // The last matching triangle is tried first, because pixels next to each other usually
            // fall in the same face. A full search runs only when that triangle misses.
            int currentTriangleIndex = 0;
            ushort[,] fm = CreateSurfaceMap(sampleMap, out int sampleToMapZoom);

            for (int r = 0; r < fm.Height(); r++)
            {
                for (int c = 0; c < fm.Width(); c++)
                {
                    // where is this pixel on the sample image?
                    // use the center of it.
                    PointD samplePoint = sampleMap.MapToSample(new Point(c * sampleToMapZoom + sampleToMapZoom / 2, r * sampleToMapZoom + sampleToMapZoom / 2));

                    if (currentTriangleIndex < 0 || !triangles[currentTriangleIndex].Contains(samplePoint))
                    {
                        currentTriangleIndex = FenteRia.ArrayUtil.FindIndex(triangles, a => a.Contains(samplePoint));
                    }

                    // Pixels outside every triangle stay 0, and FillHoles fills them later.
                    if (currentTriangleIndex >= 0) // focus map level only
                    {
                        fm[r, c] = (ushort)(pedestalCounts + scale * triangles[currentTriangleIndex].PlaceOnPlane(samplePoint));

                    }
                }
            }

            return fm;
        }

        private static ushort[,] MakeFocusMap_LessThan3<T, Q>(IEnumerable<T> readings, MonoImageWithExtent<Q> sampleMap, short pedestalCounts, double scale) where T : IHaveXYZ<double>, IEquatable<T>
        {
            int zoom;
            ushort[,] result = CreateSurfaceMap(sampleMap, out zoom);
            T first = readings.First();

            // A reading on the far edge, or in the pixels a size not divisible by zoom leaves over,
            // falls in the last map pixel.
            Point p = sampleMap.MapToPixel(new PointD(first)).DivideBy(zoom).FitWithin(result.Rectangle());
            // With one reading, only this pixel is set. FillHoles then spreads its value over the
            // rest of the map.
            result[p.Y, p.X] = (ushort)(pedestalCounts + scale * first.Z);

            if (readings.Count() > 1)
            {
                // With two readings, every pixel is overwritten with Z projected along the line
                // through them, including the pixel set above.
                IHaveXYZ<double>[] line = new IHaveXYZ<double>[] { first, readings.ElementAt(1) };
                for (int r = 0; r < result.Height(); r++)
                {
                    for (int c = 0; c < result.Width(); c++)
                    {
                        PointD samplePt = sampleMap.MapToSample(new Point(c * zoom + zoom / 2, r * zoom + zoom / 2));
                        double lerpedZ = line.ProjectAlongLine(samplePt);
                        result[r, c] = (ushort)(pedestalCounts + scale * lerpedZ);
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// The first pass fills zero pixels from neighbors within diameter 3. Later passes use 50.
        /// The mask is taken before each fill, so the loop ends after a pass that finds no zeros.
        /// This needs at least one nonzero pixel, which MakeSurface checks first. A 5-tap Gaussian
        /// with sigma 1 then smooths the map.
        /// </summary>
        private static void FillHoles(ref ushort[,] focalMap)
        {
            int diameter = 3;
            byte[,] mask = null;
            do
            {
                Select.PixelValue(ref mask, focalMap, (ushort)0);
                NearestNeighbor.WithinRadius(ref focalMap, focalMap, mask, diameter, true);
                diameter = 50;

            }
            while (Inspect.AnyPixelsAboveThresh(mask, (byte)0));

            float[] kernel1D = Cyvirel.ImageMath.Transform.Gaussian1DKernel(1.0f, 5);
            Cyvirel.ImageMath.Transform.ConvolveImageWithKernel(ref focalMap, focalMap, kernel1D, kernel1D);
        }

        private static ushort[,] CreateSurfaceMap<Q>(MonoImageWithExtent<Q> sampleMap, out int sampleToMapZoom)
        {
            Size sampleSize = sampleMap.ImageSizePixels;
            int maxSampleXY = Math.Max(sampleSize.Width, sampleSize.Height);
            // The zoom is an integer and keeps the longer side near 300 pixels. For example,
            // 2000×1200 gives zoom 6 and a 333×200 map, while any side up to 599 gives zoom 1.
            sampleToMapZoom = Math.Max(1, maxSampleXY / 300);
            // divide 
            Size mapSize = sampleSize.DivideBy(sampleToMapZoom);
            return new ushort[mapSize.Height, mapSize.Width];
        }

        private static ushort[,] ResampleToSampleSizeWithSmoothing<Q>(ushort[,] fm, MonoImageWithExtent<Q> sampleMap)
        {
            // BUG? if this is not an even multiple in both X and Y, then there would be large voids around the edge
            int zoom = sampleMap.ImageSizePixels.Width / fm.Width();
            Cyvirel.ImageMath.Extent.ReSample(ref fm, fm, zoom, RESAMPLETYPES.UpSample);
            // BUG? if this is not an even multiple in both X and Y, then there would be large voids around the edge
            Size sampleSize = sampleMap.ImageSizePixels;
            ushort[,] rescaled = new ushort[sampleSize.Height, sampleSize.Width];
            // The upsampled map fills the top-left corner. At 333 × 6 = 1998 wide, the last two
            // columns stay 0.
            Insert.Region(ref rescaled, fm, Point.Empty);

            // fill holes which may be left on edges if resample is not a multiple
            byte[,] mask = null;
            Select.PixelValue(ref mask, rescaled, (ushort)0);
            // Those zero edge pixels take the nearest values within radius zoom.
            NearestNeighbor.WithinRadius(ref rescaled, rescaled, mask, zoom, true);

            // mushy cleanup of jaggies.
            float[] kernel1D = Cyvirel.ImageMath.Transform.Gaussian1DKernel(zoom / 2f, 1 + zoom * 2);
            Cyvirel.ImageMath.Transform.ConvolveImageWithKernel(ref rescaled, rescaled, kernel1D, kernel1D);

            return rescaled;
        }
    }
}
