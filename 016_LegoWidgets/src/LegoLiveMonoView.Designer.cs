namespace Lego.Widgets;

partial class LegoLiveMonoView
{
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.SuspendLayout();
        this.m_view.Size = new System.Drawing.Size(251, 260);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.Name = "LegoLiveMonoView";
        this.Size = new System.Drawing.Size(251, 260);
        this.ResumeLayout(false);
    }
}
