/*
 * Extends a numeric up-down so that each arrow press and each text validation raise Validated.
 * Blank text is refilled with the value at the configured number of decimal places.
 */
#nullable disable
using System;
using System.Windows.Forms;
using FenteRia;

namespace Mango.Widgets
{
  /// <summary>
  /// A UpDown control with the ability to temporarily exceed its maximum and minimim
  /// when required for revert operations.
  /// </summary>
  public class CyvirelNumericUpDown : NumericUpDown
  {
    public override void DownButton()
    {
      base.DownButton();
      this.OnValidated(new EventArgs());
    }

    public override void UpButton()
    {
      base.UpButton();
      this.OnValidated(new EventArgs());
    }

    protected override void UpdateEditText()
    {
      base.UpdateEditText();
      fixBlankText();
    }

    private void fixBlankText()
    {
      if (this.Text == string.Empty)
      {
        // Example: a Value of 2.5 with DecimalPlaces 2 formats as "2.50".
        this.Text = Value.ToString("F" + DecimalPlaces.ToString());
      }
    }

    protected override void ValidateEditText()
    {
      base.ValidateEditText();
      fixBlankText();
      this.OnValidated(new EventArgs());
    }

    /// <summary>
    /// Widens Minimum and Maximum when needed so that setting Value cannot throw for being out of
    /// range, then narrows the range to toRange. NumericUpDown clamps Value when the later Maximum
    /// or Minimum would exclude it.
    /// </summary>
    public void SetRangeAndValue(Range<decimal> toRange, decimal toValue)
    {
      decimal currentValue = Minimum;
      var currentRange = new Range<decimal>(Minimum, Maximum);
      if (!(toRange.Contains(currentValue) && toRange.Contains(toValue) &&
          currentRange.Contains(currentValue) && currentRange.Contains(toValue)))
      {
        Minimum = Math.Min(Math.Min(toValue, currentValue), Minimum);
        Maximum = Math.Max(Math.Max(toValue, currentValue), Maximum);
      }
      Value = toValue;
      Maximum = toRange.Max;
      Minimum = toRange.Min;
    }

    internal void SetValueAndValidate(decimal toValue)
    {
      Value = toValue;
      ValidateEditText();
    }
  }
}
