using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;
using Lego.Acquisition;
using Dralaren.Acquisition;

namespace AlignmentApp.Core
{
    /// <summary>
    /// Used for validating that the stage can reach its user-defined limits.
    /// </summary>
    public class StageLimitChecker
    {
        /// <summary>
        /// Enumerated values of the stage limits.
        /// </summary>
        public enum Limits
        {
            /// <summary>
            /// The region which has most negative stage axis value.
            /// </summary>
            LeftMost,

            /// <summary>
            /// The region which has most positive stage axis value.
            /// </summary>
            RightMost,

            /// <summary>
            /// The region which has most negative stage axis value.
            /// </summary>
            TopMost,

            /// <summary>
            /// The region which has most positive stage axis value.
            /// </summary>
            BottomMost
        }

        private ILegoServiceScanner mScanner;

        /// <summary>
        /// Initializes a new instance of the <see cref="StageLimitChecker"/> class.
        /// </summary>
        /// <param name="scanner">The scanner whose limits will be checked.</param>
        public StageLimitChecker(ILegoServiceScanner scanner)
        {
            mScanner = scanner;
        }

        /// <summary>
        /// Sees if the stage can visit the stage limits defined by a set of stage regions. Only the four extremum points in the set of stage regions will be
        /// checked. The limits are: leftmost, rightmost, topmost and bottommost. The edges of each region are also grown by a margin that can be specified by
        /// the caller. If any of these limits might be out of range, the stage movement will be stopped and it will yield a FALSE.
        /// Also, timeout counters for X and Y stage are extended to 1000ms temporarily to avoid the OMC bug that return -1000 as timeout which throws an ArgumentException.
        /// </summary>
        /// <param name="stageRegions">List of stage regions to analyze. No two regions should have the same Index property. The indices are assumed to
        /// match each stage region's position in the list.</param>
        /// <param name="marginMicrons">Additions to the width and height of a stage region, expanding the analysis area. A value of 100 for both width and
        /// height will expand the regions horizontally and vertically by 50 microns to each side.</param>
        /// <param name="whyNot">If this method returns FALSE, this string tells which of the limits might be out of range.</param>
        /// <returns>A value indicating whether all limits were safe to visit.</returns>
        public bool CanVisitRegionLimits(List<StageRegionWithOrigin> stageRegions, Size marginMicrons, out string whyNot)
        {
            // Stays false unless every limit move completes, so an exception from any move gives a
            // false result.
            bool ret = false;
            // Every Limits key gets an entry. An empty region list makes First/Last throw here,
            // before the try block, so the caller sees the exception rather than a false result.
            Dictionary<Limits, StageRegionWithOrigin> table = MakeExtremeRegionTable(stageRegions);
            whyNot = string.Empty;

            try
            {
                // Checks limits in enum order: left, right, top, bottom. The first limit that
                // fails stops the loop, and the remaining limits are not tried.
                foreach (var v in Enum.GetValues(typeof(Limits)).Cast<Limits>())
                {
                    var limit = v;
                    var region = table[limit];

                    // Set before the move so that, if the move throws, whyNot names the limit that
                    // was being attempted. After a full success it still holds the last limit's
                    // message.
                    whyNot = $"The {LimitName(limit)} region might be too close to the stage limits.";
                    // IndexOf uses the region's position in the list as the scanner's region
                    // index. This relies on list order matching each region's Index, as the
                    // summary requires.
                    var index = stageRegions.IndexOf(region);
                    MoveAlongOneAxis(limit, region, index, marginMicrons);
                }

                ret = true;
            }
            catch
            {
            }

            // The empty catch swallows every exception from the moves, so any failure, timeout or
            // other, becomes a false result plus the whyNot text.
            return ret;
        }
        /// <summary>
        /// Makes a table of Limits by using linq to sort the region list with successive levels of criteria. Uses the region coordinates + userRegion coods
        /// (together defining the user bounds) in the criteria. The least negative Y can appear in any region.
        /// </summary>
        /// <param name="regions">Regions to sort.</param>
        internal static Dictionary<Limits, StageRegionWithOrigin> MakeExtremeRegionTable(IEnumerable<StageRegionWithOrigin> regions)
        {
            var limitRegionTable = new Dictionary<Limits, StageRegionWithOrigin>();

            // Left and top pick the smallest sort value. Ties go to the region with the largest
            // origin X, because of ThenByDescending followed by First.
            var l2r = new[] { Limits.LeftMost, Limits.TopMost };
            foreach (var l in l2r)
            {
                var limit = l;
                // regions is enumerated once per limit, four times in total, so a lazy sequence
                // passed in will be evaluated repeatedly.
                limitRegionTable[limit] = regions.OrderBy(z => SortValue(z.RegionStageOrigin, z.StageRegion.UserLimits, limit)).
                                                  ThenByDescending(z => z.RegionStageOrigin.X).First();
            }

            // Right and bottom pick the largest sort value. Last after ThenBy X means ties also go
            // to the largest origin X.
            var r2l = new[] { Limits.RightMost, Limits.BottomMost };
            foreach (var l in r2l)
            {
                var limit = l;
                limitRegionTable[limit] = regions.OrderBy(z => SortValue(z.RegionStageOrigin, z.StageRegion.UserLimits, limit)).
                                             ThenBy(z => z.RegionStageOrigin.X).Last();
            }

            return limitRegionTable;
        }

