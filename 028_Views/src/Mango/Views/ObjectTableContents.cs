/*
 * Defines the columns of the object table and the statistic tags that settings classes may offer.
 * A static constructor fills four lookup tables from statistic type to display text. The Available
 * properties turn the keys of those tables into tag arrays. GetColumns builds the full ordered
 * column list from the same tables plus the summary, slide, annotation and TMA columns.
 */
using System.Collections.Generic;
using Mango.Data;
using System.Linq;
using Mango.Properties;
using FenteRia;

namespace Mango.Views
{
	internal abstract partial class ObjectTableContents : RegionWrapperTableContents
	{
        /// <summary>
        /// This holds the position statistics offered when tissue is present, including the two
        /// classifier-region entries added in the static constructor.
        /// </summary>
        static private Dictionary<TableContentIDFactory.PositionStatsType, string> PositionStats;
        /// <summary>
        /// This table is built as the first four entries of PositionStats, without the
        /// classifier-region ones.
        /// </summary>
        static private Dictionary<TableContentIDFactory.PositionStatsType, string> PositionStatsNoTissue;
        static private Dictionary<TableContentIDFactory.ShapeStatsType, string> ShapeStats;
        static private Dictionary<TableContentIDFactory.ComponentStatsType, string> ComponentStats;
        static ObjectTableContents()
        {
            // Both position tables start from the same four entries. Only PositionStats then gains
            // the classifier-region ID and the distance to the classifier-region edge.
            PositionStats = new Dictionary<TableContentIDFactory.PositionStatsType, string>()
            {
                { TableContentIDFactory.PositionStatsType.pst_posX, ViewText.B_AnnotationTableContents_ColumnPosX},
                { TableContentIDFactory.PositionStatsType.pst_posY, ViewText.B_AnnotationTableContents_ColumnPosY },
                { TableContentIDFactory.PositionStatsType.pst_processRegionId, ViewText.B_ObjectTableColumnName_ProcessComponent },
                { TableContentIDFactory.PositionStatsType.pst_distToProcessRegionEdge, ViewText.B_ObjectTableColumnName_DistFromProcessingRegionBoundary }
            };
            PositionStatsNoTissue = new Dictionary<TableContentIDFactory.PositionStatsType, string>()
            {
                { TableContentIDFactory.PositionStatsType.pst_posX, ViewText.B_AnnotationTableContents_ColumnPosX},
                { TableContentIDFactory.PositionStatsType.pst_posY, ViewText.B_AnnotationTableContents_ColumnPosY },
                { TableContentIDFactory.PositionStatsType.pst_processRegionId, ViewText.B_ObjectTableColumnName_ProcessComponent },
                { TableContentIDFactory.PositionStatsType.pst_distToProcessRegionEdge, ViewText.B_ObjectTableColumnName_DistFromProcessingRegionBoundary }
            };
            // These entries are added after construction, so they exist only in the with-tissue
            // table. This gives 6 entries against 4.
            PositionStats[TableContentIDFactory.PositionStatsType.pst_classRegionId] = ViewText.B_ObjectTableColumnName_ClassifierComponent;
            PositionStats[TableContentIDFactory.PositionStatsType.pst_distToClassRegionEdge] = ViewText.B_ObjectTableColumnName_DistFromClassifierRegionBoundary;
            ShapeStats = new Dictionary<TableContentIDFactory.ShapeStatsType, string>()
            {
                { TableContentIDFactory.ShapeStatsType.sst_areaPixels, ViewText.B_ObjectTableColumnName_AreaPixels },
                { TableContentIDFactory.ShapeStatsType.sst_areaPct, ViewText.B_ObjectTableColumnName_AreaMicrons2 },
                { TableContentIDFactory.ShapeStatsType.sst_compactness, ViewText.B_ObjectTableColumnName_Compactness },
                { TableContentIDFactory.ShapeStatsType.sst_minorAxis, ViewText.B_ObjectTableColumnName_MinorAxis },
                { TableContentIDFactory.ShapeStatsType.sst_majorAxis, ViewText.B_ObjectTableColumnName_MajorAxis },
                { TableContentIDFactory.ShapeStatsType.sst_axisRatio, ViewText.B_ObjectTableColumnName_AxisRatio }
            };
            ComponentStats = new Dictionary<TableContentIDFactory.ComponentStatsType, string>()
            {
                { TableContentIDFactory.ComponentStatsType.cst_min, ViewText.B_ObjectTableColumnName_Min },
                { TableContentIDFactory.ComponentStatsType.cst_mean, ViewText.B_ObjectTableColumnName_Mean },
                { TableContentIDFactory.ComponentStatsType.cst_max, ViewText.B_ObjectTableColumnName_Max },
                { TableContentIDFactory.ComponentStatsType.cst_std, ViewText.B_ObjectTableColumnName_Std },
                { TableContentIDFactory.ComponentStatsType.cst_total, ViewText.B_ObjectTableColumnName_Total }
            };
        }

