/*
 * Supplies summary row values for one class by taking, from the shared row data's class objects,
 * the regions whose class name matches; tissue area and density stay blank.
 */
using Mango.Data;
using Mango.Views;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Summary row values for the regions of a single class.
/// </summary>
internal sealed class ClassRegionLabel : RegionStatsLabelBase
{
    public ClassRegionLabel(string className, SharedRowData rowData) : base(className, rowData) { }

    private IEnumerable<RegionWrapper> classRegions;

    protected override IEnumerable<RegionWrapper> Regions
    {
        get
        {
            // An empty result is not kept, so the filter runs again on each access until it yields
            // regions. The result stays null while the row data or its class objects are missing.
            if (classRegions == null || classRegions.Count() == 0)
            {
                if (GetRowData() != null && GetRowData().ClassObjects != null)
                {
                    classRegions = GetRowData().ClassObjects.Where(IsOfClass).Cast<RegionWrapper>();
                }
            }
            return classRegions;
        }
    }

    public override string GetTissueArea()
    {
        return string.Empty;
    }

    public override string GetDensity()
    {
        return string.Empty;
    }

    private bool IsOfClass(ClassObjectRegion region)
    {
        return region.ClassName == GetClassName();
    }
}
