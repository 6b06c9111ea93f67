using System.Drawing;
using Dralaren.Acquisition;
using Scanner.Hardware;
using Scanner.Hardware.Impl;

namespace Lego.Hardware.Impl
{
    // The label taker images the label in the wide field of view through the 10x position at full
    // resolution; plane i is lit by LED i (red, green, blue) for exposure i.
    internal partial class TakeRawLabelImage
    {
        public TakeRawLabelImage(LegoSlideScanner scanner, IlluminationManager illum, TriggerManager trigger,
            ITriggeredImagingSensor sensor, float[] exposuresMs)
            : base(scanner, illum, trigger, sensor, LegoResolutionHelper.Objective10XName, Rectangle.Empty, 1)
        {
            m_exposuresMs = exposuresMs;
            m_rawWheelColors = new[] { ColorWheelColor.Red, ColorWheelColor.Green, ColorWheelColor.Blue };
        }
    }
}
