/*
 * A resizable, scrolling window that hosts one user control filling its client area. Closing the
 * window normally hides it rather than destroying it. A PersistWindowState component saves and
 * restores its placement, keyed by the runtime type, so each derived editor keeps its own saved
 * position.
 */
namespace Mango.Views
{
  using System.Windows.Forms;
  using System.Drawing;
  using System.ComponentModel;

  public class PopupEditor : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components = null;
    private bool m_closeMeansClose;

    protected PersistWindowState m_windowState = new PersistWindowState();
    //---------------------------------------------------------------------------------
    public PopupEditor()
    {
      InitializeComponent();

      // This handler is added before PersistWindowState hooks Closing, so a hidden editor still
      // has its placement saved each time the user closes it.
      this.FormClosing += new FormClosingEventHandler(OnEditorClosing);

      // Because the key comes from GetType, a subclass built here gets its own preference name,
      // not one shared with PopupEditor.
      m_windowState.Parent = this;
    }

    //---------------------------------------------------------------------------------
    public bool CloseMeansClose
    {
      protected get { return m_closeMeansClose; }
      set { m_closeMeansClose = value; }      
    }

    //---------------------------------------------------------------------------------
    public void ScrollToTop()
    {
      // Expects Controls[0] to be a UserControl such as the one InitializeForControl adds. Any
      // other control type at that index makes the cast throw.
      this.AutoScrollPosition = Point.Empty;
      if (this.Controls.Count > 0)
      {
        ((UserControl)this.Controls[0]).AutoScrollPosition = Point.Empty;
      }
    }

    //---------------------------------------------------------------------------------
    protected void InitializeForControl(UserControl control)
    {
      control.Dock = DockStyle.Fill;
      control.Location = new Point(0, 0);
      this.Controls.Add(control);
    }

    //---------------------------------------------------------------------------------
    protected virtual void OnEditorClosing(object sender, CancelEventArgs e)
    {
      // Set CloseMeansClose before a real close, such as at shutdown. Otherwise the close is
      // canceled.
      if (CloseMeansClose)
      {
        return;
      }
      // Cancelling and hiding keeps the instance and its state alive, so the same editor can be
      // shown again.
      e.Cancel = true;
      this.Hide();
    }
    //---------------------------------------------------------------------------------
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing && (components != null) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region //--- Component Designer generated code ---
    //---------------------------------------------------------------------------------
    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // PopupEditor
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoScroll = true;
      this.ClientSize = new System.Drawing.Size(414, 512);
      this.MinimumSize = new System.Drawing.Size(420, 470);
      this.Name = "PopupEditor";
      this.Text = "PopupEditor";
      this.ResumeLayout(false);
    }
    #endregion
  }
}
