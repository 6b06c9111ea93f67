using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Data;
using System.Drawing;

namespace Scanner.Data
{
    /// <summary>
    /// Stores information about the desired focal point during a rescan depending on the location
    /// of the cells to be scanned. Also stores calculation details.
    /// </summary>
    public class FocusInfo
    {
        [Flags]
        public enum SlideSeating
        {
            Valid = 0,
            ExcessiveTilt = 1 << 0,
            ZTooPositive = 1 << 1,
            ZTooNegative = 1 << 2,
            Inconsistent = 1 << 3
        }

        protected const double GLASS_REFRACTIVE_INDEX = 1.51;

        public FocusInfo()
        {
            CoverSlipFlatnessTolerance = ConfigHelperBase.FocusCoverslipFlatnessTolerance;
            SampleMaxTiltRadians = ConfigHelperBase.SlideMaxTiltRadians;
            SampleValidHeightRange = ConfigHelperBase.SlideValidHeightRange;
        }

        public static double NominalCoverSlipOffset => CoverSlipFocusOffset(ConfigHelperBase.CoverSlipThickness, GLASS_REFRACTIVE_INDEX);


        /// <summary>
        /// Points within this tolerance are used to estimate the height at the coverslip surface.
        /// </summary>
        public double CoverSlipFlatnessTolerance { get; set; }

        /// <summary>
        /// These are min and max nominal sample heights; there should always be some points in the tissue that don't violate this
        /// constraint
        /// </summary>
        protected Range<double> SampleValidHeightRange { get; set; }

        /// <summary>
        /// Maximum theoretical deviation from normal that we want to see in the loaded slide. 
        /// </summary>
        public double SampleMaxTiltRadians { get; set; }



        protected Range<double> NominalFocusHeightUncertainty
        {
            get
            {
                // The search window is asymmetric around the nominal height. The lower bound also
                // subtracts the lift-up margin, and both bounds widen by the optical offset of the
                // worst-case coverslip thickness variation.
                return new Range<double>
                    (
                     (-ConfigHelperBase.FocusSlideThicknessMargin)  //Don't let the focus start below enough for nominal coverslip thickness
                     - ConfigHelperBase.FocusLiftUpMargin          //Don't let the focus start above enough for nominal coverslip thickness
                     - CoverSlipFocusOffset(ConfigHelperBase.FocusCoverslipThicknessVariation, GLASS_REFRACTIVE_INDEX), //Do for worst case range

                     ConfigHelperBase.FocusSlideThicknessMargin     //Don't let the focus go below enough for nominal coverslip thickness

                     + CoverSlipFocusOffset(ConfigHelperBase.FocusCoverslipThicknessVariation, GLASS_REFRACTIVE_INDEX));    //Do for worst case range
            }
        }

        public double DriftCorrectionMicrons
        {
            get
            {
                return m_driftOffsetMicrons;
            }
            set
            {
                m_driftOffsetMicrons = value;
                Log.TraceInformation("Set Drift Compensation: {0} micron.", value);
            }
        }

        public float FocusMapMeasurementWavelength { get; private set; }

        protected MonoImageWithExtent<short> m_heightMapInTenthMicrons;

        protected double m_nominalFocusHeight;

        protected double m_driftOffsetMicrons;

        private List<AutoFocusBase.FocusReading> m_focusPoints = new List<AutoFocusBase.FocusReading>();

        public struct FocusEstimate
        {
            /// <summary>
            /// This is the focus search will start at
            /// </summary>
            public double Z;

            /// <summary>
            /// This is the range that the focus search can go
            /// </summary>
            public Range<double> SearchRange;

            public FocusEstimate(double z, double oneSidedErrorEstimate)
            {
                Z = z;
                // Symmetric window, for example z = 100 with an error of 5 gives a search range of
                // 95 to 105.
                SearchRange = new Range<double>(z - oneSidedErrorEstimate, z + oneSidedErrorEstimate);
            }

