/*
 * Builds an imaging sensor exception from a message or from an enum code's member name.
 */
using System;

namespace Dralaren.Acquisition
{
   public class ImagingSensorException : Exception
   {
      public ImagingSensorException(string message)
         : base(message)
      {
      }

      public ImagingSensorException(Enum code)
         : base(FormatEnum(code))
      {
      }

      private static string FormatEnum(Enum n)
      {
          // GetName returns null for unnamed codes, leaving the name blank.
          string name = System.Enum.GetName(n.GetType(), n);
          return string.Format("Error from imaging sensor - {0}.", name);
      }
   }
}
