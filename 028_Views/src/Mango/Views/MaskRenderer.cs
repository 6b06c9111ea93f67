/*
 * Draws a van's mask as one translucent color over an image view, and saves its visibility and
 * opacity. DisplayColor supplies the RGB and Alpha the opacity. Both are merged into one cached
 * color, which DrawTo passes to the bitmap helper.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
    [MangoSerializationAttribute(SerializeAs = "MaskRenderer")]
    public class MaskRenderer : RegionRendererBase, IOverlayRenderer<FieldVan>, IAlphaVisible
    {
        public MaskRenderer()
        {
            Alpha = 128;
            // This comes after Alpha because the setter bakes in the current Alpha. For example,
            // 128 with Red gives ARGB (128, 255, 0, 0).
            DisplayColor = Color.Red;
            Visible = true;
        }

        public MaskRenderer(Color displayColor, byte alpha) : this()
        {
            // Alpha must be assigned before DisplayColor. Reversing the two would leave the cached
            // color with the default alpha of 128.
            Alpha = alpha;
            DisplayColor = displayColor;
        }

		Color finalMaskColor;
        /// <summary>
        /// This property is write-only and stores the color with whatever Alpha holds at the moment
        /// it is assigned.
        /// </summary>
        public Color DisplayColor { set { finalMaskColor = Color.FromArgb(Alpha, value); } }
        
        private byte[,] mask;
        public byte[,] Mask { get { return mask; } set {mask = value;}}

        public void Dispose()
        {
        }

        public void DrawTo(Graphics g, Rectangle dest, Rectangle src, FieldVan van,
            ImageViewTypeSettings settings)
        {
            // A null van or a hidden renderer draws nothing, and a van whose mask is null is also
            // skipped.
            if (van == null || !Visible)
                return;

            var vanMask = van.GetMask();
            if( vanMask != null )
                RenderHelper.RenderOneColorBitmap(g, vanMask, finalMaskColor, dest, src);
        }

        public override void Serialize(Serializer ser)
        {
            // Only visibility and opacity are written, not the color, so a restored renderer keeps
            // the RGB it already had.
            ser.Serialize(1, "Version");
            ser.Serialize(Visible, "Visible");
            ser.Serialize(Alpha, "Alpha");
        }
        
        public override void Deserialize(Serializer ser)
        {
            int ser_v = ser.Deserialize<int>("Version");
            if (ser_v == 1)
            {
                m_visible = ser.Deserialize<bool>("Visible");
                m_alpha = ser.Deserialize<byte>("Alpha");
                // The restored alpha is re-applied to the existing RGB. For example, default red
                // with alpha 200 becomes ARGB (200, 255, 0, 0).
                finalMaskColor = Color.FromArgb(m_alpha, finalMaskColor);
            }
            else
                throw new ArgumentOutOfRangeException("B_MaskRenderer_UnexpectedSerializationVersion");
        }
    }
}