            public FocusEstimate(double z, Range<double> errorRange)
            {
                Z = z;
                // The range is an offset added to z, so its Min should be negative. For example z
                // = 100 with {-8, 3} gives 92 to 103.
                SearchRange = new Range<double>(z + errorRange.Min, z + errorRange.Max);
            }
        }

        /// <summary>
        /// Focus offset caused by a coverslip of the given thickness and refractive index.
        /// </summary>
        public static double CoverSlipFocusOffset(double coverslipThickness, double ri = 1.51)
        {
            // Apparent depth through glass is thickness divided by index. For example 170 / 1.51 ≈
            // 112.6.
            return coverslipThickness / ri;
        }

        /// <summary>
        /// Scans give a distance with respect to the top of the coverslip.
        /// This function says where the focus is with respect to the bottom of the slide.
        /// </summary>
        public static double FocusHeightAboveSample(double coverSlipThickness, double ri = 1.51)
        {
            // This is the part of the thickness not covered by the apparent shift. For example 170
            // × (1 − 1/1.51) ≈ 57.4.
            return coverSlipThickness *(1.0 - (1.0 / ri));
        }

        protected static double CurvatureUncertainty(double distance)
        {
            // This grows with the square of distance in thousands of units, so 2000 away gives 4
            // times the worst-case curvature.
            return Math.Pow(distance / 1000.0, 2.0) * ConfigHelperBase.FocusWorstCaseCurvature;
        }

        protected FocusEstimate FromFocusHeightMap(IHaveXY<double> p)
        {
            // The position is clamped into the image, so points outside the mapped tissue take the
            // nearest edge pixel's height.
            Point ip = p.MapToImage(m_heightMapInTenthMicrons.Extent, m_heightMapInTenthMicrons.ImageSizePixels).FitWithin(m_heightMapInTenthMicrons.Image.Rectangle());
            // Map values are in tenths of a micron, so 1234 becomes 123.4 µm before drift is
            // added.
            return new FocusEstimate(m_heightMapInTenthMicrons.Image[ip.Y, ip.X] / 10.0 + DriftCorrectionMicrons,
                ConfigHelperBase.FocusTissueIrregularity);
        }

