/*
 * Lists condenser states and maps each to a display name through an extension method.
 */
using System;

namespace Dralaren.Acquisition
{
   public enum CondenserState 
   {
      UNKNOWN,
      WIDE_FOV,
      NORMAL,
      NONE,
      InTransit
   }

   public static class CondenserStateHelpep
   {
      public static string PublicName(this CondenserState st)
      {
         switch (st)
         {
            case CondenserState.UNKNOWN:
               return @"Unknown";

            case CondenserState.NONE:
               return @"None";
            case CondenserState.WIDE_FOV:
               return @"Wide FOV";

            case CondenserState.NORMAL:
               return @"Normal";

            case CondenserState.InTransit:
               return @"In transit";

            // Reached only by values cast from an int outside the five members, e.g.
            // (CondenserState)7, and throws with that number in the message.
            default:
               throw new ArgumentOutOfRangeException(@"this", string.Format(@"Unrecognized value {0}", (int)st));
         }
      }
   }

}
