using System;

using System.Collections.Generic;
using System.Linq;
using Mango.Data;

namespace Mango.Views
{
    internal abstract partial class CategoryTableContents : RegionWrapperTableContents
    {
        private static string m_idHeading = "Object ID";
        private static string m_summaryRegionsName = "Summary Regions";
        private static Dictionary<TableContentIDFactory.PositionStatsType, string> PositionStats = new Dictionary<TableContentIDFactory.PositionStatsType,string> {
                { TableContentIDFactory.PositionStatsType.pst_posX, StatisticsColumnInfo.TagName(TableContentIDFactory.PositionStatsType.pst_posX) },
                { TableContentIDFactory.PositionStatsType.pst_posY, StatisticsColumnInfo.TagName(TableContentIDFactory.PositionStatsType.pst_posY) },
                { TableContentIDFactory.PositionStatsType.pst_processRegionId, StatisticsColumnInfo.TagName(TableContentIDFactory.PositionStatsType.pst_processRegionId) },
                { TableContentIDFactory.PositionStatsType.pst_distToProcessRegionEdge, StatisticsColumnInfo.TagName(TableContentIDFactory.PositionStatsType.pst_distToProcessRegionEdge) }
            };

        private static Dictionary<TableContentIDFactory.ShapeStatsType, string> ShapeStats = new Dictionary<TableContentIDFactory.ShapeStatsType, string> {
                { TableContentIDFactory.ShapeStatsType.sst_areaPixels, StatisticsColumnInfo.TagName(TableContentIDFactory.ShapeStatsType.sst_areaPixels) },
                { TableContentIDFactory.ShapeStatsType.sst_areaPct, StatisticsColumnInfo.TagName(TableContentIDFactory.ShapeStatsType.sst_areaPct) },
                { TableContentIDFactory.ShapeStatsType.sst_compactness, StatisticsColumnInfo.TagName(TableContentIDFactory.ShapeStatsType.sst_compactness) },
                { TableContentIDFactory.ShapeStatsType.sst_minorAxis, StatisticsColumnInfo.TagName(TableContentIDFactory.ShapeStatsType.sst_minorAxis) },
                { TableContentIDFactory.ShapeStatsType.sst_majorAxis, StatisticsColumnInfo.TagName(TableContentIDFactory.ShapeStatsType.sst_majorAxis) },
                { TableContentIDFactory.ShapeStatsType.sst_axisRatio, StatisticsColumnInfo.TagName(TableContentIDFactory.ShapeStatsType.sst_axisRatio)}
            };

        private static Dictionary<TableContentIDFactory.ComponentStatsType, string> ComponentStats = new Dictionary<TableContentIDFactory.ComponentStatsType,string> {
                { TableContentIDFactory.ComponentStatsType.cst_min, StatisticsColumnInfo.TagName(TableContentIDFactory.ComponentStatsType.cst_min) },
                { TableContentIDFactory.ComponentStatsType.cst_mean, StatisticsColumnInfo.TagName(TableContentIDFactory.ComponentStatsType.cst_mean) },
                { TableContentIDFactory.ComponentStatsType.cst_max, StatisticsColumnInfo.TagName(TableContentIDFactory.ComponentStatsType.cst_max) },
                { TableContentIDFactory.ComponentStatsType.cst_std, StatisticsColumnInfo.TagName(TableContentIDFactory.ComponentStatsType.cst_std) },
                { TableContentIDFactory.ComponentStatsType.cst_total, StatisticsColumnInfo.TagName(TableContentIDFactory.ComponentStatsType.cst_total) }
            };

        /// <summary>
        /// Returns tag names, not keys. The order follows the dictionary's insertion order, which
        /// matches the column order built in GetColumns.
        /// </summary>
        public static string[] AvailablePositionStats { get { return PositionStats.Keys.Select(a => StatisticsColumnInfo.TagName(a)).ToArray(); } }
        public static string[] AvailableShapeStats { get { return ShapeStats.Keys.Select(a => StatisticsColumnInfo.TagName(a)).ToArray(); } }
        public static string[] AvailableComponentStats { get { return ComponentStats.Keys.Select(a => StatisticsColumnInfo.TagName(a)).ToArray(); } }

        /// <summary>
        /// Column order is fixed. It starts with the class name, ID and summary regions, then
        /// position, shape, component, slide, annotation and tissue-array columns.
        /// </summary>
        public static IEnumerable<TableContentIdentification> GetColumns(SharedRowData sharedData)
        {
            var result =
            new List<TableContentIdentification>{
                BuildContainingClassNameColumn(),
                BuildIDColumn(m_idHeading),
                BuildSummaryRegionsColumnInfo(),
            };

            // Position and shape columns are grouped under their sub-table names and use the
            // shared coordinate space.
            result.AddRange(BuildPositionColumns(TableIDs.PositionStats.SubTableName, PositionStats, sharedData.CoordinateSpace));
            result.AddRange(BuildShapeColumns(TableIDs.ShapeStats.SubTableName, ShapeStats, sharedData.CoordinateSpace));
            // Component columns have no sub-table name, so they appear ungrouped.
            result.AddRange(BuildComponentColumns(string.Empty, ComponentStats, sharedData));

            result.AddRange(BuildSlideInfoColumns());
            result.AddRange(BuildAnnotationIDColumn(sharedData));
            result.AddRange(BuildTMAColumns());

            return result;
        }

        private static TableContentIdentification BuildSummaryRegionsColumnInfo()
        {
            // The same text is used for both the ID and the heading, so renaming the heading also
            // changes the column's identity.
            var result = new TableContentIdentification(m_summaryRegionsName, m_summaryRegionsName);
            result.SetIndexLabel("List of regions summarized into this category");
            return result;
        }

    }
}
