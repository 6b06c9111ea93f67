/*
 * Lists shutter states and maps each to a display name for showing to users.
 */
using System;

namespace Dralaren.Acquisition
{
   public enum ShutterState
   {
      Closed,
      Open,
      Unknown,
      NotLoaded
   }

   /// <summary>
   /// Display names for shutter states.
   /// </summary>
   public static class ShutterStateHelper
   {
      public static string PublicName(this ShutterState st)
      {
         switch (st)
         {
            case ShutterState.Closed:
               return @"Closed";

            case ShutterState.Open:
               return @"Open";

            case ShutterState.Unknown:
               return @"Unknown";

            case ShutterState.NotLoaded:
               return @"Not loaded";

            // Only values outside the four members, such as (ShutterState)4, reach here; the
            // message shows the number.
            default:
               throw new ArgumentOutOfRangeException(@"this", string.Format(@"Unrecognized value {0}", (int)st));
         }
      }
   }

}
