/*
 * Lists fluorescence power settings and gives display names for four of them; the rest throw.
 */
namespace Dralaren.Acquisition
{
   public enum FLPowerSelection
   {
      Normal,
      Calibration,
      Minimum,
      Maximum,
      /// <summary>
      /// Min and Max alias Minimum and Maximum, so Default continues numbering from Maximum and
      /// equals 4.
      /// </summary>
      Min = Minimum,
      Max = Maximum,
      Default,
      High,
      LandingHigh,
      Low,
      On,
      UseAcquisitionData,
      eNoAPF
   }

   public static class FLPowerSelectionHelper
   {
      public static string PublicName(this FLPowerSelection ps)
      {
         switch (ps)
         {
            case FLPowerSelection.Normal:
               return @"Normal";
            case FLPowerSelection.Calibration:
               return @"Calibration";
            case FLPowerSelection.Minimum:
               return @"Minimum";
            case FLPowerSelection.Maximum:
               return @"Maximum";
            // Default through eNoAPF have no display name and throw here.
            default:
               throw FenteRia.EnumUtils.UnrecognizedException(ps, @"Unrecognized power saver setting.");
         }
      }
   }
}
