/*
 * Builds the rows of a class table: one summary row for each selected class, followed by one row
 * for each class region whose class is selected, or a single placeholder row when nothing is
 * selected. CreateBindingList records how many summary rows it added. NumSummaryRows reports that
 * count, and NeedsRegeneration compares it with the current selection size. The constructor also
 * installs an area-normalization handler on the shared rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mango.Views;
using Mango.Data;

internal sealed class CategoryTable : TableBase<CategoryTableContents>
{
    private int summaryRowCount;

    public CategoryTable(ClassTableViewSettings settings, SnapshotVan van) : base(van)
    {
        Settings = settings;
        // The handler recomputes its result on every call. Every available class gets the same
        // factor 1/totalArea, so a total area of 200 gives 0.005 for each class, and a zero area
        // gives 0 instead of infinity.
        GetSharedRows().AreaNormalizationTableHandler = delegate ()
        {
            var coordinates = GetSharedRows().CoordinateCalculator;
            var dictionary = new Dictionary<string, float>();
            var totalArea = (float)coordinates.Area(ClassObjectHelper.GetTotalArea(GetSnapshotVan()));
            foreach (var availableClass in GetSharedRows().AvailableClasses)
                dictionary[availableClass] = totalArea == 0.0 ? 0.0f : 1f / totalArea;
            return dictionary;
        };
    }

    public override int NumSummaryRows => this.summaryRowCount;

    private ClassTableViewSettings GetClassSettings()
    {
        return GetTableSettings() as ClassTableViewSettings;
    }

    public override bool NeedsRegeneration()
    {
        var count = GetClassSettings().SelectedClasses.Count();
        // Only the count is compared, so a selection change that keeps the same number of classes
        // returns false.
        return count != summaryRowCount;
    }

    protected override IEnumerable<TableContentIdentification> GetColumnIdentification()
    {
        return CategoryTableContents.GetColumns(GetSharedRows());
    }

    protected override BindingList<CategoryTableContents> CreateBindingList()
    {
        var bindingList = new BindingList<CategoryTableContents>();
        if (HasSelection())
        {
            // Summary rows are added before region rows, so the first summaryRowCount entries of
            // the list are always the summaries.
            this.summaryRowCount = GetClassSettings().SelectedClasses.Count();
            foreach (var className in GetClassSettings().SelectedClasses)
                bindingList.Add(new SummaryCategoryTableContents(className, GetSharedRows()));
            foreach (var region in GetSharedRows().ClassObjects.Where<ClassObjectRegion>(IsSelectedClass))
                bindingList.Add(new SingleCategoryTableContents(region, GetSharedRows()));
        }
        else
        {
            this.summaryRowCount = 0;
            // With no selection, the list holds one row built from a null region, and no summary
            // rows are reported.
            bindingList.Add(new SingleCategoryTableContents((ClassObjectRegion)null, GetSharedRows()));
        }
        return bindingList;
    }

    private bool HasSelection()
    {
        // The null checks come first so that the selection is only read when the van and the
        // settings exist.
        return GetSnapshotVan() != null && this.GetTableSettings() != null && GetClassSettings().SelectedClasses.Count<string>() > 0;
    }

    private bool IsSelectedClass(ClassObjectRegion region)
    {
        return Enumerable.Contains<string>(GetClassSettings().SelectedClasses, region.ClassName);
    }
}
