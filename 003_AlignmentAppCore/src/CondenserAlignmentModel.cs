/*
 * Supplies the condenser alignment steps with brightfield live-view takers and sharpness
 * tabulators for two objectives: ISO4 for the field stop and ORV20 for centering and height. It
 * also moves the scanner into position for each step.
 */
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using Scanner.Hardware;

namespace AlignmentApp.Core
{
   public class CondenserAlignmentModel : BaseAlignmentAppModel
   {
      public CondenserAlignmentModel(ILegoServiceScanner scanner)
         : base(scanner)
      {
      }

      public ILiveViewTaker<ushort[,]> BFMonoTakerForFieldStop => 
         MakeBFLiveViewTaker(MagCode.ISO4, ConfigHelper.BrightfieldExposure4x, ColorWheelColor.Brightfield);

      public ILiveViewTaker<ushort[,]> BFMonoTakerForCenteringAndHeight => 
         MakeBFLiveViewTaker(MagCode.ORV20, ConfigHelper.BrightfieldExposure20x, ColorWheelColor.Brightfield);

      internal SharpnessTabulatorBF SharpnessTabulatorForFieldStop => MakeSharpnessTabulatorBF(MagCode.ISO4, ColorWheelColor.Brightfield);

      internal SharpnessTabulatorBF SharpnessTabulatorForCenteringAndHeight => MakeSharpnessTabulatorBF(MagCode.ORV20, ColorWheelColor.Brightfield);

      /// <summary>
      /// Returns false when Scanner is null, as well as when it is not connected.
      /// </summary>
      public bool CheckCanOpen() => Scanner?.IsConnected ?? false;

      public void SetupForFieldStopAdjustment()
      {
         // Field stop adjustment only sets Z to 0 and leaves XY where it is.
         Scanner.MoveToZ(0);
      }

      public void SetupForCenteringAndHeightAdjustment()
      {
         // Goes to the small crosshair location on the setup grid slide and limits XY travel to a
         // 3e3 by 2e3 box centered on it.
         SizeD size = GridSlideInfo.CrossHairSmallLocation;
         PointD loc = size.ToPointD;
         SizeD camRange = new SizeD(3e3, 2e3);
         MoveToAlignmentRegion(ConfigHelper.SetupCarrierGridSlide, loc, camRange);
      }
   }
}
