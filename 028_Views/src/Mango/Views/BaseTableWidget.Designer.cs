using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Mango.Data;

namespace Mango.Views
{
    /// <summary>
    /// Is a user control containing BaseTableContents.
    ///
    /// This class is the common base of the table widgets. It organizes the tables defined in hand-coded derived classes into a grid.
    /// </summary>
    public class BaseTableWidget : UserControl
    {
        /// <summary>
        /// Holds TableViewTypeSettings.
        /// </summary>
        private TableViewTypeSettings _settings;

        /// <summary>
        /// Signals when a click has occured within any table cell.
        /// </summary>
        private event Action _clickNotifyEvent;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTableWidget"/> class.
        /// </summary>
        public BaseTableWidget()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTableWidget"/> class from the given settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public BaseTableWidget(TableViewTypeSettings settings)
            : this()
        {
            Settings = settings;
            Dock = DockStyle.Fill;
            DisplayGrid();
        }

        /// <summary>
        /// Occurs when this control has been clicked.
        /// </summary>
        public event Action ClickNotifyEvent
        {
            add { _clickNotifyEvent += value; }
            remove { _clickNotifyEvent -= value; }
        }

        /// <summary>
        /// Sets the SnapshotVan.
        /// </summary>
        /// <value>The van.</value>
        /// <exception cref="System.NotImplementedException">Thrown unless a derived class overrides this property.</exception>
        public virtual SnapshotVan Van
        {
            set { throw new NotImplementedException("Van was not found."); }
        }

        /// <summary>
        /// Gets or sets the widget's TableViewTypeSettings instance.
        /// </summary>
        /// <value>The settings.</value>
        public TableViewTypeSettings Settings
        {
            get
            {
                return _settings;
            }

            set
            {
                if (_settings != null)
                {
                    _settings.ViewSettingsChangedEvent -= OnSettingsChanged;
                }

                _settings = value;
                if (_settings != null)
                {
                    _settings.ViewSettingsChangedEvent += OnSettingsChanged;
                    foreach (ITable table in ExistingTables ?? Enumerable.Empty<ITable>())
                    {
                        table.Settings = value;
                    }
                }

                OnSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
            }
        }

        /// <summary>
        /// Gets an enumeration of tables.
        /// </summary>
        /// <value>The tables.</value>
        public virtual IEnumerable<ITable> Tables
        {
            get { return null; }
        }

        /// <summary>
        /// Gets an enumeration of existing tables.
        /// </summary>
        /// <value>The existing tables.</value>
        public virtual IEnumerable<ITable> ExistingTables
        {
            get { return Tables; }
        }

        /// <summary>
        /// Gets the visibilty for the specified <see cref="System.Windows.Forms.DataGridViewColumn"/>.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>The specified visibility.</returns>
        /// <exception cref="System.NotImplementedException">Thrown unless a derived class overrides this method.</exception>
        protected virtual bool GetVisibility(DataGridViewColumn column)
        {
            throw new NotImplementedException("Column was not found.");
        }

        /// <summary>
        /// Updates the column visibility of each table in the widget if the specified TableViewType changes.
        /// </summary>
        /// <param name="sender">A sender.</param>
        /// <param name="changeType">Type of the <see cref="Mango.Views.ViewChangeInfo"/> change.</param>
        protected virtual void OnSettingsChanged(object sender, ViewChangeInfo changeType)
        {
            if (changeType == ViewChangeInfo.evci_CoordSpaceChanged)
            {
                foreach (ITable table in Tables)
                {
                    table.Layout();
                }
            }
            else
            {
                UpdateColumnVisibility();
            }
        }

        /// <summary>
        /// Handles the table changed event notification.
        /// </summary>
        protected void OnTableChanged()
        {
            UpdateColumnVisibility();
        }

        /// <summary>
        /// Calls ClickNotifyEvent.
        /// </summary>
        private void OnClickNotify()
        {
            if (_clickNotifyEvent != null)
            {
                _clickNotifyEvent();
            }
        }

