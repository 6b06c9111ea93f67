/*
 * Table widget for quantification results that owns one QuantTableModel2. The model is created on
 * first use by either the Tables getter or the Van setter, so the two can be called in either
 * order and always share the same model.
 */
using System.Collections.Generic;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
    public partial class QuantTableWidget : RegionTableWidget
    {
        #region Constructor

        public QuantTableWidget()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The settings reach the base constructor before InitializeComponent runs.
        /// </summary>
        public QuantTableWidget(QuantTableViewSettings settings) : base(settings)
        {
            InitializeComponent();
        }

        #endregion

        #region Data

        private QuantTableModel2 m_tabPageContents;

        #endregion

        #region Hooks

        public override IEnumerable<ITable> Tables
        {
            get
            {
                // Created with a null argument; later reads return the same model wrapped as a
                // sequence.
                if (m_tabPageContents == null)
                {
                    m_tabPageContents = new QuantTableModel2(null);
                }
                return m_tabPageContents.ToEnumerable();
            }
        }

        /// <summary>
        /// If Tables has not been read before Van is set, the model is created here on first use.
        /// </summary>
        public override SnapshotVan Van
        {
            set
            {
                if (m_tabPageContents == null)
                {
                    m_tabPageContents = new QuantTableModel2(null);
                }
                m_tabPageContents.Van = value;
            }
        }

        #endregion
    }
}
