/*
 * Draws the data's process regions. An ROD region gets its interior filled in translucent black.
 * An ROI region gets a fully transparent green colour, and its id number is shown. The renderer is
 * created with alpha 192, and it draws nothing beyond the process region collection.
 */
namespace Mango.Views
{
  using System.Windows.Forms;
  using Mango.Data;
  using System.Drawing;
  using Mango.Serialization;

  [MangoSerializationAttribute(SerializeAs = "ProcessRegionRenderer")]
  public class ProcessRegionRenderer : RegionRenderer<ProcessRegion>, IOverlayRenderer<FieldVan>
  {
    //-------------------------------------------------------------------
    public ProcessRegionRenderer() : base(192, false)
    {
      ShowIdNumbers = true; //always show id number
    }

    public ProcessRegionRenderer(bool visible)
      : this()
    {
      Visible = visible;
    }
    /// <summary>
    /// Only ROD regions have their interior filled. ROI regions get only an outline.
    /// </summary>
    protected override bool GetDrawInterior(ProcessRegion r)
    {
      return r.RoiType == ProcessRegion.ERoiType.rt_ROD ? true: false;
    }
    /// <summary>
    /// Although ShowIdNumbers is set in the constructor, this per-region check returns true only
    /// for ROI regions.
    /// </summary>
    protected override bool GetShowIdNumber(ProcessRegion r)
    {
      return r.RoiType == ProcessRegion.ERoiType.rt_ROI ? true : false;
    }

    //-------------------------------------------------------------------
    public void DrawTo(Graphics g, Rectangle dest, Rectangle src, FieldVan van, ImageViewTypeSettings settings)
    {
      DrawTo(g, dest, src, van.ProcessRegions);
    }

    //-------------------------------------------------------------------
    protected override Color GetRegionColor(ProcessRegion r)
    {
      // ROI regions get zero alpha, so their colour is fully transparent. ROD regions get black at
      // alpha 128.
      if (r.RoiType == ProcessRegion.ERoiType.rt_ROI)
        return Color.FromArgb(0, Color.ForestGreen);
      else
      {
        return Color.FromArgb(128, Color.Black);
      }
    }
  }
}
