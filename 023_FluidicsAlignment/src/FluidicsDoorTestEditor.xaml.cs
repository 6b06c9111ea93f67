using Lego.Widgets;


namespace Fluidics.Alignment
{
    /// <summary>
    /// Interaction logic for FluidicsDoorTestEditor.xaml
    /// </summary>
    public partial class FluidicsDoorTestEditor : EditorControl
    {
        /// <summary>
        /// Builds the page from its XAML; the door lock widget binds to the DoorLockVM property of
        /// the data context.
        /// </summary>
        public FluidicsDoorTestEditor()
        {
            InitializeComponent();
        }
    }
}
