using Lego.Widgets;


namespace Fluidics.Alignment
{
    /// <summary>
    /// Interaction logic for FluidicsMotorWidget.xaml
    /// </summary>
    public partial class FluidicsMotorWidget : BaseControl
    {
        /// <summary>
        /// Builds the panel from its XAML; the XY and Z controls bind to the XYMotorVM and ZMotorVM
        /// properties.
        /// </summary>
        public FluidicsMotorWidget()
        {
            InitializeComponent();
        }
    }
}
