using Lego.Widgets;

namespace Fluidics.Alignment
{
    /// <summary>
    /// The pressure check screen: the wizard, the two vacuum readings and the pass/fail text.
    /// </summary>
    public partial class PressureCheckEditor : EditorControl
    {
        public PressureCheckEditor()
        {
            InitializeComponent();
        }
    }
}
