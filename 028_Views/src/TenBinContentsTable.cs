/*
 * Supplies a score table of ten-bin contents. Columns come from TenBinContents.GetColumns over the
 * shared rows. The binding list holds one TenBinContents row built from the shared rows and score
 * settings, or no row when table settings are missing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Mango.Views;

sealed class TenBinContentsTable :
    ScoreTableBase<TenBinContents>
{
    public TenBinContentsTable(ScoreViewSettings settings, Mango.Data.SnapshotVan van) : base(settings, van) { }

    #region ScoreTableBase

    protected override IEnumerable<TableContentIdentification> GetColumnIdentification()
    {
        return TenBinContents.GetColumns(GetSharedRows());
    }

    protected override BindingList<TenBinContents> CreateBindingList()
    {
        var selections = new BindingList<TenBinContents>();

        if (GetTableSettings() != null)
        {
            selections.Add(new TenBinContents(GetSharedRows(),
                GetScoreSettings()));
        }
        return selections;
    }

    #endregion
}
