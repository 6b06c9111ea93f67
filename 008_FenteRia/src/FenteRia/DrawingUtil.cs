using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Linq;

namespace FenteRia
{
    /// <summary>
    /// Utility methods for doing math on <see cref="System.Drawing.Size" /> or <see cref="System.Drawing.Point" />
    /// objects.
    /// </summary>
    /// <remarks>
    /// <para>Extension methods are invoked by putting the first value before the function
    /// name. For example: <c>mySize.MinWith(new Size(10, 10))</c></para>
    /// <para>Some of these functions are similar to methods already present on the Size and Point structures,
    /// but are included here to provide a coherent list of functions which can be applied to both Sizes
    /// and Points. For example, you can add two points using: <c>myPoint + anotherPoint</c>, but to divide
    /// a point by a number you would use: <c>myPoint.DivideBy(2)</c>.</para>
    /// </remarks>
    public static class DrawingUtil
    {
        /// <summary>
        /// Given two sizes, returns a size which is the smaller width and smaller height of the given sizes.
        /// </summary>
        public static Size MinWith(this Size s1, Size s2)
        {
            return new Size(Math.Min(s1.Width, s2.Width), Math.Min(s1.Height, s2.Height));
        }

        /// <summary>
        /// Given two sizes, returns a size which is the larger width and larger height of the given sizes.
        /// </summary>
        public static Size MaxWith(this Size s1, Size s2)
        {
            return new Size(Math.Max(s1.Width, s2.Width), Math.Max(s1.Height, s2.Height));
        }

        /// <summary>
        /// Divides the given size componentwise and returns the resulting dimensions, rounding down
        /// to the nearest integer.
        /// </summary>
        public static Size DivideBy(this Size s, Size divisor)
        {
            divisor.ValidateNonNegative("divisor");
            return new Size(s.Width / divisor.Width, s.Height / divisor.Height);
        }

        /// <summary>
        /// Divides the given size by a number that defines the new size, rounding toward zero.
        /// </summary>
        public static Size DivideBy(this Size s, int divisor)
        {
            divisor.ValidateNonNegative("divisor");
            // Integer division truncates toward zero, so for a negative width such as -7 divided
            // by 2 the result is -3, not -4. A divisor of 0 passes the check and then throws
            // DivideByZeroException.
            return new Size(s.Width / divisor, s.Height / divisor);
        }

        /// <summary>
        /// Divides the given size by a number that defines the new size, rounding away from zero.
        /// </summary>
        public static Size DivideUp(this Size s, int divisor)
        {
            divisor.ValidateNonNegative("divisor");
            // Adding divisor - 1 before dividing rounds a non-negative value up: 7 becomes (7 + 2
            // - 1) / 3 = 3. The shift is only right when the width or height is non-negative, and
            // a value near int.MaxValue overflows before the division.
            return new Size((s.Width + divisor - 1) / divisor, (s.Height + divisor - 1) / divisor);
        }


        /// <summary>
        /// Divides the given size componentwise and returns the resulting dimensions, rounding upwards
        /// to the next integer.
        /// </summary>
        public static Size DivideUp(this Size s, Size divisor)
        {
            divisor.ValidateNonNegative("divisor");
            // Each component is rounded up by the same divisor - 1 shift, so 10 by 4 gives (10 +
            // 3) / 4 = 3. A zero width or height in the divisor passes validation and then throws
            // DivideByZeroException.
            return new Size((s.Width + divisor.Width - 1) / divisor.Width, (s.Height + divisor.Height - 1) / divisor.Height);
        }

        /// <summary>
        /// Multiplies the width and height of the given size by an integer.
        /// </summary>
        public static Size MultiplyBy(this Size s, int factor)
        {
            return new Size(s.Width * factor, s.Height * factor);
        }

        /// <summary>
        /// Multiplies the width and height of the given size by a floating-point number. The resulting
        /// values are rounded towards zero.
        /// </summary>
        public static Size MultiplyBy(this Size s, float factor)
        {
            // The cast truncates toward zero, so 5 * 1.5f = 7.5 gives 7.
            return new Size((int)(s.Width * factor), (int)(s.Height * factor));
        }

        /// <summary>
        /// Multiplies the given size componentwise by another size.
        /// </summary>
        public static Size MultiplyBy(this Size s, Size other)
        {
            return new Size(s.Width * other.Width, s.Height * other.Height);
        }