        /// <summary>
        /// Each tag is recomputed through ColumnTag's switch on every access. For example,
        /// TotalObjectsTag returns "Col_TotalCount".
        /// </summary>
        static private string ObjectIdTag { get { return ObjectSummaryItem.ObjectId.ColumnTag(); } }
        static private string TotalObjectsTag { get { return ObjectSummaryItem.TotalObjects.ColumnTag(); } }
        static private string TissueAreaTag { get { return ObjectSummaryItem.TissueArea.ColumnTag(); } }
        static private string DensityTag { get { return ObjectSummaryItem.Density.ColumnTag(); } }

        /// <summary>
        /// Every call builds a new array of the keys' tag names, in the dictionary's enumeration
        /// order.
        /// </summary>
        static public string[] AvailablePositionStats { get { return PositionStats.Keys.Select(a => a.TagName()).ToArray(); } }
        static public string[] AvailablePositionStatsNoTissue { get { return PositionStatsNoTissue.Keys.Select(a => a.TagName()).ToArray(); } }
        static public string[] AvailableShapeStats { get { return ShapeStats.Keys.Select(a => a.TagName()).ToArray(); } }
        static public string[] AvailableComponentStats { get { return ComponentStats.Keys.Select(a => a.TagName()).ToArray(); } }

        static public IEnumerable<TableContentIdentification> GetColumns(SharedRowData sharedData)
        {
            // The column order is: containing class name, object ID, summary, position, shape,
            // component, slide info, annotation ID, and then TMA columns.
            List<TableContentIdentification> columns = new List<TableContentIdentification> 
            { 
                RegionWrapperTableContents.BuildContainingClassNameColumn(), 
                RegionWrapperTableContents.BuildIDColumn(ObjectSummaryItem.ObjectId.HeadingName(sharedData.CoordinateSpace)) 
            };

            columns.AddRange(BuildSummaryColumns(sharedData));

            // Position and shape columns take their own group headings; component columns have none.
            columns.AddRange(BuildPositionColumns(ViewText.B_ObjectTableContents_PositionColumnName, PositionStats, sharedData.CoordinateSpace));
            columns.AddRange(BuildShapeColumns(TableIDs.ShapeStats.SubTableName, ShapeStats, sharedData.CoordinateSpace));
            // The component columns receive the shared row data as well as the table, rather than
            // only the coordinate space.
            columns.AddRange(BuildComponentColumns(string.Empty, ComponentStats, sharedData));
            columns.AddRange(BuildSlideInfoColumns());
            columns.AddRange(BuildAnnotationIDColumn(sharedData));
            columns.AddRange(BuildTMAColumns());

            return columns;
        }

        static private IEnumerable<TableContentIdentification> BuildSummaryColumns(SharedRowData sharedData)
        {
            // This builds three columns in order: count, area, then density. Each one's heading
            // depends on the coordinate space.
            List<TableContentIdentification> columns = new List<TableContentIdentification>();

            // cell count
            TableContentIdentification cellCount = new TableContentIdentification(
                ObjectSummaryItem.TotalObjects.HeadingName(sharedData.CoordinateSpace),
                TotalObjectsTag);
            // The count column's index label differs from its tag: it is "Col_CellCount" against
            // "Col_TotalCount".
            cellCount.SetIndexLabel("Col_CellCount");
            columns.Add(cellCount);

            // tissue area
            TableContentIdentification tissueArea = new TableContentIdentification(
                ObjectSummaryItem.TissueArea.HeadingName(sharedData.CoordinateSpace),
                TissueAreaTag);
            // For area and density, the index label is the same string as the tag.
            tissueArea.SetIndexLabel(TissueAreaTag);
            columns.Add(tissueArea);

            // density
            TableContentIdentification density = new TableContentIdentification(
                ObjectSummaryItem.Density.HeadingName(sharedData.CoordinateSpace),
                DensityTag);
            density.SetIndexLabel(DensityTag);
            columns.Add(density);

            return columns;
        }
	}
}