        /// <summary>
        /// Updates the visibility of all table columns.
        /// </summary>
        protected void UpdateColumnVisibility()
        {
            if (Tables == null)
            {
                return;
            }

            foreach (ITable table in Tables)
            {
                List<DataGridViewColumn> ligne = new List<DataGridViewColumn>();

                table.DataGrid.SuspendLayout();
                foreach (DataGridViewTextBoxColumn column in table.DataGrid.Columns)
                {
                    column.Visible = GetVisibility(column);
                    if (column.Visible)
                    {
                        ligne.Add(column);
                    }
                }

                table.VisibleColumns = ligne;
                table.DataGrid.ResumeLayout();
            }
        }

        /// <summary>
        /// Displays the grid.
        /// </summary>
        protected virtual void DisplayGrid()
        {
            if (Controls.Count > 0)
            {
                foreach (ITable table in Tables)
                {
                    table.TableChanged -= OnTableChanged;
                    table.ClickNotifyEvent -= OnClickNotify;
                }

                Controls.Clear();
            }

            if (Tables == null)
            {
                return;
            }

            foreach (ITable table in Tables)
            {
                if (table.DataGrid == null)
                {
                    continue;
                }

                table.TableChanged += OnTableChanged;
                table.ClickNotifyEvent += OnClickNotify;
                var dataview = FormatTable(table.DataGrid);
                UpdateColumnVisibility();
                Controls.Add(dataview);
            }
        }

        /// <summary>
        /// Formats the table.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <returns>The formatted DataGridView.</returns>
        protected DataGridView FormatTable(DataGridView grid)
        {
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            grid.Dock = DockStyle.Fill;
            grid.EnableHeadersVisualStyles = false;
            grid.TabIndex = 0;
            grid.RowsDefaultCellStyle.BackColor = Color.Bisque;
            grid.AlternatingRowsDefaultCellStyle.BackColor = Color.Beige;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            grid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            return grid;
        }

        /// <summary>
        /// Gets all column names in the given <see cref="ITable"/>.
        /// </summary>
        /// <param name="table">The ITable to access.</param>
        /// <returns>All corresponding column names.</returns>
        public string[] ColumnNames(ITable table)
        {
            var visibleColumns = GetVisibleDataGridViewTextBoxColumnFrom(table);
            return visibleColumns.Select(d => d.HeaderText).ToArray();
        }

        /// <summary>
        /// Gets entries in the table.
        /// </summary>
        /// <param name="table">The ITable.</param>
        /// <param name="row">The row.</param>
        /// <param name="visibleCol">The visible column.</param>
        /// <returns>An entry.</returns>
        public string GetEntry(ITable table, int row, int visibleCol)
        {
            return (string)table.DataGrid.Rows[row].Cells[GetIndexForVisibleColumn(table, visibleCol)].FormattedValue;
        }

        /// <summary>
        /// Gets the Visible DataGridViewTextBoxColumns in the <see cref="ITable"/>.
        /// </summary>
        /// <param name="table">The ITable.</param>
        /// <returns>Enumerable of DataGridViewTextBoxColumns.</returns>
        private List<DataGridViewColumn> GetVisibleDataGridViewTextBoxColumnFrom(ITable table)
        {
            List<DataGridViewColumn> visibleColumns = table.VisibleColumns;
            if (visibleColumns == null)
            {
                visibleColumns = new List<DataGridViewColumn>();
            }

            return visibleColumns;
        }

        /// <summary>
        /// Gets the index for the visible column at the specified index.
        /// </summary>
        /// <param name="table">The ITable.</param>
        /// <param name="index">The index.</param>
        /// <returns>The visible column index.</returns>
        private int GetIndexForVisibleColumn(ITable table, int index)
        {
            DataGridViewColumn colu = GetVisibleDataGridViewTextBoxColumnFrom(table)[index];
            return table.DataGrid.Columns.IndexOf(colu);
        }

        /// <summary>
        /// Releases all resources used by this component.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Settings != null)
                {
                    Settings.ViewSettingsChangedEvent -= OnSettingsChanged;
                    _settings = null;
                }

                Controls.Clear();
                if (Tables != null)
                {
                    foreach (ITable table in Tables)
                    {
                        table.Dispose();
                    }
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
