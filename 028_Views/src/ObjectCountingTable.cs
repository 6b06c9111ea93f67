/*
 * Builds the object-counting table. When classes are selected, it adds one summary row per
 * selected class, followed by one row per object whose class is selected. Otherwise it adds a
 * single placeholder row with no region. The constructor installs ComputeClassCoverage as the
 * shared rows' area-normalization handler.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mango.Data;
using Mango.Views;


///<summary>Contains the content for the Object Counting table.</summary>
internal sealed class ObjectCountingTable: ClassifiedTableBase<ObjectTableContents> {
  public ObjectCountingTable(ObjectCountingTableViewSettings settings, SnapshotVan data) : base(data) {
    Settings = settings;
    GetSharedRows().AreaNormalizationTableHandler = new AreaNormalizationTableHandler(ComputeClassCoverage);
  }

  protected override IEnumerable<TableContentIdentification> GetColumnIdentification() {
    return ObjectTableContents.GetColumns(GetSharedRows());
  }

  protected override BindingList<ObjectTableContents> CreateBindingList() {
    var contents = new BindingList<ObjectTableContents>();
    if (HasClassesToReport()) {
      // SelectedClassCount is refreshed on every rebuild and reset to 0 on the other branch.
      SelectedClassCount = GetSelectedClasses().Count();
      foreach (string filterClass in GetSelectedClasses()) {
        contents.Add(new SummaryObjectTableContents(filterClass, GetSharedRows()));
      }

      foreach (RegionWrapper rgn in GetSharedRows().Objects.Where(FilterInObjectClass)) {
        contents.Add(new SingleObjectTableContents(rgn, GetSharedRows()));
      }
    }
    else {
      SelectedClassCount = 0;
      // A placeholder row with a null region keeps the table from being empty.
      contents.Add(new SingleObjectTableContents(null, GetSharedRows()));
    }
    return contents;
  }

  private bool FilterInObjectClass(RegionWrapper w) {
    // GetClassName gives UnknownClassName when there is no classify result or the object is
    // unclassified, so such objects are kept only if that name is selected.
    return GetSelectedClasses().Contains(RegionMetrics.GetClassName(w.Region, GetSharedRows()));
  }
}
