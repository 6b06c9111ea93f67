using System.Windows;
using System.Windows.Controls;

namespace Lego.Widgets
{
	/// <summary>
	/// Interaction logic for WizardEditor.xaml
	/// </summary>
	public partial class WizardEditor : BaseControl
	{
		#region Initialization

		public WizardEditor ()
		{
			// Loads the XAML; the named buttons and text block are null before this.
			InitializeComponent ();
		}

		#endregion
	}
}
