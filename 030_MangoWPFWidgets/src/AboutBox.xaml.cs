namespace Mango.WPFWidgets
{
	using System;
	using System.Diagnostics;
	using System.Windows;
	using System.Windows.Controls;
	using FenteRia;


	/// <summary>
	///   Interaction logic for AboutBox.xaml
	/// </summary>
	public partial class AboutBox : Window
	{
		/// <summary>
		/// Private, so every instance is created by the public constructor, which runs this first
		/// so that the labels are filled before the details and logo.
		/// </summary>
		private AboutBox()
		{
		    InitializeComponent();
		    this.Title = AboutBoxUtil.AboutTitle + AssemblyUtil.AssemblyProduct();
		    var version = AssemblyUtil.ApplicationVersion();
		    titleLabel.Content = AssemblyUtil.ApplicationTitle() + AboutBoxUtil.VersionSeparator + AssemblyUtil.FormattedVersion(version);
		    versionLabel.Content = AboutBoxUtil.GetVersionLabelStr() + AssemblyUtil.ApplicationVersion();
		    copyrightLabel.Content = AssemblyUtil.AssemblyCopyright();
		    companyLabel.Content = AssemblyUtil.AssemblyCompany();
		    phoneLabel.Content = AboutBoxUtil.SupportPhone;
		    websiteLink.NavigateUri = new Uri(AboutBoxUtil.SupportWebsite);
		}

		public AboutBox(string revision, string additionalText = null, string logoPath = null) : this()
		{
		    detailsTextBox.Text = string.Format(A.Strings.STR_EN_01440, AssemblyUtil.ApplicationBuildDate(), revision);

		    if (!string.IsNullOrEmpty(additionalText))
		    {
		        detailsTextBox.Text += A.Strings.STR_EN_0191 + additionalText;
		    }

		    // An empty or null logoPath falls back to a default string, which must parse as an
		    // absolute URI or the Uri constructor throws.
		    logoPath = (string.IsNullOrEmpty(logoPath)) ? A.Strings.STR_EN_01438 : logoPath;
		    logoImage.Source =  new System.Windows.Media.Imaging.BitmapImage(new Uri(logoPath));
		}

		private void RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
		    Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
		    // Marking the event handled stops the Hyperlink from acting on the click itself.
		    e.Handled = true;
		}
	}
}
