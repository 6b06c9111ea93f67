using FenteRia;
using Lego.Acquisition;
using Mango.Data;
using Dralaren;
using Scanner.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Scanner.Acquisition;

namespace Lego.Data
{
    /// <summary>
    /// Uses sharpness search to find a diamond point or other part of the
    /// coverslip, and returns Z of the bottom of the coverslip.
    /// </summary>
    public class HsoHelper
    {
        // Coords may be coord of microscope origin, not stage origin
        CoordinateTransform m_coordTransform;
        HsoAutoFocuser m_focuser;  // to compute sharpness curves

        double? m_expectedSurfaceFocusZ;

        /// <param name="coordTransform">May be null</param>
        public HsoHelper(ILegoSlideScanner scanner, CoordinateTransform coordTransform = null)
        {
            // Minimum spacing between sharpness peaks, so two surfaces closer than this are not
            // reported as separate peaks.
            double minSeparation = ConfigHelper.HsoMinPeakSeparationMicrons;
            m_focuser = new HsoAutoFocuser(scanner, Objective, minSeparation);
            m_coordTransform = coordTransform;
        }

        string Objective => DataUtilitiesBase.NominalObjective;

        SizeD_3D ObjectiveOffset => DataUtilitiesBase.ObjectiveOffsetFromNominal(Objective);

        /// <summary>
        /// Position of HSO measure point below top of 1.0 mm slide
        /// </summary>
        double HsoOffset => ConfigHelper.HsoOffsetMicrons;

        /// <summary>
        /// This is the estimated focus Z position for the coverslip's LOWER surface.
        /// </summary>
        public double? ExpectedSurfaceFocusZ
        {
            protected internal get { return m_expectedSurfaceFocusZ; }
            set { m_expectedSurfaceFocusZ = value; }
        }

        /// <param name="p">In coord of microscope origin</param>
        public HsoReading TakeHsoReading(PointD p,
            SweepDirection direction, CancellationToken token)
        {
            var searchPars = MakeSearchPars();

            var xySite = GetScannerSite(p);  // Adjusted for objective offset, if any

            m_focuser.SetupForProcessing(xySite, searchPars, direction);

            // This collects the images and finds the sharpness peak:
            m_focuser.Process(token, searchPars.ImageCount);

            var reading = m_focuser.Reading;
            if (reading.SharpnessIsValid)
            {
                if (reading.Sharpness.NormalizedVariance > ConfigHelper.HsoMinValidSharpness)
                {
                    // Converts peak focus Z to the HSO-referenced surface: the objective offset
                    // and the HSO measure-point offset are removed. The uncertainty is half a
                    // step, e.g. 10 microns for a 20 micron step.
                    return new HsoReading(p, reading.Z - ObjectiveOffset.ZExtent - HsoOffset,
                        Math.Abs(searchPars.StepZ) / 2d, Objective, Size.Empty, true);
                }
            }
            // An invalid reading carries zero Z and zero uncertainty; callers must check Valid
            // before using Z.
            return new HsoReading(p, 0, 0, Objective, Size.Empty, false);
        }

        /// <summary>
        /// Does quick check for second surface, which indicates that two coverslips are stacked.
        /// </summary>
        /// <param name="detectedZ">The Z position of detected surface</param>
        public bool SecondSurfacePresent(PointD p, double detectedZ, CancellationToken token)
        {
            // The search parameters are based on coverslip nominal thickness.
            var searchPars = MakeSecondSurfaceSearchPars(detectedZ);

            var xySite = GetScannerSite(p);  // In STAGE coordinates, which is what acquisition expects.

            // Set-up for the acquisition:
            m_focuser.SetupForProcessing(xySite, searchPars, SweepDirection.TowardHigherZ);

            // Call the "worker" function of FilterWorkerBase to acquire; this will run the "filter" delegate (e.g. the sharpness
            // computation) for each acquired image:
            m_focuser.Process(token, searchPars.ImageCount);

            // Only whether some valid sharpness peak was found counts here, not its Z; any peak in
            // this window is taken as a second surface.
            return m_focuser.Reading.SharpnessIsValid;
        }

        /// <summary>
        /// The objective XY offset is added after any transform, so the result is in stage
        /// coordinates for the objective actually used.
        /// </summary>
        PointD GetScannerSite(PointD site)
        {
            if (m_coordTransform != null)
            {
                var pos = m_coordTransform.GetStagePosition(site)
                + ObjectiveOffset.SizeD;
                return pos;
            }
            else
            {
                return site + ObjectiveOffset.SizeD;
            }
        }

