/*
 * Drives the nominal focus step: move the stage to the grid-slide crosshair region at Z 0, view or
 * measure brightfield images on the 4x(0.13) objective, mark the current Z as nominal, check the
 * resulting offset and save the stage configuration. The offset check reads the stage's distance
 * from the ideal nominal, so it is meant to follow SetFocus.
 */
using FenteRia;
using Lego.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using Scanner.Hardware;

namespace AlignmentApp.Core
{
  public class NominalFocusModel : BaseAlignmentAppModel
  {
    /// <summary>
    /// Read once, when the model is built.
    /// </summary>
    private readonly float iBFExpTime = Lego.Data.ConfigHelper.BrightfieldExposure4x;

    public NominalFocusModel(Lego.Acquisition.ILegoServiceScanner scanner) : base(scanner)
    { }

    public ILiveViewTaker<ushort[,]> BFLiveViewTaker
    {
      // Each get asks the scanner for a taker, using the 4x exposure and the yellow channel.
      get { return Scanner.BFMonoInPlaceTaker("4x(0.13)", iBFExpTime, ColorWheelColor.Yellow); }
    }

    /// <summary>
    /// Each read builds a new tabulator on the 4x(0.13) objective (binning 1) and the yellow
    /// channel.
    /// </summary>
    internal Lego.Acquisition.SharpnessTabulatorBF SharpnessTabulator
    {
      get
      {
        return new Lego.Acquisition.SharpnessTabulatorBF(
           Scanner, 
           new AcqResolution(
             Scanner.ScopeInfo.GetObjectiveByName("4x(0.13)")),
           ColorWheelColor.Yellow.ToString()); 
          
      }
    }

    public void MoveToAlignmentRegion()
    {
      SizeD size = Lego.Data.GridSlideInfo.CrossHairSmallLocation;
      // Uses the base overload with the setup carrier grid slide, the small crosshair location and
      // a 3000 by 2000 region.
      MoveToAlignmentRegion(
        Lego.Data.ConfigHelper.SetupCarrierGridSlide,
        size.ToPointD,
        new SizeD(3000, 2000));
      Scanner.MoveToZ(0);
    }

    public void SetFocus()
    {
      // Logs null when the scanner is not a VectorizedSlideScanner.
      Log.TraceInformation("NominalFocus Z = {0}", (Scanner as VectorizedSlideScanner)?.NominalFocusMMFromIndex);
      Scanner.MakeCurrentZPositionNominal();
    }

    public bool ValidateRange(out string errorMessage)
    {
      errorMessage = string.Empty;

      // Converts millimetres to micrometres and truncates toward zero. For example, 0.4567 mm
      // becomes 456.
      var zOffscanner = (int)(((Scanner.StageInfo as Lego.Hardware.IZStageNominalInfo).ZOffsetMmFromIdealNominal) * 1000);
      var nominalFocusRange = new Range<int>(-400, Lego.Data.ConfigHelper.NominalFocusMaxBoundUm);

      bool valid = nominalFocusRange.Contains(zOffscanner);

      if (!valid)
      {

        errorMessage = string.Format("Offset {0}um is outside range {1}um -> {2}um", zOffscanner, nominalFocusRange.Min, nominalFocusRange.Max);
      }

      return valid;
    }

    public void SaveConfiguration()
    {
      Scanner.SaveStageConfiguration(global::Scanner.Data.ConfigHelperBase.HardwareFolder);
    }
  }
}
