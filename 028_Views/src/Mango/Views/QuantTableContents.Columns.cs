using Mango.Data;

namespace Mango.Views
{
    internal partial class QuantTableContents
    {
        /// <summary>
        /// A row for one region (a process region, the whole image, a component region or the
        /// colocalization region).
        /// </summary>
        public QuantTableContents(RegionWrapper region, SharedRowData data)
            : base(data)
        {
            Statistics = new NamedRegionRow(region, data);
        }

        protected StatisticNameProvider Statistics { get; private set; }

        /// <summary>Shown in the column whose index label is TableContentIDFactory.IdName.</summary>
        public string ID => Statistics.GetRegionIdName();

        /// <summary>Shown in the region name column.</summary>
        public string RegionName => Statistics.GetRegionTypeName();
    }
}
