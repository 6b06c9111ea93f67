/*
 * Builds the positivity table with one contents row from the shared rows and score settings. The
 * list stays empty when table settings are missing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Mango.Views;


///<summary>The contents of the Positivity Table.</summary>
internal sealed class PositivityTable: ScoreTableBase<PositivityContents> {
    public PositivityTable(ScoreViewSettings settings, Mango.Data.SnapshotVan van) : base(settings, van) { }

  protected override IEnumerable<TableContentIdentification> GetColumnIdentification() {
    return PositivityContents.GetColumns(GetSharedRows());
  }

  protected override BindingList<PositivityContents> CreateBindingList() {
    var contents = new BindingList<PositivityContents>();
    if (GetTableSettings() != null) {
      contents.Add(new PositivityContents(GetSharedRows(), GetScoreSettings()));
    }
    return contents;
  }
}
