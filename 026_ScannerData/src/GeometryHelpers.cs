using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
namespace Scanner.Data
{
	/// <summary>
	/// Provides a <see cref="Delegate"/> and <see cref="FromTriangle"/> extension method for <see cref="Projection"/>.
	/// </summary>
	public static class GeometryHelpers
	{
		/// <summary>
		/// This function is intended to be used as a delegate passed to the
		/// <c>Cyvirel.ImageMath.Projection</c> constructor. It finds the point within <paramref name="surf"/>
		/// that is nearest to the point in <paramref name="p"/> and forms a triangle with the nearest two
		/// points on the <paramref name="surf"/>. It then returns the height of a plane through the
		/// triangle at the <paramref name="p"/> position.
		/// </summary>
		/// <remarks>
		/// Projection invokes this delegate for each point in its projection
		/// vector for each pixel in its projection image.
		/// </remarks>
		/// <typeparam name="T">Type of points of the surface, <paramref name="surf"/>.</typeparam>
		/// <param name="p"></param>
		/// <param name="surf"></param>
		/// <returns>The height of a plane through the triangle at the <paramref name="p"/> position.</returns>
		public static double FromTriangle<T>(this IHaveXY<double> p, IEnumerable<T> surf)
			where T : IHaveXYZ<double>
		{
			// Rather than invert the matrix for every pixel, we use a triangle to define a plane
			// to get the Z coordinate. From its formula:
			//    Triangle plane:   Ax + By + Cz = D
			//    Normal vector:   <A, B, C>
			//    Point on plane:  <x0, y0, z0>
			// Plugging in values and solving for z as a function of x and y:
			//    z = (-Ax - By + A*x0 + B*y0 + C*z0) / C
			var nearest = surf.OrderBy(a => a.DistanceTo(p)).Take(3).ToArray();
			// Needs at least three surface points; with fewer, Take(3) yields a short array and
			// nearest[2] throws.
			var edge1 = new PointD_3D(nearest[1]) - new SizeD_3D(nearest[0]);
			var edge2 = new PointD_3D(nearest[2]) - new SizeD_3D(nearest[0]);
			var normalVec = edge1.Cross(edge2);
			var edge1Length = PointD_3D.Empty.DistanceTo(edge1);
			var edge2Length = PointD_3D.Empty.DistanceTo(edge2);
			// The cross product's length is |e1|·|e2|·sin(angle), and the bound is
			// |e1|·|e2|·π/180, so an angle under about one degree counts as colinear. For example,
			// two edges of length 10 give a bound of about 1.745.
			if (PointD_3D.Empty.DistanceTo(normalVec) < (Math.PI * edge1Length * edge2Length / 180))
				// Colinear/Degenerated triangle. Project along the longer edge.
				return (edge2Length > edge1Length) ?
					new[] { nearest[0], nearest[2] }.ProjectAlongLine(new PointD(p)) :
					new[] { nearest[0], nearest[1] }.ProjectAlongLine(new PointD(p));
			// The normal is not degenerate here, because near-colinear triangles returned above.
			var onPlane = p.PlaceOnPlane(normalVec, nearest[0]);
			return onPlane.Z;
		}

