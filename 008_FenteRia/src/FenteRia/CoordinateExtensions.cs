namespace FenteRia
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Drawing;

	public static class CoordinateExtensions
	{
		/// <summary>
		/// Linear map from pixel to sample coordinates; for example, pixel x 50 in a 100-wide image
		/// over extent Left 10, Width 4 gives 12. A zero image dimension divides by zero.
		/// </summary>
		public static PointD MapToSample(this Point p, Size imSize, RectangleD extent)
		{
			return new PointD(
				extent.Left + extent.Width * p.X / imSize.Width,
				extent.Top + extent.Height * p.Y / imSize.Height
			);
		}
		public static SizeD_3D OffsetTo(this IHaveXYZ<double> from, IHaveXYZ<double> to)
		{
			// Vector value is given by the difference between the coordinates of the initial and terminal vectors
			return new SizeD_3D(to.X - from.X, to.Y - from.Y, to.Z - from.Z);
		}

		public static SizeD OffsetTo(this IHaveXY<double> from, IHaveXY<double> to)
		{
			return new SizeD(to.X - from.X, to.Y - from.Y);
		}

		public static double DistanceTo(this IHaveXY<double> a, IHaveXY<double> b)
		{
			// Magnitude of a vector (speed) is the root-sum-square of vector components (x, y, z)
			return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));
		}

		public static double DistanceTo(this IHaveXYZ<double> a, IHaveXYZ<double> b)
		{
			// Magnitude of a vector (speed) is the root-sum-square of vector components (x, y, z)
			return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2) + Math.Pow(a.Z - b.Z, 2));
		}

		/// <summary>
		/// Inverse of MapToSample, rounded to the nearest pixel; results may fall outside the image
		/// when p lies outside the extent.
		/// </summary>
		public static Point MapToImage(this IHaveXY<double> p, RectangleD extent, Size imSize)
		{
			return new Point(
				(int) Math.Round(imSize.Width * (p.X - extent.Left) / extent.Width),
				(int) Math.Round(imSize.Height * (p.Y - extent.Top) / extent.Height)
			);
		}

		/// <summary>
		/// Uses only the first two items of pair. The Z of the result is interpolated along the
		/// horizontal projection of p onto the first-to-second segment.
		/// </summary>
		public static double ProjectAlongLine<T>(this IEnumerable<T> pair, IHaveXY<double> p) where T : IHaveXYZ<double>
		{
			var second = pair.ElementAt(1);
			var first = pair.First();
			var line = first.OffsetTo(second);
			var horzMag = line.SizeD;
			var dot = first.OffsetTo(p).Dot(horzMag);
			var frac = dot / horzMag.Distance;
			var hyp = line.ZExtent;

			// frac divided by the length again gives the fraction t of the horizontal run. For
			// example, a run of length 2 with p halfway gives dot 2, frac 1, t 0.5, so Z is
			// first.Z plus half the rise. Coincident X/Y endpoints divide by zero.
			return first.Z + hyp * (frac / horzMag.Distance);
		}

		/// <summary>
		/// Returns the elevation of a specified point based on its containing plane.
		/// </summary>
		/// <param name="triMesh">A trimesh, which is a collection of triangles, where each triangle is a collection of three objects of type T.</param>
		/// <param name="p">An object of type IHaveXY<double> representing the point for which the elevation (z) is desired.</param>
		/// <returns>Z value corresponding to the point provided, based on its containing plane.</returns>
		public static double FitZ<T>(this IEnumerable<TriangleWithZ<T>> triMesh, IHaveXY<double> p) where T : IHaveXYZ<double>, IEquatable<T>
		{
			// First throws InvalidOperationException when no triangle contains p; on shared edges
			// the earliest triangle wins.
			var triWithZ = triMesh.First(t => t.Contains(p));
			return triWithZ.PlaceOnPlane(p);
		}

	}
}
