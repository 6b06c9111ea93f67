/*
 * Base for table views built from ColocTableViewSettings and a data snapshot; the snapshot goes to
 * TableBase and row headers size to the first header.
 */
using System.Windows.Forms;

using Mango.Views;

/// <summary>
/// Superclass for colocated table views.
/// </summary>
/// <typeparam name="TContents">type of TableContents</typeparam>
abstract class ColocTableViewBase<TContents> : TableBase<TContents> where TContents : BaseTableContents
{
    protected ColocTableViewBase(ColocTableViewSettings settings, Mango.Data.SnapshotVan snapshot) : base(snapshot)
    {
        Settings = settings;
        gridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToFirstHeader;
    }
    public ColocTableViewSettings GetSettings()
    {
        // The as cast returns null instead of throwing when the table settings are not
        // ColocTableViewSettings.
        return GetTableSettings() as ColocTableViewSettings;
    }
}
