/*
 * Builds the default list of stage regions, each paired with a nominal origin. Two parallel
 * arrays, one of origins and one of region limit rectangles, are laid out in the same slot order.
 * StageRegionsWithOrigins zips StageRegionTypes with the limits and then with the origins, pairing
 * purely by position. Reordering one array without the others silently attaches the wrong
 * rectangle or origin to a region type.
 */
namespace Lego.Data
{
    using FenteRia;
    using Dralaren.Acquisition;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    /// <summary>
    /// Defines nominal values for LEGO stage regions and user origins for those regions.
    /// </summary>
    public static partial class StageRegionDefaults
    {
        /// <summary>
        /// Every getter here builds a new value, so callers can change what they get without
        /// touching the defaults. Rectangle takes (x, y, width, height), so this one spans -1500 to
        /// 26500 in X and 17250 to 71250 in Y.
        /// </summary>
        internal static Rectangle SlideUserRegionFL
        {
            get { return new Rectangle(-1500, 17250, 28000, 54000); }
        }

        /// <summary>
        /// Holds the same rectangle as the FL region, yet is kept separate so the BF slots can
        /// change on their own.
        /// </summary>
        internal static Rectangle SlideUserRegionBF
        {
            get { return new Rectangle(-1500, 17250, 28000, 54000); }
        }

        internal static Rectangle LabelUserRegion
        {
            get { return new Rectangle(7000, 7500, 11000, 3000); }
        }

        internal static Rectangle FlowCellSlide
        {
            get { return new Rectangle(5500, 29240, 18000, 34000); }
        }

        internal static Rectangle FlowCellLabel
        {
            // Derived from FlowCellSlide, so it shares its left edge of 5500 and width of 18000
            // and spans 5500 to 23500 in X. Only the Y band (10500, height 3000) differs.
            get { return new Rectangle(FlowCellSlide.Left, 10500, FlowCellSlide.Width, 3000); }
        }

        internal static Rectangle PlasticReferenceRegion
        {
            get { return new Rectangle(5600, 2000, 14800, 14800); }
        }

        internal static Rectangle LoadPointUserRegion
        {
            // Centered on zero, from -1000 to 1000 on both axes, so the limits sit around the
            // region's origin.
            get { return new Rectangle(-1000, -1000, 2000, 2000); }
        }

        internal static Rectangle AlignmentFiducialUserRegion
        {
            // Centered the same way, from -1815 to 1815 on both axes.
            get { return new Rectangle(-1815, -1815, 3630, 3630); }
        }

        internal static Rectangle StageLevelingAlignmentUserRegion
        {
            get { return new Rectangle(10000, 2500, 38100, 38100); }
        }

        /// <summary>
        /// Declared as a PointD, unlike the other origins, and turned to Point through ToPoint
        /// where the origin array needs it.
        /// </summary>
        internal static FenteRia.PointD SlideFourNominalOrigin
        {
            get { return new FenteRia.PointD(117500, 10700); }
        }

        internal static Point LoadPointNominalOrigin
        {
            get { return new Point(140000, 47000); }
        }

        internal static Point AlignmentFiducialNominalOrigin
        {
            get { return new Point(85000, 22951); }
        }

        internal static Point StageLevelingFiducialOrigin
        {
            get { return new Point(50800, 28448); }
        }

        /// <summary>
        /// Layout matching StageRegionLimits (below)
        /// </summary>
        private static Point[] StageUserOrigin
        {
            get
            {
                // Holds 21 entries: three groups of four slide origins, then load point, two
                // plastic reference origins, alignment fiducial, stage leveling, and four flow
                // cell origins. Within each slide group only X changes, in 30000 steps from 27500,
                // and the fourth slot uses the nominal slide-four origin.
                return new Point[]
                {
                    new Point(27500, 10700),
                    new Point(57500, 10700),
                    new Point(87500, 10700),
                    SlideFourNominalOrigin.ToPoint,

                    new Point(27500, 10700),
                    new Point(57500, 10700),
                    new Point(87500, 10700),
                    SlideFourNominalOrigin.ToPoint,

                    new Point(27500, 10700),
                    new Point(57500, 10700),
                    new Point(87500, 10700),
                    SlideFourNominalOrigin.ToPoint,

                    LoadPointNominalOrigin,
                    new Point(87500, 35080),
                    new Point(87500, 60000),
                    AlignmentFiducialNominalOrigin,
                    StageLevelingFiducialOrigin,
                    new Point(55000, 10700),
                    new Point(115000, 10700),
                    new Point(55000, 10700),
                    new Point(115000, 10700)
                };
            }
        }

        /// <summary>
        /// Layout matching StageUserOrigin (above)
        /// </summary>
        private static Rectangle[] StageRegionLimits
        {
            get
            {
                // Also holds 21 entries, in the same slot order as the origins: the FL and BF
                // slide limits and the label limits, four each, then load point, two plastic
                // references, alignment, leveling, two flow cell slides and two flow cell labels.
                return new Rectangle[]
                {
                    SlideUserRegionFL,
                    SlideUserRegionFL,
                    SlideUserRegionFL,
                    SlideUserRegionFL,

                    SlideUserRegionBF,
                    SlideUserRegionBF,
                    SlideUserRegionBF,
                    SlideUserRegionBF,

                    LabelUserRegion,
                    LabelUserRegion,
                    LabelUserRegion,
                    LabelUserRegion,

                    LoadPointUserRegion,

                    PlasticReferenceRegion,
                    PlasticReferenceRegion,

                    AlignmentFiducialUserRegion,
                    StageLevelingAlignmentUserRegion,

                    FlowCellSlide,
                    FlowCellSlide,
                    FlowCellLabel,
                    FlowCellLabel
                };
            }
        }

        /// <summary>
        /// Basic stage regions with the NominalUserOrigin assigned.
        /// </summary>
        internal static List<StageRegionWithOrigin> StageRegionsWithOrigins
        {
            get
            {
                // Enumerable.Zip stops at the shorter sequence. If StageRegionTypes and the two
                // arrays differ in length, the surplus entries are dropped without error. Each
                // read yields a fresh list.
                return StageRegionTypes
                    .Zip(StageRegionLimits, (a, b) => new Dralaren.Acquisition.StageRegion()
                    {
                        Type = a,
                        UserLimits = b
                    })
                    .Zip(StageUserOrigin, (a, b) => new StageRegionWithOrigin()
                    {
                        StageRegion = a,
                        RegionStageOrigin = b  //default
                    })
                    .ToList();
            }
        }
    }
}
