/*
 * Defines the columns of the quantification table. Three static dictionaries map position, shape
 * and per-component statistic identifiers to column headings. The Available properties turn each
 * dictionary's keys into tag names for settings to offer, and GetColumns builds the full column
 * list by passing the same dictionaries to the base class builders. Because of this, the
 * statistics offered and the statistics turned into columns are read from one place.
 */
using System.Collections.Generic;
using System.Data ;
using System.Drawing ;
using System.Linq ;
using System.Windows.Forms ;

using FenteRia ;
using Mango.Data ;

namespace Mango.Views
{
    internal partial class QuantTableContents : RegionWrapperTableContents
    {
        #region Available Statistics

        /// <summary>
        /// Keys are the statistics offered and values are their headings; an entry added here is
        /// both offered through AvailablePositionStats and passed to BuildPositionColumns.
        /// </summary>
        private static Dictionary<TableContentIDFactory.PositionStatsType, string> PositionStats = new Dictionary<TableContentIDFactory.PositionStatsType, string>
        {
            {TableContentIDFactory.PositionStatsType.pst_posX, "X"},
            {TableContentIDFactory.PositionStatsType.pst_posY, "Y"},
            {TableContentIDFactory.PositionStatsType.pst_processRegionId, "Process Region ID"},
            {TableContentIDFactory.PositionStatsType.pst_distToProcessRegionEdge, "Distance to Process Region Edge"}
        };

        private static Dictionary<TableContentIDFactory.ShapeStatsType, string> ShapeStats = new Dictionary<TableContentIDFactory.ShapeStatsType, string>
        {
            {TableContentIDFactory.ShapeStatsType.sst_areaPixels, "Area (pixels)"},
            {TableContentIDFactory.ShapeStatsType.sst_compactness, "Compactness"},
            {TableContentIDFactory.ShapeStatsType.sst_minorAxis, "Minor Axis (um)"},
            {TableContentIDFactory.ShapeStatsType.sst_majorAxis, "Major Axis (um)"},
            {TableContentIDFactory.ShapeStatsType.sst_axisRatio, "Axis Ratio"}
        };

        /// <summary>
        /// Unlike the position and shape sets, these are built with the whole shared row data
        /// rather than only its coordinate space.
        /// </summary>
        private static Dictionary<TableContentIDFactory.ComponentStatsType, string> ComponentStats = new Dictionary<TableContentIDFactory.ComponentStatsType, string>
        {
            {TableContentIDFactory.ComponentStatsType.cst_min, "Minimum"},
            {TableContentIDFactory.ComponentStatsType.cst_mean, "Mean"},
            {TableContentIDFactory.ComponentStatsType.cst_max, "Maximum"},
            {TableContentIDFactory.ComponentStatsType.cst_std, "StdDev"},
            {TableContentIDFactory.ComponentStatsType.cst_total, "Total"}
        };

        /// <summary>
        /// Each read builds a new array of StatisticsColumnInfo tag names, not headings, so callers
        /// can change it without affecting the dictionary.
        /// </summary>
        public static string[] AvailablePositionStats
        {
            get
            {
                return PositionStats.Keys.Select(s => StatisticsColumnInfo.TagName(s)).ToArray();
            }
        }

        public static string[] AvailableShapeStats
        {
            get
            {
                return ShapeStats.Keys.Select(s => StatisticsColumnInfo.TagName(s)).ToArray();
            }
        }

        public static string[] AvailableComponentStats
        {
            get
            {
                return ComponentStats.Keys.Select(s => StatisticsColumnInfo.TagName(s)).ToArray();
            }   
        }

        #endregion

        #region TabContents structure
        
        /// <summary>
        /// Heading passed to the ID column builder.
        /// </summary>
        private const string m_idHeading = "Region ID" ;

        /// <summary>
        /// sharedData must not be null, since its CoordinateSpace is read. Columns come out in the
        /// order they are added: ID, region name, position, shape and component statistics, then
        /// slide info, annotation ID and TMA columns.
        /// </summary>
        public static IEnumerable<TableContentIdentification> GetColumns (SharedRowData sharedData)
        {
            var columns = new List<TableContentIdentification>
            {
                BuildIDColumn(m_idHeading),
                BuildRegionNameColumn()
            };

            // Each statistics builder receives the same empty string as its first argument.
            columns.AddRange(BuildPositionColumns(string.Empty, PositionStats, sharedData.CoordinateSpace));
            columns.AddRange(BuildShapeColumns(string.Empty, ShapeStats, sharedData.CoordinateSpace));
            columns.AddRange(BuildComponentColumns(string.Empty, ComponentStats, sharedData));
            columns.AddRange(BuildSlideInfoColumns());
            columns.AddRange(BuildAnnotationIDColumn(sharedData));
            columns.AddRange(BuildTMAColumns());

            return columns;
        }

        #endregion TabContents structure
    }
}
