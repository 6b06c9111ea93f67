/*
 * Builds a score table with a single row of double positivity contents. When it builds that row it
 * records the two component names from the score settings, and it asks for regeneration as soon as
 * either name in the settings no longer matches.
 */
using System.Collections.Generic;
using Mango.Data;
using Mango.Views;
using System.ComponentModel;

sealed class DoublePositivityTable : ScoreTableBase<DoublePositivityContents>
{
    public DoublePositivityTable(ScoreViewSettings settings, SnapshotVan van) : base(settings, van) { }

    /// <summary>
    /// Names seen at the last CreateBindingList. Both start null, so setting names that are not
    /// null force a first regeneration.
    /// </summary>
    string componentName; string componentName2;
	string GetComponentName()
    {
        return componentName;
    }

    void SetComponentName(string name)
    {
        componentName = name;
    }

    string GetComponentName2()
    {
        return componentName2;
    }

    void SetComponentName2(string name)
    {
        componentName2 = name;
    }


    protected override IEnumerable<TableContentIdentification> GetColumnIdentification()
    {
        var settings = GetScoreSettings();
        IEnumerable<TableContentIdentification> columns = DoublePositivityContents.GetColumns(settings, GetSharedRows());
        return columns;
    }

    public override bool NeedsRegeneration()
    {
        if (GetComponentName() != GetScoreSettings().ComponentName)
            return true;

        if (GetComponentName2() != GetScoreSettings().ComponentName2)
            return true;

        return false;
    }

    protected override BindingList<DoublePositivityContents> CreateBindingList()
    {
        BindingList<DoublePositivityContents> rows = new BindingList<DoublePositivityContents>();

        // With no settings, the list stays empty and the recorded names are not updated, so
        // NeedsRegeneration keeps giving its previous answer.
        if (GetTableSettings() != null)
        {
            SetComponentName(GetScoreSettings().ComponentName);
            SetComponentName2(GetScoreSettings().ComponentName2);
            rows.Add(new DoublePositivityContents(GetSharedRows(), GetScoreSettings()));
        }

        return rows;
    }
}
