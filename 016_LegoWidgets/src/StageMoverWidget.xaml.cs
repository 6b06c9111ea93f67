using System.Windows.Controls;

namespace Lego.Widgets
{
	/// <summary>
	/// Interaction logic for StageMoverWidget.xaml
	/// </summary>
	public partial class StageMoverWidget : BaseControl
	{
		#region Initialization

		public StageMoverWidget ()
		{
			// Loads the XAML; the named stage controls are null before this call.
			InitializeComponent ();
		}

		#endregion
	}
}
