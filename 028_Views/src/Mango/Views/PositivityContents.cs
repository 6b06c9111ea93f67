/*
 * Defines the table row and column layout for a two-bin positivity score in a single compartment.
 * Rows read one score value and one threshold through the base class. They count as valid only
 * when the view settings use a two-bin histogram. GetColumns gives the full column order for this
 * table type by joining these score and threshold columns with the shared columns from the base
 * classes.
 */
namespace Mango.Views
{
  using System.Collections.Generic;

  //=================================================================================
  internal class PositivityContents : SingleCompartmentScoreContents
  {
      public PositivityContents(SharedRowData data, ScoreViewSettings settings) : base(data, settings) { }

    public static string PositivityName = "FIH Positivity";
    public static string ThresholdName = "Threshold";

    //-------------------------------------------------------------------
    protected override bool SettingsValid
    {
      // Any histogram type other than TwoBin, or missing settings, makes the row invalid.
      get { return (Settings != null && Settings.ScoreType == ScoreViewSettings.Histograms.TwoBin); }
    }

    //-------------------------------------------------------------------
    public string Positivity
    {
      // Reads the score at index 1 and the threshold at index 0. A two-bin layout has one
      // threshold and two score bins.
      get { return GetScoreStringAt(1); }
    }

    //-------------------------------------------------------------------
    public string Threshold
    {
      get { return GetThresholdString(0); }
    }

    //-------------------------------------------------------------------
    public static IEnumerable<TableContentIdentification> GetColumns(SharedRowData sharedData)
    {
      // Column order matters: scoring info, the positivity score, general info, the threshold,
      // then slide, annotation ID and TMA columns.
      List<TableContentIdentification> idents = new List<TableContentIdentification>();

      idents.AddRange(SingleCompartmentScoreContents.BuildScoringInformationColumnInfo(sharedData));

      idents.AddRange(BuildScoreColumns());

      idents.AddRange(SingleCompartmentScoreContents.BuildGeneralColumnInfo(sharedData));

      idents.AddRange(BuildThresholdColumns());

      idents.AddRange(BaseTableContents.BuildSlideInfoColumns());
      idents.AddRange(BaseTableContents.BuildAnnotationIDColumn(sharedData));
      idents.AddRange(BaseTableContents.BuildTMAColumns());

      return idents;
    }

    //-------------------------------------------------------------------
    static private IEnumerable<TableContentIdentification> BuildScoreColumns()
    {
      TableContentIdentification ident;
      List<TableContentIdentification> idents = new List<TableContentIdentification>();

      // The same name is used as the column id, the display name and the index label.
      ident = new TableContentIdentification(PositivityName, PositivityName);
      ident.SetIndexLabel(PositivityName);

      idents.Add(ident);

      return idents;
    }

    //-------------------------------------------------------------------
    static private IEnumerable<TableContentIdentification> BuildThresholdColumns()
    {
      TableContentIdentification ident;
      List<TableContentIdentification> idents = new List<TableContentIdentification>();

      ident = new TableContentIdentification(ThresholdName, ThresholdName);
      ident.SetIndexLabel("Threshold");

      idents.Add(ident);

      return idents;
    }
  }
}
