using System.Drawing;
using Range = FenteRia.Range<double>;

namespace Mango.Views
{
    /// <summary>
    /// How one band of a multi-band cube is drawn: its index, display colour and signal range.
    /// </summary>
    public class BandRenderInfo
    {
        public BandRenderInfo(int index, Color color, Range signalRange)
        {
            Index = index;
            Color = color;
            SignalRange = signalRange;
        }

        public int Index { get; private set; }

        public Color Color { get; private set; }

        public Range SignalRange { get; private set; }
    }
}
