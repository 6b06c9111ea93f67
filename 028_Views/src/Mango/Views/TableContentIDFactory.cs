/*
 * Builds TableContentIdentification column descriptors for the statistics tables. Each descriptor
 * pairs a display heading with a serialization name, and some also carry an index label, a
 * compartment name or a component name. Fixed column names come from the static string properties.
 * Statistic headings and tags come from StatisticsColumnInfo, so a heading and its tag always come
 * from the same enum value. Cell variants put the compartment's public name in the heading and
 * store its internal name separately. Phenotype and confidence variants take a suffix and an index
 * for columns that are created at run time.
 */
using System;
using FenteRia;

namespace Mango.Views
{
    #region enums
    /// <summary>
    /// Every member is static. The nested enums are the statistic keys that the column methods pass
    /// to StatisticsColumnInfo to get headings and tags.
    /// </summary>
    public class TableContentIDFactory
    {
        /// <summary>
        /// Statistical types for components
        /// </summary> 
        public enum ComponentStatsType
        {
            cst_min,
            cst_mean,
            cst_max,
            cst_std,
            cst_total
        }

        /// <summary>
        /// Statistical types for positioning information
        /// </summary> 
        public enum PositionStatsType
        {
            pst_posX,
            pst_posY,
            pst_processRegionId,
            pst_distToProcessRegionEdge,
            pst_classRegionId,
            pst_distToClassRegionEdge
        }

        /// <summary>
        /// Statistical types for geometric region-based information (only for quant, hopefully for class and score later)
        /// </summary> 
        public enum ShapeStatsType
        {
            sst_areaPixels,
            sst_areaPct,
            sst_compactness,
            sst_majorAxis,
            sst_minorAxis,
            sst_axisRatio
        }
        #endregion
        #region common column names
        /// <summary>
        /// Each name getter returns a fixed literal. Several factory methods below use the same
        /// text for both the heading and the serialization name, so changing one of these literals
        /// also changes what gets serialized.
        /// </summary>
        public static string IdName
        {
            get{ return "ID"; }
        }

        public static string ContainingClassName
        {
            get { return "Class"; }
        }

        public static string RegionName
        {
            get
            {
                return "Annotation";
            }
        }

        public static string TMASectorName
        {
            get
            {
                return "TMA Sector";
            }
        }

        public static string TMARowName
        {
            get
            {
                return "Row";
            }
        }

        public static string TMAColumnName
        {
            get
            {
                return "Column";
            }
        }

        public static string TMAFieldName
        {
            get
            {
                return "Core";
            }
        }

        public static string TMAName
        {
            get
            {
                return "TMA Name";
            }
        }

        public static string LabIDName
        {
            get
            {
                return "Lab ID";
            }
        }

        public static string SlideIDName
        {
            get
            {
                return "Slide ID";
            }
        }

        public static string AnnotationIdName
        {
            get
            {
                return "Annotation ID";
            }
        }


        public static string SlideName
        {
            get { return "Slide Name"; }
        }

        public static string PhenotypeName
        {
            get { return "Cell Type"; }
        }

        public static string ConfidenceName
        {
            get { return "Confidence"; }
        }

        public static TableContentIdentification BindPropertyToColumn(string propertyName, TableContentIdentification column)
        {
            // The column passed in is changed in place and then returned, so a call can be chained
            // onto a factory result.
            column.SetIndexLabel(propertyName);
            return column;
        }

        /// <summary>
        /// Id column for database or slide-based variety
        /// </summary>
        public static TableContentIdentification GetIdColumn(string heading)
        {
            // Only the heading varies between callers; the serialization name is always the "ID"
            // literal.
            return new TableContentIdentification(heading, IdName);
        }

        /// <summary>
        /// Category column for database or slide-based variety
        /// </summary>
        public static TableContentIdentification GetTissueCategoryColumn()
        {
            // The heading and the serialization name are both "Class".
            return new TableContentIdentification(ContainingClassName, ContainingClassName);
        }

        /// <summary>
        /// Annotation ID column for exclusion data variety
        /// </summary>
        public static TableContentIdentification GetAnnotationIdColumn()
        {
            return new TableContentIdentification(AnnotationIdName, AnnotationIdName);
        }

        /// <summary>
        /// Region name column for database or slide-based variety
        /// </summary>
        public static TableContentIdentification GetRegionNameColumn()
        {
            return new TableContentIdentification(RegionName, RegionName);

        }

        /// <summary>
        /// General Position column for alll varietys
        /// </summary>
        public static TableContentIdentification GetPositionColumn(string prefix, PositionStatsType stat, CoordinateSpace space)
        {
            // The heading from HeadingName is used as a format string with prefix as {0}. A prefix
            // therefore only shows up if that heading contains {0}.
            return new TableContentIdentification(
                string.Format(
                    StatisticsColumnInfo.HeadingName(stat, space),
                    prefix),
                    StatisticsColumnInfo.TagName(stat));
        }
        #endregion
        #region Custom methods

        /// <summary>
        /// Region-based shape column for slides
        /// </summary>
        public static TableContentIdentification GetShapeColumn(string prefix, ShapeStatsType stat, CoordinateSpace space)
        {
            // Example: prefix "Region" gives "Region <heading>". A null or empty prefix leaves the
            // heading unchanged, with no leading space.
            string heading = StatisticsColumnInfo.HeadingName(stat, space);
            if (!String.IsNullOrEmpty(prefix))
                heading = String.Format("{0} {1}", prefix, heading);
            return new TableContentIdentification(
                heading, StatisticsColumnInfo.TagName(stat));
        }

