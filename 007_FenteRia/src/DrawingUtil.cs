/*
 * Extension methods for System.Drawing value types: componentwise Size and Point arithmetic, grid
 * snapping, distances and point paths, clamping and bounding rectangles, and per-channel colour
 * transforms. Grid snapping chains a rounding-down or rounding-up division with a multiplication
 * by the same grid. Most division helpers first pass the divisor to ValidateNonNegative, which
 * throws ArgumentException for negative input. The class holds no state, so the methods can be
 * called in any order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace FenteRia
{
    public static class DrawingUtil
    {

        #region Geometry

        #region Size Methods

        public static Size MinWith(this Size s1, Size s2)
        {
            return new Size(
                Math.Min(s1.Width, s2.Width),
                Math.Min(s1.Height, s2.Height)
                );
        }

        public static Size MaxWith(this Size s1, Size s2)
        {
            return new Size(
                Math.Max(s1.Width, s2.Width),
                Math.Max(s1.Height, s2.Height)
                );
        }

        /// <summary>
        /// Each component is divided by its own divisor component with truncating integer division,
        /// e.g. (7,5) by (2,2) gives (3,2).
        /// </summary>
        public static Size DivideBy(this Size s, Size divisor)
        {
            divisor.ValidateNonNegative("divisor");
            return new Size(
                s.Width / divisor.Width,
                s.Height / divisor.Height
                );
        }

        public static Size DivideBy(this Size s, int divisor)
        {
            divisor.ValidateNonNegative("divisor");
            return new Size(
                s.Width / divisor,
                s.Height / divisor
                );
        }

        /// <summary>
        /// Rounds each quotient up by adding divisor − 1 before dividing, e.g. width 7 by 2 gives
        /// 8/2 = 4, as does 8; this ceiling holds for non-negative sizes.
        /// </summary>
        public static Size DivideUp(this Size s, int divisor)
        {
            divisor.ValidateNonNegative("divisor");
            return new Size(
                (s.Width + divisor - 1) / divisor,
                (s.Height + divisor - 1) / divisor
                );
        }

        public static Size DivideUp(this Size s, Size divisor)
        {
            divisor.ValidateNonNegative("divisor");
            return new Size(
                (s.Width + divisor.Width - 1) / divisor.Width,
                (s.Height + divisor.Height - 1) / divisor.Height
                );
        }

        public static Size MultiplyBy(this Size s, int factor)
        {
            return new Size(s.Width * factor, s.Height * factor);
        }

        public static Size MultiplyBy(this Size s, float factor)
        {
            return new Size((int)(s.Width * factor), (int)(s.Height * factor));
        }

        public static Size MultiplyBy(this Size s, Size other)
        {
            return new Size(s.Width * other.Width, s.Height * other.Height);
        }

        /// <summary>
        /// Rounds each dimension down to a multiple of gridSize, e.g. 13 with grid 5 gives 13/5*5 =
        /// 10.
        /// </summary>
        public static Size SnapToGrid(this Size s, int gridSize)
        {
            return s.DivideBy(gridSize).MultiplyBy(gridSize);
        }

        /// <summary>
        /// Rounds each dimension up to a multiple of gridSize, e.g. 13 with grid 5 gives 15, while
        /// 15 stays 15.
        /// </summary>
        public static Size SnapToGridUp(this Size s, int gridSize)
        {
            return s.DivideUp(gridSize).MultiplyBy(gridSize);
        }

        public static Size SnapToGrid(this Size s, Size gridSize)
        {
            return s.DivideBy(gridSize).MultiplyBy(gridSize);
        }

        public static Size SnapToGridUp(this Size s, Size gridSize)
        {
            return s.DivideUp(gridSize).MultiplyBy(gridSize);
        }

        public static int Area(this Size s)
        {
            return s.Width * s.Height;
        }

        public static void ValidateNonNegative(this int x)
        {
            ValidateNonNegative(x, null);
        }

        /// <summary>
        /// A null or empty name produces an exception without a parameter name; zero passes the
        /// check.
        /// </summary>
        public static void ValidateNonNegative(this int x, string name)
        {
            if (x < 0)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("Negative value not allowed");
                }
                else
                {
                    throw new ArgumentException("Negative value not allowed", name);
                }
            }
        }

        public static void ValidateNonNegative(this Size size)
        {
            ValidateNonNegative(size, null);
        }

        public static void ValidateNonNegative(this Size s, string name)
        {
            if (s.Width < 0 || s.Height < 0)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("Negative value not allowed");
                }
                else
                {
                    throw new ArgumentException("Negative value not allowed", name);
                }
            }
        }

        #endregion Size Methods

        #region Point Methods

        /// <summary>
        /// Right and Bottom are X + Width and Y + Height, so this is the point just past the
        /// rectangle's last column and row.
        /// </summary>
        public static Point Corner(this Rectangle r)
        {
            return new Point(r.Right, r.Bottom);
        }

        public static Size Subtract(this Point pt1, Point pt2)
        {
            return new Size(pt1.X - pt2.X, pt1.Y - pt2.Y);
        }

        public static Point MultiplyBy(this Point p, int factor)
        {
            return new Point(p.X * factor, p.Y * factor);
        }

        public static Point MultiplyBy(this Point p, float factor)
        {
            return new Point((int)(p.X * factor), (int)(p.Y * factor));
        }

        public static Point MultiplyBy(this Point p, Size factor)
        {
            return new Point(p.X * factor.Width, p.Y * factor.Height);
        }

        public static Point DivideBy(this Point p, int divisor)
        {
            divisor.ValidateNonNegative("divisor");
            return new Point(p.X / divisor, p.Y / divisor);
        }

        public static Point DivideBy(this Point p, Size divisor)
        {
            divisor.ValidateNonNegative("divisor");
            return new Point(p.X / divisor.Width, p.Y / divisor.Height);
        }

        public static Point DivideUp(this Point s, int divisor)
        {
            divisor.ValidateNonNegative("divisor");
            return new Point(
                (s.X + divisor - 1) / divisor,
                (s.Y + divisor - 1) / divisor
                );
        }

        public static Point DivideUp(this Point s, Size divisor)
        {
            divisor.ValidateNonNegative("divisor");
            return new Point(
                (s.X + divisor.Width-1) / divisor.Width,
                (s.Y + divisor.Height-1) / divisor.Height
                );
        }

        public static Point SnapToGrid(this Point s, int gridSize)
        {
            return s.DivideBy(gridSize).MultiplyBy(gridSize);
        }

        /// <summary>
        /// Snaps to the next grid point up and to the right.
        /// </summary>
        public static Point SnapToGridUp(this Point s, int gridSize)
        {
            return s.DivideUp(gridSize).MultiplyBy(gridSize);
        }

        public static Point SnapToGrid(this Point s, Size gridSize)
        {
            return s.DivideBy(gridSize).MultiplyBy(gridSize);
        }

        public static Point SnapToGridUp(this Point s, Size gridSize)
        {
            return s.DivideUp(gridSize).MultiplyBy(gridSize);
        }

        public static Size ToSize(this Point p)
        {
            return new Size(p.X, p.Y);
        }

        public static float DistanceTo(this Point p, Point q)
        {
            return (float)Math.Sqrt(Math.Pow((p.X - q.X), 2) + Math.Pow((p.Y - q.Y), 2));
        }

        /// <summary>
        /// Zero inside the rectangle; otherwise each axis adds its gap to the nearest edge, or
        /// nothing within that axis's span, e.g. (0,0) against a 10×10 rectangle at (5,5) gives
        /// gaps −5 and −5, about 7.07.
        /// </summary>
        public static double DistanceTo(this Point p, Rectangle other)
        {
            if (other.Contains(p))
            {
                return 0.0;
            }
            int dx; //x-component
            int dy; //y-component
            if (p.X < other.Left)
            {
                dx = p.X - other.Left;
            }
            else if (p.X > other.Right)
            {
                dx = p.X - other.Right;
            }
            else
            {
                dx = 0;
            }
            if (p.Y < other.Top)
            {
                dy = p.Y - other.Top;
            }
            else if (p.Y > other.Bottom)
            {
                dy = p.Y - other.Bottom;
            }
            else
            {
                dy = 0;
            }
            return Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
        }

        /// <summary>
        /// Lists the integer points from p to q inclusive, one per unit step along the axis with
        /// the larger change, e.g. (0,0) to (3,1) gives (0,0), (1,0), (2,0), (3,1).
        /// </summary>
        public static IEnumerable<Point> SegmentTo(this Point p, Point q)
        {
            if (p == q)
            {
                return new Point[] { q };
            }
            int dx = q.X - p.X;
            int dy = q.Y - p.Y;
            // Equal changes take the vertical branch; either way the delta passed as a is nonzero
            // because p differs from q, so MakeSegment's slope division is defined.
            if (Math.Abs(dx) > Math.Abs(dy))
            {
                return MakeSegment(dx, dy, p, true);
            }
            else
            {
                return MakeSegment(dy, dx, p, false);
            }
        }

        /// <summary>
        /// a is the change along the stepping axis and b along the other; horizontal says whether
        /// the stepping axis is X, and coordinates are swapped back when each point is built.
        /// </summary>
        static Point[] MakeSegment(int a, int b, Point p, bool horizontal)
        {
            float segSlope = (float)b / (float)a;
            int aSign = Math.Sign(a);
            // aSign * a is the absolute value of a, plus one so both endpoints are included.
            int nPoints = aSign * a + 1;
            Point[] rv = new Point[nPoints];
            int a1 = horizontal ? p.X : p.Y;
            int b1 = horizontal ? p.Y : p.X;
            for (int i = 0; i < nPoints; ++i)
            {
                int a2 = i * aSign; //ranges from 0 to (q.X - p.X), or (q.Y - p.Y) in the other case
                // The whole value b1 + slope × step is truncated toward zero, so with b1 = 0 and
                // slope −1/3, step 2 gives −0.67 and lands on 0, not −1.
                int b2 = (int)(b1 + segSlope * a2);
                int an = a1 + a2;
                rv[i] = horizontal ? new Point(an, b2) : new Point(b2, an);
            }
            return rv;
        }

        public static int Area(this Point p)
        {
            return p.X * p.Y;
        }

        /// <summary>
        /// Clamps into the rectangle's pixels; Right and Bottom are exclusive, so the upper limits
        /// are Right − 1 and Bottom − 1, e.g. (12,−3) in a 10×10 rectangle at (0,0) becomes (9,0).
        /// </summary>
        public static Point FitWithin(this Point p, Rectangle r)
        {
            int x = p.X < r.Left ? r.Left : p.X >= r.Right ? r.Right - 1 : p.X;
            int y = p.Y < r.Top ? r.Top : p.Y >= r.Bottom ? r.Bottom - 1 : p.Y;
            return new Point(x, y);
        }

        public static Point NearestTo(this Point p, IEnumerable<Point> otherPoints)
        {
            return NearestTo(otherPoints, p);
        }

        /// <summary>
        /// Linear scan for the point closest to q; strict less-than keeps the earliest of equally
        /// distant points. Any, First and Skip each enumerate the sequence, so it must yield the
        /// same items each time.
        /// </summary>
        public static Point NearestTo(this IEnumerable<Point> points, Point q)
        {
            if (!points.Any())
            { throw new ArgumentException("Argument must be nonempty"); }

            //Loop to keep track of the minimum
            Point roughApproximation = points.First();
            float roughDist = roughApproximation.DistanceTo(q);

            foreach (var p in points.Skip(1))
            {
                float pDist = p.DistanceTo(q);
                if (pDist < roughDist)
                {
                    roughApproximation = p;
                    roughDist = pDist;
                }
            }
            return roughApproximation;
        }

        /// <summary>
        /// Squared distance without a square root, e.g. (3,4) to (0,0) gives 25.
        /// </summary>
        public static int AreaTo(this Point p, Point to)
        {
            int dx = p.X - to.X;
            int dy = p.Y - to.Y;
            return dx * dx + dy * dy;
        }

        #endregion Point Methods

        #region PointF Methods

        public static SizeF ToSizeF(this PointF p)
        {
            return new SizeF(p.X, p.Y);
        }

        public static PointF MultiplyBy(this PointF p, float factor)
        {
            return new PointF(p.X * factor, p.Y * factor);
        }

        /// <summary>
        /// Clamps with Right and Bottom themselves allowed, unlike the integer FitWithin, which
        /// stops one short.
        /// </summary>
        public static PointF Contain(this PointF p, RectangleF r)
        {
            float x = p.X < r.Left ? r.Left : p.X > r.Right ? r.Right : p.X;
            float y = p.Y < r.Top ? r.Top : p.Y > r.Bottom ? r.Bottom : p.Y;
            return new PointF(x, y);
        }

        #endregion PointF Methods

        #region List<Point> methods

        /// <summary>
        /// Returns a rectangle encompassing the set of points.
        /// </summary>
        /// <param name="inclusive">whether the points should be considered inclusive (i.e. add 1 to x2 and y2)</param>
        public static Rectangle BoundsRect(this List<Point> points, bool inclusive = false)
        {
            // Guards the Min and Max calls below, which would throw on an empty list.
            if (points.Count == 0)
            {
                return Rectangle.Empty;
            }
            var x1 = points.Min(a => a.X);
            var x2 = points.Max(a => a.X);
            var y1 = points.Min(a => a.Y);
            var y2 = points.Max(a => a.Y);

            // Inclusive treats each point as a one-unit pixel, e.g. points (1,2) and (4,3) give a
            // 3×1 rectangle without it and 4×2 with it.
            if (inclusive)
            {
                ++x2;
                ++y2;
            }

            return new Rectangle(x1, y1, x2 - x1, y2 - y1);
        }

        #endregion List<Point> methods

        #region Rectangle methods

        /// <summary>
        /// Location and size are scaled and truncated separately, e.g. Left 1, Width 1 times 1.5
        /// gives Right 2, whereas Right 2 times 1.5 is 3.
        /// </summary>
        public static Rectangle MultiplyBy(this Rectangle r, float factor)
        {
            return new Rectangle(
                (int)(r.Left * factor),
                (int)(r.Top * factor),
                (int)(r.Width * factor),
                (int)(r.Height * factor));
        }

        public static Rectangle MultiplyBy(this Rectangle r, int factor)
        {
            return new Rectangle(
                r.Left * factor,
                r.Top * factor,
                r.Width * factor,
                r.Height * factor);
        }

        /// <summary>
        /// Adds half the size, truncated, to the location, e.g. a 5×5 rectangle at (0,0) has centre
        /// (2,2).
        /// </summary>
        public static Point Center(this Rectangle r)
        {
            return r.Location + r.Size.DivideBy(2);
        }

        public static Rectangle DivideBy(this Rectangle r, int factor)
        {
            return new Rectangle(
                r.Left / factor,
                r.Top / factor,
                r.Width / factor,
                r.Height / factor);
        }

        /// <summary>
        /// Given a rectangle that's too large on one or more sides, returns a version of <paramref name="r"/>
        /// that fits within the box, by moving it on one or more axes, if possible. If its width or height exceeds
        /// <paramref name="box"/>, that dimension is left alone.
        /// </summary>
        public static Rectangle FitWithin(this Rectangle r, Rectangle box)
        {
            r = new Rectangle(r.Location, r.Size); // make a copy
            // Bottom and right are corrected before top and left, so a rectangle taller or wider
            // than box ends aligned with box's top or left edge, e.g. one 20 high at y 5 in a box
            // spanning 0 to 10 moves to −10, then to 0.
            if (box.Bottom < r.Bottom)
            {
                r.Offset(0, box.Bottom - r.Bottom);
            }
            if (box.Right < r.Right)
            {
                r.Offset(box.Right - r.Right, 0);
            }
            if (box.Top > r.Top)
            {
                r.Offset(0, box.Top - r.Top);
            }
            if (box.Left > r.Left)
            {
                r.Offset(box.Left - r.Left, 0);
            }
            return r;
        }

        public static Rectangle RelativeTo(this Rectangle r, Point origin)
        {
            return new Rectangle(r.Location - origin.ToSize(), r.Size);
        }

        /// <summary>
        /// Returns the smallest rectangle that contains all of the specified rectangles.
        /// </summary>
        /// <param name="source">rectangles</param>
        public static Rectangle BoundsRect(this IEnumerable<Rectangle> source)
        {
            // Empty rectangles are dropped because Union with one would stretch the bounds to its
            // location at (0,0); the Empty seed gives way to the first nonempty rectangle, and
            // with none the result is Rectangle.Empty.
            return source.Where(a => !a.IsEmpty).Aggregate(Rectangle.Empty, (a, b) =>
                a.IsEmpty ? b : Rectangle.Union(a, b)
            );
        }

        #endregion Rectangle methods

        #endregion Geometry

        #region Images, Bitmaps, Colors

        /// <summary>
        /// Each of R, G and B indexes the table directly, so lut needs 256 entries to cover every
        /// byte; the three-argument FromArgb makes the result fully opaque.
        /// </summary>
        public static Color ApplyLut(this Color c, byte[] lut)
        {
            return Color.FromArgb(
                lut[c.R],
                lut[c.G],
                lut[c.B]
                );
        }

        /// <summary>
        /// Subtracts each channel from 255, e.g. (200,10,0) becomes (55,245,255); alpha is not
        /// carried over.
        /// </summary>
        public static Color Complement(this Color c)
        {
            return Color.FromArgb(
                byte.MaxValue - c.R,
                byte.MaxValue - c.G,
                byte.MaxValue - c.B
                );
        }

        /// <summary>
        /// Scales each channel by scale/255, e.g. red 200 with scale 128 gives 25600/255 = 100; the
        /// product is at most 255 × 255, so the quotient fits in a byte.
        /// </summary>
        public static Color ScaleBy(this Color c, byte scale)
        {
            const int maxCol = byte.MaxValue;
            return Color.FromArgb(
                (byte)(c.R * scale / maxCol),
                (byte)(c.G * scale / maxCol),
                (byte)(c.B * scale / maxCol)
                );
        }

        #endregion Images, Bitmaps, Colors
    } //end class DrawingUtil
}
