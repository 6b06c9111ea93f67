/*
 * Builds a table whose first row treats the whole image as a process region, followed by one row
 * per process region and then one per component region paired with its component. Without a
 * snapshot the table is empty, and none of its rows count as summary rows.
 */
using Mango.Data;
using Mango.Views;
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// Table model listing the whole image, its process regions and its component regions.
/// </summary>
internal sealed class QuantTableModel2 : TableBase<QuantTableContents>
{
    public QuantTableModel2(SnapshotVan van) : base(van) { }

    public override int NumSummaryRows
    {
        get { return 0; }
    }

    protected override IEnumerable<TableContentIdentification> GetColumnIdentification()
    {
        return QuantTableContents.GetColumns(GetSharedRows());
    }

    protected override BindingList<QuantTableContents> CreateBindingList()
    {
        var list = new BindingList<QuantTableContents>();
        if (GetSnapshotVan() != null)
        {
            list.Add(new QuantTableContents(CreateProcessRegion(GetSnapshotVan()), GetSharedRows()));
            foreach (ProcessRegion region in GetSnapshotVan().ProcessRegionsAsROI)
            {
                list.Add(new QuantTableContents(region, GetSharedRows()));
            }
            // Component regions can be absent, in which case the table ends after the process
            // regions.
            if (GetSnapshotVan().GetComponentRegions() != null)
            {
                foreach (ComponentRegion region in GetSnapshotVan().GetComponentRegions())
                {
                    // Each component region is wrapped together with its Component before the row
                    // is built.
                    list.Add(new QuantTableContents(new NamedComponentRegion(region.Component, region), GetSharedRows()));
                }
            }
        }
        return list;
    }
}
