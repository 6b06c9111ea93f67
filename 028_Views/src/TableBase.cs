using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using FenteRia;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Drawing.Imaging;
using System.Reflection;

using Mango.Data;
using Norvevik.Data;
using Mango.Views;
using Mango.Widgets;

/// <summary>
/// Wraps a read-only DataGridView bound to a BindingList of rows. The first NumSummaryRows rows and
/// the rest are sorted as two separate blocks, so neither block mixes into the other.
/// </summary>
internal abstract class TableBase<ContentsT> : ITable, IDisposable
    where ContentsT : BaseTableContents
{
    #region Event handling
    /// <summary>Event for when the contents of a data grid has changed, and the 
    /// synthesized/cached data should be cleared</summary>
    public event Action TableChanged;
    /// <summary>Event for when the data grid has been clicked
    /// Used to notify the host to finalize any region edits done elsewhere.  
    /// This is potentially a hack, but the current typeless region control interface doesn't provide a good way to handle 
    /// this.  Once an IRegionControl is merged into the IImageWindow interface this should no longer be necessary.
    /// </summary>
    public event Action ClickNotifyEvent;
    #endregion
    #region Properties

    private TableViewTypeSettings m_settings;
    /// <summary>Accessor, which is null whenever there is no <see cref="TableViewTypeSettings"/> applied.</summary>
    protected TableViewTypeSettings GetTableSettings()
    {
        return m_settings;
    }
    /// <summary>Table settings (if set will rebuild the internal DataGridView)
    /// </summary>
    public TableViewTypeSettings Settings { set
    {
        // Setting the same settings again does nothing. A new value detaches the data source and
        // the van, then restores the van before rebuilding, so the old binding is never shown
        // against new columns.
        if (m_settings != value)
        {
            var van = GetSnapshotVan();
            gridView.DataSource = null;
            GetSharedRows().SetVan(null);
            m_settings = value;
            GetSharedRows().SetVan(van);
            Layout();
        }
    } }

    /// <summary>This is the datagridview this object has wrapped.</summary>
    public DataGridView DataGrid => gridView;

    protected DataGridView gridView = new DataGridView();
    private ContextMenuStrip m_tableContextMenu = new ContextMenuStrip();
    /// <summary>Singular <see cref="ContextEditMenuManager"/> used to make sure only one context menu is shown per table.</summary>
    private ContextEditMenuManager m_menuManager = new ContextEditMenuManager();
    
    /// <summary>The van shown in this table; listens to its change events.</summary>
    public SnapshotVan Van
    {
        set
        {
            // When the van carries a preview result and the table already shows a van, only the
            // preview handler runs. The shared rows keep their old van, which stays hooked, and no
            // layout happens.
            if (value != null && value.PreviewResult != null && GetSnapshotVan() != null)
            {
                HandlePreviewRegionChange();
                return;
            }
            // Unhook the previous van first so that a table never listens to two vans at once.
            if (GetSnapshotVan() != null)
            {
                GetSnapshotVan().FieldVanChangedEvent -= OnVanChanged;
            }
            if (value != null)
            {
                value.FieldVanChangedEvent += OnVanChanged;
            }
            GetSharedRows().SetVan(value);
            Layout();
        }
    }

    public string[,] HeaderNames => BuildHeaderNames();
    private List <DataGridViewColumn> m_visibleColumns;
    public List <DataGridViewColumn> VisibleColumns {
        get {
            return m_visibleColumns;
        }
        set {
            m_visibleColumns = value;
        }
    }
    public abstract int NumSummaryRows { get; }
    #endregion
    #region Private member data

    /// <summary>Broken reference helper.  Stores any data that needs to be regenerated if the table doesn't exist.</summary>
    private SharedRowData m_shared;
    #endregion
    #region Constructors


    /// <summary>
    /// Basic DataGridView constructor.
    /// </summary>
    protected TableBase(SnapshotVan van)
    {
        // Grid options and the shared rows must exist before the Van setter runs, because it reads
        // GetSharedRows() and calls Layout().
        SetupGridOptions();
        SetSharedRows(new SharedRowData(van));
        Van = van;
        m_menuManager.ConnectMenus(m_tableContextMenu);
    }
    #endregion

    public void Dispose()
    {
        // Detach from the van before the grid is disposed, so a late change event does not reach a
        // disposed grid.
        if (GetSnapshotVan() != null)
        {
            GetSnapshotVan().FieldVanChangedEvent -= OnVanChanged;
        }
        if (GetSharedRows() != null)
        {
            GetSharedRows().SetVan(null);
        }
        if (gridView != null)
        {
            gridView.Dispose();
            // Nulled so that OnVanChanged can tell the grid is gone and recreate it.
            gridView = null;
        }
    }

    /// <summary>Turns off editing, resizing, auto-sizing</summary>
    private void SetupGridOptions()
    {
        gridView.AllowUserToAddRows = false;
        gridView.AllowUserToDeleteRows = false;
        gridView.AutoGenerateColumns = false;
        gridView.EditMode = DataGridViewEditMode.EditProgrammatically;
        gridView.Name = "m_dataGridView";
        gridView.ReadOnly = true;
        gridView.ShowCellToolTips = false;
        gridView.MouseDown += M_gridView_MouseDown;
        gridView.ColumnHeaderMouseClick += (_, cellArgs) =>
        {
            // Clears the sort glyph on every column except the clicked one, so only one column
            // ever shows a sort direction.
            DataGridViewColumn prevClickedColumn = null;
            DataGridViewColumn targetColumn = gridView.Columns[cellArgs.ColumnIndex];
            foreach (DataGridViewColumn col in gridView.Columns)
            {
                if (col == targetColumn) continue;
                else prevClickedColumn = col;
                prevClickedColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
            }
            // A first click, or a click on an ascending column, sorts descending. Only a
            // descending column flips to ascending.
            var direction = targetColumn.HeaderCell.SortGlyphDirection == SortOrder.Descending
                        ? SortOrder.Ascending
                        : SortOrder.Descending;
            SortTableByColumn(targetColumn, direction);
            targetColumn.HeaderCell.SortGlyphDirection = direction;
        };
        gridView.CellPainting += M_gridView_CellPainting;
    }

    private void M_gridView_MouseDown(object sender, MouseEventArgs e)
    {
        //Notify listeners so that they can accept any active drawn regions.
        if (ClickNotifyEvent != null)
        {
            ClickNotifyEvent();
        }
        if (e.Button == MouseButtons.Right) {
            gridView.Focus();
            ShowContextMenu(new Point(e.X, e.Y));
        }
    }

    private void M_gridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
        // Only column header cells are custom painted, and only when they carry a sort glyph. Row
        // headers have ColumnIndex -1, and data rows have RowIndex of 0 or more.
        if (e.ColumnIndex == -1 || e.RowIndex > -1) return;
        var cell = gridView.Columns[e.ColumnIndex].HeaderCell;
        if (cell.SortGlyphDirection == System.Windows.Forms.SortOrder.None) return;
        // The default header is painted first, and the triangle is drawn over it. Handled stops
        // the default painting from overwriting the triangle.
        e.Paint(e.ClipBounds, DataGridViewPaintParts.All);
        var bounds = e.CellBounds;
        var pt = new System.Drawing.Point(bounds.Location.X + 3, bounds.Location.Y + 3);
        var cb = e.CellBounds;
        // Reserves 25 pixels on the right for the glyph. In left-to-right layout the glyph is
        // centred 7 pixels past the text area; in right-to-left layout it sits at the left edge
        // instead.
        var area = new Rectangle(pt, cb.Size - new Size(25, 5));
        var midY = area.Top + (area.Height - 5) / 2 - 1;
        var center = gridView.RightToLeft == RightToLeft.Yes
                        ? new System.Drawing.Point(area.Left + 2, midY)
                        : new System.Drawing.Point(area.Right + 7, midY);
        using (var brush = new SolidBrush(gridView.ColumnHeadersDefaultCellStyle.ForeColor)) {
            // The triangle is 8×8. For anything other than Descending the apex points up, at
            // (4,0). For Descending the apex points down, at (4,8).
            System.Drawing.Point[] vertexes = cell.SortGlyphDirection != System.Windows.Forms.SortOrder.Descending
                                ?
                                    new System.Drawing.Point[] { 
                                        center + new System.Drawing.Size(4, 0),
                                        center + new System.Drawing.Size(8, 8),
                                        center + new System.Drawing.Size(0, 8),
                                        center + new System.Drawing.Size(4,0),
                                    }
                                :
                                    new System.Drawing.Point[]{
                                        center,
                                        center + new System.Drawing.Size(4, 8),
                                        center + new System.Drawing.Size(8, 0),
                                        center
                                    };
            e.Graphics.FillPolygon(brush, vertexes);
        }
        e.Handled = true;
    }

    private void SortTableByColumn(DataGridViewColumn TargetColumn, SortOrder InDirection)
    {
        BindingList<ContentsT> source = (BindingList<ContentsT>)gridView.DataSource;
        // Take and Skip are lazy queries over the old list. Both are fully read while the new list
        // is built, before DataSource is replaced.
        var range = (NumSummaryRows);
        var mainTableRows = source.Take(range);
        var footerTableRows = source.Skip(range);
        var getter = GetColumnValueGetter(TargetColumn);
        var comp = new NumericAwareComparer();

        // Each block is sorted on its own and the blocks are then joined, so the leading rows
        // always stay ahead of the rest.
        var newOrder = (InDirection == SortOrder.Descending
                                ? mainTableRows.OrderByDescending(row => getter(row), comp)
                                : mainTableRows.OrderBy(row => getter(row), comp)) 
                    .Concat(
                        InDirection == SortOrder.Descending
                                ? footerTableRows.OrderByDescending(row => getter(row), comp)
                                : footerTableRows.OrderBy(row => getter(row), comp)
                    );
        var newBindingList = new BindingList<ContentsT>();
        foreach (var o in newOrder) newBindingList.Add(o);
        gridView.DataSource = newBindingList;
        gridView.Refresh();
    }
    /// <summary>
    /// Numbers compare by value, so "10" sorts after "9". If either side does not parse, both sides
    /// fall back to a culture string compare.
    /// </summary>
    public sealed class NumericAwareComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            double a, b = 0;
            if (!TryParseNumber(x, out a) || !TryParseNumber(y, out b))
                return String.Compare(x, y);
            // The sign of the difference gives -1, 0 or 1. For example, 0.25 against 0.5 gives -1.
            return Math.Sign(a - b);
        }

        public bool TryParseNumber(string value, out double result)
        {
            var success = false;
            result = 0.0;
            // A value containing the culture's percent symbol is read as a fraction. For example,
            // "25%" becomes 0.25 and sorts alongside plain "0.25".
            if (value != null && value.Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.PercentSymbol))
            {
                if (double.TryParse(value.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.PercentSymbol,string.Empty), out result))
                {
                    result = result / 100;
                    success = true;

                }
            }
            else
                success = double.TryParse(value, out result);
            return success;
        }
    }

    private Func<ContentsT, string> GetColumnValueGetter(DataGridViewColumn TargetColumn)
    {
        // The column's DataPropertyName must name a string property of ContentsT. Otherwise the
        // cast or the property lookup fails while sorting.
        var property = typeof(ContentsT).GetProperty(TargetColumn.DataPropertyName);
        return (row => (string)property.GetValue(row, null));
    }

    /// <summary>
    /// Context menu for the table
    /// </summary>
    /// <param name="location">Where should the context menu be shown</param>
    public void ShowContextMenu(System.Drawing.Point location)
    {
        m_tableContextMenu.Show(gridView, location);
    }



    /// <summary>
    /// Provides the column descriptions used to build the DataGridView columns.
    /// </summary>
    /// <returns>Generated column contents.</returns>
    protected abstract IEnumerable<TableContentIdentification> GetColumnIdentification();

    /// <summary>
    /// Construct the data rows based on the current filter parameters.
    /// </summary>
    /// <returns>Generated row contents.</returns>
    protected abstract BindingList<ContentsT> CreateBindingList();

    protected void SetSharedRows(SharedRowData of)
    {
        m_shared = of;
    }

    protected SharedRowData GetSharedRows()
    {
        return m_shared;
    }

    public SnapshotVan GetSnapshotVan()
    {
        if (GetSharedRows() == null) return null;
        return GetSharedRows().SnapshotVan;
    }

    #region Layout refresh
    /// <summary>
    /// Rebuilds the columns within the grid based on the table type.
    /// </summary>
    public void Layout()
    {
        // The settings' coordinate space is copied to the shared rows only when a van is present
        // and the space is defined. Otherwise the previous space is kept.
        if (GetTableSettings() != null && GetSharedRows().SnapshotVan != null && GetTableSettings().CoordinateSpace != CoordinateSpace.Undefined)
        {
            GetSharedRows().CoordinateSpace = GetTableSettings().CoordinateSpace;
        }

        // Columns are replaced before the new source is bound, so that binding finds columns
        // matching the new rows.
        BindingList<ContentsT> tableContents = CreateBindingList();
        gridView.Columns.Clear();
        gridView.Columns.AddRange(CreateColumns(tableContents));
        gridView.DataSource = tableContents;

        if (TableChanged != null)
        {
            TableChanged();
        }
    }
    #endregion

    #region Region initializers
    protected ProcessRegion CreateProcessRegion(SnapshotVan currentVan)
    {
        WholeImageRegion outputRegion = null;
        if (currentVan != null)
        {
            // Builds a mask with every pixel set to 255 at the image size, so the region covers
            // the whole image. With no van, null is returned.
            var size = currentVan.GetCubeInfo().ImageSize;
            byte[,] impRegion = null;
            Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref impRegion, size);
            Cyvirel.ImageMath.General.SetAll(ref impRegion, (byte)255);
            outputRegion = new WholeImageRegion(impRegion);
        }
        return outputRegion;
    }
    #endregion

    #region private helpers

    private DataGridViewColumn[] CreateColumns(BindingList<ContentsT> rows)
    {
        List<DataGridViewColumn> columns = new List<DataGridViewColumn>();

        // When there are no rows, no columns are created and the grid stays empty.
        if (rows.Count > 0)
        {
            IEnumerable<TableContentIdentification> columnInfo = GetColumnIdentification();
            foreach (TableContentIdentification column in columnInfo)
            {
                DataGridViewTextBoxColumn dgvtbc = new DataGridViewTextBoxColumn();
                dgvtbc.DataPropertyName = column.GetIndexLabel();
                dgvtbc.HeaderText = column.GetColumnTitle();
                dgvtbc.Tag = column;
                dgvtbc.FillWeight = 10.0F;

                columns.Add(dgvtbc);
            }
        }
        return columns.ToArray();
    }
    #endregion

    #region DataGridView related code
    public virtual string[,] BuildHeaderNames()
    {
        // A two-row header block: a size label and the application title with its version. The
        // size label uses the grid's height plus one and the column count. This needs at least two
        // columns.
        string[,] grid = new string[2, DataGrid.Columns.Count];
        {
            grid[0, 0] = "";
            grid[0, 1] = String.Format(Resources.Misc.SIZE_FORMAT_STRING, FenteRia.ArrayUtil.Size(grid).Height + 1, FenteRia.ArrayUtil.Size(grid).Width);
            String name = FenteRia.AssemblyUtil.ApplicationTitle();
            grid[1, 0] = name + " " + Resources.Misc.VERSION;
            grid[1, 1] = FenteRia.AssemblyUtil.ApplicationVersion();
        }
        return (grid);
    }
    #endregion
    #region handle view refresh
    public virtual bool NeedsRegeneration()
    {
        return false;
    }

    protected void OnVanChanged(object sender, FieldVanChangeType type)
    {
        if (type.PreviewRegionChanged())
        {
            HandlePreviewRegionChange();
        }
        else
        {
            // Disposal nulls the grid, so a later van change would otherwise dereference null.
            if (gridView == null)
            {
                gridView = new DataGridView();
            }
            Van = (SnapshotVan)sender;
        }
    }
    protected virtual void HandlePreviewRegionChange()
    {
    }
    #endregion
}