		/// <summary>
		/// Returns the point on the specified plane for a point that only contains XY components.
		/// </summary>
		/// <param name="p"></param>
		/// <param name="planeNormal"></param>
		/// <param name="pointOnPlane"></param>
		/// <returns></returns>
		public static PointD_3D PlaceOnPlane(this IHaveXY<double> p, IHaveWidthHeightZExtent<double> planeNormal, IHaveXYZ<double> pointOnPlane)
		{
			return p.PlaceOnPlane(new PointD_3D(planeNormal.Width, planeNormal.Height, planeNormal.ZExtent), pointOnPlane);
		}
		/// <summary>
		/// Returns the point on the specified plane for a point that only contains XY components.
		/// </summary>
		/// <param name="p"></param>
		/// <param name="planeNormalXYZ"></param>
		/// <param name="onPlane"></param>
		/// <returns></returns>
		public static PointD_3D PlaceOnPlane(this IHaveXY<double> p, IHaveXYZ<double> planeNormalXYZ, IHaveXYZ<double> onPlane)
		{
			var planeNormal = new PointD_3D(planeNormalXYZ);
			var normLength = PointD_3D.Empty.DistanceTo(planeNormal);
			// The normal must be non-zero, since it is scaled by 1/length.
			var normArray = planeNormal * (1 / normLength);
			var radialVecLength = PointD.Empty.DistanceTo(normArray.XY);
			// A normal that is almost vertical means a horizontal plane, whose height is onPlane.Z
			// everywhere.
			if (radialVecLength < 1e-6)
				return new PointD_3D(p.X, p.Y, onPlane.Z);
			var radialVecUnit = new PointD_3D(normArray.XY / radialVecLength, -radialVecLength / normArray.Z);
			// A second point is offset from onPlane so that ProjectAlongLine can read the height
			// at p along the line through both points.
			var intermediateEnd = new PointD_3D(onPlane) + new SizeD_3D(radialVecUnit);

			var intermediate = new[] { onPlane, intermediateEnd };
			var z = intermediate.ProjectAlongLine(p);
			return new PointD_3D(p.X, p.Y, z);
		}

		/// <summary>
		/// Gets the centroid and direction vector of a plane based on supplied points.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="points"></param>
		/// <param name="centerOfMass"></param>
		/// <returns></returns>
		public static SizeD_3D FitPlane<T>(this IEnumerable<T> points, out PointD_3D centerOfMass)
			where T : IHaveXYZ<double>
		{
			// points is enumerated twice, here and in the loop, so it must give the same sequence
			// each time.
			centerOfMass = points.MeanXYZ();

			var plane = new List<double[]>();
			foreach (var p in points)
			{
				// Points are centred on the mean before the covariance, so the fit passes through
				// the centroid returned in centerOfMass.
				var p_3D = centerOfMass.OffsetTo(p);
				plane.Add(new[] { p_3D.Width, p_3D.Height, p_3D.ZExtent });
			}

			double[,] covMat = null;
			Cyvirel.ImageMath.Algebra.Covariance(ref covMat, plane.ToArray());
			double[,] eVals = null;
			double[] eVecs = null;
			Cyvirel.ImageMath.Algebra.EigenStatesAndValues(ref eVals, ref eVecs, covMat);
			// This takes the column of the 3×3 result whose paired value is smallest in magnitude,
			// the direction of least spread, and returns it as the plane normal.
			var i = eVecs.Select(Math.Abs).MinIndex();
			return new SizeD_3D(eVals[0, i], eVals[1, i], eVals[2, i]);
		}

		/// <summary>
		/// Selects the points that lie on a common plane, leaving out outliers.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="allPoints"></param>
		/// <param name="outlierThreshold"></param>
		/// <param name="order"></param>
		/// <param name="reseed"></param>
		/// <returns></returns>
		public static IEnumerable<T> SelectCoplanarPoints<T>(this IEnumerable<T> allPoints, double outlierThreshold,
			CheckOrder order = CheckOrder.Original, bool reseed = true)
			where T : IHaveXYZ<double>
		{
			Log.TraceInformation("Finding non-coplanar points...");
			// Any three points lie on a plane, so with fewer than four there is nothing to reject.
			if (allPoints.Count() < 4) //cannot know if it's coplanar, so just return it.
				return allPoints;

			switch (order)
			{
				case CheckOrder.Original:
					break;
				case CheckOrder.SpiralIn:
				case CheckOrder.SpiralOut:
					{
						// Order matters because each flagged point is left out of every later fit.
						// SpiralIn judges the points farthest from the XY mean first, and
						// SpiralOut the nearest first.
						var middle = allPoints.MeanXY();
						allPoints = order == CheckOrder.SpiralIn
							? allPoints.OrderByDescending(a => a.DistanceTo(middle)).ToArray()
							: allPoints.OrderBy(a => a.DistanceTo(middle)).ToArray();
						break;
					}
			}

			// Screen out unreasonable points.
			var coplanarError = new List<T>();
			foreach (var current in allPoints)
			{
				// Stops while more than three unflagged points remain. Each fit also leaves out
				// the current point, so a fit always uses at least three points.
				if (allPoints.Count() - coplanarError.Count <= 3)
					break; //We can't find anything sensible any more
				var error = DetermineCoplanarError(current, allPoints, coplanarError);
				if (error <= outlierThreshold)
					continue;
				Log.TraceInformation("Found a suspicious point at {0} with error {1}.", current, error);
				coplanarError.Add(current);
			}

			// Flagged points are re-tested against a plane fitted without any flagged point. The
			// loop runs over a copy because entries are removed from coplanarError during it.
			if (reseed)
				//Check again.
				foreach (var current in coplanarError.ToArray())
				{
					var error = DetermineCoplanarError(current, allPoints, coplanarError);
					if (error > outlierThreshold)
						continue;
					Log.TraceInformation("Loaded a now potentially valid point at {0} with error {1}.", current, error);
					coplanarError.Remove(current);
				}

			// Create a block segment.
			return allPoints.Except(coplanarError);
		}