        /// <summary>
        /// Aligns the width and height of the size with the given grid size, rounding down to the next multiple of
        /// the grid dimensions.
        /// </summary>
        public static Size SnapToGrid(this Size s, int gridSize)
        {
            // The down-division must come before the multiplication so that the remainder is
            // dropped. For example, 23 on a grid of 10 becomes 2 * 10 = 20.
            return s.DivideBy(gridSize).MultiplyBy(gridSize);
        }

        /// <summary>
        /// Aligns the width and height of the size with the given grid size, rounding up to the next multiple
        /// of the grid dimensions.
        /// </summary>
        public static Size SnapToGridUp(this Size s, int gridSize)
        {
            // Rounding the division up before multiplying gives the next multiple: 23 on a grid of
            // 10 becomes 3 * 10 = 30. A value that is already a multiple stays unchanged, so 20
            // stays 20.
            return s.DivideUp(gridSize).MultiplyBy(gridSize);
        }

        /// <summary>
        /// Aligns the width and height of the size with the given grid size, rounding down to the next multiple of
        /// the grid dimensions.
        /// </summary>
        public static Size SnapToGrid(this Size s, Size gridSize)
        {
            return s.DivideBy(gridSize).MultiplyBy(gridSize);
        }

        /// <summary>
        /// Aligns the width and height of the size with the given grid size, rounding up to the next multiple
        /// of the grid dimensions.
        /// </summary>
        public static Size SnapToGridUp(this Size s, Size gridSize)
        {
            return s.DivideUp(gridSize).MultiplyBy(gridSize);
        }

        /// <summary>
        /// Calculates the area of a size, which is width multiplied by height.
        /// </summary>
        public static int Area(this Size s)
        {
            return s.Width * s.Height;
        }

        /// <summary>
        /// Verifies that a value is non-negative. If this function does not throw an exception,
        /// the given value is non-negative.
        /// </summary>
        /// <param name="x">value to check.</param>
        /// <exception cref="ArgumentException">If <paramref name="x" /> is negative.</exception>
        public static void ValidateNonNegative(this int x)
        {
            x.ValidateNonNegative(null);
        }

        /// <summary>
        /// Verifies that a value is non-negative. If this function does not throw an exception,
        /// the given value is non-negative.
        /// </summary>
        /// <param name="x">value to check.</param>
        /// <param name="name">name of argument being validated.</param>
        /// <exception cref="ArgumentException">If <paramref name="x" /> is negative.</exception>
        public static void ValidateNonNegative(this int x, string name)
        {
            if (x < 0)
            {
                // An empty or null name gets the overload without a parameter name, so that
                // ParamName is never set to an empty string.
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("Value is negative.");
                }
                else
                {
                    throw new ArgumentException("Value is negative.", name);
                }
            }
        }

        /// <summary>
        /// Verifies that a size has a non-negative width and height. If this function does not throw an exception,
        /// the given value is non-negative.
        /// </summary>
        /// <param name="size">value to check.</param>
        /// <exception cref="ArgumentException">If <paramref name="size" /> has a negative width or height.</exception>
        public static void ValidateNonNegative(this Size size)
        {
            size.ValidateNonNegative(null);
        }