        /// <summary>
        /// Checks the height and tilt of the coplanar points to make sure the slide is seated properly.
        /// </summary>
        protected static SlideSeating ValidateSlideSeating<T>(IEnumerable<T> points,
            double planarityTolerance, Range<double> validHeightRange,
            double planeNormalMaxTiltRadians) where T : IHaveXYZ<double>
        {
            var result = SlideSeating.Valid;
            // Points off the common plane are dropped first, so a few outliers shift neither the
            // mean height nor the fitted plane. The final argument is passed as true.
            var validPts = points.SelectCoplanarPoints(planarityTolerance, GeometryHelpers.CheckOrder.SpiralIn, true);
            PointD_3D pt = validPts.MeanXYZ();

            // Height is judged on the mean of the coplanar points. Too high and too low exclude
            // each other, so at most one of the two Z flags is set.
            if (pt.Z > validHeightRange.Max)
            {
                result |= SlideSeating.ZTooPositive;
            }
            else if (pt.Z < validHeightRange.Min)
            {
                result |= SlideSeating.ZTooNegative;
            }

            // Tilt and consistency are judged only with more than two input points; with two or
            // fewer, only the height checks above can set flags.
            if (points.Count() > 2)
            {
                PointD_3D refPoint;
                var plane = validPts.FitPlane(out refPoint);
                // Any point rejected as non-coplanar marks the seating as Inconsistent, even when
                // height and tilt pass.
                if (validPts.Count() < points.Count())
                {
                    result |= SlideSeating.Inconsistent;
                }
                var angle = plane.SizeD.Distance;
                // The sine of the tilt is the in-plane size of the plane divided by its Z extent.
                // The sine is compared straight against the radian limit, which is close only for
                // small angles.
                double sinOfAngle = angle / plane.ZExtent;

                // Tilt is checked only when the coplanar points span a hull of at least 5e7 square
                // units. Points bunched in a small area would give an unreliable plane.
                if (DataExtensionHelper.ConvexHull(validPts.Select(x => new PointD(x))).Area >= 5e7) //electing not to check tilt if validPts fall in only one FOV.
                {
                    if (Math.Abs(sinOfAngle) > planeNormalMaxTiltRadians)
                    {
                        result |= SlideSeating.ExcessiveTilt;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Store the new focus offset change that has been measured from a z-focus map
        /// </summary>
        /// <param name="heightInTenthMicrons">heightmap in 10th of micrometers</param>
        /// <param name="focusMapMeasurementWavelength">wavelength the focus map was measured at</param>
        /// <remarks>The height map returns an extent representing the actual defined tissue size. When this height map is used for focus searching, the
        /// focus points should be manipulated to stay in the tissue. The focus generation code may write outside the tissue.</remarks>
        public void SetFocusMap(MonoImageWithExtent<short> heightInTenthMicrons, float focusMapMeasurementWavelength)
        {
            // This reference is what makes GetFocusEstimate switch from the nominal estimate to
            // map lookups.
            m_heightMapInTenthMicrons = heightInTenthMicrons;

            var imageSizePixels = heightInTenthMicrons.ImageSizePixels;
            var buffer = new ushort[imageSizePixels.Height, imageSizePixels.Width];
            // The offset shifts signed shorts into ushort. Values below -10000 wrap around.
            const int MappingValue = 10000; //no need to get all pretty with defining minimum and maximum focus height
            for (var row = 0; row < imageSizePixels.Height; ++row)
            {
                for (var col = 0; col < imageSizePixels.Width; ++col)
                {
                    // The buffer is filled but is not stored or used later in this method.
                    buffer[row, col] = (ushort)(heightInTenthMicrons.Image[row, col] + MappingValue);
                }
            }
            // A new map resets drift, so a correction measured against the old map is never
            // applied to the new one.
            DriftCorrectionMicrons = 0;
            FocusMapMeasurementWavelength = focusMapMeasurementWavelength;
        }

        public IReadOnlyList<IHaveXYZ<double>> GetFocusSites()
        {
            // Callers receive a copy, so adding readings later does not change lists already
            // returned.
            return new List<IHaveXYZ<double>>(m_focusPoints.Cast<IHaveXYZ<double>>());
        }

        /// <summary>
        /// Get the list of focus point, this would be the list stored in the FocusInfo
        /// </summary>
        /// <returns>Returns list of focus points</returns>
        public IReadOnlyList<AutoFocusBase.FocusReading> GetFocusReadings()
        {
            return new List<AutoFocusBase.FocusReading>(m_focusPoints);
        }

        /// <summary>
        /// Gets a focus estimate according to the focus map if available; otherwise, reflect the center around nominal cover slip focus.
        /// </summary>
        public virtual FocusEstimate GetFocusEstimate(IHaveXY<double> p)
        {
            // Without a map, every position gets the same nominal height and uncertainty window.
            return m_heightMapInTenthMicrons != null
                 ? FromFocusHeightMap(p)
                 : new FocusEstimate(m_nominalFocusHeight, NominalFocusHeightUncertainty);
        }

        /// <summary>
        /// Store focus point into list 
        /// </summary>
        /// <param name="reading">New focus point that the list should store</param>
        /// <exception cref="ArgumentException">Sharpness must be a valid reading to add to the list</exception>
        public void SetFocusReading(AutoFocusBase.FocusReading reading)
        {
            // Invalid readings are rejected, so the stored list only ever contains readings with
            // valid sharpness.
            if (!reading.SharpnessIsValid)
                throw new ArgumentException("Setting Focus Reading with invalid Sharpness");
            m_focusPoints.Add(reading);
        }

    }
}
