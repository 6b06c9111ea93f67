using Mango.Data;


///<summary>A region row that shows the name of the region when it has one.</summary>
internal sealed class NamedRegionRow: RegionInfoRow {
    public NamedRegionRow(RegionWrapper region, Mango.Views.SharedRowData rowData) : base(region, rowData) { }

  public override string GetRegionIdName() {
    // Named regions show their name in place of the default ID.
    if (GetRegion() is INamedRegionId) {
      return ((INamedRegionId)GetRegion()).IdName;
    }
    return base.GetRegionIdName();
  }
}
