using System.Windows.Controls;

namespace Fluidics.Alignment
{
    /// <summary>
    /// Code-behind for port test widgets.
    /// </summary>
    public partial class PumpPortTestWidget : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public PumpPortTestWidget()
        {
            // The widget's DataContext is a PumpPortTestWidgetVM; its Test button binds to the
            // command on the enclosing ItemsControl's DataContext.
            InitializeComponent();
        }
        #endregion
    }
}
