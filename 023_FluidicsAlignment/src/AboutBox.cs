using System.Drawing;
using System.Windows.Forms;

namespace Fluidics.Alignment
{
    /// <summary>
    /// About dialog for this application; the base class lays out the dialog and reads the logo and
    /// revision text from the overrides below.
    /// </summary>
    public class AboutBox : Mango.Widgets.AboutBoxBase
    {
        private System.ComponentModel.IContainer components;

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public AboutBox()
        {
            InitializeComponent();
        }
        #endregion Constructors

        #region Properties

        public override Image Image
        {
            // Both properties read embedded resources, so the logo and revision shown come from
            // the build, not from runtime state.
            get { return Properties.Resources.Logo; }
        }

        public override string HgRevision
        {
            get { return Properties.Resources.HgRevision; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components stays null unless the designer adds components, so the check avoids a
            // null dereference on dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // AboutBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(528, 275);
            this.Name = "AboutBox";
            this.Text = "About PhenoCycler Alignment Application";
            this.ResumeLayout(false);
        }
        #endregion Methods
    }
}
