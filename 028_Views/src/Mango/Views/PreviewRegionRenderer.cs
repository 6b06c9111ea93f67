/*
 * Draws a snapshot's cell-segmentation preview. First the preview mask is painted as a translucent
 * gray layer, then the preview region is drawn through the base region renderer. Nothing is drawn
 * for fields that are not snapshots, when the renderer is hidden, or when there is no preview
 * result.
 */
namespace Mango.Views
{
  using System;
  using System.Collections.Generic;
  using Mango.Data;
  using System.Drawing;
  using Mango.Serialization;
  
  [MangoSerializationAttribute(SerializeAs="PreviewRegionRenderer")]
  public class PreviewRegionRenderer : RegionRenderer<PreviewRegion>, IOverlayRenderer<FieldVan>
  {
    private Color m_previewRegionColor = Color.Gray;

    //-------------------------------------------------------------------
    public PreviewRegionRenderer() : base(192, false)
    {
    }

    public PreviewRegionRenderer(bool visible)
      : this()
    {
      Visible = visible;
    }

    //-------------------------------------------------------------------
    public void DrawTo(Graphics g, Rectangle dest, Rectangle src, FieldVan van, ImageViewTypeSettings settings)
    {
      SnapshotVan s;
      if( ((s = van as SnapshotVan) == null) || (Visible == false) )
      {
        return;
      }

      CellSegPreviewResult prevResult = s.PreviewResult;
      if (null == prevResult)
      {
        return;
      }

      // In the mask, value 1 is painted gray at the renderer's alpha and value 255 is fully
      // transparent. The dictionary maps no other values.
      var colorDic = new Dictionary<Byte, Color>();
      colorDic[1] = Color.FromArgb(Alpha, m_previewRegionColor);
      colorDic[255] = Color.FromArgb(0, m_previewRegionColor);
      
      RenderHelper.RenderIndexedBitmap(g, prevResult.PreviewMask, colorDic, dest, src);

      // The region is passed as a single-item list because the base drawing method takes a
      // collection.
      DrawTo(g, dest, src, new List<PreviewRegion>() { prevResult.PreviewRegion });
    }

    //-------------------------------------------------------------------
    protected override Color GetRegionColor(PreviewRegion r)
    {
      // The region colour has zero alpha, so it is fully transparent red.
      return Color.FromArgb(0, Color.Red);
    }
  }
}
