/*
 * Builds the colocalization table rows from settings. With snapshot data it adds a percent row, a
 * pixel row, both or neither, as the settings flags choose. Without snapshot data it adds only a
 * percent row. The table has no summary rows and never asks for regeneration.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Mango.Views;


///<summary>The contents of the Colocalization Table.</summary>
internal sealed class ColocTable: ColocTableViewBase<ColocTableContents> {
    public ColocTable(ColocTableViewSettings settings, Mango.Data.SnapshotVan van) : base(settings, van) { }

  public override int NumSummaryRows {
    get {
      return 0;
    }
  }

  public override bool NeedsRegeneration() {
    return false;
  }

  protected override IEnumerable<TableContentIdentification> GetColumnIdentification() {
    return ColocTableContents.GetColumns(GetSharedRows());
  }

  protected override BindingList<ColocTableContents> CreateBindingList() {
    var contents = new BindingList<ColocTableContents>();
    // A hidden table, or one with no table settings, gives an empty list.
    if (IsTableShown()) {
      if (HasSnapshot()) {
        if (GetSettings().ShowColocPercent) {
          contents.Add(new PercentColocContents(GetSharedRows()));
        }
        if (GetSettings().ShowColocPixels) {
          contents.Add(new PixelColocContents(GetSharedRows()));
        }
      }
      else {
        // Without a snapshot the percent row is added even when ShowColocPercent is off.
        contents.Add(new PercentColocContents(GetSharedRows()));
      }
    }
    return contents;
  }

  /// <summary>
  /// True only when both the snapshot van and the table settings are present.
  /// </summary>
  private bool HasSnapshot() {
    if (GetSnapshotVan() == null) {
      return false;
    }
    return GetTableSettings() != null;
  }

  private bool IsTableShown() {
    if (GetTableSettings() == null) {
      return false;
    }
    return GetSettings().ShowColocTable;
  }
}
