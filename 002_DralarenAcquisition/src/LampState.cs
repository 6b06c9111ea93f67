using System;

namespace Dralaren.Acquisition
{
   public enum LampState
   {
      OFF,
      ON,
      UNKNOWN
   }

   /// <summary>
   /// Display names for lamp states; unknown cast values throw rather than print.
   /// </summary>
   public static class LampStateHelper
   {
      public static string PublicName(this LampState st)
      {
         switch (st)
         {
            case LampState.OFF:
               return @"Off";

            case LampState.ON:
               return @"On";

            case LampState.UNKNOWN:
               return @"Unknown";

            default:
                  throw new ArgumentOutOfRangeException(@"this", string.Format(@"Unrecognized value {0}", (int)st));
         }
      }
   }

}
