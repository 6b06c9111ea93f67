/*
 * Extension methods that map each object summary item to its column heading, its tooltip and a
 * fixed column tag. The heading and tooltip for tissue area and density depend on whether the
 * table is in pixel space. ObjectTableContents uses the heading and tag methods to build the
 * summary columns and their tags.
 */
using Mango.Data;
using Mango.Properties;

namespace Mango.Views
{
    static class ObjectSummaryColumnInfo
    {
        internal static string HeadingName(this ObjectSummaryItem item, CoordinateSpace space)
        {
            // There are four items: object ID, total objects, tissue area and density. Every other
            // value throws.
            switch (item)
            {
                case ObjectSummaryItem.ObjectId:
                    return ViewText.B_ObjectTableColumnName_ObjectId;
                case ObjectSummaryItem.TotalObjects:
                    return ViewText.B_ObjectTableColumnName_CellCount;
                case ObjectSummaryItem.TissueArea:
                    // In pixel space, the area column reads as image area. In any other space, it
                    // reads as tissue area.
                    if (space == CoordinateSpace.Pixels)
                        return ViewText.B_ObjectTableColumnName_ImageArea;
                    else
                        return ViewText.B_ObjectTableColumnName_TissueArea;
                case ObjectSummaryItem.Density:
                    // Density likewise switches to the micron wording in any space other than
                    // pixels.
                    if (space == CoordinateSpace.Pixels)
                        return ViewText.B_ObjectTableColumnName_Density;
                    else
                        return ViewText.B_ObjectTableColumnName_Density_microns;
                default:
                    // An unrecognized value throws the exception built by the helper, rather than
                    // returning an empty heading.
                    throw FenteRia.EnumUtils.UnrecognizedException(item, "column id");
            }
        }

        internal static string Tooltip(this ObjectSummaryItem item, CoordinateSpace space)
        {
            switch (item)
            {
                case ObjectSummaryItem.ObjectId:
                    return ViewText.B_ObjectTableColumnTooltipText_ObjectIdText_;
                case ObjectSummaryItem.TotalObjects:
                    // Total objects has no tooltip text of its own, so its tooltip is the column
                    // name.
                    return ViewText.B_ObjectTableColumnName_CellCount;
                case ObjectSummaryItem.TissueArea:
                    if (space == CoordinateSpace.Pixels)
                        return ViewText.B_ObjectTableColumnTooltipText_ImageAreaText_;
                    else
                        return ViewText.B_ObjectTableColumnTooltipText_TissueAreaText_;
                case ObjectSummaryItem.Density:
                    if (space == CoordinateSpace.Pixels)
                        return ViewText.B_ObjectTableColumnTooltipText_DensityText_;
                    else
                        return ViewText.B_ObjectTableColumnTooltipText_Density_micronsText_;
                default:
                    throw FenteRia.EnumUtils.UnrecognizedException(item, "column id");
            }
        }

        /// <summary>
        /// Tags do not depend on the coordinate space, so a column keeps the same tag when units
        /// change. Tissue area maps to "Col_GlobalArea".
        /// </summary>
        internal static string ColumnTag(this ObjectSummaryItem item)
        {
            switch (item)
            {
                case ObjectSummaryItem.ObjectId:
                    return "Col_ObjectId";
                case ObjectSummaryItem.TotalObjects:
                    return "Col_TotalCount";
                case ObjectSummaryItem.TissueArea:
                    return "Col_GlobalArea";
                case ObjectSummaryItem.Density:
                    return "Col_Density";
                default:
                    throw FenteRia.EnumUtils.UnrecognizedException(item, "column id");
            }
        }
    }
}
