
namespace Mango.Views
{
    partial class QuantTableWidget
    {
        private System.ComponentModel.IContainer components;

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
            SuspendLayout();
            // 
            // QuantTableWidget
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Name = "QuantTableWidget";
            Size = new System.Drawing.Size(873, 1007); 
            ResumeLayout(false);
        }
    }
}
