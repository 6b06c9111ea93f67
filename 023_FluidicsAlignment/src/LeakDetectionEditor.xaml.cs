/*
 * Code-behind for the leak detection editor; its constructor only loads the layout defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fluidics.Alignment
{
    /// <summary>
    /// Interaction logic for LeakDetectionEditor.xaml
    /// </summary>
    public partial class LeakDetectionEditor : Lego.Widgets.EditorControl
    {
        public LeakDetectionEditor()
        {
            InitializeComponent();
        }
    }
}
