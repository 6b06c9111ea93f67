namespace Mango.Views
{
    /// <summary>
    /// Texts of the view dialogs and object table columns.
    /// </summary>
    internal static class ViewText
    {
        public const string B_AnnotationTableContents_ColumnPosX = "PositionX";
        public const string B_AnnotationTableContents_ColumnPosY = "PositionY";
        public const string B_MemoryErrorDialog_CaptionText = "Memory";
        public const string B_MemoryErrorDialog_InsufficientMemory_ = "There is not enough memory to show {0} run data sets and {1} snapshot lists. Close some data and try again.";
        public const string B_MemoryErrorDialog_InternalPerformance_ = "The program is running low on memory and may become slow. Close some data to free memory.";
        public const string B_ObjectTableColumnName_AreaMicrons2 = "AreaInPercent";
        public const string B_ObjectTableColumnName_AreaPixels = "AreaPixels";
        public const string B_ObjectTableColumnName_AxisRatio = "AxisRatio";
        public const string B_ObjectTableColumnName_CellCount = "Cell Count";
        public const string B_ObjectTableColumnName_ClassifierComponent = "CategoryRegionId";
        public const string B_ObjectTableColumnName_Compactness = "Compactness";
        public const string B_ObjectTableColumnName_Density = "Density (per megapixel)";
        public const string B_ObjectTableColumnName_Density_microns = "Density (per mm\u00b2)";
        public const string B_ObjectTableColumnName_DistFromClassifierRegionBoundary = "DistanceToCategoryRegionEdge";
        public const string B_ObjectTableColumnName_DistFromProcessingRegionBoundary = "DistanceToProcessRegionEdge";
        public const string B_ObjectTableColumnName_ImageArea = "Image Area";
        public const string B_ObjectTableColumnName_MajorAxis = "MajorAxis";
        public const string B_ObjectTableColumnName_Max = "Max";
        public const string B_ObjectTableColumnName_Mean = "Mean";
        public const string B_ObjectTableColumnName_Min = "Min";
        public const string B_ObjectTableColumnName_MinorAxis = "MinorAxis";
        public const string B_ObjectTableColumnName_ObjectId = "Object ID";
        public const string B_ObjectTableColumnName_ProcessComponent = "ProcessRegionId";
        public const string B_ObjectTableColumnName_Std = "StdDev";
        public const string B_ObjectTableColumnName_TissueArea = "Tissue Area";
        public const string B_ObjectTableColumnName_Total = "Total";
        public const string B_ObjectTableColumnTooltipText_DensityText_ = "Objects per megapixel of tissue";
        public const string B_ObjectTableColumnTooltipText_Density_micronsText_ = "Objects per square millimetre of tissue";
        public const string B_ObjectTableColumnTooltipText_ImageAreaText_ = "Area of the whole image";
        public const string B_ObjectTableColumnTooltipText_ObjectIdText_ = "Number of the object";
        public const string B_ObjectTableColumnTooltipText_TissueAreaText_ = "Area of the tissue category";
        public const string B_ObjectTableContents_PositionColumnName = "Object";
        public const string B_ObjectTableViewSettings_UnexpectedSerializationVersion_ = "Unexpected serialization version ({0}) of the object table settings";
    }

    /// <summary>
    /// Serialization keys of the table view settings.
    /// </summary>
    internal static class CommonStrings
    {
        public const string SerializeVersionKey = "SerializeVersion";
        public const string SharedSettingsKey = "SharedSettings";
        public const string ShowAnnotationID = "ShowAnnotationID";
        public const string CoordinateSpacesAvailable = "CoordinateSpacesAvailable";
        public const string CoordinateSpaceIndex = "CoordinateSpaceIndex";
        public const string TableShowSlideInfo = "TableShowSlideInfo";
        public const string TableShowTmaInfo = "TableShowTmaInfo";
        public const string TableViewSettingsKey = "TableViewSettings";
        public const string TableViewCurrentTypeKey = "TableViewCurrentType";
    }

    /// <summary>
    /// Texts of the scoring columns and the manual classification messages. The tooltip texts
    /// of the score columns are also the names of the row properties they are bound to.
    /// </summary>
    internal static class CPTEXT
    {
        internal static class Static
        {
            public const string gaObs_General_CellCompartment_ToolTip = "CellCompartment{0}";
            public const string gaObs_General_ComponentThreshold_ToolTip = "ComponentThreshold";
            public const string gaObs_General_NumberEMs_ToolTip = "NumberOfCells";
            public const string gaObs_General_StainComponent_ToolTip = "StainComponent{0}";
            public const string gaObs_General_TissueAreaPct_ToolTip = "TissueAreaPercent";
            public const string gaObs_General_TissueCategory_ToolTip = "TissueCategory";
            public const string gaObs_Scores_Component1Single_ToolTip = "ComponentSinglePositivity1";
            public const string gaObs_Scores_Component2Single_ToolTip = "ComponentSinglePositivity2";
            public const string gaObs_Scores_DN_ToolTip = "DoubleNegative";
            public const string gaObs_Scores_DP_ToolTip = "DoublePositive";
            public const string msgObs_NoCurrentClassification = "No current classification";
            public const string msgObs_NoSelectedClassification = "No selected classification";
            public const string msgObs_UseManualClassificationTools = "Classify the image before using the manual classification tools.";
            public const string msgObs_UseManualClassificationTools_WithSelectedClassification = "Select a classification before using the manual classification tools.";
        }
    }

    /// <summary>
    /// Messages and keys of the picture renderers.
    /// </summary>
    internal static class Texts
    {
        internal static class S
        {
            public const string AttemptingToDeserializePseudocolorRendererWithAnU = "Attempting to deserialize a pseudocolor renderer with an unknown version";
            public const string AttemptingToDeserializeUnknownVersion = "Attempting to deserialize an unknown version";
            public const string AttemptingToSetAPseudocolorPaletteWithoutA256Lu = "Attempting to set a pseudocolor palette without a 256 entry lookup table";
            public const string FieldVanIsUnsupported = "The field van is not supported";
            public const string Serialization_SerializationVersion = "SerializationVersion";
        }
    }

    /// <summary>
    /// Number formats of the region statistics.
    /// </summary>
    internal static class Consts
    {
        public const string IntegerFormatString = "0";
        public const string AreaFormatString = "0.00";
        public const string OneDecimalPlaceAreaFormatString = "0.0";
        public const string ThreeDecimalPlacesAreaFormatString = "0.000";
        public const string DecimalPlaces4ClassCounts = "0.0000";
    }

    internal static class RES
    {
        public const string Str_NotApplicable = "N/A";
    }

    internal static class StringLibrary
    {
        internal static class ERS
        {
            public const string CellCompartmentStatsNuclear = "Nucleus";
            public const string CellSummaryTissueCategoryName = "ContainingClassName";
        }
    }

    /// <summary>
    /// Serialization keys of the image view settings.
    /// </summary>
    internal static class ViewSerialization
    {
        public const string k_version = "version";
        public const string k_base_picture = "base_picture";
        public const string k_color_weighting = "color_weighting";
        public const string k_overlays = "overlays";
        public const string k_show_class_overlay = "show_class_overlay";
        public const string k_show_cytoplasm_overlay = "show_cytoplasm_overlay";
        public const string k_show_nuclear_overlay = "show_nuclear_overlay";
        public const string k_show_nuclear_overlay_new = "show_nuclear_overlay_new";
        public const string k_show_process_regions = "show_process_regions";
        public const string k_use_alt_cell_class_cmap = "use_alt_cell_class_cmap";
        public const string k_unknown_version_err_fmt = "Unknown version number: {0}";
    }
}
