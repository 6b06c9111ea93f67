using System;

namespace Dralaren.Acquisition
{
   public enum ShutterState
   {
      CLOSE,
      OPEN,
      UNKNOWN
   }

   /// <summary>
   /// Display names for shutter states; CLOSE shows as "Closed".
   /// </summary>
   public static class ShutterStateHelper
   {
      public static string PublicName(this ShutterState st)
      {
         switch (st)
         {
            case ShutterState.CLOSE:
               return @"Closed";

            case ShutterState.OPEN:
               return @"Open";

            case ShutterState.UNKNOWN:
               return @"Unknown";

            default:
               throw new ArgumentOutOfRangeException(@"this", string.Format(@"Unrecognized value {0}", (int)st));
         }
      }
   }

}