        internal SearchPars MakeSearchPars()
        {
            const double StepZ = 20;

            // This computation will find the lower surface of the coverslip.
            // Objective Offset is expressed as negative Z in the scanner,
            // i.e it should be added to position.
            double height;
            double startZ;
            if (ExpectedSurfaceFocusZ != null)
            {
                // Narrow search around the expected value.
                height = 60 * 12;  // 0.72 mm
                // Centers the window on the expected surface: 720 microns at 20 micron steps gives
                // 37 images, half below and half above.
                startZ = ExpectedSurfaceFocusZ.Value + HsoOffset + ObjectiveOffset.ZExtent - height / 2.0;
            }
            else
            {
                // Broader search starting near bottom.
                height = 1060;  // 1.06 mm
                // Without an expected value the window starts 600 microns below the HSO point and
                // spans 1060 microns, i.e. 54 images.
                startZ = HsoOffset - 600 + ObjectiveOffset.ZExtent;
            }
            // Plus one so both ends of the range are imaged; the range is inclusive.
            var stepCount = (int)Math.Abs(Math.Round(height / StepZ)) + 1;
            return new SearchPars(startZ, StepZ, stepCount);
        }

        internal SearchPars MakeSecondSurfaceSearchPars(double startZ)
        {
            const double NomIndex = 1.51;
            // The objective offset is negative Z in the scanner,
            // i.e it should be added to position.
            double nomThickness = FocusInfo.CoverSlipFocusOffset(900, NomIndex);
            // Focus shift for a 1900 micron glass layer; the difference from the 900 micron
            // nominal widens the window to cover thicker stacks.
            double hi = FocusInfo.CoverSlipFocusOffset(1900, NomIndex);

            const double HalfRange = 200;  // +/- microns from expected surface
            const double StepZ = 20;

            double hso = HsoOffset;

            // Note: would be better to use actual coverslip thickness.

            double bottom = startZ + nomThickness + hso + ObjectiveOffset.ZExtent - HalfRange;
            // Steps cover the 400 micron half-range window plus the extra thickness span; Ceiling
            // ensures the far end is not cut short.
            int stepCount = (int)Math.Ceiling((HalfRange * 2 + hi - nomThickness) / StepZ);
            return new SearchPars(bottom, StepZ, stepCount + 1);
        }

        #region ProgressEvent
        public event Action<Object, ProgressEventArgs> ProgressEvent;
        void FireProgressEvent(int index, int totalStates)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(this, new ProgressEventArgs(index, totalStates, false));
            }
        }
        #endregion ProgressEvent

        /// <summary>
        /// Describes a focus sweep: start Z, signed step and image count, with images at StartZ + i
        /// * StepZ.
        /// </summary>
        public class SearchPars
        {
            double m_startZ;
            double m_stepZ;
            int m_imageCount;

            internal SearchPars(double startZ, double stepZ,
                int aimingCount)
            {
                SetStartZ(startZ);
                SetStepZ(stepZ);
                m_imageCount = aimingCount;
            }

            public double StartZ => m_startZ;
            void SetStartZ(double value) { m_startZ = value; }
            public double StepZ => m_stepZ;
            void SetStepZ(double value) { m_stepZ = value; }
            public int ImageCount => m_imageCount;
            void SetImageCount(int value) { m_imageCount = value; }

            /// <summary>
            /// Range from start to to last point.
            /// </summary>
            internal Range<double> SearchRange
            {
                get
                {
                    // Position of the last image; with a negative step it lies below StartZ, so
                    // the range is ordered low to high below.
                    double end = StartZ + (ImageCount - 1) * StepZ;
                    if (StepZ >= 0)
                    {
                        return new Range<double>(StartZ, end);
                    }
                    else
                    {
                        return new Range<double>(end, StartZ);
                    }
                }
            }
        }
        public enum SweepDirection
        {
            TowardHigherZ,  // The "W/ objective UP" direction (points 0 -> n)
            TowardLowerZ,
            BMinusA = TowardHigherZ,  // older name: from point A (0) toward B (n)
        }

        /// <summary>
        /// Takes a series of HSO readings, and fires an event after each one.
        /// </summary>
        public List<HsoReading> MeasureAtSites(IEnumerable<PointD> sites,
            CancellationToken token)
        {
            var results = new List<HsoReading>();
            var index = 0;
            var direction = HsoHelper.SweepDirection.TowardHigherZ;
            // Sites may be enumerated more than once (Count() runs on every pass), so a lazily
            // generated sequence is evaluated repeatedly.
            foreach (var pt in sites)
            {
                FireProgressEvent(index++, sites.Count());
                var reading = TakeHsoReading(pt, direction, token);
                if (reading.Valid)
                {
                    results.Add(reading);
                    // The first valid reading narrows the search for all later sites, unless an
                    // expected value was set beforehand.
                    if (!ExpectedSurfaceFocusZ.HasValue)
                        ExpectedSurfaceFocusZ = reading.Z;
                }
                // Sweep direction alternates every site, valid or not, so each sweep starts near
                // where the previous one ended.
                direction = direction == HsoHelper.SweepDirection.TowardHigherZ
                    ? HsoHelper.SweepDirection.TowardLowerZ
                    : HsoHelper.SweepDirection.TowardHigherZ;
            }
            return results;
        }
    }
}
