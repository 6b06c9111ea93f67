using Mango.Data;

namespace Mango.Views
{
    internal abstract partial class CategoryTableContents
    {
        /// <summary>Name of the colocalization region and of its table column.</summary>
        public const string ColocRegionName = "Colocalization";

        /// <summary>Name of the denominator column; also the name of the row property it shows.</summary>
        public const string DenominatorName = "Denominator";

        protected CategoryTableContents(StatisticNameProvider statistics, SharedRowData data)
            : base(data)
        {
            Statistics = statistics;
        }

        protected StatisticNameProvider Statistics { get; private set; }

        /// <summary>Shown in the column whose index label is TableContentIDFactory.ContainingClassName.</summary>
        public string Class => Statistics.GetContainingClassName();

        /// <summary>Shown in the column whose index label is TableContentIDFactory.IdName.</summary>
        public string ID => Statistics.GetRegionIdName();
    }

    /// <summary>One classified region of the category table.</summary>
    internal sealed class SingleCategoryTableContents : CategoryTableContents
    {
        public SingleCategoryTableContents(ClassObjectRegion region, SharedRowData data)
            : base(new NamedRegionRow(region, data), data)
        {
        }
    }

    /// <summary>The summary of the regions of one category.</summary>
    internal sealed class SummaryCategoryTableContents : CategoryTableContents
    {
        public SummaryCategoryTableContents(string className, SharedRowData data)
            : base(new ClassRegionLabel(className, data), data)
        {
        }
    }
}
