using Mango.Data;

namespace Mango.Views
{
    /// <summary>
    /// One table row for one cell; its compartments are indexed by compartment type.
    /// </summary>
    internal sealed class SingleCellTableContents : CellTableContents
    {
        public SingleCellTableContents(RegionWrapper[] cell, SharedRowData data)
            : base(new RegionStatsRow(cell, data), data)
        {
        }
    }

    /// <summary>
    /// One summary row over the cells of a class with a phenotype.
    /// </summary>
    internal sealed class SummaryCellTableContents : CellTableContents
    {
        public SummaryCellTableContents(string className, int phenotypeIndex, string phenotype, SharedRowData data)
            : base(new ClassPhenotypeStats(className, phenotypeIndex, phenotype, data), data)
        {
        }
    }
}
