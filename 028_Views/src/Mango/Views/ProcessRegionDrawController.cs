/*
 * Lets the user draw ROI process regions onto the image data's process region collection. It sets
 * the region type, the line colour, a filled bitmap for each region and a plain default cursor.
 * Subclasses change only the region type and colour.
 */
namespace Mango.Views
{
  using System.Collections.Generic;
  using System.Drawing;
  using System.Windows.Forms;
  using Mango.Data;

  public class ProcessRegionDrawController : RegionCollectionDrawController<ProcessRegion, ProcessRegionCollection>
  {
    public static Color ROIColor = Color.ForestGreen;

    public override Cursor Cursor
    {
      get { return Cursors.Default; }
    }

    /// <summary>
    /// Nothing from this instance is copied. CreateInstance needs a public parameterless
    /// constructor on every subclass.
    /// </summary>
    public override object Clone()
    {
      // The copy is a fresh controller of the same runtime type, so subclasses keep their
      // region type.
      return System.Activator.CreateInstance(GetType());
    }
    protected override ProcessRegion GetTypedRegion(Mango.Data.Region r)
    {
      return new ProcessRegion(r, ProcessRegion.ERoiType.rt_ROI);
    }


    protected override ProcessRegionCollection GetRegionCollection()
    {
      // Reads and replaces the same ProcessRegions property that ProcessRegionRenderer draws.
      return m_view.Data.ProcessRegions;
    }

    protected override void SetRegionCollection(ProcessRegionCollection c)
    {
      m_view.Data.ProcessRegions = c;
    }

    protected override void MakeBitmapRegionImpl(List<Point> perimeter, out Bitmap bmp, out Point origin)
    {
      ControllerHelper.CreateFilledRegionBitmap(perimeter, out bmp, out origin);
    }
    protected override Color GetColorToDrawLine()
    {
      return ROIColor;
    }
  }
}
