/*
 * Shows colocalization statistics as raw pixel counts from the base class. Unlike the percent
 * variant, it gives the denominator its own cell and never leaves a cell blank.
 */
namespace Mango.Views
{
  //=================================================================================
  internal class PixelColocContents : ColocTableContents
  {
      public PixelColocContents(SharedRowData sharedData) : base(sharedData) { }

    public override string StatType
    {
      get { return "PxlContent"; }
    }

    public override string Coloc
    {
      get { return ColocPixelCount.ToString(); }
    }

    public override string Denominator
    {
      get { return DenominatorPixelCount.ToString(); }
    }

    public override string GetComponentAmount(int index)
    {
      // Only the pixels that fall within the denominator are counted, as in the percent variant.
      return GetComponentPixelCountWithinDenominator(index).ToString();
    }
  }
}
