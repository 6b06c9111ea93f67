using System.Windows.Controls;

namespace Lego.Widgets
{
    /// <summary>
    /// The WPF user control every widget and editor view of the suite derives from, and the root
    /// element of their XAML.
    /// </summary>
    public class BaseControl : UserControl
    {
    }
}