        /// <summary>
        /// Verifies that a size has a non-negative width and height. If this function does not throw an exception,
        /// the given value is non-negative.
        /// </summary>
        /// <param name="s">value to check.</param>
        /// <param name="name">name of the argument being validated.</param>
        /// <exception cref="ArgumentException">If <paramref name="s" /> has a negative width or height.</exception>
        public static void ValidateNonNegative(this Size s, string name)
        {
            // Zero is accepted, so callers that divide by this size can still hit
            // DivideByZeroException.
            if (s.Width < 0 || s.Height < 0)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("Size has negative Width or Height.");
                }
                else
                {
                    throw new ArgumentException("Size has negative Width or Height.", name);
                }
            }
        }

        /// <summary>
        /// Returns the Point corresponding to the lower-right corner of a rectangle.
        /// </summary>
        public static Point Corner(this Rectangle r)
        {
            // Right and Bottom are exclusive edges, so this corner lies one pixel outside the
            // rectangle.
            return new Point(r.Right, r.Bottom);
        }

        /// <summary>
        /// Finds the <see cref="Size" /> between two points, defined by subtracting the second point
        /// from the first.
        /// </summary>
        public static Size Subtract(this Point pt1, Point pt2)
        {
            return new Size(pt1.X - pt2.X, pt1.Y - pt2.Y);
        }

        /// <summary>
        /// Multiplies each component of the point by an integer argument.
        /// </summary>
        public static Point MultiplyBy(this Point p, int factor)
        {
            return new Point(p.X * factor, p.Y * factor);
        }

        /// <summary>
        /// Multiplies each component of the point by a floating-point argument, rounding each component
        /// towards zero.
        /// </summary>
        public static Point MultiplyBy(this Point p, float factor)
        {
            return new Point((int)(p.X * factor), (int)(p.Y * factor));
        }

        /// <summary>
        /// Multiplies each component of the point by the components of another <see cref="Size" /> object.
        /// </summary>
        public static Point MultiplyBy(this Point p, Size factor)
        {
            return new Point(p.X * factor.Width, p.Y * factor.Height);
        }

        /// <summary>
        /// Divides each component of the point by the argument, rounding each component towards zero.
        /// </summary>
        public static Point DivideBy(this Point p, int divisor)
        {
            divisor.ValidateNonNegative("divisor");
            return new Point(p.X / divisor, p.Y / divisor);
        }

        /// <summary>
        /// Divides each component of the point by the corresponding component of a <see cref="Size" /> object,
        /// rounding each value towards zero.
        /// </summary>
        public static Point DivideBy(this Point p, Size divisor)
        {
            divisor.ValidateNonNegative("divisor");
            return new Point(p.X / divisor.Width, p.Y / divisor.Height);
        }

        /// <summary>
        /// Divides each component of the point by the argument, rounding each component away from zero.
        /// </summary>
        public static Point DivideUp(this Point s, int divisor)
        {
            divisor.ValidateNonNegative("divisor");
            // The divisor - 1 shift is applied in the direction of each coordinate's sign. For X = -5
            // and a divisor of 3 the result is (-5 - 2) / 3 = -2, which is away from zero.
            return new Point((s.X + Math.Sign(s.X) * (divisor - 1)) / divisor, (s.Y + Math.Sign(s.Y) * (divisor - 1)) / divisor);
        }

        /// <summary>
        /// Divides each component of the point by the corresponding component of a <see cref="Size" /> object,
        /// rounding each value away from zero.
        /// </summary>
        public static Point DivideUp(this Point s, Size divisor)
        {
            divisor.ValidateNonNegative("divisor");
            return new Point((s.X + Math.Sign(s.X) * (divisor.Width - 1)) / divisor.Width, (s.Y + Math.Sign(s.Y) * (divisor.Height - 1)) / divisor.Height);
        }

        /// <summary>
        /// Aligns the point with a grid of the given size, rounding the result towards zero.
        /// That is, this treats the given point location as an approximate location from the grid.
        /// </summary>
        public static Point SnapToGrid(this Point s, int gridSize)
        {
            // Truncation moves a negative coordinate toward zero: -23 on a grid of 10 becomes -20.
            return s.DivideBy(gridSize).MultiplyBy(gridSize);
        }

        /// <summary>
        /// Aligns the point with a grid of the given size, rounding the result away from zero.
        /// That is, this treats the given point location as an approximate location from the grid.
        /// </summary>
        public static Point SnapToGridUp(this Point s, int gridSize)
        {
            return s.DivideUp(gridSize).MultiplyBy(gridSize);
        }

        /// <summary>
        /// Aligns the point with a grid of the given size, rounding the result towards zero.
        /// That is, this treats the given point location as an approximate location from the grid.
        /// </summary>
        public static Point SnapToGrid(this Point s, Size gridSize)
        {
            return s.DivideBy(gridSize).MultiplyBy(gridSize);
        }

        /// <summary>
        /// Aligns the point with a grid of the given size, rounding the result away from zero.
        /// That is, this treats the given point location as an approximate location from the grid.
        /// </summary>
        public static Point SnapToGridUp(this Point s, Size gridSize)
        {
            return s.DivideUp(gridSize).MultiplyBy(gridSize);
        }

        public static Size ToSize(this Point p)
        {
            return new Size(p.X, p.Y);
        }

        /// <summary>
        /// Calculates the distance between two points using the Pythagorean theorem.
        /// </summary>
        public static float DistanceTo(this Point p, Point q)
        {
            // The return value is narrowed to float. For points (0,0) and (3,4) the distance is
            // exactly 5.
            return (float)Math.Sqrt(Math.Pow(p.X - q.X, 2) + Math.Pow(p.Y - q.Y, 2));
        }

        /// <summary>
        /// Calculates the distance between a point and a rectangle.
        /// </summary>
        public static double DistanceTo(this Point p, Rectangle other)
        {
            // Contains treats Right and Bottom as outside, so a point on those edges falls through
            // the check. It then gets dx = 0 and dy = 0 and still returns 0.
            if (other.Contains(p))
            {
                return 0;
            }
            int dx = 0;
            int dy = 0;

            // When the point is beyond an edge on one axis only, the other delta stays 0 and the
            // distance becomes the straight perpendicular gap.
            if (p.X < other.Left)
                dx = p.X - other.Left;
            else if (p.X > other.Right)
                dx = p.X - other.Right;
            else
                dx = 0;

            if (p.Y < other.Top)
                dy = p.Y - other.Top;
            else if (p.Y > other.Bottom)
                dy = p.Y - other.Bottom;
            else
                dy = 0;

            return Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
        }

        /// <summary>
        /// Returns a list of points along the straight line between two points.
        /// </summary>
        public static IEnumerable<Point> SegmentTo(this Point p, Point q)
        {
            // With equal endpoints both deltas are zero and MakePointList would divide by a zero
            // major step. This branch returns the single point instead.
            if (p == q)
            {
                return new[] { q };
            }
            int dx = q.X - p.X;
            int dy = q.Y - p.Y;
            // The major axis is the one with the larger change, so each step moves one unit along
            // it and the line has no gaps. When the deltas tie, Y is used as the major axis.
            if (Math.Abs(dx) > Math.Abs(dy))
            {
                return MakePointList(dx, dy, p, true);
            }
            else
            {
                return MakePointList(dy, dx, p, false);
            }
        }

        private static Point[] MakePointList(int majorStep, int minorStep, Point from, bool xIsMajor)
        {
            // The slope is taken against the major axis, so its magnitude is at most 1. For a step
            // of (4,2) the ratio is 0.5.
            float minorRatio = (float)minorStep / majorStep;
            int majorStepSign = Math.Sign(majorStep);
            // Multiplying by the sign gives the absolute length, and the extra 1 includes both
            // endpoints. A delta of -4 gives 5 points.
            int lineLength = majorStepSign * majorStep + 1;
            var points = new Point[lineLength];
            int majorCoord = xIsMajor ? from.X : from.Y;
            int minorCoord = xIsMajor ? from.Y : from.X;
            for (int i = 0; i < lineLength; i++)
            {
                int offset = i * majorStepSign;
                // The cast truncates toward zero instead of rounding. With a ratio of 0.5, offsets
                // 0 through 4 give minor offsets 0, 0, 1, 1, 2.
                int minorNew = (int)(minorCoord + minorRatio * offset);
                int majorNew = majorCoord + offset;
                points[i] = xIsMajor ? new Point(majorNew, minorNew) : new Point(minorNew, majorNew);
            }
            return points;
        }

        /// <summary>
        /// Calculates the point's area: X times Y.
        /// </summary>
        public static int Area(this Point p)
        {
            return p.X * p.Y;
        }

        /// <summary>
        /// Limits a point to the given rectangle. For instance, if <c>r = (0, 0, 100, 100)</c> this
        /// function would convert <c>(-1, 50)</c> to <c>(0, 50)</c>. If the point already fits within
        /// the rectangle, it isn't changed.
        /// </summary>
        public static Point FitWithin(this Point p, Rectangle r)
        {
            // Right and Bottom are exclusive edges, so the clamp uses Right - 1 and Bottom - 1. In
            // (0,0,100,100), the point (150,50) becomes (99,50).
            int x = p.X < r.Left ? r.Left : (p.X >= r.Right ? r.Right - 1 : p.X);
            int y = p.Y < r.Top ? r.Top : (p.Y >= r.Bottom ? r.Bottom - 1 : p.Y);
            return new Point(x, y);
        }

        /// <summary>
        /// Finds the closest point to this point among the given points.
        /// </summary>
        public static Point NearestTo(this Point p, IEnumerable<Point> otherPoints)
        {
            return otherPoints.NearestTo(p);
        }

        /// <summary>
        /// Finds the closest point among the given points to another point.
        /// </summary>
        public static Point NearestTo(this IEnumerable<Point> points, Point q)
        {
            // Any and First each enumerate the source, and Skip enumerates it again, so a lazy
            // sequence is evaluated several times.
            if (!points.Any())
            {
                throw new ArgumentException("Cannot calculate NearestTo for empty Point collection.");
            }
            var closestPoint = points.First();
            float closestDistance = DistanceTo(closestPoint, q);
            foreach (var point in points.Skip(1))
            {
                float thisDistance = DistanceTo(point, q);
                // Strict less-than keeps the earliest point when several are the same distance
                // away.
                if (thisDistance < closestDistance)
                {
                    closestPoint = point;
                    closestDistance = thisDistance;
                }
            }
            return closestPoint;
        }

        /// <summary>
        /// Calculates the squared distance between two points: the sum of the squared differences
        /// of their X and Y coordinates.
        /// </summary>
        public static int AreaTo(this Point p, Point to)
        {
            int dx = p.X - to.X;
            int dy = p.Y - to.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Conversion function.
        /// </summary>
        public static SizeF ToSizeF(this PointF p)
        {
            return new SizeF(p.X, p.Y);
        }

        /// <summary>
        /// Multiplies the X and Y coordinates of the point by a floating-point number, returning a new <see cref="PointF" />.
        /// </summary>
        public static PointF MultiplyBy(this PointF p, float factor)
        {
            return new PointF(p.X * factor, p.Y * factor);
        }

        /// <summary>
        /// Limits this point to the given rectangle, with little regard for boundaries.
        /// That is, if the point falls on or within the edges of the rectangle this function
        /// will not alter its coordinates.
        /// </summary>
        public static PointF Contain(this PointF p, RectangleF r)
        {
            // Unlike the integer FitWithin, this clamps to Right and Bottom themselves because the
            // edges are treated as inclusive.
            float x = p.X < r.Left ? r.Left : (p.X > r.Right ? r.Right : p.X);
            float y = p.Y < r.Top ? r.Top : (p.Y > r.Bottom ? r.Bottom : p.Y);
            return new PointF(x, y);
        }

        /// <summary>
        /// Calculates the smallest rectangle which contains all of the given points.
        /// </summary>
        /// <param name="points">Points to enclose.</param>
        /// <param name="inclusive">If true, include the right and bottom edges of the rectangle in the
        /// calculation. This causes the returned rectangle to be slightly larger than if <c>inclusive</c>
        /// is false.</param>
        public static Rectangle BoundsRect(this List<Point> points, bool inclusive = false)
        {
            if (points.Count == 0)
            {
                return Rectangle.Empty;
            }
            int minX = points.Min(p => p.X);
            int maxX = points.Max(p => p.X);
            int minY = points.Min(p => p.Y);
            int maxY = points.Max(p => p.Y);
            if (inclusive)
            {
                // The extra 1 on each axis makes the outermost points fall inside the exclusive
                // Right and Bottom edges. Points (0,0) and (5,5) then give a width of 6 instead of
                // 5.
                maxX++;
                maxY++;
            }
            // A single point yields a zero-size rectangle, or 1x1 when inclusive is set.
            return new Rectangle(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Multiplies a <see cref="Rectangle" /> by a floating-point number to create a new instance of
        /// Rectangle with the same aspect ratio but a different size.
        /// </summary>
        public static Rectangle MultiplyBy(this Rectangle r, float factor)
        {
            return new Rectangle((int)(r.Left * factor), (int)(r.Top * factor), (int)(r.Width * factor), (int)(r.Height * factor));
        }

        /// <summary>
        /// Multiplies a <see cref="Rectangle" /> by an integer to create a new instance of Rectangle with
        /// the same aspect ratio but a different size.
        /// </summary>
        public static Rectangle MultiplyBy(this Rectangle r, int factor)
        {
            return new Rectangle(r.Left * factor, r.Top * factor, r.Width * factor, r.Height * factor);
        }

        /// <summary>
        /// Returns the <see cref="Point" /> describing the center of the given rectangle: its Location
        /// plus half of its Size.
        /// </summary>
        public static Point Center(this Rectangle r)
        {
            // Half the size is truncated, so a width of 5 puts the centre at Left + 2.
            return r.Location + r.Size.DivideBy(2);
        }

        /// <summary>
        /// Divides a <see cref="Rectangle" /> by an integer to create a new instance of Rectangle
        /// with the same aspect ratio but a different size.
        /// </summary>
        public static Rectangle DivideBy(this Rectangle r, int factor)
        {
            // There is no validation here, so a factor of 0 throws DivideByZeroException.
            return new Rectangle(r.Left / factor, r.Top / factor, r.Width / factor, r.Height / factor);
        }

        /// <summary>
        /// Moves the given rectangle so that it is contained within another rectangle (a surrounding "box").
        /// The returned rectangle has the same size as the given one.
        /// </summary>
        public static Rectangle FitWithin(this Rectangle r, Rectangle box)
        {
            // Make a copy so we don't bash anything.
            r = new Rectangle(r.Location, r.Size);
            // The far edges are corrected first and the near edges last. When the rectangle is
            // larger than the box, it ends up aligned to the Top and Left edges.
            if (box.Bottom < r.Bottom) r.Offset(0, box.Bottom - r.Bottom);
            if (box.Right < r.Right) r.Offset(box.Right - r.Right, 0);
            if (box.Top > r.Top) r.Offset(0, box.Top - r.Top);
            if (box.Left > r.Left) r.Offset(box.Left - r.Left, 0);
            return r;
        }

        /// <summary>
        /// Offsets the X and Y location of the given <see cref="Rectangle" /> by the X and Y values of
        /// a <see cref="Point" />.
        /// </summary>
        public static Rectangle RelativeTo(this Rectangle r, Point origin)
        {
            return new Rectangle(r.Location - origin.ToSize(), r.Size);
        }

        /// <summary>
        /// Find the rectangle which bounds a collection of smaller rectangles, such that each
        /// of the smaller rectangles is contained within the final rectangle. Rectangles which
        /// are Empty are ignored.
        /// </summary>
        public static Rectangle BoundsRect(this IEnumerable<Rectangle> source)
        {
            // An empty rectangle is excluded from both the inputs and the seed, so Union never
            // stretches the bounds out to (0,0). With no non-empty inputs the result is
            // Rectangle.Empty.
            return source.Where(r => !r.IsEmpty)
                .Aggregate(Rectangle.Empty, (total, r) => total.IsEmpty ? r : Rectangle.Union(total, r));
        }

        /// <summary>
        /// Calculates a color using a look-up table.
        /// </summary>
        public static Color ApplyLut(this Color c, byte[] lut)
        {
            // The table is indexed by each channel value, so it needs at least 256 entries. Alpha
            // is dropped, and the result is always opaque.
            return Color.FromArgb(lut[c.R], lut[c.G], lut[c.B]);
        }

        /// <summary>
        /// Calculates the complement of a color by subtracting the R, G, and B values from 255.
        /// </summary>
        /// <param name="c">Color for which to compute the complement.</param>
        /// <returns>The complement of the given color.</returns>
        public static Color Complement(this Color c)
        {
            // Alpha is not carried over, so the complement is always fully opaque.
            return Color.FromArgb(255 - c.R, 255 - c.G, 255 - c.B);
        }

        /// <summary>
        /// Scales a 24-bit RGB color between 0 and an 8-bit value representing the full brightness.
        /// </summary>
        /// <param name="c">Color to scale.</param>
        /// <param name="scale">Brightness value, between 0 and 255 inclusively.</param>
        /// <returns>Color with each component scaled by the scale factor.</returns>
        /// <remarks>This function is somewhat reversed from typical codebase conventions, as the
        /// scale factor is multiplied by each R, G, and B component; -then- converted to the range
        /// 0...1. Because this formula means that a scale of 0 causes all colors to be zeroed out,
        /// meaning that a brightness scale of 0% produces a blank or black color, reversing the scale
        /// produces a number which can be more easily read by developers ("0 is dark, 255 is bright").
        /// </remarks>
        public static Color ScaleBy(this Color c, byte scale)
        {
            byte scaleMax = 255;

            // Multiplying before dividing keeps precision: R = 200 at a scale of 128 gives 25600 /
            // 255 = 100. A scale of 255 leaves the colour unchanged. Alpha is reset to opaque.
            return Color.FromArgb(
                (byte)(c.R * scale / scaleMax),
                (byte)(c.G * scale / scaleMax),
                (byte)(c.B * scale / scaleMax));
        }
    }
}
