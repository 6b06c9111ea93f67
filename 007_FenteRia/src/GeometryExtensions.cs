using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

/// <summary>Extension methods for Size, Point, Rectangle</summary>
/// <remarks>
/// https://docs.microsoft.com/en-us/dotnet/api/system.drawing.point
/// https://docs.microsoft.com/en-us/dotnet/api/system.windows.point
/// https://docs.microsoft.com/en-us/dotnet/api/system.windows.vector
/// https://docs.microsoft.com/en-us/dotnet/api/system.windows.size
/// https://docs.microsoft.com/en-us/dotnet/api/system.windows.rect
/// </remarks>
namespace FenteRia
{
    public static class GeometryExtensions
    {
        #region POINT
        public static PointD NearestTo(this PointD q, IEnumerable<PointD> points) => points.NearestTo(q); //flip order of arguments
        /// <summary>
        /// Linear scan; on ties the earliest point wins because only a strictly smaller distance
        /// replaces the current minimum.
        /// </summary>
        public static PointD NearestTo(this IEnumerable<PointD> points, PointD q)
        {
            // The sequence may be enumerated several times, so a lazy source is re-evaluated on
            // each pass.
            if(points.Any() == false)
                throw new ArgumentException("Sequence cannot be empty.");

            PointD min = points.First();
            var minDist = min.DistanceTo(q);
            foreach(PointD p in points.Skip(1))
            {
                var dist = p.DistanceTo(q);
                if(dist < minDist)
                { min = p; minDist = dist; }
            }

            return min;
        }
        #endregion

        #region RECT
        /// <summary>
        /// Returns RectangleD.Empty for no points; a single point gives a zero-size rectangle at
        /// that point.
        /// </summary>
        public static RectangleD BoundsRect<T>(this IEnumerable<T> points) where T : IHaveXY<double>
        {
            //assumes points already are in some kind of user dimensions (i.e. page or MapUnits which are usually WGS84 lat-lon) so don't need an lp2d to convert
            points = points.ToList();
            if(points.Count() == 0)
                return RectangleD.Empty;

            // Corner p1 holds the minimum X and Y, so size p2 - p1 is never negative; points (1,5)
            // and (4,2) give origin (1,2), size (3,3).
            PointD p1 = new PointD(points.Min(a => a.X), points.Min(a => a.Y));
            PointD p2 = new PointD(points.Max(a => a.X), points.Max(a => a.Y));

            return new RectangleD(p1, p2 - p1);
        }

        /// <summary>Extends BoundsRect() to a sequence of RectangleDs.</summary>
        public static RectangleD BoundsRect(this IEnumerable<RectangleD> source)
        {
            // Empty rectangles are dropped so they cannot stretch the union toward the origin; an
            // all-empty input returns Empty.
            return source
                        .Where(a => a.IsEmpty == false)
                        .Aggregate(RectangleD.Empty, (a, b) => a.IsEmpty ? b : RectangleD.Union(a, b));
        }
        #endregion

        public static PointD_3D NearestTo(this PointD_3D q, IEnumerable<PointD_3D> points) => points.NearestTo(q); //flip order of arguments
        /// <summary>
        /// Same scan as the 2D version: throws on empty input and keeps the first of equally near
        /// points.
        /// </summary>
        public static PointD_3D NearestTo(this IEnumerable<PointD_3D> points, PointD_3D q)
        {
            if(points.Any() == false)
                throw new ArgumentException("Sequence cannot be empty.");

            PointD_3D min = points.First();
            var minDist = min.DistanceTo(q);
            foreach(PointD_3D p in points.Skip(1))
            {
                var dist = p.DistanceTo(q);
                if(dist < minDist)
                { min = p; minDist = dist; }
            }

            return min;
        }

        /// <summary>dot product.</summary>
        /// The dot product is sometimes called the scalar product or the inner product.
        /// a·b = |a| * |b| * cos theta
        /// a·b > 0 means the vectors are in the same general direction
        /// a·b < 0 means the vectors are in opposite directions
        /// a·b = 0 means they're perpendicular (90 degrees)
        public static double Dot(this IHaveWidthHeight<double> a, IHaveWidthHeight<double> b)
            => a.Width * b.Width + a.Height * b.Height;
        public static double Dot(this IHaveXY<double> a, IHaveXY<double> b)
            => a.X * b.X + a.Y * b.Y;
        public static double Dot(this IHaveWidthHeightZExtent<double> a, IHaveWidthHeightZExtent<double> b)
            => a.Width * b.Width + a.Height * b.Height + a.ZExtent * b.ZExtent;
        public static double Dot(this IHaveXYZ<double> a, IHaveXYZ<double> b)
            => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>cross product.</summary>
        /// The cross product gives you a vector which is perpendicular to the
        /// two that you're taking the cross product of. You can use the right-hand rule to determine which direction the produced
        /// vector points.
        /// http://mathinsight.org/cross_product
        /// https://www.mathsisfun.com/algebra/vectors-cross-product.html
        /// https://en.wikipedia.org/wiki/Dot_product
        public static PointD_3D Cross(this IHaveXYZ<double> a, IHaveXYZ<double> b)
            => new PointD_3D(a.Y * b.Z - a.Z * b.Y, 
                             a.Z * b.X - a.X * b.Z, 
                             a.X * b.Y - a.Y * b.X);
        /// <summary>
        /// Same formula as the point cross product, with Width, Height and ZExtent standing for X,
        /// Y and Z.
        /// </summary>
        public static SizeD_3D Cross(this IHaveWidthHeightZExtent<double> a, IHaveWidthHeightZExtent<double> b)
            => new SizeD_3D(a.Height * b.ZExtent - a.ZExtent * b.Height, 
                            a.ZExtent * b.Width - a.Width * b.ZExtent, 
                            a.Width * b.Height - a.Height * b.Width);


