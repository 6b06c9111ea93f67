/*
 * Holds a two-dimensional point in double precision, with conversions to and from the
 * System.Drawing integer and float types, arithmetic against SizeD offsets, and distance and
 * clamping against a RectangleD. ToString and Parse share the braced "X=..,Y=.." shape under the
 * invariant culture, so Parse reads what ToString writes by default. Serialize writes a version
 * key before the coordinates, and Deserialize refuses any version but 1. Equality is exact on both
 * doubles and backs the == and != operators.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Mango.Serialization;

namespace FenteRia
{
    public struct PointD : IMangoSerializable, IEquatable<PointD>, IHaveXY<double>, IFormattable
    {
        /// <summary>
        /// Backing fields; the struct's default value is (0, 0), the same as Empty.
        /// </summary>
        private double m_X, m_Y;
        
        public double X { get { return m_X; } set { m_X = value; }}
        public double Y { get { return m_Y; } set { m_Y = value; }}
        
        public static PointD Empty { get { return new PointD(0.0, 0.0); } }
        /// <summary>
        /// Rounds first with Math.Round's default to-even rule, so 2.5 becomes 2 and 3.5 becomes 4;
        /// Convert.ToInt32 then throws OverflowException for a coordinate outside the Int32 range.
        /// </summary>
        public Point ToPoint { get { PointD t = RoundToDigits(0); return new Point(Convert.ToInt32(t.X), Convert.ToInt32(t.Y)); } }

        [JsonIgnore]
        public PointD Ceiling { get { return new PointD(Math.Ceiling(X), Math.Ceiling(Y)); }}
        [JsonIgnore]
        public PointD Floor { get { return new PointD(Math.Floor(X), Math.Floor(Y)); }}
        
        [JsonIgnore]
        public SizeD ToSizeD { get { return new SizeD(X, Y); }}
        
        [JsonIgnore]
        public PointF ToPointF { get { return new PointF((float)X, (float)Y); } }

        /// <summary>
        /// Doubled braces are literal braces in String.Format, so a point prints as {X=1.5,Y=2}.
        /// </summary>
        private string FormatBase { get { return "{{X={0},Y={1}}}"; } }
        
        public PointD(IHaveXY<double> p)
        {
            m_X = p.X;
            m_Y = p.Y;
        }
        
        public PointD(double x, double y)
        {
            m_X = x;
            m_Y = y;
        }
        
        public PointD(PointF p)
        {
            m_X = p.X;
            m_Y = p.Y;
        }
        
        public PointD(Point p)
        {
            m_X = p.X;
            m_Y = p.Y;
        }
        
        /// <summary>
        /// Rounds each coordinate separately with the to-even midpoint rule; digits must be 0 to 15
        /// or Math.Round throws.
        /// </summary>
        public PointD RoundToDigits(int digits)
        {
            return new PointD(Math.Round(X, digits), Math.Round(Y, digits));
        }
        
        /// <summary>
        /// Braces and labels are stripped wherever they appear, so "1,2" and "{X=1,Y=2}" both give
        /// (1, 2); fewer than two fields throw IndexOutOfRangeException, and extra fields are
        /// ignored.
        /// </summary>
        public static PointD Parse(string s)
        {
            s = s.Replace("{", "").Replace("}", "");
            s = s.Replace("X=", "").Replace("Y=", "");
            // Splits on comma and parses with the invariant culture that ToString uses by default.
            string[] bits = s.Trim().Split(new[] {','});
            return new PointD(Double.Parse(bits[0], CultureInfo.InvariantCulture), Double.Parse(bits[1], CultureInfo.InvariantCulture));
        }
        
        public override string ToString()
        {
            return ToString(null);
        }
        
        public string ToString(string fmtStr)
        {
            return ToString(fmtStr, null);
        }
        
        /// <summary>
        /// A null provider falls back to the invariant culture, so the default text uses '.' as the
        /// decimal point, which keeps numbers apart from the ',' that Parse splits on.
        /// </summary>
        public string ToString(string fmtStr, IFormatProvider formatProvider)
        {
            formatProvider = formatProvider ?? CultureInfo.InvariantCulture;
            return String.Format(FormatBase, X.ToString(fmtStr, formatProvider), Y.ToString(fmtStr, formatProvider));
        }
        
        /// <summary>
        /// Rejects NaN and either infinity on either axis; the division operators produce such
        /// values when a divisor is zero.
        /// </summary>
        public void ValidateValues()
        {
            if(Double.IsNaN(X) || Double.IsNaN(Y) ||
                Double.IsNegativeInfinity(X) || Double.IsNegativeInfinity(Y) ||
                Double.IsPositiveInfinity(X) || Double.IsPositiveInfinity(Y))
            {
                throw new ArgumentOutOfRangeException("Point X or Y value(s) invalid");
            }
        }
        
        public override bool Equals(object a)
        {
            return a is PointD && Equals((PointD)a);
        }
        
        public bool Equals(PointD a)
        {
            // Exact comparison with no tolerance: points that differ only by rounding noise are
            // unequal, and a NaN coordinate makes a point unequal even to itself.
            return a.X == X && a.Y == Y;
        }
        
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }
        
        public double DistanceTo(IHaveXY<double> p)
        {
            // Euclidean distance to any IHaveXY<double>, including a PointD_3D, whose Z is not
            // used.
            return Math.Sqrt(Math.Pow(p.X - X, 2) + Math.Pow(p.Y - Y, 2));
        }

        /// <summary>
        /// Distance to the nearest point of the rectangle, zero inside it. Each axis gap is
        /// measured to the near edge and is zero when the coordinate lies between that edge pair;
        /// for the rectangle (0,0,2,2) and the point (5,-4), dx is 3, dy is -4 and the result is 5.
        /// </summary>
        public double DistanceTo(RectangleD other)
        {
            // Contains is half-open, but a point on the right or bottom edge still gets zero gaps
            // below, so the result is 0 either way.
            if(other.Contains(this))
                return 0d;

            double dx, dy;

            if(X < other.Left)
                dx = X - other.Left;
            else if(X > other.Right)
                dx = X - other.Right;
            else
                dx = 0d;

            if(Y < other.Top)
                dy = Y - other.Top;
            else if(Y > other.Bottom)
                dy = Y - other.Bottom;
            else
                dy = 0d;
            return Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
        }

        public PointD FitWithin(RectangleD r)
        {
            // Clamps each axis to the closed edge range, so (5, -1) against (0,0,2,2) becomes (2,
            // 0); a point already inside comes back unchanged.
            double x = X < r.Left ? r.Left : X > r.Right ? r.Right : X;
            double y = Y < r.Top ? r.Top : Y > r.Bottom ? r.Bottom : Y;
            return new PointD(x, y);
        }

        public static PointD operator+(PointD p, SizeD off)
        {
            return new PointD(p.X + off.Width, p.Y + off.Height);
        }
        
        public static PointD operator+(SizeD off, PointD p)
        {
            return new PointD(p.X + off.Width, p.Y + off.Height);
        }
        
        public static PointD operator-(PointD p, SizeD off)
        {
            return new PointD(p.X - off.Width, p.Y - off.Height);
        }
        
        /// <summary>
        /// Subtracting two points gives the offset between them as a SizeD, the inverse of adding a
        /// SizeD to a point.
        /// </summary>
        public static SizeD operator-(PointD a, PointD b)
        {
            return new SizeD(a.X - b.X, a.Y - b.Y);
        }
        
        public static PointD operator*(PointD p, SizeD scale)
        {
            return new PointD(p.X * scale.Width, p.Y * scale.Height);
        }
        
        public static PointD operator*(SizeD scale, PointD p)
        {
            return new PointD(p.X * scale.Width, p.Y * scale.Height);
        }

        public static PointD operator*(PointD p, double scale)
        {
            return new PointD(p.X * scale, p.Y * scale);
        }
        
        /// <summary>
        /// Divides per axis; a zero Width or Height yields an infinite or NaN coordinate rather
        /// than an exception.
        /// </summary>
        public static PointD operator/(PointD point, SizeD scale)
        {
            return new PointD(point.X / scale.Width, point.Y / scale.Height);
        }
        
        public static PointD operator/(PointD point, double scale)
        {
            return new PointD(point.X / scale, point.Y / scale);
        }

        public static bool operator==(PointD a, PointD b)
        {
            return a.Equals(b);
        }
        
        public static bool operator!=(PointD a, PointD b)
        {
            return !a.Equals(b);
        }

        public void Serialize(Serializer ser)
        {
            // The version key comes first so Deserialize can check it before reading the
            // coordinates.
            ser.Serialize(1, "V");
            ser.Serialize(X, "X");
            ser.Serialize(Y, "Y");
        }
        
        public void Deserialize(Serializer ser)
        {
            // The setters change this struct, so Deserialize must be called on a stored variable
            // rather than a temporary copy for the values to stick.
            int version = ser.Deserialize<int>("V");
            if(version == 1)
            {
                X = ser.Deserialize<double>("X");
                Y = ser.Deserialize<double>("Y");
            }
            else
                throw new ArgumentOutOfRangeException("Version", String.Format("Value out of range in PointD: {0}", version));
        }
    }
}
