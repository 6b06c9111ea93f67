using System.ComponentModel;
using FenteRia;

namespace Mango.Views
{
    public class CategoryTableWidget : RegionTableWidget
    {
        public CategoryTableWidget()
            :base()
        {
            InitializeComponent();
        }

        public CategoryTableWidget(ClassTableViewSettings settings)
            :base(settings)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null if the settings passed to the base are not ClassTableViewSettings. The constructor
        /// without parameters may leave it unset.
        /// </summary>
        private ClassTableViewSettings ClassViewSettings { get { return Settings as ClassTableViewSettings; } }
        private CategoryTable summaryTable;
        public override System.Collections.Generic.IEnumerable<ITable> Tables
        {
            get
            {
                // The table is built lazily on first access and reused afterwards. Settings
                // changed later do not rebuild it.
                if (summaryTable == null)
                {
                    // The second argument is passed as null.
                    summaryTable = new CategoryTable(ClassViewSettings, null);
                }
                return summaryTable.ToEnumerable();
            }
        }

        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
