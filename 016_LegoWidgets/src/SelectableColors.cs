using System.Windows.Media;

namespace Lego.Widgets
{
    /// <summary>
    /// The brushes the widgets' XAML paints with.
    /// </summary>
    public static class SelectableColors
    {
        public static SolidColorBrush BackBrush { get; } = Brushes.White;
        public static SolidColorBrush ForeBrush { get; } = Brushes.Black;
        public static SolidColorBrush FormBackBrush { get; } = Brushes.WhiteSmoke;
    }
}