        /// <summary>
        /// Region-based shape column for cells
        /// </summary>
        public static TableContentIdentification GetCellShapeColumn(ShapeStatsType stat, string compartmentInternalName, string compartmentPublicName, CoordinateSpace space)
        {
            // The heading starts with the compartment's public name. The internal name goes into a
            // separate field, so the displayed text can change without affecting that lookup
            // value.
            var tableContent = new TableContentIdentification(
                    string.Format(
                        "{0} {1}", 
                        compartmentPublicName,
                        StatisticsColumnInfo.HeadingName(stat, space)),
                        StatisticsColumnInfo.TagName(stat));
            tableContent.SetCompartmentName(compartmentInternalName);
            return tableContent;
        }

        /// <summary>
        /// Region-based component column for slides
        /// </summary>
        public static TableContentIdentification GetComponentColumn(string prefix, ComponentStatsType stat, string componentName, string units)
        {
            // Component stats use the one-argument HeadingName overload, so no coordinate space
            // affects this heading. Example: component "Red", units "OD" gives "Red <heading>
            // (OD)". A non-empty prefix is then added at the front, followed by a space.
            string heading = string.Format("{0} {1} ({2})", componentName, StatisticsColumnInfo.HeadingName(stat), units);
            if (!String.IsNullOrEmpty(prefix))
                heading = String.Format("{0} {1}", prefix, heading);

            var tableContent = new TableContentIdentification(heading, StatisticsColumnInfo.TagName(stat));
            // The component name is stored apart from the heading, so it can be read back without
            // parsing the heading.
            tableContent.SetComponentName(componentName);
            return tableContent;
        }

        /// <summary>
        /// Region-based component column for cells
        /// </summary>
        public static TableContentIdentification GetCellComponentColumn(ComponentStatsType stat, string compartmentInternalName, string compartmentPublicName, string componentName, string units)
        {
            // Component Name + Stats type
            var tableContent = new TableContentIdentification(
                string.Format(
                    "{0} {1} {2} ({3})",
                     compartmentPublicName,
                     componentName,
                    StatisticsColumnInfo.HeadingName(stat),
                    units),
                StatisticsColumnInfo.TagName(stat));
            // Unlike GetComponentColumn, this overload takes no prefix. It stores both the
            // compartment and the component name.
            tableContent.SetCompartmentName(compartmentInternalName);
            tableContent.SetComponentName(componentName);
            return tableContent;
        }

        /// <summary>
        /// For the dynamically generated phenotype data
        /// </summary>
        public static TableContentIdentification GetPhenotypeColumn(string suffix, int index)
        {
            // The display name and the serialized name differ only by the space. Example: suffix
            // "2" gives "Cell Type 2" for display and "Cell Type2" for serialization. A null or
            // whitespace-only suffix gives plain "Cell Type" for both.
            string displayname = string.IsNullOrWhiteSpace(suffix) ? TableContentIDFactory.PhenotypeName : TableContentIDFactory.PhenotypeName + " " + suffix;
            string serializedName = string.IsNullOrWhiteSpace(suffix) ? TableContentIDFactory.PhenotypeName : TableContentIDFactory.PhenotypeName + suffix;
            var tableContent = new TableContentIdentification(displayname, serializedName);
            // The index label is PhenotypeManager.LAYER_NAME formatted with the index, which ties
            // this column to the matching phenotype data.
            tableContent.SetIndexLabel(string.Format(Mango.Data.Thresholds.PhenotypeManager.LAYER_NAME, index));
            return tableContent;
        }

        /// <summary>
        /// For the dynamically generated confidence score data
        /// </summary>
        public static TableContentIdentification GetConfidenceColumn(string suffix, int index)
        {
            // Follows the same suffix rule as GetPhenotypeColumn, using "Confidence" as the base
            // name.
            string displayname = string.IsNullOrWhiteSpace(suffix) ? TableContentIDFactory.ConfidenceName : TableContentIDFactory.ConfidenceName + " " + suffix;
            string serializedName = string.IsNullOrWhiteSpace(suffix) ? TableContentIDFactory.ConfidenceName : TableContentIDFactory.ConfidenceName + suffix;
            var tableContent = new TableContentIdentification(displayname, serializedName);
            // Uses DETECTION_CONFIDENCE_NAME instead of LAYER_NAME, so phenotype and confidence
            // columns with the same index get different index labels.
            tableContent.SetIndexLabel(string.Format(Mango.Data.Thresholds.PhenotypeManager.DETECTION_CONFIDENCE_NAME, index));
            return tableContent;
        }
        #endregion

        /// <summary>
        /// Returns only an ordinal suffix, not the number itself. Example: 1 gives "st" and 2 gives
        /// "nd".
        /// </summary>
        public static string GetOrdinal(int number)
        {
            if ((number == 1) || (number == 2))
            {
                if (number == 1)
                {
                    return "st";
                }
                else
                {
                    return "nd";
                }
            }
            // Any other value, such as 0 or 3, throws instead of producing a suffix.
            throw new ArgumentOutOfRangeException("number", "only 1 or 2 are supported");

        }
    }
}
