/*
 * Converts a float to decimal, clamping values at or beyond decimal's range, infinities included,
 * to decimal.MinValue or decimal.MaxValue.
 */
using System;

namespace FenteRia
{
  /// <summary>
  /// Junk from Mango
  /// </summary>
  public static class DecimalExtensions
  {
    private static readonly float fmin = (float)decimal.MinValue;
    private static readonly float fmax = (float)decimal.MaxValue;

    public static decimal SafeToDecimal(this float f)
    {
      if (f <= fmin)
      {
        return decimal.MinValue;
      }

      if (f >= fmax)
      {
        return decimal.MaxValue;
      }

      // NaN fails both bounds checks and reaches this conversion; an overflow here is rethrown
      // wrapped, with the original kept as the inner exception.
      try
      {
        return Convert.ToDecimal(f);
      }
      catch (OverflowException ex)
      {
        throw new Exception("Overflow during conversion from float to decimal", ex);
      }
    }
  }
}
