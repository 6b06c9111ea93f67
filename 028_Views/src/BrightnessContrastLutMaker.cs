/*
 * Maps an input value to an output bounded to 0..1 through a two-piece power curve. Contrast sets
 * the slope and the exponent, and brightness slides the curve's pivot point away from the centre,
 * perpendicular to that slope.
 */
using FenteRia;
using Mango.Views;
using System;

/// <summary>
/// Look-up table maker with a brightness and contrast response curve.
/// </summary>
internal sealed class BrightnessContrastLutMaker : BcgLutMakerBase
{
    protected override float BrightnessContrastResponse(float value, float brightness, float contrast)
    {
        var inputRange = new Range<double>(0d, 1d);
        double span = inputRange.Max - inputRange.Min;
        double quarterPi = Math.Atan(1d);
        // Contrast -1 gives tan(0) = 0, which is clamped up to 0.01. Contrast 0 gives tan(pi/4) =
        // 1, so the exponent is 1 and the curve is a straight line. The cap of 99 keeps the slope
        // finite as the angle nears pi/2.
        double slope = Math.Min(Math.Max(0.01, Math.Tan((contrast + 1f) * quarterPi)), 99d);
        double exponent = 1d / slope;
        double angle = Math.Atan(slope);
        double shift = brightness / span;
        var unitRange = new Range<double>(0d, 1d);
        double boundedShift = unitRange.Bound(shift);
        // A shift beyond 0..1 cannot move the pivot any further, so the leftover moves x instead.
        // For example, a shift of 1.3 gives a bounded shift of 1 and an overflow of 0.3, which is
        // added to x.
        double overflow = shift - boundedShift;
        // The pivot starts at (0.5, 0.5) and moves along the normal of the slope direction.
        double pivotX = 0.5 - boundedShift * Math.Sin(angle);
        double pivotY = 0.5 + boundedShift * Math.Cos(angle);
        // These scales make the lower branch reach y = 0 at x = 0 and the upper branch reach y = 1
        // at x = 1.
        double lowerScale = pivotY / Math.Pow(pivotX, exponent);
        double upperScale = (1d - pivotY) / Math.Pow(1d - pivotX, exponent);
        double x = Math.Max(0d, overflow + (value - inputRange.Min) / span);
        double y;
        if (x <= pivotX)
        {
            y = pivotY - lowerScale * Math.Pow(pivotX - x, exponent);
        }
        else
        {
            y = pivotY + upperScale * Math.Pow(x - pivotX, exponent);
        }
        return (float)unitRange.Bound(y);
    }
}
