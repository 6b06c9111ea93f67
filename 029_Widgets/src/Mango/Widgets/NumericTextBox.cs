using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Mango.Widgets {

/// <summary>
/// A textbox that only accepts numeric values (2005-10-03).
/// </summary>
public class NumericTextBox: NumericTextBoxBase {
    /// <summary>
    /// The old value.
    /// </summary>
    private int m_oldValue;
    /// <summary>
    /// The min value.
    /// </summary>
    private int m_minValue;
    /// <summary>
    /// The max value.
    /// </summary>
    private int m_maxValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="NumericTextBox"/> class.
    /// </summary>
    public NumericTextBox() {
        this.PermitDecimalPoints = false;
    }
    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    [Browsable(false)]
    public int Value {
        // Text that does not parse, such as "", "-" or "12a", reads as 0.
        get { Int32.TryParse(Text, out var v); return v; }
        set {
            Text = value.ToString();
            // Setting Value also makes it the fallback restored when a later validation fails.
            m_oldValue = value;
        }
    }
    /// <summary>
    /// Gets or sets the min value.
    /// </summary>
    /// <value>The min value.</value>
    [Browsable(true)]
    [DefaultValue(0)]
    [Category("Validation")]
    [Description("Minimum allowed value.")]
    public int MinValue {
        get { return m_minValue; }
        set { m_minValue = value; }
    }
    /// <summary>
    /// Gets or sets the max value.
    /// </summary>
    /// <value>The max value.</value>
    [Browsable(true)]
    [DefaultValue(0)]
    [Category("Validation")]
    [Description("Maximum allowed value.")]
    public int MaxValue {
        get { return m_maxValue; }
        set { m_maxValue = value; }
    }
    /// <summary>
    /// Validates this instance.
    /// </summary>
    protected override bool Validate() {
        if (this.DesignMode) {
            return true;
        }
        // no text..
        if (String.IsNullOrEmpty(Text)) {
            // ..is not allowed
            if (!AllowEmpty) {
                if (DisplayErrorDialog) {
                    ShowError();
                }
                // Going through the Value setter rewrites Text and keeps m_oldValue unchanged.
                Value = m_oldValue;
                return false;
            }
            // ..is allowed
            return true;
        }
        // Numbers beyond the int range also fail to parse here, so they are rejected like any
        // other invalid text.
        if (!int.TryParse(Text, out var newValue)) {
            if (DisplayErrorDialog) {
                ShowError();
            }
            Value = m_oldValue;
            return false;
        }
        // Both bounds are inclusive: with MinValue 1 and MaxValue 10, 1 and 10 pass and 0 and 11
        // fail. Both bounds start at 0, so with only CheckRange set, 0 is the only accepted value.
        if (this.CheckRange) {
            if (this.MinValue > newValue ||
                this.MaxValue < newValue) {
                if (DisplayErrorDialog) {
                    ShowError();
                }
                Value = m_oldValue;
                return false;
            }
        }
        // update
        m_oldValue = newValue;
        return true;
    }
    /// <summary>
    /// Shows the error message box.
    /// </summary>
    protected override void ShowError() {
        // The range message is shown whenever CheckRange is set, even when the text failed to
        // parse.
        var message = ((CheckRange) ?
            $"{DisplayName} must be between {MinValue} and {MaxValue}." :
            $"{DisplayName} must be a valid whole number.");
        ShowError(message);
    }
}

}
