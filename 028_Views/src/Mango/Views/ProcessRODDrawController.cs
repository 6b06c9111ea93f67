/*
 * Draws process regions typed as ROD instead of ROI, with a dark gray line. The rest of the
 * drawing and the shared collection come from the base controller.
 */
namespace Mango.Views
{
  using System.Drawing;
  using System.Windows.Forms;
  using Mango.Data;

  public class ProcessRODDrawController : ProcessRegionDrawController
  {
    public static Color RODColor = Color.FromArgb(40, 40, 40);

    protected override ProcessRegion GetTypedRegion(Mango.Data.Region r)
    {
      return new ProcessRegion(r, ProcessRegion.ERoiType.rt_ROD);
    }
    protected override Color GetColorToDrawLine()
    {
      return RODColor; 
    }
  }
}
