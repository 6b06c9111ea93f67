using System.Drawing;
using Mango.Data;
using Region = Mango.Data.Region;

namespace Mango.Views
{
    /// <summary>
    /// A process region of interest made from a mask that covers the whole image.
    /// </summary>
    public class WholeImageRegion : ProcessRegion
    {
        public WholeImageRegion(byte[,] mask)
            : base(new Region(mask, Point.Empty), ERoiType.rt_ROI)
        {
        }
    }
}
