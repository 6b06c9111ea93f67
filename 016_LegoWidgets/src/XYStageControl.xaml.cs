/*
 * Code-behind for the XY stage sliders. Both sliders get a tick spacing of 50, and when a drag
 * completes, the slider's value goes to the matching X or Y move command on the XYStageVM in
 * DataContext.
 */
using System.Windows.Controls;

namespace Lego.Widgets
{
    public partial class XYStageControl : BaseControl
    {
        public XYStageControl()
        {
            InitializeComponent();
            m_ySlider.TickFrequency = 50;
            m_xSlider.TickFrequency = 50;
        }

        private void OnSliderValueChanged(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            var val = ((Slider)e.Source).Value;
            if (sender == m_xSlider)
            {
                ((XYStageVM)DataContext).XSliderMoveCommand.Execute(val);
            }
            else if(sender == m_ySlider)
            {
                ((XYStageVM)DataContext).YSliderMoveCommand.Execute(val);
            }
        }
    }
}
