namespace FenteRia
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Definitions of vectors are relative to specfic coordinate representatoins (specialications) of vectors in specific coordinate systems.
	/// Vector magnitudes and angles are understood to be maintained across all representations.
	/// </summary>
	public static class GeometryExtensions
	{
		/// <summary>
		/// Delegates to the collection overload, so an empty collection throws ArgumentException
		/// here too.
		/// </summary>
		public static PointD NearestTo(this PointD q, IEnumerable<PointD> points)
		{
			return NearestTo(points, q);
		}

		public static PointD NearestTo(this IEnumerable<PointD> points, PointD q)
		{
			// An empty collection has no nearest point, so it is rejected rather than returning a
			// default.
			if (!points.Any())
				throw new ArgumentException("Cannot calculate NearestTo for empty PointD collection.");

			var nearest = points.First();
			var minDist = nearest.DistanceTo(q);
			// Strict less-than keeps the earliest point on ties. The sequence is enumerated more
			// than once, so a lazy source is re-evaluated on each pass.
			foreach (var p in points.Skip(1))
			{
				var dist = p.DistanceTo(q);
				if (dist < minDist)
				{
					nearest = p;
					minDist = dist;
				}
			}
			return nearest;
		}

		/// <summary>
		/// Calculates the bounds rectangle for the collection provided. Collection type must implement IHaveXY.
		/// </summary>
		/// <typeparam name="T">Collection type.</typeparam>
		/// <param name="points">A collection of objects of type T, where T implements IHaveXY.</param>
		/// <returns>RectangleD representing the minimum bounding rectangle for the collection provided.</returns>
		public static RectangleD BoundsRect<T>(this IEnumerable<T> points) where T : IHaveXY<double>
		{
			// Materialized once so the four Min/Max passes and the count do not re-run a lazy
			// query.
			points = points.ToList();
			if (points.Count() == 0)
				return RectangleD.Empty;

			var minimum = new PointD(
				points.Min(p => p.X),
				points.Min(p => p.Y));
			var maximum = new PointD(
				points.Max(p => p.X),
				points.Max(p => p.Y));

			// Size is maximum minus minimum; for example, points (1,2) and (4,6) give origin (1,2)
			// and size (3,4). A single point gives a zero-size rectangle.
			return new RectangleD(minimum, maximum - minimum);
		}

		/// <summary>
		/// Calculates the union of all non-empty rectangles contained in the collection provided.
		/// </summary>
		/// <param name="source">A collection of rectangles.</param>
		/// <returns>A rectangle representing the union of all non-empty rectangles in the collection.</returns>
		public static RectangleD BoundsRect(this IEnumerable<RectangleD> source)
		{
			// The running total starts empty and takes the first non-empty rectangle as is, so
			// empty rectangles never pull the union toward the origin. An all-empty input returns
			// RectangleD.Empty.
			return source.Where(r => !r.IsEmpty).Aggregate(RectangleD.Empty,
				(RectangleD total, RectangleD r) => total.IsEmpty ? r : RectangleD.Union(total, r));
		}

		public static PointD_3D NearestTo(this PointD_3D q, IEnumerable<PointD_3D> points)
		{
			return NearestTo(points, q);
		}

		/// <summary>
		/// Same rule as the 2D overload: empty throws, and ties keep the earliest point.
		/// </summary>
		public static PointD_3D NearestTo(this IEnumerable<PointD_3D> points, PointD_3D q)
		{
			if (!points.Any())
				throw new ArgumentException("Cannot calculate NearestTo for empty PointD collection.");

			var nearest = points.First();
			var minDist = nearest.DistanceTo(q);
			foreach (var p in points.Skip(1))
			{
				var dist = p.DistanceTo(q);
				if (dist < minDist)
				{
					nearest = p;
					minDist = dist;
				}
			}
			return nearest;
		}
		public static double Dot(this IHaveWidthHeight<double> a, IHaveWidthHeight<double> b)
		{
			// CAUTION: dot product is an inner-product in the Euclidean topology, but is a transform (projection) in the projective topology
			// Use of dot product on SizeD in this code base is strictly a shorthand for X and Y ordinal doubles.
			return (a.Width * b.Width + a.Height * b.Height);
		}
		public static double Dot(this IHaveXY<double> a, IHaveXY<double> b)
		{
			// CAUTION: dot product is an inner-product in the Euclidean topology, but is a transform (projection) in the projective topology
			// Use of dot product on PointD in this code base is strictly a shorthand for X and Y ordinal doubles.
			return (a.X * b.X + a.Y * b.Y);
		}
		public static double Dot(this IHaveWidthHeightZExtent<double> a, IHaveWidthHeightZExtent<double> b)
		{
			// CAUTION: dot product is an inner-product in the Euclidean topology, but is a transform (projection) in the projective topology
			// Use of dot product on SizeD in this code base is strictly a shorthand for X, Y, and Z ordinal doubles.
			return (a.Width * b.Width + a.Height * b.Height + a.ZExtent * b.ZExtent);
		}
		public static double Dot(this IHaveXYZ<double> a, IHaveXYZ<double> b)
		{
			// CAUTION: dot product is an inner-product in the Euclidean topology, but is a transform (projection) in the projective topology
			// Use of dot product on PointD in this code base is strictly a shorthand for X, Y, and Z ordinal doubles.
			return (a.X * b.X + a.Y * b.Y + a.Z * b.Z);
		}
		/// <summary>
		/// Right-handed cross product; for example, (1,0,0) x (0,1,0) = (0,0,1). Swapping the
		/// arguments negates the result.
		/// </summary>
		public static PointD_3D Cross(this IHaveXYZ<double> a, IHaveXYZ<double> b)
		{
			return new PointD_3D(
				a.Y*b.Z - a.Z*b.Y,
				a.Z*b.X - a.X*b.Z,
				a.X*b.Y - a.Y*b.X
			);
		}

		/// <summary>
		/// Same component formula as the point cross product, with Width, Height and ZExtent
		/// standing for X, Y and Z.
		/// </summary>
		public static SizeD_3D Cross(this IHaveWidthHeightZExtent<double> a, IHaveWidthHeightZExtent<double> b)
		{
			return new SizeD_3D(
				a.Height * b.ZExtent - a.ZExtent * b.Height,
				a.ZExtent * b.Width - a.Width * b.ZExtent,
				a.Width * b.Height - a.Height * b.Width
			);
		}

		public static PointD_3D MeanXYZ<T>(this IEnumerable<T> points) where T : IHaveXYZ<double>
		{
			// Empty input returns PointD_3D.Empty instead of dividing by zero.
			if (!points.Any())
				return PointD_3D.Empty;

			// Multiplies by the reciprocal count rather than dividing; for example, three points
			// give k = 1/3. The source is enumerated four times, so a lazy source is evaluated
			// repeatedly.
			var k = 1.0 / points.Count();
			return new PointD_3D(points.Sum(p => p.X), points.Sum(p => p.Y), points.Sum(p => p.Z)) * k;
		}
		public static PointD MeanXY<T>(this IEnumerable<T> points) where T : IHaveXY<double>
		{
			// Empty input returns PointD.Empty instead of dividing by zero.
			if (!points.Any())
				return PointD.Empty;

			var k = 1.0 / points.Count();
			return new PointD(points.Sum(p => p.X), points.Sum(p => p.Y)) * k;
		}
		public static SizeD MeanSize<T>(this IEnumerable<T> sizes) where T : IHaveWidthHeight<double>
		{
			// Materialized so Count and the per-axis Average calls see the same items; empty input
			// returns SizeD.Empty.
			sizes = sizes.ToList();
			if (sizes.Count() == 0)
				return SizeD.Empty;

			return new SizeD(
				sizes.Select(s => s.Width).Average(),
				sizes.Select(s => s.Height).Average());
		}
		public static SizeD_3D MeanSize3D<T>(this IEnumerable<T> sizes)  where T : IHaveWidthHeightZExtent<double>
		{
			// Materialized so Count and the three Average calls see the same items; empty input
			// returns SizeD_3D.Empty.
			sizes = sizes.ToList();
			if (sizes.Count() == 0)
				return SizeD_3D.Empty;

			return new SizeD_3D(
				sizes.Select(s => s.Width).Average(),
				sizes.Select(s => s.Height).Average(),
				sizes.Select(s => s.ZExtent).Average());
		}
		public static double DistanceToXYZ(this IHaveXYZ<double> a, IHaveXYZ<double> b)
		{
			return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2) + Math.Pow(a.Z - b.Z, 2));
		}

		public static double DistanceToXY(this IHaveXY<double> a, IHaveXY<double> b)
		{
			return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));
		}

		/// <summary>
		/// Requires exactly three vertices in order a, b, c; b is the vertex where the angle is
		/// measured.
		/// </summary>
		public static double IncludedAngle(this IEnumerable<IHaveXY<double>> abc)
		{
			if (abc.Count() != 3)
				throw new ArgumentException("Included angle requires exactly 3 vertices.");
			return IncludedAngle(abc.ElementAt(0), abc.ElementAt(1), abc.ElementAt(2));
		}

		/// <summary>
		/// Returns radians in [0, π]; for example, a=(1,0), b=(0,0), c=(0,1) gives π/2. If a or c
		/// coincides with b, a zero length makes the unit vectors NaN.
		/// </summary>
		public static double IncludedAngle(IHaveXY<double> a, IHaveXY<double> b, IHaveXY<double> c)
		{
			var ab = new PointD(a) - new SizeD(b);
			var cb = new PointD(c) - new SizeD(b);
			var unitAB = ab / ab.DistanceTo(PointD.Empty);
			var unitCB = cb / cb.DistanceTo(PointD.Empty);
			// Floating-point error can push the dot product of unit vectors slightly past ±1, and
			// Acos then returns NaN.
			return Math.Acos(unitAB.Dot(unitCB));
		}
	}
}