        #region MEANS
        /// <summary>
        /// Empty input returns Empty instead of dividing by zero; (0,0,0), (2,4,6) average to
        /// (1,2,3).
        /// </summary>
        public static PointD_3D MeanXYZ<T>(this IEnumerable<T> points) where T : IHaveXYZ<double>
        {
            if(points.Any() == false)
                return PointD_3D.Empty;
            double divisor = 1.0d / points.Count();
            return new PointD_3D(points.Sum(a => a.X), points.Sum(a => a.Y), points.Sum(a => a.Z)) * divisor;
        }

        /// <summary>
        /// Sums each axis, then scales by one over the count; the source is enumerated once per
        /// axis.
        /// </summary>
        public static PointD MeanXY<T>(this IEnumerable<T> points) where T : IHaveXY<double>
        {
            if(points.Any() == false)
                return PointD.Empty;
            double divisor = 1.0d / points.Count();
            return new PointD(points.Sum(a => a.X), points.Sum(a => a.Y)) * divisor;
        }

        /// <summary>Useful for RectangleD-like objects, this computes the average size.</summary>
        public static SizeD MeanSize<T>(this IEnumerable<T> sizes) where T : IHaveWidthHeight<double>
        {
            // Materialised so the count and both averages read the same items even from a one-shot
            // source.
            sizes = sizes.ToList();
            if(sizes.Count() == 0)
                return SizeD.Empty;
            return new SizeD(sizes.Select(a => a.Width).Average(), sizes.Select(a => a.Height).Average());
        }
        public static SizeD_3D MeanSize3D<T>(this IEnumerable<T> sizes) where T : IHaveWidthHeightZExtent<double>
        {
            sizes = sizes.ToList();
            if(sizes.Count() == 0)
                return SizeD_3D.Empty;
            return new SizeD_3D(sizes.Select(a => a.Width).Average(), sizes.Select(a => a.Height).Average(), sizes.Select(a => a.ZExtent).Average());
        }
        #endregion

        #region DISTANCE
        public static double DistanceToXYZ(this IHaveXYZ<double> a, IHaveXYZ<double> b) 
            => Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2) + Math.Pow(a.Z - b.Z, 2));
        public static double DistanceToXY(this IHaveXY<double> a, IHaveXY<double> b)
            => Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));
        #endregion

        #region ANGLE
        //This computation preserves only an absolute angle; it doesn't preserve which way the corner bends.
        public static double IncludedAngle(this IEnumerable<IHaveXY<double>> abc)
        {
            // Needs exactly three points A, B, C; B is the vertex.
            if(abc.Count() != 3)
                throw new ArgumentException("This is only for exactly 3 values for A, B, and C.");
            return IncludedAngle(abc.ElementAt(0), abc.ElementAt(1), abc.ElementAt(2));
        }
        /// <summary>
        /// Result is in radians from 0 to pi; if A or C equals B the vector length is zero and the
        /// division yields NaN.
        /// </summary>
        public static double IncludedAngle(IHaveXY<double> a, IHaveXY<double> b, IHaveXY<double> c)
        {
            PointD vector1 = new PointD(a) - new SizeD(b);
            PointD vector2 = new PointD(c) - new SizeD(b);
            var vector1normalized = vector1 / vector1.DistanceTo(PointD.Empty);
            var vector2normalized = vector2 / vector2.DistanceTo(PointD.Empty);

            // Rounding can push the dot product just past 1 or -1, where Acos returns NaN.
            return Math.Acos(vector1normalized.Dot(vector2normalized));
        }
        #endregion

        #region WINDING
        /// <summary>Whether polygon winding of three points is clockwise, counter-clockwise, or collinear.</summary>
        public enum Circulation { CW, CCW, Collinear }
        /// <summary>Determine polygon winding direction for thre points</summary>
        public static Circulation GetCirculation<T>(this T p, T q, T r, double calcEps = 1e-9)
            where T : IHaveXY<double>
        {
            // Sign of the 2D cross product of pq and qr; positive is reported as CW, which assumes
            // Y grows downward as in screen coordinates.
            double rotation = (q.Y - p.Y) * (r.X - q.X) - (q.X - p.X) * (r.Y - q.Y);
            // Values within calcEps of zero count as collinear, absorbing rounding on nearly
            // straight turns.
            if(Math.Abs(rotation) < calcEps)
                return Circulation.Collinear;
            else return (rotation > 0) ? Circulation.CW : Circulation.CCW;
        }
        #endregion
    }
}
