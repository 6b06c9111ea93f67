using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Lego.Widgets
{
    /// <summary>
    /// Stage control for Z
    /// </summary>
    public partial class ZStageControl : BaseControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZStageControl" /> class.
        /// </summary>
        public ZStageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On Slider value changed.
        /// </summary>
        /// <param name="sender">The sender value.</param>
        /// <param name="e">The event args.</param>
        private void OnSliderValueChanged(object sender, DragCompletedEventArgs e)
        {
            // Runs only when a thumb drag ends, not on each value change; the value is already
            // snapped to a multiple of 5 within 0 to 1000.
            double val = ((Slider)e.Source).Value;
            // The DataContext must be a ZStageVM, or this throws.
            var vm = (ZStageVM)this.DataContext;
            vm.ZSliderMoveCommand.Execute(val);
        }
    }
}
