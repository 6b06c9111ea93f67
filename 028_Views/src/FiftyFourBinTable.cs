/*
 * Builds the four-bin and fifty-bin score tables in the same way. Columns come from each contents
 * type's column list over the shared rows. The binding list holds a single contents row built from
 * the shared rows and the score settings, or stays empty when table settings are missing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Mango.Views;


///<summary>The contents of the Four Bin Table.</summary>
internal sealed class FourBinTable: ScoreTableBase<FourBinContents> {
    public FourBinTable(ScoreViewSettings settings, Mango.Data.SnapshotVan van) : base(settings, van) { }

  protected override IEnumerable<TableContentIdentification> GetColumnIdentification() {
    return FourBinContents.GetColumns(GetSharedRows());
  }

  protected override BindingList<FourBinContents> CreateBindingList() {
    var contents = new BindingList<FourBinContents>();
    // Missing table settings leave the list empty, so the table shows no rows.
    if (GetTableSettings() != null) {
      contents.Add(new FourBinContents(GetSharedRows(), GetScoreSettings()));
    }
    return contents;
  }
}

///<summary>The contents of the Fifty Bin Table.</summary>
internal sealed class FiftyBinTable: ScoreTableBase<FiftyBinContents> {
    public FiftyBinTable(ScoreViewSettings settings, Mango.Data.SnapshotVan van) : base(settings, van) { }

  protected override IEnumerable<TableContentIdentification> GetColumnIdentification() {
    return FiftyBinContents.GetColumns(GetSharedRows());
  }

  protected override BindingList<FiftyBinContents> CreateBindingList() {
    var contents = new BindingList<FiftyBinContents>();
    // As in FourBinTable, at most one row is ever added.
    if (GetTableSettings() != null) {
      contents.Add(new FiftyBinContents(GetSharedRows(), GetScoreSettings()));
    }
    return contents;
  }
}
