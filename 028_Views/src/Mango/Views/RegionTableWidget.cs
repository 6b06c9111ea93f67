using System.Windows.Forms;
using Mango.Data;

namespace Mango.Views
{
    /// <summary>
    /// Table widget for region statistics (cells, objects, categories, quantities). Column
    /// visibility follows the statistics, components and compartments chosen in the settings.
    /// </summary>
    public class RegionTableWidget : BaseTableWidget
    {
        public RegionTableWidget()
            : base()
        {
        }

        public RegionTableWidget(ObjectTableViewSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Decides which columns show; made anew on each use so it reflects the current settings.
        /// </summary>
        protected virtual RegionColumnVisibility VisibilityHelper
        {
            get { return new RegionColumnVisibility(Settings as ObjectTableViewSettings); }
        }

        /// <summary>
        /// Gives the van to every table of the widget.
        /// </summary>
        public override SnapshotVan Van
        {
            set
            {
                if (Tables == null)
                    return;
                foreach (ITable table in Tables)
                    table.Van = value;
            }
        }

        protected override bool GetVisibility(DataGridViewColumn column)
        {
            if (Settings == null)
                return true;
            return VisibilityHelper.GetVisibility(column);
        }
    }
}
