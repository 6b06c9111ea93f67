using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using Cyvirel.ImageMath;
using FenteRia;

namespace Scanner.Data
{
    public static class CoverslipMaskUtils
    {
        /// <summary>
        /// Returns the perimeter of the true region on the given mask as an array of points
        /// </summary>
        /// <param name="mask">The mask in question</param>
        /// <returns>An array of points answer</returns>
        public static Point[] PerimeterPoints(this byte[,] mask)
        {
            Size size = mask.Size();
            // The mask is padded by one pixel on every side, so the true pixels on the image
            // border still count as edge pixels after erosion.
            byte[,] bigger = new byte[size.Height + 2, size.Width + 2];
            Insert.Region(ref bigger, mask, new Point(1, 1));
            Edges.ByErosion(ref bigger, bigger);
            // Cropping back at offset (1, 1) returns perimeter points in the original mask's
            // coordinates.
            Extent.ExtractRegion(ref bigger, bigger, new Rectangle(new Point(1, 1), size));
            Point[] perimeter = null;
            General.PixelsFromMask(ref perimeter, bigger);
            return perimeter;
        }

        /// <summary>
        /// Gets the rough corners of the right angled bounding rectangle of the coverslip
        /// </summary>
        /// <param name="mask">The coverslip mask</param>
        /// <returns>The rectangle corners</returns>
        public static Point[] BoundingRectCorners(this byte[,] mask)
        {
            Rectangle boundingRect = mask.BoundingRect();
            // The corners are returned in order: top-left, top-right, bottom-right (Corner),
            // bottom-left.
            return new Point[] { boundingRect.Location, new Point(boundingRect.Right, boundingRect.Top), boundingRect.Corner(), new Point(boundingRect.Left, boundingRect.Bottom) };
        }

        /// <summary>
        /// Returns the perimeter points of the mask that are closest to the bounding rect corners
        /// </summary>
        /// <param name="mask">The coverslip mask</param>
        /// <returns>The nearby coverslip perimeter points</returns>
        public static Point[] NearestToCorners(this byte[,] mask)
        {
            var perimeterPoints = mask.PerimeterPoints();
            // The result follows the corner order of BoundingRectCorners. Two corners can map to
            // the same perimeter point.
            return mask.BoundingRectCorners().Select(p => perimeterPoints.NearestTo(p)).ToArray();
        }
    }
}
