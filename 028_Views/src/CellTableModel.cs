/*
 * Builds the rows of a cell table. When there are classes to report, it adds one summary row per
 * reported class per phenotype, then one row per cell whose class is selected; otherwise it adds a
 * single row built from a null cell. SelectedClassCount counts the summary rows produced, and
 * NeedsRegeneration reports a change when that count differs from what the current settings would
 * produce. The constructor routes the shared rows' area normalization to ComputeClassCoverage.
 */
using FenteRia;
using Mango.Data;
using Mango.Views;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

/// <summary>
/// Table model listing per-cell rows, preceded by summary rows per class and phenotype.
/// </summary>
internal sealed class CellTableModel : ClassifiedTableBase<CellTableContents>
{
    public CellTableModel(CellTableViewSettings settings, SnapshotVan van) : base(van)
    {
        Settings = settings;
        GetSharedRows().AreaNormalizationTableHandler = new AreaNormalizationTableHandler(ComputeClassCoverage);
    }

    private CellTableViewSettings GetCellSettings()
    {
        return GetTableSettings() as CellTableViewSettings;
    }

    /// <summary>
    /// Must match the rows CreateBindingList adds, which is one per class per phenotype in every
    /// group, counting every phenotype in a group.
    /// </summary>
    private int GetExpectedSummaryCount()
    {
        if (!HasClassesToReport())
        {
            return 0;
        }
        // For example, phenotype groups of 2 and 1 phenotypes plus the None group give 4
        // phenotypes. With 2 selected classes plus Mixed, that makes 4 × 3 = 12.
        return GetPhenotypeGroups().Sum(group => group.Length) * GetReportedClasses().Count;
    }

    private List<string> GetReportedClasses()
    {
        List<string> classes = GetSelectedClasses().ToList();
        // Mixed is appended unless the list is empty or starts with the unknown class, so {A, B}
        // reports A, B and Mixed.
        if (classes.Count() > 0 && classes[0] != RegionMetrics.UnknownClassName())
        {
            classes.Add(RegionMetrics.MixedClassName());
        }
        return classes;
    }

    private string[] GetNonePhenotype()
    {
        return new string[] { RegionMetrics.NoneLabel() };
    }

    private IReadOnlyList<string[]> GetPhenotypeGroups()
    {
        List<string[]> groups = GetCellSettings().AllPhenotypes.ToList();
        // The None group is always added last, so every reported class gets a None summary row.
        groups.Add(GetNonePhenotype());
        return groups;
    }

    protected override IEnumerable<TableContentIdentification> GetColumnIdentification()
    {
        return CellTableContents.GetColumns(GetSharedRows());
    }

    public override bool NeedsRegeneration()
    {
        // When selected-class reporting is off, no regeneration is requested whatever the counts
        // are.
        if (!GetCellSettings().UseSelectedClasses)
        {
            return false;
        }
        return GetExpectedSummaryCount() != SelectedClassCount;
    }

    protected void ClearDataSource()
    {
        gridView.DataSource = null;
    }

    protected override BindingList<CellTableContents> CreateBindingList()
    {
        var list = new BindingList<CellTableContents>();
        if (HasClassesToReport())
        {
            SelectedClassCount = 0;
            foreach (string className in GetReportedClasses())
            {
                int phenotypeIndex = 0;
                foreach (string[] group in GetPhenotypeGroups())
                {
                    int index;
                    // Groups other than None get consecutive indices 0, 1, and so on, while the
                    // None group gets the unset index. Every phenotype in a group shares that
                    // group's index.
                    if (!group.SequenceEqualSafe(GetNonePhenotype()))
                    {
                        index = phenotypeIndex++;
                    }
                    else
                    {
                        index = RegionMetrics.UnsetIndex();
                    }
                    foreach (string phenotype in group)
                    {
                        list.Add(new SummaryCellTableContents(className, index, phenotype, GetSharedRows()));
                        // This count is what NeedsRegeneration compares against
                        // GetExpectedSummaryCount.
                        SelectedClassCount++;
                    }
                }
            }
            // Cell rows come after all summary rows.
            foreach (RegionWrapper[] cell in GetSharedRows().Cells.Where(IsInSelectedClass))
            {
                list.Add(new SingleCellTableContents(cell, GetSharedRows()));
            }
        }
        else
        {
            SelectedClassCount = 0;
            list.Add(new SingleCellTableContents(null, GetSharedRows()));
        }
        return list;
    }

    private bool IsInSelectedClass(RegionWrapper[] cell)
    {
        // Only the first region of a cell decides the cell's class.
        return GetSelectedClasses().Contains(RegionMetrics.GetClassName(cell[0].Region, GetSharedRows()));
    }
}
