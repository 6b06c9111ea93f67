using Lego.Widgets;

namespace Fluidics.Alignment
{
    /// <summary>
    /// The pump port test screen: one PumpPortTestWidget row per bottle port and per sample port.
    /// </summary>
    public partial class PumpPortTestEditor : EditorControl
    {
        public PumpPortTestEditor()
        {
            InitializeComponent();
        }
    }
}
