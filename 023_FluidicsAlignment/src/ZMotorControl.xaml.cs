using System.Windows.Controls;
using Lego.Widgets;

namespace Fluidics.Alignment
{
    /// <summary>
    /// Interaction logic for ZMotorControl.xaml
    /// </summary>
    public partial class ZMotorControl : BaseControl
    {
        /// <summary>
        /// Z position controls. The code-behind only loads the XAML.
        /// </summary>
        public ZMotorControl()
        {
            InitializeComponent();
        }
    }
}
