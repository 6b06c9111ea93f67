using System.Windows.Controls;

namespace Fluidics.Alignment
{
    /// <summary>
    /// Interaction logic for FluidicsTests.xaml
    /// </summary>
    public partial class FluidicsTests : UserControl
    {
        /// <summary>
        /// Builds the test buttons from their XAML.
        /// </summary>
        public FluidicsTests()
        {
            InitializeComponent();
        }
    }
}
