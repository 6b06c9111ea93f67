namespace Mango.Views
{
    /// <summary>
    /// Headings and tags of the score table's general columns. Tags do not depend on the
    /// coordinate space, so a column keeps its identity when units switch.
    /// </summary>
    static class ScoringColumnInfo
    {
        internal static string Name(ScoringColumns column, CoordinateSpace space)
        {
            switch (column)
            {
                case ScoringColumns.CellCompartment:
                    return "Cell Compartment";
                case ScoringColumns.StainComponent:
                    return "Stain Component";
                case ScoringColumns.TissueAreaPercent:
                    return "Tissue Area (percent)";
                case ScoringColumns.TissueArea:
                    return space == CoordinateSpace.Microns ? "Tissue Area (square microns)" : "Tissue Area (pixels)";
                case ScoringColumns.CellCount:
                    return "Number of Cells";
                default:
                    throw FenteRia.EnumUtils.UnrecognizedException(column, "column id");
            }
        }

        internal static string ColumnTag(ScoringColumns column)
        {
            switch (column)
            {
                case ScoringColumns.CellCompartment:
                    return "Col_CellCompartment";
                case ScoringColumns.StainComponent:
                    return "Col_StainComponent";
                case ScoringColumns.TissueAreaPercent:
                    return "Col_TissueAreaPercent";
                case ScoringColumns.TissueArea:
                    return "Col_TissueArea";
                case ScoringColumns.CellCount:
                    return "Col_CellCount";
                default:
                    throw FenteRia.EnumUtils.UnrecognizedException(column, "column id");
            }
        }
    }
}
