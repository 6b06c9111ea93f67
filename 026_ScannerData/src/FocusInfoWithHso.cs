#nullable enable

using FenteRia;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Scanner.Data
{
    /// <summary>
    /// A Sample's focus information, including the HSO measurements on the slide which provide an alternative way to
    /// calculate a new FocusPlane. 
    /// </summary>
    /// <remarks>
    /// The GetFocusEstimate() can be used to get an updated z for a specific point of interest, including for when the 
    /// surface has risen above the default focus reference plane (ie, umbilications).
    /// 
    /// When the coverslip thickness is not available through other methods, the HSO could be used to detect the top
    /// surface and thickness.
    /// </remarks>
    public class FocusInfoWithHso : FocusInfo
    {
        readonly List<HsoReading> _coverSlipMeasurements = new();
        double _coverslipThickness;
        SlideSeating _trayInfo;
        double _extraSearchDepthMicrons;
        public FocusInfoWithHso(double coverslipThicknessMicrons, double expectedSurfaceFocusZ)
        {
            _coverslipThickness = coverslipThicknessMicrons;

            // The valid height range is re-centred on the expected surface plus the optical shift
            // caused by the coverslip's thickness and refractive index.
            var offset = expectedSurfaceFocusZ + CoverSlipFocusOffset(coverslipThicknessMicrons, GLASS_REFRACTIVE_INDEX);
            SampleValidHeightRange = new Range<double>(SampleValidHeightRange.Min + offset, SampleValidHeightRange.Max + offset);
        }

        public int CoverSlipMeasurementsCount => _coverSlipMeasurements.Count;
        public SlideSeating SlideSeatingStatus => _trayInfo;

        public override FocusEstimate GetFocusEstimate(IHaveXY<double> p)
        {
            // A height map, when present, takes precedence over both HSO and focus readings.
            if (m_heightMapInTenthMicrons != null)
                return FromFocusHeightMap(p);

            if (_coverSlipMeasurements.Any())
                return ConfigHelperBase.FavorFocusReadingsOverHso && GetFocusReadings().Count > 2
                    ? CalculateSlideFocusArea(p)
                    : CalculateSlideFocusOnePoint(p);

            return new FocusEstimate(m_nominalFocusHeight, NominalFocusHeightUncertainty);
        }

        public void SetCoverSlipMeasurements(IEnumerable<HsoReading> slideTopMeasurements, double extraSearchDepthMicrons)
        {
            _extraSearchDepthMicrons = extraSearchDepthMicrons;
            var flatnessTolerance = CoverSlipFlatnessTolerance;
            var focusPlanePoints = slideTopMeasurements.Select(ToFocusPlane).ToList();
            // Seating is judged on the readings shifted down to the tissue focus plane, so they
            // are compared against the same range as SampleValidHeightRange.
            _trayInfo = ValidateSlideSeating(focusPlanePoints, flatnessTolerance, SampleValidHeightRange, SampleMaxTiltRadians);

            // Coplanar filtering drops outliers and tray hits; the filtered set is used only when
            // more than four points survive, otherwise all raw readings are kept so there is still
            // something to model from.
            var coplanarMeasurements = slideTopMeasurements.SelectCoplanarPoints(flatnessTolerance, GeometryHelpers.CheckOrder.SpiralIn, reseed: true);
            _coverSlipMeasurements.Clear();
            _coverSlipMeasurements.AddRange(coplanarMeasurements.Count() > 4 ? coplanarMeasurements : slideTopMeasurements);
        }

        /// <summary>
        /// Models the tisue surface between the corners of the closest, focus triangle making up the WSI/sample.
        /// Compared to one slide focus point, this is valid when there is some variance in the tilt of the scanner
        /// and tilt of the slide in the tray.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        FocusEstimate CalculateSlideFocusArea(IHaveXY<double> p)
        {
            var hsoReading = CalculateSlideFocusOnePoint(p);
            FocusEstimate max = new FocusEstimate(0, 1e9);

            var triangle = ChooseBestTrianglePatch(GetFocusReadings(), p);
            if (triangle != null)
            {
                if (triangle.Contains(p))
                {
                    var vertices = triangle.Vertices;
                    var focusEstimate = GeometryHelpers.FromTriangle(p, vertices);
                    // Uncertainty is driven by the nearest vertex, plus a fixed allowance for
                    // tissue not following the modelled surface.
                    var uncertainty = CurvatureUncertainty(vertices.Min(X => X.DistanceTo(p))) + ConfigHelperBase.FocusTissueIrregularity;
                    Log.TraceDebug("HSO patch focus estimate {0}, [{1} $NA_TO_REPLACE:$ {2}]", new PointD(p).ToPoint, focusEstimate - uncertainty, focusEstimate + uncertainty);
                    max = new(focusEstimate, uncertainty);
                }
            }
            var range = hsoReading.SearchRange.Max - hsoReading.SearchRange.Min;
            // The triangle estimate from focus readings is used only when its band is strictly
            // narrower than the HSO-only band; the placeholder estimate with 1e9 uncertainty
            // always loses, so a missing or non-containing triangle falls back to the HSO result.
            if ((max.SearchRange.Max - max.SearchRange.Min) >= range)
                return hsoReading;
            return max;
        }

        FocusEstimate CalculateSlideFocusOnePoint(IHaveXY<double> p)
        {
            // this is the most tolerant calculation; we only use it when we're only using HSO, or we don't have more
            // than 2 AF points
            double focus;
            double distance;
            double uncertainty;
            if (_coverSlipMeasurements.Count == 1)
            {
                var tp = _coverSlipMeasurements[0];
                focus = tp.Z;
                distance = p.DistanceTo(tp);

                // With one reading the tilt is unknown, so the error grows linearly with distance:
                // for example, a 2 micron reading error, a 0.001 worst-case tilt and 5000 units
                // away give 7 microns.
                var worstAngleError = tp.ErrorEstimateMicrons + ConfigHelperBase.FocusWorstCaseTilt * distance;
                uncertainty = worstAngleError;
            }
            else
            {
                var tp = _coverSlipMeasurements.Count > 2 ? ChooseBestTrianglePatch(_coverSlipMeasurements, p) : null;
                // A triangle not containing p is still used when its area exceeds 5e7 square
                // units, since a wide patch extrapolates better than a two-point line; otherwise
                // fall back to the two nearest readings.
                if (tp != null && (tp.Contains(p) || tp.Area > 5e7))
                {
                    var triangle = tp.Vertices;
                    focus = GeometryHelpers.FromTriangle(p, triangle);
                    // Uncertainty is the largest shift in the interpolated Z when each vertex is
                    // moved by its own error estimate, covering both flat offset and every tilt
                    // combination from GetLimitPoints.
                    uncertainty = GetLimitPoints(triangle).Select(t => GeometryHelpers.FromTriangle(p, t) - focus).Select(Math.Abs).Max();
                    distance = triangle.Min(t => t.DistanceTo(p));
                }
                else
                {
                    var best = _coverSlipMeasurements.OrderBy(X => p.DistanceTo(X)).Take(2);

                    focus = EstimateFocusFromTwoPoints(best, p, out uncertainty);
                    distance = p.DistanceTo(best.First());
                }
            }

            // Ensure all uncertainty here is positive since this is used as a band (left, right)
            // if the band flips, the API will throw an exception
            double range = FocusInfo.CoverSlipFocusOffset(ConfigHelperBase.FocusCoverslipThicknessVariation, GLASS_REFRACTIVE_INDEX) + ConfigHelperBase.FocusTissueIrregularity;
            // Curvature uncertainty grows with the distance to the nearest reading used, so points
            // far from any measurement get wider bands.
            var allUncertaintiesSum = uncertainty + range + CurvatureUncertainty(distance);

            var coverSlipOffset = FocusInfo.CoverSlipFocusOffset(_coverslipThickness, GLASS_REFRACTIVE_INDEX);
            Log.TraceDebug("HSO patch focus estimate {0}, [{1} $NA_TO_REPLACE:$ {2}]", new PointD(p).ToPoint, focus + coverSlipOffset - allUncertaintiesSum, focus + coverSlipOffset + allUncertaintiesSum + _extraSearchDepthMicrons);
            // The band is asymmetric: extra search depth is added only to the upper bound, and
            // every term is non-negative so Min never exceeds Max.
            return new(focus + coverSlipOffset, new Range<double>(-allUncertaintiesSum, allUncertaintiesSum + _extraSearchDepthMicrons));
        }

        /// <summary>
        /// Chose a patch out of <paramref name="possiblePatches"/> that best represents where (x,y) is on the
        /// underlying surface.
        /// 
        /// In testing, due to tilt, we noticed the triangle that is closest by distance to the (x,y) location in
        /// question isn't always the patch the location is inside of. To improve the QC rate see if we can find a
        /// better triangle / patch.
        /// 
        /// The intent is to check within a patch for where else we may need to focus. Once inside a larger patch, we
        /// can begin checking smaller ones for bumpy scenarios.
        /// </summary>
        internal static Triangle<T> ChooseBestTrianglePatch<T>(IEnumerable<T> possiblePatches, IHaveXY<double> p) where T: IHaveXYZ<double>, IEquatable<T>
        {
            // Seed with the three readings nearest p; with fewer than three readings the triangle
            // has fewer vertices, and callers here only reach this with more than two readings.
            var closest = possiblePatches.OrderBy(t => t.DistanceTo(p)).Take(3);
            var triangle = new Triangle<T>(closest);
            if (triangle.Contains(p)) // if the start triangle happens to contain p; might as well use it
                return triangle;

            // Only the closest 15 readings are combined, so at most 455 candidate triangles are
            // built per call no matter how many readings exist.
            var sorted2 = possiblePatches
                .OrderBy(t => t.DistanceTo(p))
                .Take(15) // Pick from the closest 15
                .AllPickThreeGroups()
                .Select(t => new Triangle<T>(t))
                .OrderBy(d => d.Area)
                .ToList();

            // Find the smallest triangle that contains the point.
            var biggestTriangle = sorted2.FirstOrDefault(t => t.Contains(p));
            if (biggestTriangle != null)
                return biggestTriangle;

            // We didn't find a triangle that contains the point. Find the largest triangle that has the closest point as a corner
            var leastClose = closest.First();
            // Fallback keeps the largest triangle sharing the nearest reading, so p is modelled by
            // a broad patch anchored at its closest measurement rather than a sliver; Last()
            // throws if no candidate triangle was formed.
            return sorted2.Where(t => t.Vertices.Contains(leastClose)).Last();
        }


        /// <summary>
        /// From two points, p1 and p2, that lies on a plane, estimate the Center Z of that plane given point p3 that
        /// lies above or below using similar triangles. If px were to lie on the plane, its Z would also be the Center Z.
        /// </summary>
        /// <remarks>
        /// Given the y range between p1.Y and p2.Y how far over does line p1 to p2 sit at px's Y coordinate.
        /// Determine the ratio of y's around px.Y; from that estimate the z value of the closest point on the line.
        /// </remarks>
        internal static double EstimateFocusFromTwoPoints(IEnumerable<HsoReading> neighborFocusReadings, IHaveXY<double> slideCoord, out double error)
        {
            var a = neighborFocusReadings;
            // Exactly two readings are required, because the estimate is a projection onto the
            // line through them.
            if (a.Count() != 2)
                throw new ArgumentException($"EstimateFocusFromTwoPoints expects two AF readings, but we have {a.Count()}");

            var lineZEstimate = a.ProjectAlongLine(slideCoord);
            var max = GetLimitPoints(a).Select(t => t.ProjectAlongLine(slideCoord) - lineZEstimate).Select(Math.Abs).Max();
            var p1 = new PointD(a.First());
            var p2 = new PointD(a.Last());
            var v1 = new PointD(slideCoord) - p1;
            var v2 = p2 - p1;

            // Distance of the point from the line through the two readings
            var lengthProduct = v1.Distance * v2.Distance;
            var zDistFromP1 = lengthProduct == 0 ? 0 : Math.Sin(Math.Acos(Math.Min(1.0, Math.Abs(GeometryExtensions.Dot(v1.ToPointD, v2.ToPointD)) / lengthProduct))) * v1.Distance;

            // Assume the point's plane was tilted one way or another to where it's within that range above or below the best patch points
            error = ConfigHelperBase.FocusWorstCaseTilt * zDistFromP1 + max;
            return lineZEstimate;
        }

        /// <summary>
        /// Get upper and lower planar points where the first two are the upper and lower points centered on the focus
        /// reading.
        /// </summary>
        /// <returns>The readings all raised, then all lowered, followed by tilted combinations where each reading in
        /// turn is raised while the others are lowered and, for triangles, the reverse.
        /// </returns>
        internal static List<List<PointD_3D>> GetLimitPoints(IEnumerable<HsoReading> triangle)
        {
            // More than three points would not define a single plane, so only one to three
            // readings are accepted.
            if (triangle.Count() > 3)
                throw new ArgumentException($"Only triangles can be passed to GetLimitPoints());");

            var limitPoints = new List<List<PointD_3D>>();
            limitPoints.Add(triangle.Select( t => new PointD_3D(t.X, t.Y, t.Z+ t.ErrorEstimateMicrons)).ToList());
            limitPoints.Add(triangle.Select(t => new PointD_3D(t.X, t.Y, t.Z - t.ErrorEstimateMicrons)).ToList());

            // A single reading can only shift up or down; tilted combinations need at least two
            // points.
            if (triangle.Count() == 1)
                return limitPoints;

            foreach (var x in triangle)
            {
                var self = new HsoReading[] { x };
                var up = triangle.Except(self).Select(t => new PointD_3D(t.X, t.Y, t.Z - t.ErrorEstimateMicrons));
                var self2 = self.Select(t => new PointD_3D(t.X, t.Y, t.Z + t.ErrorEstimateMicrons));

                // Each reading in turn is raised while the others are lowered, giving the steepest
                // tilts through that reading; for a triangle the opposite combination is also
                // added.
                limitPoints.Add( up.Concat(self2).ToList());

                // non-triangle cases: no need for 3 triangles if we triangle only has two points.
                if (triangle.Count() == 3)
                {
                    var self1 = self.Select(t => new PointD_3D(t.X, t.Y, t.Z - t.ErrorEstimateMicrons));
                    var down = triangle.Except(self).Select(t => new PointD_3D(t.X, t.Y, t.Z + t.ErrorEstimateMicrons));
                    limitPoints.Add(self1.Concat(down).ToList());
                }
            }

            return limitPoints;
        }

        /// <summary>
        /// Covert a slide surface point (reflecting off the cover slip surface) to XYZ where Z is the focus plane of the tissue below the coverslip it's measured from.
        /// </summary>
        /// <param name="reading"></param>
        /// <returns></returns>
        PointD_3D ToFocusPlane(HsoReading reading) => new(reading.X, reading.Y, reading.Z + CoverSlipFocusOffset(_coverslipThickness, GLASS_REFRACTIVE_INDEX));
    }
}
