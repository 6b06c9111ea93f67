/*
 * Extension methods that turn the position, shape and component statistics types into two kinds of
 * strings from the string lookup: a heading for display and a tag. Position distances and pixel
 * area have headings that depend on the coordinate space, while tags never do. The three FromTag
 * methods go the other way: on first use each builds a dictionary from every defined enum value's
 * tag to that value, then maps the given tag back and returns the heading. Every switch throws for
 * a value it does not list.
 */
using FenteRia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Views
{
    public static class StatisticsColumnInfo
    {
        /// <summary>
        /// Reverse maps from tag to enum value, built lazily on first use of the matching FromTag
        /// method and reused afterwards.
        /// </summary>
        private static Dictionary<string, TableContentIDFactory.PositionStatsType> positionTags;

        private static Dictionary<string, TableContentIDFactory.ShapeStatsType> shapeTags;

        private static Dictionary<string, TableContentIDFactory.ComponentStatsType> statsTags;

        public static string HeadingName(this TableContentIDFactory.PositionStatsType item, CoordinateSpace space)
        {
            switch (item)
            {
                case TableContentIDFactory.PositionStatsType.pst_posX:
                    return StringLookup.GetString(311624897);
                case TableContentIDFactory.PositionStatsType.pst_posY:
                    return StringLookup.GetString(311624884);
                case TableContentIDFactory.PositionStatsType.pst_classRegionId:
                    return StringLookup.GetString(311624638);
                case TableContentIDFactory.PositionStatsType.pst_processRegionId:
                    return StringLookup.GetString(311624875);
                case TableContentIDFactory.PositionStatsType.pst_distToClassRegionEdge:
                    // Only the distance headings vary with the coordinate space: any nonzero space
                    // returns one string, space 0 the other.
                    if (space != 0)
                    {
                        return StringLookup.GetString(311624601);
                    }

                    return StringLookup.GetString(311624810);
                case TableContentIDFactory.PositionStatsType.pst_distToProcessRegionEdge:
                    if (space != 0)
                    {
                        return StringLookup.GetString(311624764);
                    }

                    return StringLookup.GetString(311624718);
                default:
                    // Values outside the listed cases throw through EnumUtils rather than falling
                    // back to a default heading.
                    throw EnumUtils.UnrecognizedException(item, StringLookup.GetString(311624835));
            }
        }

        /// <summary>
        /// Tags ignore the coordinate space, so each value has a single tag; the two region ID
        /// entries use the same lookup keys as their headings.
        /// </summary>
        public static string TagName(this TableContentIDFactory.PositionStatsType item)
        {
            switch (item)
            {
                case TableContentIDFactory.PositionStatsType.pst_posX:
                    return StringLookup.GetString(311625000);
                case TableContentIDFactory.PositionStatsType.pst_posY:
                    return StringLookup.GetString(311624987);
                case TableContentIDFactory.PositionStatsType.pst_classRegionId:
                    return StringLookup.GetString(311624638);
                case TableContentIDFactory.PositionStatsType.pst_processRegionId:
                    return StringLookup.GetString(311624875);
                case TableContentIDFactory.PositionStatsType.pst_distToClassRegionEdge:
                    return StringLookup.GetString(311625085);
                case TableContentIDFactory.PositionStatsType.pst_distToProcessRegionEdge:
                    return StringLookup.GetString(311625026);
                default:
                    throw EnumUtils.UnrecognizedException(item, StringLookup.GetString(311624835));
            }
        }

        /// <summary>
        /// Pixel area is the only shape heading that depends on the coordinate space.
        /// </summary>
        public static string HeadingName(this TableContentIDFactory.ShapeStatsType item, CoordinateSpace space)
        {
            switch (item)
            {
                case TableContentIDFactory.ShapeStatsType.sst_areaPixels:
                    if (space != 0)
                    {
                        return StringLookup.GetString(311625185);
                    }

                    return StringLookup.GetString(311625181);
                case TableContentIDFactory.ShapeStatsType.sst_areaPct:
                    return StringLookup.GetString(311624970);
                case TableContentIDFactory.ShapeStatsType.sst_majorAxis:
                    return StringLookup.GetString(311625120);
                case TableContentIDFactory.ShapeStatsType.sst_minorAxis:
                    return StringLookup.GetString(311625107);
                case TableContentIDFactory.ShapeStatsType.sst_axisRatio:
                    return StringLookup.GetString(311625137);
                case TableContentIDFactory.ShapeStatsType.sst_compactness:
                    return StringLookup.GetString(311637096);
                default:
                    throw EnumUtils.UnrecognizedException(item, StringLookup.GetString(311625090));
            }
        }

        /// <summary>
        /// Apart from the two area entries, each shape tag uses the same lookup key as its heading.
        /// </summary>
        public static string TagName(this TableContentIDFactory.ShapeStatsType item)
        {
            switch (item)
            {
                case TableContentIDFactory.ShapeStatsType.sst_areaPixels:
                    return StringLookup.GetString(311625324);
                case TableContentIDFactory.ShapeStatsType.sst_areaPct:
                    return StringLookup.GetString(311625339);
                case TableContentIDFactory.ShapeStatsType.sst_majorAxis:
                    return StringLookup.GetString(311625120);
                case TableContentIDFactory.ShapeStatsType.sst_minorAxis:
                    return StringLookup.GetString(311625107);
                case TableContentIDFactory.ShapeStatsType.sst_axisRatio:
                    return StringLookup.GetString(311625137);
                case TableContentIDFactory.ShapeStatsType.sst_compactness:
                    return StringLookup.GetString(311637096);
                default:
                    throw EnumUtils.UnrecognizedException(item, StringLookup.GetString(311625090));
            }
        }

        /// <summary>
        /// Component statistics have no coordinate-space variant.
        /// </summary>
        public static string HeadingName(this TableContentIDFactory.ComponentStatsType item)
        {
            switch (item)
            {
                case TableContentIDFactory.ComponentStatsType.cst_min:
                    return StringLookup.GetString(311625289);
                case TableContentIDFactory.ComponentStatsType.cst_max:
                    return StringLookup.GetString(311625311);
                case TableContentIDFactory.ComponentStatsType.cst_mean:
                    return StringLookup.GetString(311629248);
                case TableContentIDFactory.ComponentStatsType.cst_std:
                    return StringLookup.GetString(311625267);
                case TableContentIDFactory.ComponentStatsType.cst_total:
                    return StringLookup.GetString(311625249);
                default:
                    throw EnumUtils.UnrecognizedException(item, StringLookup.GetString(311625261));
            }
        }

        /// <summary>
        /// Each case uses the same lookup key as HeadingName, so the tag and the heading for a
        /// value are the same string.
        /// </summary>
        public static string TagName(this TableContentIDFactory.ComponentStatsType item)
        {
            switch (item)
            {
                case TableContentIDFactory.ComponentStatsType.cst_min:
                    return StringLookup.GetString(311625289);
                case TableContentIDFactory.ComponentStatsType.cst_max:
                    return StringLookup.GetString(311625311);
                case TableContentIDFactory.ComponentStatsType.cst_mean:
                    return StringLookup.GetString(311629248);
                case TableContentIDFactory.ComponentStatsType.cst_std:
                    return StringLookup.GetString(311625267);
                case TableContentIDFactory.ComponentStatsType.cst_total:
                    return StringLookup.GetString(311625249);
                default:
                    throw EnumUtils.UnrecognizedException(item, StringLookup.GetString(311625261));
            }
        }

        /// <summary>
        /// Building the map calls TagName on every defined enum value; if two values shared a tag
        /// the later one would overwrite the earlier. The Dictionary indexer throws
        /// KeyNotFoundException for any tag that TagName does not produce.
        /// </summary>
        public static string HeadingNameFromPositionTag(this string tag, CoordinateSpace space)
        {
            if (positionTags == null)
            {
                positionTags = new Dictionary<string, TableContentIDFactory.PositionStatsType>();
                foreach (TableContentIDFactory.PositionStatsType item in Enum.GetValues(typeof(TableContentIDFactory.PositionStatsType)).Cast<TableContentIDFactory.PositionStatsType>())
                {
                    positionTags[item.TagName()] = item;
                }
            }

            // Only the tag-to-value map is cached; the heading is computed fresh for the requested
            // space.
            return positionTags[tag].HeadingName(space);
        }

        /// <summary>
        /// Same lazy pattern as the position map, applied to shape tags; an unknown tag throws
        /// KeyNotFoundException.
        /// </summary>
        public static string HeadingNameFromShapeTag(this string tag, CoordinateSpace space)
        {
            if (shapeTags == null)
            {
                shapeTags = new Dictionary<string, TableContentIDFactory.ShapeStatsType>();
                foreach (TableContentIDFactory.ShapeStatsType item in Enum.GetValues(typeof(TableContentIDFactory.ShapeStatsType)).Cast<TableContentIDFactory.ShapeStatsType>())
                {
                    shapeTags[item.TagName()] = item;
                }
            }

            return shapeTags[tag].HeadingName(space);
        }

        /// <summary>
        /// Because component tags and headings come from the same lookup keys, any tag found in the
        /// map returns a heading equal to the tag itself.
        /// </summary>
        public static string HeadingNameFromStatsTag(this string tag)
        {
            if (statsTags == null)
            {
                statsTags = new Dictionary<string, TableContentIDFactory.ComponentStatsType>();
                foreach (TableContentIDFactory.ComponentStatsType item in Enum.GetValues(typeof(TableContentIDFactory.ComponentStatsType)).Cast<TableContentIDFactory.ComponentStatsType>())
                {
                    statsTags[item.TagName()] = item;
                }
            }

            return statsTags[tag].HeadingName();
        }
    }
}
