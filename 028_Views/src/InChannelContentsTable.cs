
/*
 * Builds the rows of a colocalization table of in-channel contents. It makes either one unnamed
 * row over the shared data or one row per active mask in the snapshot's colocalization contents,
 * as the table settings decide. Columns come from InChannelContents.GetColumns over the shared
 * rows, and GetLabels exposes their serialization names.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mango.Data;
using Mango.Views;

sealed class InChannelContentsTable :
    ColocTableViewBase<InChannelContents>
{
    public InChannelContentsTable(ColocTableViewSettings settings, SnapshotVan van) : base(settings, van) { }

    #region ColocTableViewBase

    public override int NumSummaryRows => 0;

    public IEnumerable<string> GetLabels()
    {
        return (from item in GetColumnIdentification()
                select item.GetSerializationName());
    }

    public override bool NeedsRegeneration()
    {
        return false;
    }

    protected override IEnumerable<TableContentIdentification> GetColumnIdentification()
    {
        return InChannelContents.GetColumns(GetSharedRows());
    }

    protected override BindingList<InChannelContents> CreateBindingList()
    {
        var allRows = new BindingList<InChannelContents>();

        // When there are no table settings or the in-channel table is switched off, the table
        // still gets exactly one row, with an empty mask name, built over the shared rows.
        if (!_MultipleROIsInCCS())
        {
            allRows.Add(new InChannelContents(string.Empty, GetSharedRows()));
            return allRows;
        }

        // With the table switched on, rows are added only if the shared rows, their snapshot van
        // and the table settings all exist; otherwise the returned list is empty.
        if (_ShowAllRows())
        {
            var coloc = GetSharedRows().SnapshotVan.GetColocContents();
            // A null colocalization result or no active masks also leaves the list empty; for
            // example, active masks "A" and "B" give two rows, one per mask name.
            if (coloc != null && coloc.ActiveMasks.Any())
            {
                foreach (string maskname in coloc.ActiveMasks)
                    allRows.Add(new InChannelContents(maskname, GetSharedRows()));
            }
        }

        return allRows;
    }

    /// Determines if all rows of the colocalization section should be displayed.
    private bool _ShowAllRows()
    {
        return GetSharedRows() != null &&
               GetSharedRows().SnapshotVan != null &&
               GetTableSettings() != null;
    }

    /// Returns true if the in-channel table should be shown.
    private bool _MultipleROIsInCCS()
    {
        return GetTableSettings() != null &&
               GetSettings().ShowInChannelTable;
    }

    #endregion
}
