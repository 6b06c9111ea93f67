using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Mango.Widgets;

/// <summary>
/// A textbox that accepts numeric values (2004-09-19).
/// </summary>
/// <remarks>
/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dnwinforms/html/ctrlval.asp
/// http://msdn.microsoft.com/library/en-us/dnacc/html/acsrecvalidatingwizarddataentryth6.asp
/// </remarks>
public class NumericTextBoxBase: TextBox {
    /// <summary>
    /// Determines whether decimal points are permitted.
    /// </summary>
    private bool m_permitDecimalPoints;
    /// <summary>
    /// Determines whether an empty value is permitted.
    /// </summary>
    private bool m_allowEmpty;
    /// <summary>
    /// Determines whether the TexChanged event is handled.
    /// </summary>
    protected bool m_pasting;
    /// <summary>
    /// Determines whether a range of values is permitted.
    /// </summary>
    private bool m_checkRange;
    /// <summary>
    /// The name of the control.
    /// </summary>
    private string m_displayName;
    /// <summary>
    /// Determines whether an error message is shown.
    /// </summary>
    private bool m_displayErrorDialog;

    /// <summary>
    /// Initializes a new instance of the <see cref="NumericTextBoxBase"/> class.
    /// </summary>
    public NumericTextBoxBase() {
        InitializeComponent();
    }

    /// <summary>
    /// Gets or sets a value indicating whether decimal points are allowed.
    /// </summary>
    /// <value>
    /// <c>true</c> if decimal points are allowed; otherwise, <c>false</c>.
    /// </value>
    protected bool PermitDecimalPoints {
        get { return m_permitDecimalPoints; }
        set { m_permitDecimalPoints = value; }
    }
    /// <summary>
    /// The designer skips a property when ShouldSerialize&lt;Name&gt; returns false, so Value is
    /// never written into generated form code.
    /// </summary>
    public bool ShouldSerializeValue() { return false; }
    /// <summary>
    /// Gets or sets a value indicating whether an empty value is allowed.
    /// </summary>
    /// <value>
    /// <c>true</c> if empty values are allowed; otherwise, <c>false</c> (default value).
    /// </value>
    [Browsable(true)]
    [DefaultValue(false)]
    [Category("Validation")]
    [Description("Indicates whether or not empty values are allowed.")]
    public bool AllowEmpty {
        get { return m_allowEmpty; }
        set { m_allowEmpty = value; }
    }
    /// <summary>
    /// Gets or sets a value indicating whether to check a numeric range.
    /// </summary>
    /// <value>
    /// <c>true</c> if numeric ranges are checked; otherwise, <c>false</c> (default value).
    /// </value>
    [Browsable(true)]
    [DefaultValue(false)]
    [Category("Validation")]
    [Description("Indicates whether or not the textbox value should be checked against a range.")]
    public bool CheckRange {
        get { return m_checkRange; }
        set { m_checkRange = value; }
    }
    /// <summary>
    /// Gets or sets the name of the control.
    /// </summary>
    /// <value>The name of the control.</value>
    [Browsable(true)]
    [DefaultValue(nameof(NumericTextBox))]
    [Category("Validation")]
    [Description("Display name for error messages.")]
    public string DisplayName {
        get { return m_displayName; }
        set { m_displayName = value; }
    }
    /// <summary>
    /// Gets or sets a value indicating whether to show an error message.
    /// </summary>
    /// <value>
    /// <c>true</c> if the error dialog is allowed; otherwise, <c>false</c> (default value).
    /// </value>
    [Browsable(true)]
    [DefaultValue(false)]
    [Category("Validation")]
    [Description("Determines if a dialog is shown on error.")]
    public bool DisplayErrorDialog {
        get { return m_displayErrorDialog; }
        set { m_displayErrorDialog = value; }
    }
    /// <summary>
    /// Initializes the component.
    /// </summary>
    private void InitializeComponent() {
        this.KeyPress += this.OnKeyPress;
        this.Validating += this.OnValidating;
        this.TextChanged += (c, e) => {
            if (m_pasting) {
                Validate();
                m_pasting = false;
            }
        };
    }
    /// <summary>
    /// Called when a key is pressed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.Forms.KeyPressEventArgs" /> instance containing the event data.</param>
    private void OnKeyPress(object sender,KeyPressEventArgs e) {
        // paste
        if (e.KeyChar == 22) {
            // Ctrl+V arrives as character 22. The flag makes the next TextChanged, which carries
            // the pasted text, validate once and then clear.
            m_pasting = true;
        }
        // press enter to validate (w/o losing focus)
        if (e.KeyChar == '\r') {
            // Enter raises Validating and Validated itself, because focus does not leave the box
            // and so WinForms does not raise them.
            OnValidating(new CancelEventArgs());
            Validate();
            OnValidated(new CancelEventArgs());
            // The Enter key is not swallowed.
            e.Handled = false;
        }
        // ctrl-v and other control keys, backspace, +/-
        else if (e.KeyChar == 8 ||
                 e.KeyChar == '+' || e.KeyChar == '-' ||
                 char.IsControl(e.KeyChar)) {
            // Backspace is character 8 and also a control character. '+' and '-' pass at any
            // position, and Validate decides whether the result parses.
            e.Handled = false;
        }
        // handle decimal point
        else if (this.PermitDecimalPoints && e.KeyChar == '.') {
            // Only subclasses that set PermitDecimalPoints let '.' through.
            e.Handled = false;
        }
        // everything else, ding and swallow it..
        else if (!char.IsDigit(e.KeyChar)) {
            // Digits skip every branch and are accepted. Handled = true drops the character before
            // it reaches the text.
            e.Handled = true;
        }
    }
    /// <summary>
    /// Called when the control is validating.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
    private void OnValidating(object sender,CancelEventArgs e) {
        // Setting Cancel keeps focus in the box until the text validates.
        e.Cancel = !Validate();
    }
    /// <summary>
    /// Validates the String / Text property.
    /// </summary>
    /// <returns>True if the String / Text property is valid, otherwise returns False.</returns>
    protected virtual bool Validate() {
        // Subclasses override this. As written here every value fails, so focus could never leave
        // a plain NumericTextBoxBase.
        return false;
    }
    /// <summary>
    /// Shows an error message in a message box.
    /// </summary>
    protected virtual void ShowError() {
    }
    /// <summary>
    /// Shows an error message in a message box.
    /// </summary>
    /// <param name="msg">The message.</param>
    protected void ShowError(string msg) {
        // The dialog title shows DisplayName, so a control given no DisplayName shows just "Error
        // - ".
        var title = $"Error - {DisplayName}";
        MessageBox.Show(msg,title,MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
    }
}
