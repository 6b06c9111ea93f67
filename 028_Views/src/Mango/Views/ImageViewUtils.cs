/*
 * Rectangle and point helpers for image views, plus two extension methods that render a cube. The
 * geometry helpers return new values, except ShrinkToAspectRatio and GrowToAspectRatio, which
 * change the passed rectangle through ref. Both render methods wrap the cube in a DataCart inside
 * a fresh FieldVan and hand that van to the view settings.
 */
using System;
using System.Drawing;
using Mango.Data;

namespace Mango.Views {
    public static partial class ImageViewUtils {
        /// <summary>
        /// Accepts the two corners in any order: the location takes the smaller X and Y, and the
        /// size takes the absolute differences, e.g. (10,20) and (4,30) give location (4,20) and
        /// size 6x10.
        /// </summary>
        public static Rectangle BuildRectangle(Point initialPoint, Point finalPoint) {
            Point point = new Point();
            Size size = new Size();
            point.X = initialPoint.X <= finalPoint.X ? initialPoint.X : finalPoint.X;
            point.Y = initialPoint.Y <= finalPoint.Y ? initialPoint.Y : finalPoint.Y;
            size.Width = Math.Abs(initialPoint.X - finalPoint.X);
            size.Height = Math.Abs(initialPoint.Y - finalPoint.Y);
            return new Rectangle(point, size);
        }

        /// <summary>
        /// Scales about the center, truncating offsets and sizes toward zero, e.g. (0,0,100,50)
        /// times 0.5 gives (25,12,50,25), with the 12.5 Y offset cut to 12; multipliers above 1
        /// give negative offsets.
        /// </summary>
        public static Rectangle ScaleRectangle(Rectangle rect,
                                               double multiplier) {
            double scaledWidth = rect.Width * multiplier;
            double scaledHeight = rect.Height * multiplier;
            int x = rect.X + (int)((rect.Width - scaledWidth) / 2.0);
            int y = rect.Y + (int)((rect.Height - scaledHeight) / 2.0);
            int width = (int)scaledWidth;
            int height = (int)scaledHeight;
            return new Rectangle(x, y, width, height);
        }

        public static Point GetCenter(Rectangle rect) {
            int x = rect.X + rect.Width / 2;
            int y = rect.Y + rect.Height / 2;
            return new Point(x, y);
        }

        public static Rectangle CenterRectangle(Rectangle rect,
                                                Point center) {
            // Integer halving matches GetCenter, so width 5 centered on X 10 gives left 8, whose
            // GetCenter is 10 again.
            int left = center.X - rect.Width / 2;
            int top = center.Y - rect.Height / 2;
            return new Rectangle(left, top, rect.Width, rect.Height);
        }

        public static Rectangle KeepRectangleWithin(this Rectangle lhs,
                                                    Rectangle container) {
            // A rectangle already inside is returned as is; one larger than the container in
            // either dimension cannot be moved inside, so it throws.
            if (container.Contains(lhs))
                return lhs;
            if (lhs.Width > container.Width || lhs.Height > container.Height)
                throw new InvalidOperationException("Cannot fit this rectangle within passed container rectangle !");
            Point location = lhs.Location;
            if (lhs.Location.X < container.Location.X) {
                location.X = container.Location.X;
            }
            if (lhs.Location.Y < container.Location.Y) {
                location.Y = container.Location.Y;
            }
            // Right and bottom checks come last and would win a conflict with left and top, but a
            // conflict needs a size larger than the container's, which was rejected above.
            // Example: container (0,0,100,100) and (90,10,20,20) has Right 110, so X becomes 80.
            if (lhs.Right > container.Right) {
                location.X = container.Right - lhs.Width;
            }
            if (lhs.Bottom > container.Bottom) {
                location.Y = container.Bottom - lhs.Height;
            }
            lhs.Location = location;
            return lhs;
        }

        public static void ShrinkToAspectRatio(ref Rectangle rect,
                                               Rectangle aspectRect) {
            double aspectRatio = aspectRect.Width / (double) aspectRect.Height;
            double widthForHeight = rect.Height * aspectRatio;
            double heightForWidth = rect.Width / aspectRatio;
            // Cuts only the dimension that is too large: with a 200x100 aspect (ratio 2), 300x100
            // becomes 200x100 and 100x100 becomes 100x50.
            if ((int)widthForHeight < rect.Width) {
                rect.Width = (int)widthForHeight;
            }
            else {
                rect.Height = (int)heightForWidth;
            }
        }

        public static void GrowToAspectRatio(ref Rectangle rect,
                                         Rectangle aspectRect) {
            double aspectRatio = aspectRect.Width / (double) aspectRect.Height;
            double widthForHeight = rect.Height * aspectRatio;
            double heightForWidth = rect.Width / aspectRatio;
            // Enlarges one dimension instead: with ratio 2, 100x100 becomes 200x100 and 300x100
            // becomes 300x150.
            if ((int)heightForWidth < rect.Height) {
                rect.Width = (int)widthForHeight;
            }
            else {
                rect.Height = (int)heightForWidth;
            }
        }

        public static void RenderToImage(this ICube cube,
                                         Image image,
                                         ImageViewTypeSettings vs) {
            FieldVan fieldVan = new FieldVan();
            fieldVan.AddCart(new DataCart(cube));
            using (var graphics = Graphics.FromImage(image)) {
                // The source spans the van's full size and the destination the whole image; the
                // Graphics is disposed once DrawTo returns.
                var sourceRect = new Rectangle(Point.Empty, fieldVan.Size);
                var destRect = new Rectangle(Point.Empty, image.Size);
                vs.DrawTo(graphics, destRect, sourceRect, fieldVan);
            }
        }

        public static byte[,,] RenderToBgrArray(this ICube cube,
                                                ImageViewTypeSettings vs) {
            FieldVan fieldVan = new FieldVan();
            fieldVan.AddCart(new DataCart(cube));
            // Uses the same van setup as RenderToImage, but the settings return the pixel array
            // directly.
            return vs.DrawToBgrArray(fieldVan);
        }
    }
}
