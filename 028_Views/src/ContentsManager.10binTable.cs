using System.Collections.Generic;
using System.ComponentModel;
using Mango.Clustering.Core;
using Mango.Views;

sealed class TenBinContentsTable :
    ScoreTableBase<TenBinContents>
{
    #region ScoreTableBase

    protected override IEnumerable<TableContentIdentification> _AllColumns()
    {
        return TenBinContents.GetColumns(GetSharedRows());
    }

    protected override BindingList<TenBinContents> CreateBindingList()
    {
        var selections = new BindingList<TenBinContents>();

        // Without table settings the table is empty; otherwise it holds exactly one summary row.
        if (GetTableSettings() != null)
        {
            selections.Add(new TenBinContents(GetSharedRows(),
                GetScoreSettings()));
        }
        return selections;
    }

    #endregion
}
