using System.Windows;
using System.Windows.Controls;

namespace Lego.Widgets
{
    /// <summary>
    /// Shows the autofocus method and the number of layers it searches.
    /// </summary>
    public class AutoFocusControl : BaseControl
    {
        public static readonly DependencyProperty LayersProperty = DependencyProperty.Register(
            nameof(Layers), typeof(int), typeof(AutoFocusControl), new PropertyMetadata(0, OnSettingChanged));

        public static readonly DependencyProperty FocusMethodProperty = DependencyProperty.Register(
            nameof(FocusMethod), typeof(string), typeof(AutoFocusControl), new PropertyMetadata(null, OnSettingChanged));

        private readonly TextBlock m_text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };

        public AutoFocusControl()
        {
            Content = m_text;
        }

        public int Layers
        {
            get { return (int)GetValue(LayersProperty); }
            set { SetValue(LayersProperty, value); }
        }

        public string FocusMethod
        {
            get { return (string)GetValue(FocusMethodProperty); }
            set { SetValue(FocusMethodProperty, value); }
        }

        private static void OnSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (AutoFocusControl)d;
            control.m_text.Text = $"{control.FocusMethod} ({control.Layers} layers)";
        }
    }
}
