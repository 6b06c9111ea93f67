using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using FenteRia;

namespace Mango.Widgets
{
	/// <summary>
	/// An About dialog: the program's logo on the left; on the right its title and version, the
	/// source revision, copyright, company and support contacts; an OK button closes it. A program
	/// derives from it, supplies <see cref="Image"/> and <see cref="HgRevision"/>, and shows it with
	/// ShowDialog.
	/// </summary>
	public class AboutBoxBase : Form
	{
		private readonly PictureBox logoPictureBox;
		private readonly Label titleLabel;
		private readonly Label revisionLabel;
		private readonly Label copyrightLabel;
		private readonly Label companyLabel;
		private readonly Label phoneLabel;
		private readonly LinkLabel websiteLinkLabel;
		private readonly Button okButton;

		public AboutBoxBase()
		{
			logoPictureBox = new PictureBox { Dock = DockStyle.Left, SizeMode = PictureBoxSizeMode.Zoom, Width = 200 };
			titleLabel = NewLabel();
			revisionLabel = NewLabel();
			copyrightLabel = NewLabel();
			companyLabel = NewLabel();
			phoneLabel = NewLabel();
			websiteLinkLabel = new LinkLabel { AutoSize = true, Margin = new Padding(6, 3, 3, 3) };
			websiteLinkLabel.LinkClicked += OnWebsiteLinkClicked;
			okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Bottom };

			var textPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
			textPanel.Controls.AddRange(new Control[] { titleLabel, revisionLabel, copyrightLabel, companyLabel, phoneLabel, websiteLinkLabel });
			var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			buttonPanel.Controls.Add(okButton);

			SuspendLayout();
			Controls.Add(textPanel);
			Controls.Add(logoPictureBox);
			Controls.Add(buttonPanel);
			AcceptButton = okButton;
			CancelButton = okButton;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "About " + AssemblyUtil.AssemblyProduct();
			ResumeLayout(false);
		}

		/// <summary>The logo shown on the left; none by default.</summary>
		public virtual Image Image
		{
			get { return null; }
		}

		/// <summary>The source revision the program was built from; empty by default.</summary>
		public virtual string HgRevision
		{
			get { return string.Empty; }
		}

		/// <summary>Fills the dialog from the overrides and the entry assembly when it is first shown.</summary>
		protected override void OnLoad(EventArgs e)
		{
			logoPictureBox.Image = Image;
			logoPictureBox.Visible = Image != null;
			titleLabel.Text = AssemblyUtil.ApplicationTitle() + " " + AssemblyUtil.ApplicationVersion();
			revisionLabel.Text = "Revision: " + HgRevision;
			copyrightLabel.Text = AssemblyUtil.AssemblyCopyright();
			companyLabel.Text = AssemblyUtil.AssemblyCompany();
			phoneLabel.Text = AboutBoxUtil.SupportPhone;
			websiteLinkLabel.Text = AboutBoxUtil.SupportWebsite;
			base.OnLoad(e);
		}

		private void OnWebsiteLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start(new ProcessStartInfo(AboutBoxUtil.SupportWebsite));
		}

		private static Label NewLabel()
		{
			return new Label { AutoSize = true, Margin = new Padding(6, 3, 3, 3) };
		}
	}
}
