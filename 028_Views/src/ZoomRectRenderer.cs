/*
 * Outlines a zoom rectangle in red on an image that shows a canvas region, converting the
 * rectangle from canvas to image coordinates. Setting ZoomRectangle to a different value raises
 * the settings-changed notification. Serialization writes and reads nothing, so the rectangle
 * comes only from the constructor or the property.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Mango.Data;
using Mango.Serialization;
using Mango.Views;

/// Renderer to overlay zoomRect in checkerbox mode.
[MangoSerialization(SerializeAs = "ZoomRectRenderer")]
sealed class ZoomRectRenderer : RegionRendererBase, IZoomRectRenderer<FieldVan>
{
    /// the zoom rectangle
    private Rectangle zoomRect;

    public ZoomRectRenderer(Rectangle r)
    {
        zoomRect = r;
    }

    public void Dispose() { }

    public Rectangle ZoomRectangle
    {
        get => zoomRect;

        set
        {
            if (value == zoomRect)
                return;

            zoomRect = value;
            OnSettingsChanged();
        }
    }

    public override void Serialize(Serializer serializer)
    {
    }

    public override void Deserialize(Serializer serializer)
    {
    }

    /// For a valid zoomRect, draws the rectangle with relation to the img location on the canvas.
    public void DrawTo(System.Drawing.Graphics g, Rectangle img, Rectangle canvas, FieldVan v, ImageViewTypeSettings s)
    {
        // An empty zoom rectangle draws nothing.
        if (zoomRect.IsEmpty)
            return;

        var finalLoc = new Point(zoomRect.X - canvas.X, zoomRect.Y - canvas.Y);

        // Example: a canvas at (100,50) with width 400 and an image at (0,0) with width 800 give
        // mag 2. A zoom rectangle at (150,70) of size 20x10 is then drawn at (100,40) with size
        // 40x20, with both sizes scaled by the width ratio.
        float mag = (float)img.Width / canvas.Width;
        var finalRect = new Rectangle(new Point(img.X + (int)(finalLoc.X * mag), img.Y + (int)(finalLoc.Y * mag)),
                                new Size((int)(zoomRect.Width * mag), (int)(zoomRect.Height * mag)));

        using (var penRed = new Pen(Color.Red, ImageView.GetPenWidth(img.Width)))
            g.DrawRectangle(penRed, finalRect);
    }
}
