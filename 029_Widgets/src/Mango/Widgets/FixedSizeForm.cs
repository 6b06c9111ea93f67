/*
 * Base dialog with a fixed single border, no minimize or maximize box, and OK and Cancel buttons
 * wired as AcceptButton and CancelButton, so Enter and Escape close it with DialogResult OK or
 * Cancel.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Mango.Widgets
{
	public class FixedSizeForm : Form
	{
		public FixedSizeForm()
		{
			InitializeComponent();
		}
		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region designer's code...
		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			this.m_cancelButton = new System.Windows.Forms.Button();
			this.m_okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cancelButton.Location = new System.Drawing.Point(197, 87);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
			this.m_cancelButton.TabIndex = 0;
			this.m_cancelButton.Text = "Cancel";
			this.m_cancelButton.UseVisualStyleBackColor = true;
			// 
			// m_okButton
			// 
			this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_okButton.Location = new System.Drawing.Point(116, 87);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new System.Drawing.Size(75, 23);
			this.m_okButton.TabIndex = 1;
			this.m_okButton.Text = "OK";
			this.m_okButton.UseVisualStyleBackColor = true;
			// 
			// NewFolderDlg
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new System.Drawing.Size(284, 125);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewFolderDlg";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "NewFolderDlg";
			this.ResumeLayout(false);
		}

		#endregion

		#region Member variables

		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Protected so derived dialogs can move or relabel the buttons.
		/// </summary>
		protected System.Windows.Forms.Button m_cancelButton;
		protected System.Windows.Forms.Button m_okButton;

		#endregion
	}
}
