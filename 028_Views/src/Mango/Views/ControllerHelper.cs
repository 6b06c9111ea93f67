/*
 * Static helpers that turn user-drawn point lists into region bitmaps and stamp region bit masks
 * into a byte mask. Each Create*RegionBitmap method returns a white shape on a transparent 32bpp
 * ARGB bitmap together with the image-space origin of the bitmap's top-left pixel, subtracting
 * that origin from every point so drawing happens in bitmap-local coordinates. When the shape is
 * degenerate, the filled and curve variants return a null bitmap instead. AddRegionToMask clips
 * the region to the mask bounds before writing, so regions partly outside the image are allowed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using FenteRia;
using Mango.Data;
using Mango.Views;

namespace Mango.Views {
    public static class ControllerHelper {
        public static void AddRegionToMask(
            byte[,] mask,
            RegionWrapper region,
            byte assignValue) {
            if (region.Region.Empty) {
                return;
            }

            byte[,] bitmask = region.Region.BitMask;
            Point region_origin = region.Region.Origin;

            // Clipping example: with a bitmask of height 4 and a mask of height 7, origin.Y = -2
            // gives rows 2..3 (rows above the mask are skipped), while origin.Y = 5 gives rows
            // 0..1, written to mask rows 5 and 6.
            int start_i = Math.Max(
                0,
                -region_origin.Y);
            int end_i = Math.Min(
                ArrayUtil.Height(bitmask),
                ArrayUtil.Height(mask) - region_origin.Y);
            int start_j = Math.Max(
                0,
                -region_origin.X);
            int end_j = Math.Min(
                ArrayUtil.Width(bitmask),
                ArrayUtil.Width(mask) - region_origin.X);
            for (int i = start_i; i < end_i; ++i) {
                int mask_i = region_origin.Y + i;
                for (int j = start_j; j < end_j; ++j) {
                    // Only set pixels are written; zero pixels leave the mask untouched, so where
                    // regions overlap the later call wins.
                    if (bitmask[i, j] > 0) {
                        mask[mask_i, region_origin.X + j] = assignValue;
                    }
                }
            }
        }

        /// <summary>
        /// The perimeter must be non-empty because GetBoundingBox reads its first point; a single
        /// point yields a null bitmap here because of the coords.Length &gt; 1 check. The outline
        /// is drawn before the fill so the edge pixels are included.
        /// </summary>
        public static void CreateFilledRegionBitmap(
            List<Point> perimeter,
            out Bitmap bmp,
            out Point origin) {
            Rectangle bounds = GetBoundingBox(perimeter);
            origin = bounds.Location;

            Size os = new Size(origin);
            Point[] coords = new Point[perimeter.Count];
            for (int i = 0; i < perimeter.Count; ++i) {
                coords[i] = perimeter[i] - os;
            }
            if (bounds.Width > 0 &&
                bounds.Height > 0 &&
                coords.Length > 1) {
                bmp = new Bitmap(
                    bounds.Width,
                    bounds.Height,
                    PixelFormat.Format32bppArgb);
                Graphics gfx =
                    Graphics.FromImage(bmp);
                gfx.DrawPolygon(Pens.White, coords);
                gfx.FillPolygon(Brushes.White, coords);
            } else {
                bmp = null;
            }
        }

        public static void CreateCurveRegionBitmap(
			List<Point> perimeter, int penWidth,
            out Bitmap bmp,
            out Point origin) {
            // A single point would otherwise give a null bitmap, so it is turned into a 1x1 bitmap
            // instead.
            if (perimeter.Count == 1) {
                CreatePointRegionBitmap(
                    perimeter.First(),
                    out bmp,
                    out origin);
                return;
            }

			Rectangle bounds = GetBoundingBox(perimeter);
			// Inflating by penWidth on every side leaves room for the stroke: points (10,10) and
			// (20,10) with penWidth 3 give the box (10,10,11x1), which grows to (7,7,17x7), so the
			// origin becomes (7,7).
			bounds.Inflate(new Size(penWidth, penWidth));
            origin = bounds.Location;

            Size os = new Size(origin);
            Point[] coords = new Point[perimeter.Count];
            for (int i = 0; i < perimeter.Count; ++i) {
                coords[i] = perimeter[i] - os;
            }
            if (bounds.Width > 0 &&
                bounds.Height > 0 &&
                coords.Length > 1) {
                bmp = new Bitmap(
                    bounds.Width,
                    bounds.Height,
                    PixelFormat.Format32bppArgb);
                Graphics gfx =
                    Graphics.FromImage(bmp);
                gfx.DrawLines(new Pen(Color.White, penWidth), coords);
            } else {
                bmp = null;
            }
        }

        /// <summary>
        /// The origin is the point itself, so the single white pixel lands exactly on it.
        /// </summary>
        public static void CreatePointRegionBitmap(
            Point point,
            out Bitmap bmp,
            out Point origin) {
            origin = point;
            bmp = new Bitmap(
                1,
                1,
                PixelFormat.Format32bppArgb);
            bmp.SetPixel(0, 0, Color.White);
        }

        /// <summary>
        /// The box is inclusive of both extremes, hence the +1: points (2,3) and (5,4) give a
        /// rectangle at (2,3) of size 4x2.
        /// </summary>
        private static Rectangle GetBoundingBox(List<Point> points) {
            Point min = points[0];
            Point max = min;
            foreach (Point p in points) {
                min.X = Math.Min(min.X, p.X);
                min.Y = Math.Min(min.Y, p.Y);
                max.X = Math.Max(max.X, p.X);
                max.Y = Math.Max(max.Y, p.Y);
            }
            Size size = new Size(max.X + 1 - min.X, max.Y + 1 - min.Y);
            return new Rectangle(min, size);
        }
    }
}
