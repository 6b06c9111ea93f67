using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Mango.Data;
using FenteRia;

namespace Mango.Views
{
    /// <summary>
    /// This specialization of RegionTableWidget is exclusively
    /// used for reporting object (nucleus/stroma) statistics.
    /// </summary>
    public partial class ObjectTableWidget : RegionTableWidget
    {
        private ObjectCountingTable m_tables;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ObjectTableWidget()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Associates item tables with a particular settings object.
        /// </summary>
        /// <param name="settings"></param>
        public ObjectTableWidget(ObjectCountingTableViewSettings settings)
            : base(settings)
        {
            // The settings are passed to the base as the general type. The Settings property below
            // casts them back.
            InitializeComponent();
        }

        private ObjectCountingTableViewSettings Settings
        {
            get
            {
                // `as` yields null when the base holds settings of another type.
                return base.Settings as ObjectCountingTableViewSettings;
            }
        }

        /// <summary>
        /// Default property getter override implements old
        /// base class implementation, but optimized to not
        /// construct tables based on other attributes other than
        /// region tables was finding itself in an infinite loop
        /// </summary>
        public override IEnumerable<ITable> Tables
        {
            get
            {
                // The collection is built once on first read and then cached, so later settings
                // changes do not rebuild it here. It is built with whatever Settings returns at
                // that moment, including null.
                if ( m_tables == null )
                {
                    m_tables = new ObjectCountingTable ( Settings, null );
                }

                return m_tables.ToEnumerable();
            }
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated object
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ObjectTableWidget
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ObjectTableWidget";
            this.Size = new System.Drawing.Size(1023, 1007);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion Component Designer generated code

    }
}
