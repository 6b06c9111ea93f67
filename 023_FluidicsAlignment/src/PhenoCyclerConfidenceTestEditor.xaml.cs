using Lego.Widgets;

namespace Fluidics.Alignment
{
    /// <summary>
    /// The confidence test screen, hosting the robot stress test, fluidics tests and Z slip test panels.
    /// </summary>
    public partial class PhenoCyclerConfidenceTestEditor : EditorControl
    {
        public PhenoCyclerConfidenceTestEditor()
        {
            InitializeComponent();
        }
    }
}
