using System.Linq;
using System.Windows.Forms;

namespace Mango.Views
{
    /// <summary>
    /// Column visibility of the region tables: position, shape and component statistic columns
    /// show when their statistic is selected (component columns also need their component
    /// selected, unless all components are reported); other columns follow ColumnVisibility.
    /// </summary>
    public class RegionColumnVisibility : ColumnVisibility
    {
        public RegionColumnVisibility(ObjectTableViewSettings settings)
            : base(settings)
        {
        }

        protected ObjectTableViewSettings RegionSettings
        {
            get { return Settings as ObjectTableViewSettings; }
        }

        protected virtual bool FoundVisibilityForPositionStat(TableContentIdentification tableData, out bool columnVisibility)
        {
            columnVisibility = true;
            if (RegionSettings == null || !RegionSettings.AllPositionStats.Contains(tableData.GetSerializationName()))
                return false;
            columnVisibility = RegionSettings.SelectedPositionStats.Contains(tableData.GetSerializationName());
            return true;
        }

        protected virtual bool FoundVisibilityForShapeStat(TableContentIdentification tableData, out bool columnVisibility)
        {
            columnVisibility = true;
            if (RegionSettings == null || !RegionSettings.AvailableShapeStats.Contains(tableData.GetSerializationName()))
                return false;
            columnVisibility = RegionSettings.SelectedShapeStats.Contains(tableData.GetSerializationName());
            return true;
        }

        protected virtual bool FoundVisibilityForComponentStat(TableContentIdentification tableData, out bool columnVisibility)
        {
            columnVisibility = true;
            if (RegionSettings == null || tableData.GetComponentName() == null
                || !RegionSettings.AvailableComponentStats.Contains(tableData.GetSerializationName()))
                return false;
            columnVisibility = RegionSettings.SelectedComponentStats.Contains(tableData.GetSerializationName())
                && (RegionSettings.ReportAllComponents || RegionSettings.SelectedComponents.Contains(tableData.GetComponentName()));
            return true;
        }

        public override bool GetVisibility(DataGridViewColumn column)
        {
            var tag = column.Tag as TableContentIdentification;
            if (tag == null)
                return true;
            bool visible;
            if (FoundVisibilityForComponentStat(tag, out visible))
                return visible;
            if (FoundVisibilityForShapeStat(tag, out visible))
                return visible;
            if (FoundVisibilityForPositionStat(tag, out visible))
                return visible;
            return base.GetVisibility(column);
        }
    }
}
