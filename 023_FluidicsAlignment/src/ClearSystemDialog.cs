using System.Windows;
using System.Windows.Controls;

namespace Cyvirel.NetCoTo.AlignmentAppCore
{
    /// <summary>
    /// Asks the user to keep the deck clear before the robot moves. ShowDialog gives true when the
    /// user agrees, false when the user declines or closes the window.
    /// </summary>
    public class ClearSystemDialog : Window
    {
        public const string KeepClearText = "The robot is about to move. Keep the deck clear of hands and objects, then press OK.";

        public ClearSystemDialog()
        {
            Title = "Keep Clear";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(5) };
            ok.Click += (s, e) => DialogResult = true;
            var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80, Margin = new Thickness(5) };

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = KeepClearText, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(5) });
            panel.Children.Add(buttons);
            Content = panel;
        }
    }
}
