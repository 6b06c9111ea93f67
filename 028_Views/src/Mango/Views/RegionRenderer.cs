using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Mango.Data;
using Region = Mango.Data.Region;

namespace Mango.Views
{
    /// <summary>
    /// Draws a set of wrapped regions: the interior filled with the region colour (when the
    /// interior is drawn), the inner border, the outline at the renderer's alpha and,
    /// when asked for, the id number at the region's innermost point.
    /// </summary>
    public abstract class RegionRenderer<T> : RegionRendererBase where T : RegionWrapper
    {
        protected RegionRenderer()
        {
        }

        protected RegionRenderer(byte alpha, bool drawInterior)
            : base(alpha, drawInterior)
        {
        }

        protected abstract Color GetRegionColor(T r);

        protected virtual bool GetDrawInterior(T r)
        {
            return m_drawInterior;
        }

        protected virtual bool GetShowIdNumber(T r)
        {
            return ShowIdNumbers;
        }

        protected virtual bool UseAlternateColor(T r)
        {
            return false;
        }

        protected virtual Color GetAlternateColor(T r)
        {
            return GetRegionColor(r);
        }

        protected virtual Color GetInnerBorderColor(Color baseColor)
        {
            return Color.FromArgb(Math.Min(255, baseColor.A * 3 / 2), baseColor);
        }

        /// <summary>
        /// Draws the regions (in src data coordinates) into dest and returns the overlay as a
        /// 32bpp ARGB buffer the size of dest, or null when there is nothing to draw on.
        /// </summary>
        protected byte[] DrawTo(Graphics g, Rectangle dest, Rectangle src, IEnumerable<T> regions)
        {
            if (!Visible || regions == null || dest.Width <= 0 || dest.Height <= 0 || src.Width <= 0 || src.Height <= 0)
                return null;

            float sx = dest.Width / (float)src.Width;
            float sy = dest.Height / (float)src.Height;
            using (var overlay = new Bitmap(dest.Width, dest.Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics og = Graphics.FromImage(overlay))
                {
                    og.Clear(Color.Transparent);
                    og.TranslateTransform(-src.X * sx, -src.Y * sy);
                    og.ScaleTransform(sx, sy);
                    foreach (T wrapper in regions)
                    {
                        if (wrapper == null || wrapper.Region == null || wrapper.Region.Empty)
                            continue;
                        Region r = wrapper.Region;
                        if (!r.BoundingRect.IntersectsWith(src))
                            continue;
                        Color color = UseAlternateColor(wrapper) ? GetAlternateColor(wrapper) : GetRegionColor(wrapper);

                        if (GetDrawInterior(wrapper))
                            DrawMask(og, r.BitMask, r.Origin, color);

                        if (r.InnerBorderWidth > 0)
                            DrawMask(og, r.InnerBorderMask, r.Origin, GetInnerBorderColor(color));

                        Color lineColor = Color.FromArgb(m_alpha, color);
                        DrawMask(og, OutlineMask(r.BitMask), r.Origin, lineColor);

                        if (GetShowIdNumber(wrapper))
                        {
                            Point p = r.InteriorMost;
                            var state = og.Save();
                            og.ResetTransform();
                            using (var brush = new SolidBrush(Color.FromArgb(255, lineColor)))
                            using (var font = new Font(FontFamily.GenericSansSerif, 8f))
                            {
                                string text = wrapper.IdNumber.ToString();
                                SizeF size = og.MeasureString(text, font);
                                og.DrawString(text, font, brush, (p.X - src.X) * sx - size.Width / 2, (p.Y - src.Y) * sy - size.Height / 2);
                            }
                            og.Restore(state);
                        }
                    }
                }

                byte[] array = new byte[dest.Width * dest.Height * 4];
                BitmapData bd = overlay.LockBits(new Rectangle(0, 0, dest.Width, dest.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < dest.Height; y++)
                        Marshal.Copy(bd.Scan0 + y * bd.Stride, array, y * dest.Width * 4, dest.Width * 4);
                }
                finally
                {
                    overlay.UnlockBits(bd);
                }
                g.DrawImageUnscaled(overlay, dest.Location);
                return array;
            }
        }

        /// <summary>
        /// The region's outline: its pixels that have a 4-neighbour outside the region.
        /// </summary>
        private static byte[,] OutlineMask(byte[,] mask)
        {
            if (mask == null)
                return null;
            int h = mask.GetLength(0), w = mask.GetLength(1);
            var outline = new byte[h, w];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    if (mask[y, x] == 0)
                        continue;
                    if (y == 0 || x == 0 || y == h - 1 || x == w - 1
                        || mask[y - 1, x] == 0 || mask[y + 1, x] == 0 || mask[y, x - 1] == 0 || mask[y, x + 1] == 0)
                        outline[y, x] = 255;
                }
            return outline;
        }

        /// <summary>
        /// Paints the non-zero pixels of a region-local mask in one colour.
        /// </summary>
        private static void DrawMask(Graphics g, byte[,] mask, Point origin, Color color)
        {
            if (mask == null || color.A == 0)
                return;
            int h = mask.GetLength(0), w = mask.GetLength(1);
            RenderHelper.RenderOneColorBitmap(g, mask, color, new Rectangle(origin.X, origin.Y, w, h), new Rectangle(0, 0, w, h));
        }
    }
}