		private static double DetermineCoplanarError<T>(T targetPoint, IEnumerable<T> allPoints,
			IEnumerable<T> anomalies)
			where T : IHaveXYZ<double>
		{
			// The target point is left out so it cannot pull the fitted plane toward itself.
			var exclusion = anomalies.Concat(new[] { targetPoint });
			PointD_3D pointOnPlane;
			var planeDirection = allPoints.Except(exclusion).FitPlane(out pointOnPlane);

			var coplanarPoint = targetPoint.PlaceOnPlane(planeDirection, pointOnPlane);
			return targetPoint.DistanceTo(coplanarPoint);
		}

		/// <summary>
		/// Finds inconsistent points on a surface as defined by <paramref name="triangles"/>.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="triangles"></param>
		/// <param name="maxDeviation"></param>
		/// <param name="unitPlaneNormal"></param>
		/// <param name="ignoreLength"></param>
		/// <returns>The list of vertices which need reprojecting.</returns>
		public static IEnumerable<T> FindInconsistentPoints<T>(this IEnumerable<Triangle<T>> triangles,
			double maxDeviation, SizeD_3D unitPlaneNormal, double ignoreLength = 5000)
			where T : IHaveXYZ<double>, IEquatable<T>
		{
			// We go through each triangle and if the Z coordinate of a triangle vertex differs more than a critical amount,
			// e.g. +-1 µm from the value found in the plane from same triangle, then we will re-project it and
			// add it to the list of endpoints returned to the caller. We treat the intercepts of long (> 5-6 µm)
			// fiducial segments differently...
			List<T> targetPoints = new List<T>();
			foreach (var triangle in triangles)
			{
				// Each segment becomes its edge vector from the first vertex to the second.
				var planePoints = triangle.Segments.Select(a => a.Vertices[0].OffsetTo(a.Vertices[1]).ToPointD_3D)
					.ToArray();
				// An edge is flagged when it is shorter than ignoreLength and its Z departs by
				// more than maxDeviation from the plane through the origin with the given normal.
				var isSegment = planePoints.Select(
						a => PointD.Empty.DistanceTo(a) < ignoreLength &&
						     Math.Abs(a.Z - a.PlaceOnPlane(unitPlaneNormal, PointD_3D.Empty).Z) > maxDeviation)
					.ToArray();
				switch (isSegment.Count(a => a))
				{
					case 2:
						// With two flagged edges, the vertex opposite the one unflagged edge is
						// shared by both flagged edges. It is added only once across all
						// triangles.
						var fiducial = Array.FindIndex(isSegment, a => !a);
						var end = triangle.Vertices.Except(triangle.Segments[fiducial].Vertices).First();
						if (!targetPoints.Contains(end))
							targetPoints.Add(end);
						break;

					case 0:
					case 1:
						break;

					case 3:
						break;
				}
			}
			return targetPoints;
		}

		public enum CheckOrder
		{
			Original = 0,
			SpiralIn = 1,
			SpiralOut = 2,
		}
	}
}
