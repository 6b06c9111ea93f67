using Mango.Data;
using Mango.Views;

/// <summary>
/// Table base for score views; has no summary rows.
/// </summary>
internal abstract class ScoreTableBase<ContentsT> : TableBase<ContentsT>
    where ContentsT : BaseTableContents
{
    #region Constructors
    /// <summary>
    /// Settings is assigned after the base constructor, so the first layout in the base runs
    /// without settings and is then redone.
    /// </summary>
    protected ScoreTableBase(ScoreViewSettings settings, SnapshotVan van) : base(van)
    {
        Settings = settings;
    }
    #endregion

    #region Properties
    /// <summary>
    /// With no summary rows, a column sort reorders every row as a single block.
    /// </summary>
    public override int NumSummaryRows => 0;
    #endregion

    /// <summary>The applied settings as score settings, or null.</summary>
    public ScoreViewSettings GetScoreSettings()
    {
        return GetTableSettings() as ScoreViewSettings;
    }
}
