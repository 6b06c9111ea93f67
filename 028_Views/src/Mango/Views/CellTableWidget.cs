/*
 * Shows cell statistics in a region table widget. The single table model is built lazily from the
 * widget's settings, viewed as CellTableViewSettings. Column visibility comes from a
 * compartment-based helper made from those same settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Mango.Data;

namespace Mango.Views
{
    public class CellTableWidget : RegionTableWidget
    {
        private CellTableModel m_tableGroup;
        private IContainer components = null;

        #region "Constructors"
        public CellTableWidget()
        {
            InitializeComponent();
        }

        public CellTableWidget(CellTableViewSettings settings)
            : base(settings)
        {
            InitializeComponent();
        }
        #endregion
        #region "Private Methods"
        private CellTableViewSettings GetCellTableSettings()
        {
            // The as-cast gives null when Settings is some other type or unset, and that null is
            // passed on to the model and the visibility helper.
            return this.Settings as CellTableViewSettings;
        }

        protected override void Dispose(Boolean disposing)
        {
            // No designer code here ever creates components, so it stays null and nothing is
            // disposed here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region "Overrides"
        public override IEnumerable<ITable> Tables
        {
            get
            {
                // Built on the first read and reused afterwards; replacing Settings later does not
                // rebuild the model, which keeps the settings it was given.
                if (m_tableGroup == null)
                {
                    m_tableGroup = new CellTableModel(GetCellTableSettings(), null);
                }
                return m_tableGroup.ToEnumerable();
            }
        }
        protected override RegionColumnVisibility VisibilityHelper
        {
            get
            {
                // A new helper is made on every read, so it always uses the current Settings
                // object.
                return new CompartmentColumnVisibility(GetCellTableSettings());
            }
        }
        #endregion
        #region "Designer Methods"
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CellTableWidget
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CellTableWidget";
            this.Size = new System.Drawing.Size(873, 1007);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
