using FenteRia;
using System;
using System.Linq;

namespace Prinera.Fluidics
{
    /// <summary>
    /// Works out every well position by linear interpolation from three measured wells. The
    /// constructor throws if the layout falls outside tolerance.
    /// </summary>
    public class Plate96Locator
    {
        private readonly PointD_3D m_a1Loc;
        private readonly SizeD_3D m_alphaStep;
        private readonly SizeD_3D m_numericStep;
        private readonly double m_zRange;

        public const int ROW_COUNT = 8;
        public const int COL_COUNT = 12;

        private const string InvalidPlateMessage = "Plate locations are invalid.";

        /// <summary>
        /// Constructs a locator object and, upon success, populates this object with the corresponding Plate96 locations
        /// </summary>
        /// <param name="a1Loc">Location point for well A1</param>
        /// <param name="a12Loc">Location point for well A12</param>
        /// <param name="h1Loc">Location point for well H1</param>
        /// <param name="scaleTol">Max tolerance for scaling A1->A12 and A1->H1 distances relative to expected lengths</param>
        /// <param name="skewTol">Max tolerance in radians for skew/"rotation" of A1->A12 and A1->H1 distances</param>
        /// <param name="zRangeMax"> Max tolerance in microns for how far Z values can vary among wells</param>
        public Plate96Locator(PointD_3D a1Loc, PointD_3D a12Loc, PointD_3D h1Loc, double scaleTol = 0.015, double skewTol = 0.03, int zRangeMax = 3000) {
            m_a1Loc = a1Loc;
            // Step per row. H1 is 7 rows below A1, so the A1-to-H1 vector is divided by 7.
            m_alphaStep = (h1Loc - a1Loc) / (ROW_COUNT - 1);
            // Step per column. A12 is 11 columns from A1, so the vector is divided by 11.
            m_numericStep = (a12Loc - a1Loc) / (COL_COUNT - 1);
            // Validation: use exceptions with specific types so we can report meaningful errors all the way up to the UI.
            //
            // Technically these are all just "invalid platemap" errors, but we want to be able to affirmatively give more
            // specific error messages to the user such as "Well A1 and Well A12 are too far apart" (vs. too close together),
            // hence the many exception types below with names somewhat distinguishing the exact cause.
            // the thrower message may or may not be something we want to expose to the UI.

            if (m_alphaStep.Width > 0) {
                // small issue, +X argument wants to be inverted (sign flip) -- might be able to fix it up without user intervention
                throw new PlateAlphaStepException($"Scaled ALPHA X amount is positive - normally it should be negative - Paste in your data in the other order?.");
            }
            // Each sign check runs before the scale checks, so a reversed input gets its own
            // exception type.
            if (m_numericStep.Height > 0) {
                // small issue, -Y argument wants to be inverted (sign flip) -- might be able to fix it up without user intervention
                throw new PlateNumericStepException($"Scaled NUMERIC Y amount is negative - normally it should be positive - Paste in your data in the other order?.");
            }

            // Normalized deviation from a nominal -9000 row step. A step of -9000 gives 0, and
            // -9100 gives about -0.011, which is within the default 0.015.
            double xScale = (9000.0 + m_alphaStep.Width) / 9000.0;
            // With the default 0.015, the row-step X must lie between about -9135 and -8865.
            if (Math.Abs(xScale) > scaleTol) {
                throw new PlateNormalizedWidthException(InvalidPlateMessage +
                    $" This seems to have X Width {m_alphaStep.Width}." +
                    $" Scaled offset ({Math.Abs(xScale)}) is outside of tolerance ({scaleTol}).");
            }
            // Same normalized check for the column step's Y against a nominal -9000.
            double yScale = (9000.0 + m_numericStep.Height) / 9000.0;
            if (Math.Abs(yScale) > scaleTol) {
                throw new PlateNormalizedHeightException(InvalidPlateMessage +
                    $" This seems to have Y height {m_numericStep.Height}." +
                    $" Scaled offset ({Math.Abs(yScale)}) is outside of tolerance ({scaleTol}).");
            }

            // skew sanity check (when A changes, is anything interfering with Y changing and vise versa?)
            double xSkew = Math.Atan(m_alphaStep.Height / m_alphaStep.Width);
            // Angle between the row step and the X axis. For example, Height 90 and Width -9000
            // gives about -0.01 rad, well under the default 0.03.
            if (Math.Abs(xSkew) > skewTol) {
                throw new PlateRelativeXYContributionException(InvalidPlateMessage +
                    $" Unaligned axes, with a skew of {Math.Abs(xSkew)} beyond valid skew tolerance ({skewTol}).");
            }
            // Angle between the column step and the Y axis, checked against the same skew
            // tolerance.
            double ySkew = Math.Atan(m_numericStep.Width / m_numericStep.Height);
            if (Math.Abs(ySkew) > skewTol) {
                throw new PlateRelativeYXContributionException(InvalidPlateMessage +
                    $" Unaligned axes, with a skew of {Math.Abs(ySkew)} beyond valid skew tolerance ({skewTol}).");
            }

            // Z sanity check -
            double[] zValues = { a1Loc.Z, a12Loc.Z, h1Loc.Z };
            // Only the three reference points are compared, so wells in between are assumed to lie
            // within this spread.
            m_zRange = zValues.Max() - zValues.Min();
            if (m_zRange > zRangeMax) {
                throw new PlateZRangeException(InvalidPlateMessage +
                    $" Z values vary too much across the plate ({m_zRange:F0} microns, max {zRangeMax}), please make all locations closer to the same height by moving pins down, etc.");
            }
        }

        /// <summary>
        /// Z spread in microns among A1, A12 and H1. It is set only once every validation check has
        /// passed.
        /// </summary>
        public double ZRange { get { return m_zRange; } }

        /// <summary>
        /// Return the XYZ location of a well
        /// </summary>
        /// <param name="row">row index (0-indexed)</param>
        /// <param name="col">col index (0-indexed)</param>
        public PointD_3D WellLocation(int row, int col) {
            // Row and column are 0-based and are not checked against 8x12. Out-of-range indices
            // extrapolate past the plate.
            return (m_a1Loc + (m_alphaStep * row + m_numericStep * col)).RoundToDigits(0); // round to the nearest micron - better than truncating, right?
        }

    }
}
