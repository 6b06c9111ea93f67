/*
 * Produces region statistic labels for one class by filtering the row data's class objects and
 * regions down to that class name. Both filtered sequences are deferred LINQ queries, kept in
 * fields and rebuilt whenever they turn out empty. Tissue area and density use the class objects
 * when classes are available, and otherwise fall back to the area normalization and a plain region
 * count.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Cyvirel.ImageMath;
using System.Linq;

using Mango.Data;
using Mango.Views;

/// <summary>
/// Region statistic labels restricted to the objects of the current class.
/// </summary>
internal sealed class ClassObjectRegionFilter : RegionStatsLabelBase
{
    public ClassObjectRegionFilter(string className, SharedRowData rowData) : base(className, rowData) { }

    private IEnumerable<ClassObjectRegion> m_referenceObjects;
    private IEnumerable<RegionWrapper> m_matchedObjects;

    private IEnumerable<ClassObjectRegion> GetClassObjectInView()
    {
        // An empty result is never kept, so the query is rebuilt on every call until it yields
        // something. Count enumerates the deferred query each time.
        if (m_referenceObjects == null || Enumerable.Count(m_referenceObjects) == 0)
        {
            m_referenceObjects = from co in GetRowData().ClassObjects
                                 where co.ClassName == GetClassName()
                                 select co;
        }
        return m_referenceObjects;
    }

    
    protected override IEnumerable<RegionWrapper> Regions
    {
        get
        {
            if (m_matchedObjects == null || m_matchedObjects.Count() == 0)
            {
                m_matchedObjects = FilterRegionWrappersToClass(GetRowData().Objects, GetClassName());
            }
            return m_matchedObjects;
        }
    }
    private IEnumerable<RegionWrapper> FilterRegionWrappersToClass(IEnumerable<RegionWrapper> afrs, string class_name)
    {
        // Where is deferred, so the class of each region is looked up again every time Regions is
        // enumerated.
        return (afrs.Where(a => RegionMetrics.GetClassName(a.Region, this.GetRowData()) == class_name));
    }

    #region External entrypoints
    public override string GetTissueArea()
    {
        if (HasAvailableClasses())
        {
            return FormatNonNegative(SumClassObjects(GetClassObjectInView()));
        }
        return FormatNonNegative(GetAreaNormalization());
    }
    

    public override string GetDensity()
    {
        if (HasAvailableClasses())
        {
            return FormatDensity(GetClassObjectInView(), Regions.Count());
        }
        return FormatDensity(Regions.Count());
    }

    public override string FormatStatistic(STAT stat,int columnIndex)
    {
        string result = base.FormatStatistic(stat,columnIndex);
        // An empty base result stays blank for Min, while every other statistic shows zero through
        // FormatNaNable.
        if (result == String.Empty)
        {
            if (stat != STAT.Min)
            {
                result = FormatNaNable(0.0);
            }
        }
        return result;
    }
    #endregion
}
