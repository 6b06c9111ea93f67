/*
 * Shows colocalization amounts as percentages of the denominator pixel count, two decimal places.
 * The base class supplies the pixel counts. A row whose denominator is zero gets blank cells, so
 * there is no division by zero.
 */
namespace Mango.Views
{
  //=================================================================================
  internal class PercentColocContents : ColocTableContents
  {
      public PercentColocContents(SharedRowData sharedData) : base(sharedData) { }

    public override string StatType
    {
      get { return "% Coloc"; }
    }

    public override string Coloc
    {
      get
      {
        var retVal = string.Empty;

        // With 25 coloc pixels and a denominator of 200, this gives 0.125, which the P2 format
        // shows as 12.50 in the current culture's percent style.
        if (DenominatorPixelCount > 0)
        {
          retVal = FormatPercent((double)ColocPixelCount / DenominatorPixelCount);
        }

        return retVal;
      }
    }

    public override string Denominator
    {
      get { return string.Empty; }
    }

    public override string GetComponentAmount(int index)
    {
      // Component cells stay blank when there is no snapshot or the denominator is zero.
      if (SharedData.SnapshotVan != null)
      {
        if (DenominatorPixelCount > 0)
        {
          return FormatPercent((double)GetComponentPixelCountWithinDenominator(index) / DenominatorPixelCount);
        }
      }

      return string.Empty;
    }

    //-------------------------------------------------------------------
    private string FormatPercent(double number)
    {
      return number.ToString("P2");
    }
  }
}
