using System.Collections.Generic;
using Mango.Data;
using Mango.Views;
using System.ComponentModel;
using System.Linq;

/// <summary>
/// A table model to use for quantitation.
/// </summary>
internal sealed class QuantTableModel : ColocTableViewBase<QuantTableContents>
{
    public QuantTableModel(ColocTableViewSettings settings, SnapshotVan van) : base(settings, van) { }

    /// <summary>
    /// What is the number of rows that summarize the table?
    /// </summary>
    public override int NumSummaryRows => 0;

    /// <summary>
    /// Return the column names of the table.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<string> ColumnNames()
    {
        return GetColumnIdentification().Select(a => a.GetSerializationName());
    }

    /// <summary>
    /// Does this need its contents re-generated, i.e. is <value>true</value> most of the time.
    /// </summary>
    /// <returns><value>True</value> if needs regeneration.</returns>
    public override bool NeedsRegeneration()
    {
        // Always false, so the base class is never asked to regenerate this table on its own
        // account.
        return false;
    }

    /// <summary>
    /// Return the column identifications of the table.
    /// </summary>
    /// <returns></returns>
    protected override IEnumerable<TableContentIdentification> GetColumnIdentification()
    {
        return QuantTableContents.GetColumns(GetSharedRows());
    }

    /// <summary>
    /// Generates a table of results which describes different summarized quantities.
    /// </summary>
    /// <returns></returns>
    protected override BindingList<QuantTableContents> CreateBindingList()
    {
        var results = new BindingList<QuantTableContents>();

        // Leave table blank if not showing coloc.
        if (!ShowColocTable())
            return results;

        // Leave table blank if there is no data yet.
        if (!HasData())
            return results;

        // The colocalization row is always added first, even when it carries an empty mask, so
        // process-region rows always start at index 1.
        results.Add(new QuantTableContents(GetColocRegion(), GetSharedRows()));

        // If there are no process regions, add the whole image as a process region.
        if (GetSnapshotVan().ProcessRegions.Count == 0)
            results.Add(new QuantTableContents(CreateProcessRegion(GetSnapshotVan()), GetSharedRows()));

        // Foreach process region.
        foreach (var processRegion in GetSnapshotVan().ProcessRegionsAsROI)
            results.Add(new QuantTableContents(processRegion, GetSharedRows()));

        return results;
    }

    private ProcessRegion GetColocRegion()
    {
        // If there is coloc info.
        if (HasData() && GetSharedRows().ColocalizationData != null)
        {
            // The region wraps the mask from the shared rows as it stands; nothing here copies it.
            return new ColocRegion(GetSharedRows().ColocalizationData.ColocMask);
        }

        // No coloc has been performed yet, so put an empty region in the first row.
        return new ColocRegion(new byte[0, 0]);
    }

    private bool HasData()
    {
        // Data needs shared rows, a snapshot and table settings; a missing one leaves the table
        // blank.
        if (GetSharedRows() != null && GetSharedRows().SnapshotVan != null)
        {
            return GetTableSettings() != null;
        }

        return false;
    }

    private bool ShowColocTable()
    {
        // Without table settings the coloc table is treated as hidden.
        if (GetTableSettings() != null)
        {
            return GetSettings().ShowColocQuantTable;
        }

        return false;
    }
}
