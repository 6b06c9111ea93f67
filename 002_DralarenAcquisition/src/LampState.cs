/*
 * Lists lamp states and maps each to a display name through an extension method.
 */
using System;

namespace Dralaren.Acquisition
{
   public enum LampState
   {
      Off,
      On,
      Unknown,
      Disabled,
      Contact
   }

   public static class LampStateHelper
   {
      public static string PublicName(this LampState st)
      {
         switch (st)
         {
            case LampState.Off:
               return @"Off";

            case LampState.On:
               return @"On";

            case LampState.Unknown:
               return @"Unknown";

            case LampState.Disabled:
               return @"Disabled";

            case LampState.Contact:
               return @"Contact";

            // Only out-of-range casts, such as (LampState)5, reach here; the thrown message shows
            // the number.
            default:
                  throw new ArgumentOutOfRangeException(@"this", string.Format(@"Unrecognized value {0}", (int)st));
         }
      }
   }

}
