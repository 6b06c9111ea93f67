/*
 * Converts between pixel positions in an image and real-valued coordinates inside an extent
 * rectangle, measures offsets and straight-line distances in two and three dimensions, and derives
 * a Z height for an XY point. MapToSample and MapToImage are the two directions of the same linear
 * scaling. ProjectAlongLine interpolates Z along a segment, and FitZ takes Z from a triangle mesh.
 */
using MangoSerialization;
using MangoSerialization.Formattables;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace FenteRia
{
    public static class CoordinateExtensions
    {
        public static PointD MapToSample(this Point p, Size imSize, RectangleD extent)
        {
            // Each axis scales linearly, so with extent Left 0 and Width 10 over an image 100
            // pixels wide, pixel X 25 maps to 2.5.
            return new PointD(extent.Left + ((extent.Width * p.X) / imSize.Width),
                              extent.Top + ((extent.Height * p.Y) / imSize.Height));
        }

        public static SizeD_3D OffsetTo(this IHaveXYZ<double> from, IHaveXYZ<double> to)
        {
            return new SizeD_3D(to.X - from.X, to.Y - from.Y, to.Z - from.Z);
        }

        public static SizeD OffsetTo(this IHaveXY<double> from, IHaveXY<double> to)
        {
            return new SizeD(to.X - from.X, to.Y - from.Y);
        }

        public static double DistanceTo(this IHaveXY<double> a, IHaveXY<double> b)
        {
            return Math.Sqrt(Math.Pow(a.X - b.X, 2.0) + Math.Pow(a.Y - b.Y, 2.0));
        }

        public static double DistanceTo(this IHaveXYZ<double> a, IHaveXYZ<double> b)
        {
            return Math.Sqrt(Math.Pow(a.X - b.X, 2.0) + Math.Pow(a.Y - b.Y, 2.0) + Math.Pow(a.Z - b.Z, 2.0));
        }

        public static Point MapToImage(this IHaveXY<double> p, RectangleD extent, Size imSize)
        {
            // This reverses MapToSample and rounds to the nearest pixel. For example, X 2.5 in
            // that extent gives 25.
            return new Point((int)Math.Round((imSize.Width * (p.X - extent.Left)) / extent.Width),
                             (int)Math.Round((imSize.Height * (p.Y - extent.Top)) / extent.Height));
        }

        public static double ProjectAlongLine<T>(this IEnumerable<T> pair, IHaveXY<double> p)
            where T : IHaveXYZ<double>
        {
            // Only the first two elements are read, and they form the segment from a to b.
            var a = pair.First();
            var b = pair.ElementAt(1);
            var lineProj = OffsetTo((IHaveXYZ<double>)a, (IHaveXYZ<double>)b);
            var lineLen = lineProj.SizeD;
            // The XY offset from a to p is dotted with the segment's XY part and divided by its
            // length, which gives p's distance along the segment.
            var proj = OffsetTo((IHaveXY<double>)a, p).Dot(lineLen) / lineLen.Distance;
            // That distance becomes a fraction of the segment length, which scales the segment's Z
            // change. For a = (0,0,10), b = (4,0,18) and p at X 1, this gives 10 + 8 × 0.25 = 12.
            return a.Z + (lineProj.ZExtent * (proj / lineLen.Distance));
        }

        public static double FitZ<T>(this IEnumerable<TriangleWithZ<T>> triMesh, IHaveXY<double> p)
            where T : IHaveXYZ<double>, IEquatable<T>
        {
            // First throws InvalidOperationException when no triangle contains p within the 0.0001
            // tolerance.
            return triMesh.First(a => a.Contains(p, 0.0001)).PlaceOnPlane(p);
        }
    }
}
