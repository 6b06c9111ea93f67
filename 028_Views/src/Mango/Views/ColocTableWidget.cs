/*
 * A control that stacks up to three grids (colocalization, in-channel contents and a quant table)
 * in the rows of a layout panel, each gated by a flag in ColocTableViewSettings. The tables are
 * created lazily on the first read of Tables, and they receive snapshot data through the Van
 * setter. A settings change lays out the existing tables again and rebuilds the panels through
 * DisplayGrid. GetVisibility treats columns whose names the in-channel table lists as channel
 * columns, and hands every other column to RegionColumnVisibility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Mango.Views
{
	public class ColocTableWidget : BaseTableWidget
	{
		public ColocTableWidget()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Unlike the parameterless constructor, this one also builds the grids right away.
		/// </summary>
		public ColocTableWidget(ColocTableViewSettings settings)
			: base(settings)
		{
			this.InitializeComponent();
			this.DisplayGrid();
		}

		/// <summary>
		/// Null when Settings holds some other settings type.
		/// </summary>
		private ColocTableViewSettings Typed
		{
			get
			{
				return this.Settings as ColocTableViewSettings;
			}
		}

		#region BaseTableWidget Members

		public override Mango.Data.SnapshotVan Van
		{
			set
			{
				// Reading Tables here creates any missing table, so all three get the van even if
				// they are not displayed.
				foreach (ITable aTable in this.Tables)
				{
					aTable.Van = value;
				}

				this.UpdateColumnVisibility();
			}
		}

		public override IEnumerable<ITable> Tables
		{
			get
			{
				// Each table is built once and reused on later reads; only the returned list is
				// new each time.
				if (this.colocTable == null)
				{
					this.colocTable = new ColocTable(this.Typed, null);
				}
				if (this.quantTable == null)
				{
					this.quantTable = new InChannelContentsTable(this.Typed, null);
				}
				if (this.colocQuantTable == null)
				{
					this.colocQuantTable = new QuantTableModel(this.Typed, null);
				}

				return new List<ITable>() { this.colocTable, this.quantTable, this.colocQuantTable };
			}
		}

		protected override void OnSettingsChanged(object sender, Mango.Views.ViewChangeInfo changeType)
		{
			// A table is only null if Tables has never been read, and it is then simply skipped.
			if (this.colocTable != null)
			{
				this.colocTable.Layout();
			}
			if (this.quantTable != null)
			{
				this.quantTable.Layout();
			}
			if (this.colocQuantTable != null)
			{
				this.colocQuantTable.Layout();
			}

			this.DisplayGrid();
		}

		protected override bool GetVisibility(DataGridViewColumn column)
		{
			TableContentIdentification ident = (TableContentIdentification)column.Tag;
			// A column counts as a channel column when its serialization name appears among the
			// in-channel table's labels.
			if (this.quantTable.GetLabels().Contains(ident.GetSerializationName()))
			{
				return this.ShouldDisplayColumnsForChannel(ident.GetSerializationName());
			}
			else
			{
				RegionColumnVisibility visibilityChecker = new RegionColumnVisibility(this.Typed);
				return visibilityChecker.GetVisibility(column);
			}
		}

		protected override void DisplayGrid()
		{
			// Disable designer.
			if (m_mainTablePanel == null)
			{
				return;
			}

			foreach (var table in Tables)
			{
				// Detaching from all three tables first keeps a redisplay from attaching a second
				// handler. A table whose flag is off stays detached.
				table.TableChanged -= this.OnTableChanged;
			}

			// After clearing, a panel whose flag is off stays empty but keeps its row in the
			// layout.
			m_colocTablePanel.Controls.Clear();
			m_inChannelTablePanel.Controls.Clear();
			m_colocQuantTablePanel.Controls.Clear();

			if (this.Typed.ShowColocTable)
			{
				DisplaySingleGrid(this.colocTable, m_colocTablePanel);
			}

			if (this.Typed.ShowInChannelTable)
			{
				DisplaySingleGrid(this.quantTable, m_inChannelTablePanel);
			}

			if (this.Typed.ShowColocQuantTable)
			{
				DisplaySingleGrid(this.colocQuantTable, m_colocQuantTablePanel);
			}
		}

		private void DisplaySingleGrid(ITable table, Panel panel)
		{
			// A table that has no grid yet is neither shown nor subscribed.
			if (table.DataGrid != null)
			{
				table.TableChanged += this.OnTableChanged;
				DataGridView tempGrid = this.FormatTable(table.DataGrid);
				this.UpdateColumnVisibility();
				panel.Controls.Add(tempGrid);
			}
		}

		private bool ShouldDisplayColumnsForChannel(string columnName)
		{
			// Pixel Count is tested first, so a name containing both phrases follows
			// ShowInChannelPixels. Any other channel column is always shown.
			if (columnName.Contains("Pixel Count"))
			{
				return this.Typed.ShowInChannelPixels;
			}
			else if (columnName.Contains("% Positivity"))
			{
				return this.Typed.ShowInChannelPercent;
			}
			else
			{
				return true;
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.m_mainTablePanel = new System.Windows.Forms.TableLayoutPanel();
			this.m_colocTablePanel = new System.Windows.Forms.Panel();
			this.m_inChannelTablePanel = new System.Windows.Forms.Panel();
			this.m_colocQuantTablePanel = new System.Windows.Forms.Panel();
			this.m_mainTablePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_MainTablePanel
			// 
			this.m_mainTablePanel.ColumnCount = 1;
			this.m_mainTablePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_mainTablePanel.Controls.Add(this.m_colocTablePanel, 0, 0);
			this.m_mainTablePanel.Controls.Add(this.m_inChannelTablePanel, 0, 1);
			this.m_mainTablePanel.Controls.Add(this.m_colocQuantTablePanel, 0, 2);
			this.m_mainTablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_mainTablePanel.Location = new System.Drawing.Point(0, 0);
			this.m_mainTablePanel.Name = "m_MainTablePanel";
			this.m_mainTablePanel.RowCount = 3;
			this.m_mainTablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.m_mainTablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.m_mainTablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.m_mainTablePanel.Size = new System.Drawing.Size(150, 150);
			this.m_mainTablePanel.TabIndex = 0;
			// 
			// m_colocTablePanel
			// 
			this.m_colocTablePanel.AutoSize = true;
			this.m_colocTablePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_colocTablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_colocTablePanel.Location = new System.Drawing.Point(0, 3);
			this.m_colocTablePanel.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
			this.m_colocTablePanel.Name = "m_ColocTablePanel";
			this.m_colocTablePanel.Size = new System.Drawing.Size(150, 43);
			this.m_colocTablePanel.TabIndex = 0;
			// 
			// m_inChannelTablePanel
			// 
			this.m_inChannelTablePanel.AutoSize = true;
			this.m_inChannelTablePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_inChannelTablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_inChannelTablePanel.Location = new System.Drawing.Point(0, 52);
			this.m_inChannelTablePanel.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
			this.m_inChannelTablePanel.Name = "m_InChannelTablePanel";
			this.m_inChannelTablePanel.Size = new System.Drawing.Size(150, 43);
			this.m_inChannelTablePanel.TabIndex = 1;
			// 
			// m_colocQuantTablePanel
			// 
			this.m_colocQuantTablePanel.AutoSize = true;
			this.m_colocQuantTablePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_colocQuantTablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_colocQuantTablePanel.Location = new System.Drawing.Point(0, 101);
			this.m_colocQuantTablePanel.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
			this.m_colocQuantTablePanel.Name = "m_ColocQuantTablePanel";
			this.m_colocQuantTablePanel.Size = new System.Drawing.Size(150, 46);
			this.m_colocQuantTablePanel.TabIndex = 2;
			// 
			// ColocTableWidget
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_mainTablePanel);
			this.Name = "ColocTableWidget";
			this.m_mainTablePanel.ResumeLayout(false);
			this.m_mainTablePanel.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.ComponentModel.IContainer components = null;
		private TableLayoutPanel m_mainTablePanel;
		private Panel m_colocTablePanel;
		private Panel m_inChannelTablePanel;
		private Panel m_colocQuantTablePanel;
		private ColocTable colocTable;
		private InChannelContentsTable quantTable;
		private QuantTableModel colocQuantTable;
	}
}
