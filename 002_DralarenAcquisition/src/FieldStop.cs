/*
 * Lists the field stop states and maps each to a display name.
 */
using System;
using Dralaren;

namespace Dralaren.Acquisition
{
   public enum FieldStop
   {
      UNKNOWN,
      PINHOLE,
      FIELD
   }

   public static class FieldStopHelper
   {
      public static string PublicName(this FieldStop st)
      {
         switch (st)
         {
            case FieldStop.UNKNOWN:
               return @"Unknown";

            case FieldStop.PINHOLE:
               return @"Pinhole";
            case FieldStop.FIELD:
               return @"Field";

            // Reached only by out-of-range casts such as (FieldStop)3, which throw with the
            // numeric value.
            default:
               throw new ArgumentOutOfRangeException(@"this", string.Format(@"Unrecognized value {0}", (int)st));
         }
      }
   }

}
