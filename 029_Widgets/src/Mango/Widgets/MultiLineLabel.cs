using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Mango.Widgets {

/// <summary>
/// A customized label that displays multiple lines of text (2008-02-03).
/// </summary>
/// <remarks>
/// https://www.codeproject.com/Articles/23213/Multiple-line-label-with-TextBox
/// </remarks>
public class MultiLineLabel: TextBox {
    /// <summary>
    /// Initializes a new instance of the <see cref="MultiLineLabel"/> class.
    /// </summary>
    public MultiLineLabel() {
        InitializeComponent();
    }

    /// <summary>
    /// Gets or sets the text associated with this control.
    /// </summary>
    public override string Text {
        get { return base.Text; }
        set {
            char[] delimiters = { '\n' };
            // Each '\n' starts a new line; the lines are joined as TextBox.Lines joins them.
            base.Text = string.Join("\r\n", value.Split(delimiters));
        }
    }
    /// <summary>
    /// Initializes the component.
    /// </summary>
    private void InitializeComponent() {
        SuspendLayout();
        {
            this.BackColor = SystemColors.Control;
            this.BorderStyle = BorderStyle.None;
            this.Multiline = true;
            this.ReadOnly = true;
            this.Size = new Size(100, 20);
        }
        ResumeLayout(false);
    }
}

}
