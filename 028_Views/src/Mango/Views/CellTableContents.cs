/*
 * Describes the columns of a per-cell statistics table and supplies each row's cell values as
 * strings. The static GetColumns builds the ordered column list from shared row data. It adds
 * fixed summary and position columns, then shape and per-component columns for every compartment
 * and for the whole cell. Each column gets an index label that equals a row property name here,
 * such as PositionX or NucleusMinComponent0. Instances hold a formatting strategy set in the
 * constructor, and every value property or helper forwards to it, so the text comes from the
 * strategy, not from this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mango.Data;
using static Mango.Data.CellCompartment;

namespace Mango.Views
{
    internal abstract partial class CellTableContents : BaseTableContents
    {
        /// <summary>
        /// Maps each position statistic to its column's index label, and each label equals a
        /// property name below, so pst_posX maps to PositionX and the PositionX property.
        /// </summary>
        private static Dictionary<TableContentIDFactory.PositionStatsType, string> PositionStats;
        /// <summary>
        /// Same entries as PositionStats minus the two category-region ones. In this file it feeds
        /// AvailablePositionStatsNoTissue, while BuildPositionColumnInfo reads PositionStats.
        /// </summary>
        private static Dictionary<TableContentIDFactory.PositionStatsType, string> PositionStatsNoTissue;
        /// <summary>
        /// Shape label templates where {0} takes the compartment's internal name, so sst_axisRatio
        /// for Nucleus gives NucleusAxisRatio.
        /// </summary>
        private static Dictionary<TableContentIDFactory.ShapeStatsType, string> ShapeStats;
        /// <summary>
        /// Component label templates with two slots: {0} is the compartment's internal name and {1}
        /// the component ID, both filled in BuildComponentColumnInfo.
        /// </summary>
        private static Dictionary<TableContentIDFactory.ComponentStatsType, string> ComponentStats;

        /// <summary>
        /// Backing field for Strategy, written once by the constructor through the private setter.
        /// </summary>
        private StatisticsFormatterBase strategy;

        /// <summary>
        /// Keeps the strategy that every value getter forwards to. Null is not checked here, so
        /// with a null strategy the first getter call throws NullReferenceException.
        /// </summary>
        protected CellTableContents(StatisticsFormatterBase strategy, SharedRowData data)
            : base(data)
        {
            Strategy = strategy;
        }

        /// <summary>
        /// The runtime runs this once before the first static member is used, so GetColumns and the
        /// Available arrays always see filled tables.
        /// </summary>
        static CellTableContents()
        {
            PositionStats = new Dictionary<TableContentIDFactory.PositionStatsType, string>()
            {
                { TableContentIDFactory.PositionStatsType.pst_posX, "PositionX" },
                { TableContentIDFactory.PositionStatsType.pst_posY, "PositionY" },
                { TableContentIDFactory.PositionStatsType.pst_processRegionId, "ProcessRegionID" },
                { TableContentIDFactory.PositionStatsType.pst_distToProcessRegionEdge, "DistanceToProcessRegionEdge" },
                { TableContentIDFactory.PositionStatsType.pst_classRegionId, "CategoryRegionID" },
                { TableContentIDFactory.PositionStatsType.pst_distToClassRegionEdge, "DistanceToCategoryRegionEdge" }
            };

            PositionStatsNoTissue = new Dictionary<TableContentIDFactory.PositionStatsType, string>()
            {
                { TableContentIDFactory.PositionStatsType.pst_posX, "PositionX" },
                { TableContentIDFactory.PositionStatsType.pst_posY, "PositionY" },
                { TableContentIDFactory.PositionStatsType.pst_processRegionId, "ProcessRegionID" },
                { TableContentIDFactory.PositionStatsType.pst_distToProcessRegionEdge, "DistanceToProcessRegionEdge" }
            };

            ShapeStats = new Dictionary<TableContentIDFactory.ShapeStatsType, string>()
            {
                { TableContentIDFactory.ShapeStatsType.sst_areaPixels, "{0}Area" },
                { TableContentIDFactory.ShapeStatsType.sst_areaPct, "{0}AreaInPercent" },
                { TableContentIDFactory.ShapeStatsType.sst_compactness, "{0}Compactness" },
                { TableContentIDFactory.ShapeStatsType.sst_minorAxis, "{0}MinorAxis" },
                { TableContentIDFactory.ShapeStatsType.sst_majorAxis, "{0}MajorAxis" },
                { TableContentIDFactory.ShapeStatsType.sst_axisRatio, "{0}AxisRatio" }
            };

            ComponentStats = new Dictionary<TableContentIDFactory.ComponentStatsType, string>
            {
                { TableContentIDFactory.ComponentStatsType.cst_min, "{0}MinComponent{1}" },
                { TableContentIDFactory.ComponentStatsType.cst_mean, "{0}MeanComponent{1}" },
                { TableContentIDFactory.ComponentStatsType.cst_max, "{0}MaxComponent{1}" },
                { TableContentIDFactory.ComponentStatsType.cst_std, "{0}StdDevComponent{1}" },
                { TableContentIDFactory.ComponentStatsType.cst_total, "{0}TotalComponent{1}" }
            };
        }

        /// <summary>
        /// Column tags are the summary-item titles. Each access calls the lookup again, since
        /// nothing is cached.
        /// </summary>
        private static string CellIdTag => CellSummaryItemExtensions.GetSummaryItemTitle(CellSummaryItem.CellId);
        private static string TotalCellsTag => CellSummaryItemExtensions.GetSummaryItemTitle(CellSummaryItem.TotalCells);
        private static string TissueAreaTag => CellSummaryItemExtensions.GetSummaryItemTitle(CellSummaryItem.TissueArea);
        private static string DensityTag => CellSummaryItemExtensions.GetSummaryItemTitle(CellSummaryItem.Density);

        /// <summary>
        /// Turns the table keys into tag names in the dictionary's enumeration order and builds a
        /// new array on every access. The lambda and method-group forms below give the same result.
        /// </summary>
        public static string[] AvailablePositionStats => PositionStats.Keys.Select(a => StatisticsColumnInfo.TagName(a)).ToArray();
        public static string[] AvailablePositionStatsNoTissue => PositionStatsNoTissue.Keys.Select(StatisticsColumnInfo.TagName).ToArray();
        public static string[] AvailableShapeStats => ShapeStats.Keys.Select(a => StatisticsColumnInfo.TagName(a)).ToArray();
        public static string[] AvailableComponentStats => ComponentStats.Keys.Select(StatisticsColumnInfo.TagName).ToArray();

        /// <summary>
        /// The setter is private, so subclasses read the strategy but cannot replace it after
        /// construction.
        /// </summary>
        protected StatisticsFormatterBase Strategy
        {
            get { return strategy; }
            private set { strategy = value; }
        }

        /// <summary>
        /// Row values are the strategy's text as returned, and this class does no formatting of its
        /// own.
        /// </summary>
        public string Id => Strategy.GetRegionIdName();
        public string ContainingClassName => Strategy.GetContainingClassName();
        public string TotalCells => Strategy.GetTotalCells();

        public string PositionX => Strategy.GetPositionX();
        public string PositionY => Strategy.GetPositionY();

        public string ProcessRegionID => Strategy.GetProcessRegionId();
        public string DistanceToProcessRegionEdge => Strategy.GetDistanceToProcessRegionEdge();

        public string CategoryRegionID => Strategy.GetCategoryRegionId();
        public string DistanceToCategoryRegionEdge => Strategy.GetDistanceToCategoryRegionEdge();

        /// <summary>
        /// TissueArea and Density pair with the columns that BuildSummaryColumns labels with nameof
        /// of these properties.
        /// </summary>
        public string TissueArea => Strategy.GetTissueArea();
        public string Density => Strategy.GetDensity();

        /// <summary>
        /// Builds the full column list in display order. It starts with tissue category,
        /// phenotypes, ID, summary and position columns. Next come one shape and component block
        /// per compartment, then the whole-cell block, slide info, annotation ID, TMA and finally
        /// the confidence columns.
        /// </summary>
        public static IEnumerable<TableContentIdentification> GetColumns(SharedRowData sharedData)
        {
            var infoList = new List<TableContentIdentification>();
            infoList.Add(BuildContainingClassNameColumn());
            infoList.AddRange(BuildPhenotypeColumns(sharedData));
            infoList.Add(BuildIDColumn(sharedData));
            infoList.AddRange(BuildSummaryColumns(sharedData));
            // Position columns are built once, with the Nucleus name as prefix, rather than once
            // per compartment.
            infoList.AddRange(BuildPositionColumnInfo(CompartmentType.Nucleus.ToString(), sharedData.CoordinateSpace));

            // Enum.GetValues returns the values sorted by their underlying numbers, which fixes
            // the order of the compartment blocks. Each block is the shape columns followed by the
            // component columns.
            foreach (CompartmentType compartment in Enum.GetValues(typeof(CompartmentType)).Cast<CompartmentType>())
            {
                string publicName = CellCompartment.GetPublicName(compartment);
                infoList.AddRange(BuildShapeColumnInfo(compartment.ToString(), publicName, sharedData.CoordinateSpace));
                infoList.AddRange(BuildComponentColumnInfo(compartment.ToString(), publicName, sharedData));
            }

            // The whole cell adds one more block under the internal name Cell, giving labels such
            // as CellArea and CellMeanComponent0. Its public name comes from the string library.
            infoList.AddRange(BuildShapeColumnInfo("Cell", StringLibrary.ERS.CellCompartmentStatsNuclear, sharedData.CoordinateSpace));
            infoList.AddRange(BuildComponentColumnInfo("Cell", StringLibrary.ERS.CellCompartmentStatsNuclear, sharedData));
            infoList.AddRange(BuildSlideInfoColumns());
            infoList.AddRange(BuildAnnotationIDColumn(sharedData));
            infoList.AddRange(BuildTMAColumns());
            infoList.AddRange(BuildConfidenceColumns(sharedData));
            return infoList;
        }

        /// <summary>
        /// Phenotype and confidence columns share one loop and differ only in the factory call
        /// passed as the selector.
        /// </summary>
        private static IEnumerable<TableContentIdentification> BuildPhenotypeColumns(SharedRowData sharedData)
        {
            return BuildPhenotypeColumnsImpl(sharedData, (name, n) => TableContentIDFactory.GetPhenotypeColumn(name, n));
        }

        private static IEnumerable<TableContentIdentification> BuildConfidenceColumns(SharedRowData sharedData)
        {
            return BuildPhenotypeColumnsImpl(sharedData, (name, n) => TableContentIDFactory.GetConfidenceColumn(name, n));
        }

        /// <summary>
        /// Yields one column per schema ID, with n being the schema's position in SchemaIds. A null
        /// results table gives an empty list. Names are passed only when the table counts more than
        /// one entry. With two schemas the selector gets (name0, 0) and (name1, 1), and with one
        /// schema it gets (string.Empty, 0).
        /// </summary>
        private static IEnumerable<TableContentIdentification> BuildPhenotypeColumnsImpl(SharedRowData sharedData, Func<string, int, TableContentIdentification> selector)
        {
            var infoList = new List<TableContentIdentification>();

            if (sharedData.PhenotypeResultsTable != null)
            {
                bool addNames = sharedData.PhenotypeResultsTable.Count() > 1;
                int index = 0;
                foreach (Guid schemaId in sharedData.PhenotypeResultsTable.SchemaIds)
                {
                    string name = addNames ? sharedData.PhenotypeResultsTable.GetSchemaName(schemaId) : string.Empty;
                    var info = selector(name, index);
                    infoList.Add(info);
                    ++index;
                }
            }

            return infoList;
        }

        /// <summary>
        /// This column takes its index label from the string library, not from a property name
        /// through nameof as the other fixed columns do.
        /// </summary>
        private static TableContentIdentification BuildContainingClassNameColumn()
        {
            TableContentIdentification containingClassName = TableContentIDFactory.GetTissueCategoryColumn();
            containingClassName.SetIndexLabel(StringLibrary.ERS.CellSummaryTissueCategoryName);
            return containingClassName;
        }

        /// <summary>
        /// The tooltip text varies with the coordinate space. The label nameof(Id) ties the column
        /// to the Id property.
        /// </summary>
        private static TableContentIdentification BuildIDColumn(SharedRowData sharedData)
        {
            TableContentIdentification cellId = TableContentIDFactory.GetIdColumn(CellSummaryItemExtensions.GetSummaryItemTooltip(CellSummaryItem.CellId, sharedData.CoordinateSpace));
            cellId.SetIndexLabel(nameof(Id));
            return cellId;
        }

        /// <summary>
        /// Returns three columns in a fixed order: total cells, tissue area, density. Each uses the
        /// summary-item title as its tag and the matching property name as its index label. The
        /// local column only aliases each new object before it is labelled.
        /// </summary>
        private static IEnumerable<TableContentIdentification> BuildSummaryColumns(SharedRowData sharedData)
        {
            TableContentIdentification column;
            var infoList = new List<TableContentIdentification>();

            TableContentIdentification totalCellsColumn = new TableContentIdentification(CellSummaryItemExtensions.GetSummaryItemTooltip(CellSummaryItem.TotalCells, sharedData.CoordinateSpace), TotalCellsTag);
            column = totalCellsColumn;
            column.SetIndexLabel(nameof(TotalCells));
            infoList.Add(column);

            TableContentIdentification tissueAreaColumn = new TableContentIdentification(CellSummaryItemExtensions.GetSummaryItemTooltip(CellSummaryItem.TissueArea, sharedData.CoordinateSpace), TissueAreaTag);
            column = tissueAreaColumn;
            column.SetIndexLabel(nameof(TissueArea));
            infoList.Add(column);

            TableContentIdentification densityColumn = new TableContentIdentification(CellSummaryItemExtensions.GetSummaryItemTooltip(CellSummaryItem.Density, sharedData.CoordinateSpace), DensityTag);
            column = densityColumn;
            column.SetIndexLabel(nameof(Density));
            infoList.Add(column);

            return infoList;
        }

        /// <summary>
        /// Returns one column per PositionStats key, six in all, each labelled from that table. The
        /// prefix and coordinate space go only to the factory, not into the label.
        /// </summary>
        private static IEnumerable<TableContentIdentification> BuildPositionColumnInfo(string prefix, CoordinateSpace space)
        {
            var infoList = new List<TableContentIdentification>();

            foreach (var item in PositionStats.Keys)
            {
                var col = TableContentIDFactory.GetPositionColumn(prefix, item, space);
                col.SetIndexLabel(PositionStats[item]);
                infoList.Add(col);
            }

            return infoList;
        }

        /// <summary>
        /// Returns one column per ShapeStats key, so each compartment gets six shape columns.
        /// </summary>
        private static IEnumerable<TableContentIdentification> BuildShapeColumnInfo(string compartmentInternalName, string compartmentPublicName, CoordinateSpace space)
        {
            var infoList = new List<TableContentIdentification>();

            foreach (var item in ShapeStats.Keys)
            {
                var col = TableContentIDFactory.GetCellShapeColumn(item, compartmentInternalName, compartmentPublicName, space);
                // The index label is the template with the compartment's internal name, so
                // "{0}Area" for Nucleus gives "NucleusArea". The public name only goes
                // to the factory.
                col.SetIndexLabel(string.Format(ShapeStats[item], compartmentInternalName));
                infoList.Add(col);
            }

            return infoList;
        }

        /// <summary>
        /// Two nested loops produce one column for each of the five ComponentStats per component,
        /// grouped by component. For example, three components give 15 columns per compartment. No
        /// components give none.
        /// </summary>
        private static IEnumerable<TableContentIdentification> BuildComponentColumnInfo(string compartmentInternalName, string compartmentPublicName, SharedRowData sharedData)
        {
            var infoList = new List<TableContentIdentification>();

            foreach (var component in sharedData.AllComponents)
            {
                foreach (var stat in ComponentStats.Keys)
                {
                    var col = TableContentIDFactory.GetCellComponentColumn(stat, compartmentInternalName, compartmentPublicName, component, sharedData.Units);
                    // The index label fills the compartment name and the component's ID into the
                    // template, so "{0}MeanComponent{1}" with compartment Nucleus and component ID 2 gives
                    // "NucleusMeanComponent2", the name of the row property it shows.
                    col.SetIndexLabel(string.Format(ComponentStats[stat], compartmentInternalName, sharedData.GetIDForComponent(component)));
                    infoList.Add(col);
                }
            }

            return infoList;
        }

        /// <summary>
        /// These five helpers pick a compartment statistic by STAT value, passing the compartment
        /// and component index through to the strategy unchanged.
        /// </summary>
        private string GetComponentMinString(CompartmentType compartment, int index)
        {
            return Strategy.GetCompartmentComponentStat(compartment, Cyvirel.ImageMath.STAT.MIN, index);
        }

        private string GetComponentMeanString(CompartmentType compartment, int index)
        {
            return Strategy.GetCompartmentComponentStat(compartment, Cyvirel.ImageMath.STAT.MEAN, index);
        }

        private string GetComponentMaxString(CompartmentType compartment, int index)
        {
            return Strategy.GetCompartmentComponentStat(compartment, Cyvirel.ImageMath.STAT.MAX, index);
        }

        private string GetComponentStdDevString(CompartmentType compartment, int index)
        {
            return Strategy.GetCompartmentComponentStat(compartment, Cyvirel.ImageMath.STAT.STD, index);
        }

        private string GetComponentTotalString(CompartmentType compartment, int index)
        {
            return Strategy.GetCompartmentComponentStat(compartment, Cyvirel.ImageMath.STAT.TOTAL, index);
        }

        /// <summary>
        /// Whole-cell counterparts of the compartment helpers above; the strategy call takes no
        /// compartment argument.
        /// </summary>
        private string GetCellComponentMinString(int index)
        {
            return Strategy.GetCellComponentStat(Cyvirel.ImageMath.STAT.MIN, index);
        }

        private string GetCellComponentMeanString(int index)
        {
            return Strategy.GetCellComponentStat(Cyvirel.ImageMath.STAT.MEAN, index);
        }

        private string GetCellComponentMaxString(int index)
        {
            return Strategy.GetCellComponentStat(Cyvirel.ImageMath.STAT.MAX, index);
        }

        private string GetCellComponentStdDevString(int index)
        {
            return Strategy.GetCellComponentStat(Cyvirel.ImageMath.STAT.STD, index);
        }

        private string GetCellComponentTotalString(int index)
        {
            return Strategy.GetCellComponentStat(Cyvirel.ImageMath.STAT.TOTAL, index);
        }

        /// <summary>
        /// Returns the strategy's phenotype name for the given index as text.
        /// </summary>
        public string GetPhenotype(int index)
        {
            return Strategy.GetPhenotypeName(index);
        }

        /// <summary>
        /// Returns the strategy's confidence text for the given phenotype index.
        /// </summary>
        public string GetConfidence(int index)
        {
            return Strategy.GetPhenotypeConfidence(index);
        }

        /// <summary>
        /// The Nucleus shape values carry the names the ShapeStats templates produce for Nucleus,
        /// such as NucleusArea and NucleusAxisRatio.
        /// </summary>
        public string NucleusArea => Strategy.GetCompartmentAreaString(CompartmentType.Nucleus);
        public string NucleusAreaInPercent => Strategy.GetCompartmentAreaInPercent(CompartmentType.Nucleus);
        public string NucleusCompactness => Strategy.GetCompartmentCompactness(CompartmentType.Nucleus);
        public string NucleusMajorAxis => Strategy.GetCompartmentMajorAxis(CompartmentType.Nucleus);
        public string NucleusMinorAxis => Strategy.GetCompartmentMinorAxis(CompartmentType.Nucleus);
        public string NucleusAxisRatio => Strategy.GetCompartmentAxisRatio(CompartmentType.Nucleus);

        /// <summary>
        /// The digit in each name is the index passed on, matching the component ID that
        /// BuildComponentColumnInfo writes into the label, so NucleusMinComponent2 asks for index
        /// 2.
        /// </summary>
        public string NucleusMinComponent0 => GetComponentMinString(CompartmentType.Nucleus, 0);
        public string NucleusMinComponent1 => GetComponentMinString(CompartmentType.Nucleus, 1);
        public string NucleusMinComponent2 => GetComponentMinString(CompartmentType.Nucleus, 2);
        public string NucleusMinComponent3 => GetComponentMinString(CompartmentType.Nucleus, 3);
    }
}