        /// <summary>
        /// Moves the stage to a stage region and then moves the stage so as to be close to the limit indicated.
        /// </summary>
        /// <param name="limit">The limit.</param>
        /// <param name="region">The region.</param>
        /// <param name="index">The index of the region.</param>
        /// <param name="marginMicrons">The margin microns.</param>
        private void MoveAlongOneAxis(Limits limit, StageRegionWithOrigin region, int index, Size marginMicrons)
        {
            // Move to region and gather coordinates.
            mScanner.MoveToRegionCenter(index);
            // Rectangle is a struct, so Inflate below changes only this local copy, not the
            // region's stored UserLimits.
            var region2 = region.StageRegion.UserLimits;
            // Inflate grows each side by the size given, so half the margin is passed. A margin of
            // (100, 100) on a 100x100 rectangle at (0, 0) gives (-50, -50, 200, 200).
            region2.Inflate(marginMicrons.Width / 2, marginMicrons.Height / 2);
            Point extremum = GetUserRegionExtremum(region2, limit);
            // The extremum is relative to the region, so it is added to the stage origin. For
            // example, origin (1000, 2000) plus extremum (-50, 50) gives stage point (950, 2050).
            Point candidateLimit = region.RegionStageOrigin + new Size(extremum);

            Log.TraceDebug("Limit {0} = {1}", LimitName(limit), candidateLimit);
            // Left and right only test X travel; top and bottom only test Y travel.
            if (limit == Limits.LeftMost || (Limits.RightMost == limit))
            {
                // By telling stage to move in X we might time out. If this happens, reset after moving the error back to current.
                var previousTimeout = mScanner.XStageMotionTimeoutMs;
                try
                {
                    // The short timeout makes an unreachable X position fail fast, and the throw
                    // marks this limit as unreachable.
                    mScanner.XStageMotionTimeoutMs = 1000;
                    mScanner.MoveToXAbsolute(candidateLimit.X);
                }
                finally
                {
                    // Runs even when the move threw, so the stage goes back to the region center
                    // and the original timeout is restored before the exception continues up.
                    mScanner.MoveToRegionCenter(index);
                    mScanner.XStageMotionTimeoutMs = previousTimeout;
                }
            }
            else
            {
                // By telling stage to move in Y we might time out. If this happens, reset after moving the error back to current.
                var previousTimeout = mScanner.YStageMotionTimeoutMs;
                try
                {
                    // The short timeout makes an unreachable Y position fail fast, just as for X.
                    mScanner.YStageMotionTimeoutMs = 1000;
                    mScanner.MoveToYAbsolute(candidateLimit.Y);
                }
                finally
                {
                    // Returns the stage to the region center and restores the previous Y timeout,
                    // whether or not the move succeeded.
                    mScanner.MoveToRegionCenter(index);
                    mScanner.YStageMotionTimeoutMs = previousTimeout;
                }
            }
        }

        /// <summary>
        /// Find the extremum point for a specified point (origin base point -- for example the top left of a rectangle defined by width and height and a
        /// coordinates of its top left corner -- on a defined rectangle). Note that in this case the y axis values increase as you move toward the bottom in
        /// a way similar to what happens on a computer monitor.
        /// </summary>
        /// <param name="rect">Rectangle within which the point must lie.</param>
        /// <param name="limit">A point value will be assigned based on which limit crieteria must be used.</param>
        internal static Point GetUserRegionExtremum(Rectangle rect, Limits limit)
        {
            switch (limit)
            {
                case Limits.LeftMost:
                    // Y grows downward, so Top is the smallest Y and Bottom is the largest. Each
                    // extremum is the midpoint of an edge, for example the left edge midpoint is
                    // (Left, centerY).
                    return new Point(rect.Left, DrawingUtil.Center(rect).Y);
                case Limits.RightMost:
                    return new Point(rect.Right, DrawingUtil.Center(rect).Y);
                case Limits.TopMost:
                    return new Point(DrawingUtil.Center(rect).X, rect.Top);
                case Limits.BottomMost:
                    return new Point(DrawingUtil.Center(rect).X, rect.Bottom);
            }
            
            // Reached only for a value outside the four named members, for example one produced by
            // a cast.
            throw new ArgumentOutOfRangeException($"Can't perform operation with a limit value of {limit}.");
        }

        /// <summary>
        /// Computes the number used for sorting regions by a limit.
        /// </summary>
        /// <param name="origin">region stage coordinates</param>
        /// <param name="user">user rectangle with width, length and (x, y) coords that define where top-left corner lies.</param>
        /// <param name="limit">a limit can have only x or y coordinate</param>
        internal static int SortValue(Point origin, Rectangle user, Limits limit)
        {
            // Uses the same origin-plus-extremum arithmetic as MoveAlongOneAxis, but with no
            // margin. Because the same margin is added to every region, the order of regions is
            // unchanged.
            var candidateLimit = origin + new Size(GetUserRegionExtremum(user, limit));
            if (limit == Limits.LeftMost || limit == Limits.RightMost)
            {
                return candidateLimit.X;
            }

            return candidateLimit.Y;
        }

        /// <summary>
        /// Get the string description of a limit.
        /// </summary>
        internal static string LimitName(Limits limit)
        {
            switch (limit)
            {
                case Limits.LeftMost:
                    return "Left stage limit";
                case Limits.RightMost:
                    return "Right stage limit";
                case Limits.TopMost:
                    return "Top stage limit";
                case Limits.BottomMost:
                    return "Bottom stage limit";
            }

            throw new ArgumentOutOfRangeException($"A name for a limit value of '{limit}' doesn't exist.");
        }

    }
}
