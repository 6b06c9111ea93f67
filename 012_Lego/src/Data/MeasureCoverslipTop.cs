using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Mango.Data;
using Scanner.Data;

namespace Lego.Data
{
    /// <summary>
    /// Task which computes the HSO referenced coverslip top.
    /// </summary>
    public class MeasureCoverslipTop : InstrumentTaskWithProgress
    {
        readonly bool m_includeDiamondPoints;

        // Parameters for HSO measurement
        ILegoSlideScanner m_scanner;
        MonoImageWithExtent<byte> m_coverslipMask;
        MonoImageWithExtent<byte> m_markup;
        CoordinateTransform m_transform;
        /// <summary>
        /// Seeds HsoHelper.ExpectedSurfaceFocusZ, so every site uses the narrow search around this
        /// value.
        /// </summary>
        double m_expectedHsoReading;  // microns

        /// <summary>
        /// Outputs
        /// </summary>
        List<HsoReading> m_hsoReadings;

        // Constructor takes input per Preview Table
        public MeasureCoverslipTop(ILegoSlideScanner scanner,
            MonoImageWithExtent<byte> coverslipMask,
            MonoImageWithExtent<byte> markup,
            CoordinateTransform transform, double expectedHsoReading,
            bool includeDiamondPoints) :
            base(InstrumentTaskType.Diagnostic, "HsoCalibration", "HSO Calibration")
        {
            m_scanner = scanner;
            m_coverslipMask = coverslipMask;
            m_markup = markup;
            m_transform = transform;
            m_expectedHsoReading = expectedHsoReading;
            m_includeDiamondPoints = includeDiamondPoints;
        }

        string Objective => DataUtilitiesBase.NominalObjective;

        public List<HsoReading> Readings
        {
            get { return m_hsoReadings; }
            set { m_hsoReadings = value; }
        }

        protected override void ProcessImpl()
        {
            Readings = InnerReadings();
        }

        List<HsoReading> InnerReadings()
        {
            var sites = ChooseSites();
            FireStatusDetailsEvent(TextLookup.bi(-824912801));
            CancelIfRequested();
            var helper = new HsoHelper(m_scanner, m_transform)
            {
                ExpectedSurfaceFocusZ = m_expectedHsoReading
            };
            // Need to adjust progress because of how many points get measured
            helper.ProgressEvent += delegate (object sender, ProgressEventArgs e)
            {
                if (e.TotalStates == 0)
                {
                    return;
                }
                // Scales the helper's site index onto this task's share of progress, e.g. site 2
                // of 5 with 100 allotted gives 40.
                int adjusted = e.StateIndex * AllottedProgress / e.TotalStates;
                // Capped below AllottedProgress so this task never reports itself complete before
                // measuring ends.
                adjusted = Math.Min(adjusted, AllottedProgress - 1);
                FireProgressEvent(this, new ProgressEventArgs(adjusted,
                    AllottedProgress, false));
            };
            return helper.MeasureAtSites(sites, m_cancelToken);
        }

        // Makes use of scanner for objective offset.
        internal List<PointD> ChooseSites()
        {
            // Potential sources:
            // coverslip mask corners (sample coord)
            // coverslip mask "core"
            // center diamond window optional points

            // Use mask corners:
            Point[] corners = CoverslipMaskUtils.NearestToCorners(
                ImageProcessingUtils.ErodeByDistanceTransform(m_coverslipMask,
                ConfigHelper.HsoBorderMm).Image);
            // Average of the four corners, in mask pixels.
            var centroid = MedianPoint(corners);
            // Each middle point is the average of the centroid and one pair of adjacent corners,
            // placing it inward from an edge.
            Point[] middles = new Point[]
            {
                MedianPoint(centroid, corners[0], corners[1]),
                MedianPoint(centroid, corners[1], corners[2]),
                MedianPoint(centroid, corners[2], corners[3]),
                MedianPoint(centroid, corners[3], corners[0])
            };
            var points = new List<Point>();
            points.Add(centroid);
            if (m_includeDiamondPoints)
            {
                points.AddRange(middles);
            }
            points.AddRange(corners);

            // Reject points which lie on the diamond side window (clear window).

            // Adjust for objective position:
            var moveable = GetMoveableRegion();
            var offset = DataUtilitiesBase.ObjectiveOffsetFromNominal(Objective);
            // Shifts the motion limits by the objective offset, so fitted sites remain reachable
            // once that offset is added back.
            moveable.Offset(-offset.Width, -offset.Height);

            // Go ahead and use nominal objective, because the HSO offset
            // is to the microscope origin. It would work "either way", but
            // doing it this way reminds us of where the microscope origin
            // is relative to the normal objective's offset.

            var sites = points.Where(i => !AtClearWindow(i))
                .Select(i => m_coverslipMask.MapToSample(i))
                .Select(i => MapToScannerCoord(i))
                .Select(i => i.FitWithin(moveable))
                .Select(i => UnmapScannerCoord(i))
                .ToList();

            return sites;
        }

        PointD MapToScannerCoord(PointD site)
        {
            if (m_transform != null)
            {
                return m_transform.GetStagePosition(site);
            }
            else
            {
                return site;
            }
        }

        PointD UnmapScannerCoord(PointD site)
        {
            if (m_transform == null)
            {
                return site;
            }
            return m_transform.GetNominalPosition(site);
        }

        /// <summary>
        /// True if this point is in the clear window. Uses full coverslip mask and its
        /// extent to convert the point
        /// </summary>
        bool AtClearWindow(Point pt)
        {
            if (m_markup == null)
            {
                return false;
            }

            // The test site, in the same frame of reference as markup:
            var p = m_markup.MapToPixel(m_coverslipMask.MapToSample(pt));
            // Points outside the markup image count as not in the clear window.
            return ArrayUtil.Rectangle(m_markup.Image).Contains(p)
                && m_markup.Image[p.Y, p.X] > 0;
        }

        Point MedianPoint(Point a, Point b, Point o)
        {
            Point[] subset =
            {
                a, b, o
            };
            return MedianPoint(subset);
        }

        Point MedianPoint(Point[] points)
        {
            // Integer division truncates toward zero, so the mean may be off by up to one pixel.
            int x = points.Sum(i => i.X) / points.Length;
            int y = points.Sum(i => i.Y) / points.Length;
            return new Point(x, y);
        }

        RectangleD GetMoveableRegion()
        {
            var rect = m_coverslipMask.Extent;
            if (m_scanner != null)
            {
                rect = new RectangleD(m_scanner.StageInfo.RegionMotionLimits);
                // Shrinks the stage limits by one unit on each side to keep sites off the exact
                // boundary.
                rect.Inflate(-1, -1);
            }
            return rect;
        }
    }
}
