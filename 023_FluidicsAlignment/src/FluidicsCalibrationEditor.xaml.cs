/*
 * Code-behind for a calibration editor control; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using Lego.Widgets;
using AlignmentApp.Core;
using System.Windows.Controls.Primitives;

namespace Fluidics.Alignment
{
    public partial class FluidicsCalibrationEditor : EditorControl
    {
        public FluidicsCalibrationEditor()
        {
            InitializeComponent();
        }
    }
}
