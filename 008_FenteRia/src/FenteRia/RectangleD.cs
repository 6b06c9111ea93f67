/*
 * Models an axis-aligned rectangle in double precision as a PointD origin plus a SizeD extent,
 * with Right and Bottom derived by adding the size. Point containment is half-open, taking in the
 * left and top edges but not the right and bottom, while ContainsClosedRight takes in all four.
 * Intersection, union and FitWithin build new rectangles from edge coordinates, and Offset,
 * Inflate and the instance IntersectWith change the rectangle in place. Text and Mango serializer
 * formats follow PointD's pattern, with the origin and size nested under their own keys.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Mango.Serialization;

namespace FenteRia
{
    public struct RectangleD : IMangoSerializable, IEquatable<RectangleD>, IFormattable
    {
        private PointD m_origin;
        private SizeD m_size;
        
        public static RectangleD Empty { get { return new RectangleD(PointD.Empty, SizeD.Empty); } }
        
        /// <summary>
        /// True only for the all-zero rectangle; a zero-size rectangle at any other location is not
        /// empty. IntersectWith returns this value when there is no overlap.
        /// </summary>
        public bool IsEmpty {
            get { return Location == PointD.Empty && Size == SizeD.Empty; }
        }

        public PointD Location {
            get { return m_origin; }
            set { m_origin = value; }
        }
        
        public SizeD Size {
            get { return m_size; }
            set { m_size = value; }
        }
        
        public Double Left {
            get { return m_origin.X; }
        }
        
        public Double Right {
            get { return m_origin.X + m_size.Width; }
        }
        
        public Double Top {
            get { return m_origin.Y; }
        }
        
        public Double Bottom {
            get { return m_origin.Y + m_size.Height; }
        }
        
        public Double Width {
            get { return m_size.Width; }
        }
        
        public Double Height {
            get { return m_size.Height; }
        }
        
        public PointD Corner {
            get { return m_origin + m_size; }
        }
        
        /// <summary>
        /// Origin plus half the size; (2,4,6,8) has its center at (5, 8).
        /// </summary>
        public PointD Center {
            get { return m_origin + (m_size*(1.0/2.0)); }
        }

        /// <summary>
        /// Width and height run from the rounded origin to the unrounded far corner, so the far
        /// edge stays where it was; with origin (1.4, 2.6) and size (3, 3), the corner is (4.4,
        /// 5.6), the rounded origin (1, 3) and the difference (3.4, 2.6) before its conversion to a
        /// Size.
        /// </summary>
        public Rectangle ToRectangle {
            get { SizeD diff = (m_origin + m_size) - m_origin.RoundToDigits(0); return new Rectangle(m_origin.ToPoint, diff.ToSize); }
        }
        
        /// <summary>
        /// Changes the struct in place; called on a copy, such as a value returned from a property,
        /// the change is lost.
        /// </summary>
        public void Offset(double x, double y)
        {
            m_origin.X += x;
            m_origin.Y += y;
        }
        
        public void Inflate(double byX, double byY)
        {
            Inflate(new PointD(byX, byY));
        }
        
        /// <summary>
        /// Moves the origin back by the given amount and grows the size by twice that amount, so
        /// every side moves out equally; (0,0,4,4) inflated by (1,1) becomes (-1,-1,6,6), and
        /// negative values shrink it.
        /// </summary>
        public void Inflate(PointD by)
        {
            SizeD off = by.ToSizeD;
            Location -= off;
            Size += off*2.0;
        }

        public RectangleD(PointD origin, SizeD size)
        {
            m_origin = origin;
            m_size = size;
        }
        
        public RectangleD(Point origin, Size size)
        {
            m_origin = new PointD(origin);
            m_size = new SizeD(size);
        }
        
        public RectangleD(Rectangle r)
        {
            m_origin = new PointD(r.Location);
            m_size = new SizeD(r.Size);
        }
        
        public RectangleD(double x, double y, double width, double height)
            : this(new PointD(x, y), new SizeD(width, height))
        {
        }
        
        public static bool operator==(RectangleD a, RectangleD b)
        {
            return a.Equals(b);
        }
        
        public static bool operator!=(RectangleD a, RectangleD b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object a)
        {
            return a is RectangleD && Equals((RectangleD)a);
        }
        
        public bool Equals(RectangleD a)
        {
            return a.Location == Location && a.Size == Size;
        }
        
        public override int GetHashCode()
        {
            return Location.GetHashCode() ^ Size.GetHashCode();
        }

        private string FormatBase {
            get { return "{{X={0},Y={1},Width={2},Height={3}}}"; }
        }

        public override string ToString()
        {
            return ToString(null);
        }
        
        public string ToString(string fmtStr)
        {
            return ToString(fmtStr, null);
        }
        
        public string ToString(string fmtStr, IFormatProvider formatProvider)
        {
            formatProvider = formatProvider ?? CultureInfo.InvariantCulture;
            return String.Format(FormatBase, m_origin.X.ToString(fmtStr, formatProvider), m_origin.Y.ToString(fmtStr, formatProvider), m_size.Width.ToString(fmtStr, formatProvider), m_size.Height.ToString(fmtStr, formatProvider));
        }

        public static RectangleD Parse(string s)
        {
            s = s.Replace("{", "").Replace("}", "");
            s = s.Replace("X=", "").Replace("Y=", "");
            s = s.Replace("Width=", "").Replace("Height=", "");
            string[] pts = s.Trim().Split(new[] {','});
            
            return new RectangleD(new PointD(Double.Parse(pts[0], CultureInfo.InvariantCulture), Double.Parse(pts[1], CultureInfo.InvariantCulture)), new SizeD(Double.Parse(pts[2], CultureInfo.InvariantCulture), Double.Parse(pts[3], CultureInfo.InvariantCulture)));
        }
        
        /// <summary>
        /// Integer coordinates are widened to double and tested with the same half-open rule.
        /// </summary>
        public Boolean Contains(Int32 x, Int32 y)
        {
            return Contains(new PointD(x, y));
        }

        public Boolean Contains(double x, double y)
        {
            return Contains(new PointD(x, y));
        }

        public bool Contains(Point p)
        {
            return Contains(new PointD(p));       
        }

        public bool Contains(IHaveXY<double> p)
        {
            return ContainsOpenRight(p);
        }

        /// <summary>
        /// Half-open test: with Left 0 and Width 2, an X of 0 or 1.9 passes but 2 does not, so a
        /// point on the edge shared by two adjacent rectangles falls in only one of them.
        /// </summary>
        private bool ContainsOpenRight(IHaveXY<double> p)
        {
            return p.X >= Left && p.X < Right && p.Y >= Top && p.Y < Bottom;
        }
        
        public bool ContainsClosedRight(IHaveXY<double> p)
        {
            return p.X >= Left && p.X <= Right && p.Y >= Top && p.Y <= Bottom;
        }
        
        public bool Contains(Rectangle r)
        {
            return Contains(new RectangleD(r));
        }
        
        /// <summary>
        /// The origin must lie in the half-open area and the far corner in the closed one, so a
        /// rectangle with positive size counts as containing an equal copy of itself.
        /// </summary>
        public bool Contains(RectangleD r)
        {
            return ContainsOpenRight(r.Location) && ContainsClosedRight(r.Corner);
        }

        public void IntersectWith(RectangleD other)
        {
            // Assigning to this replaces the whole struct with the intersection, or with Empty
            // when there is no overlap.
            this = RectangleD.IntersectWith(this, other);
        }
        
        public static RectangleD IntersectWith(RectangleD self, RectangleD other)
        {
            // Overlap is decided by the Range<double> test in IntersectsWith; only when that
            // passes are the inner edges taken from both rectangles.
            if(!self.IntersectsWith(other))
            return Empty;
            
            double l = Math.Max(self.Left, other.Left);
            double r = Math.Min(self.Right, other.Right);
            double t = Math.Max(self.Top, other.Top);
            double b = Math.Min(self.Bottom, other.Bottom);
            
            // For (0,0,4,4) and (2,1,4,4) the edges are l=2, r=4, t=1 and b=4, giving (2,1,2,3).
            return new RectangleD(new PointD(l, t), new SizeD(r-l, b-t));
        }

        public bool IntersectsWith(Rectangle other)
        {
            return IntersectsWith(new RectangleD(other));       
        }
        
        /// <summary>
        /// Two rectangles intersect only when both their X spans and their Y spans intersect.
        /// </summary>
        public bool IntersectsWith(RectangleD other)
        {
            var xRange = new Range<double>(Left, Right);
            var yRange = new Range<double>(Top, Bottom);
            var otherXRange = new Range<double>(other.Left, other.Right);
            var otherYRange = new Range<double>(other.Top, other.Bottom);
            return xRange.IntersectsWith(otherXRange) && yRange.IntersectsWith(otherYRange);
        }
        
        /// <summary>
        /// Smallest rectangle covering both inputs; (0,0,1,1) and (3,2,1,1) give (0,0,4,3). An
        /// Empty input still counts as a rectangle at the origin, so it stretches the union to take
        /// in (0,0).
        /// </summary>
        public static RectangleD Union(RectangleD self, RectangleD other)
        {
            double l = Math.Min(self.Left, other.Left);
            double r = Math.Max(self.Right, other.Right);
            double t = Math.Min(self.Top, other.Top);
            double b = Math.Max(self.Bottom, other.Bottom);
            
            return new RectangleD(new PointD(l, t), new SizeD(r-l, b-t));
        }

        /// <summary>
        /// Moves the rectangle, without resizing it, until it lies inside box. Bottom and right are
        /// corrected first and top and left last, so a rectangle larger than box ends up aligned
        /// with box's left and top edges and overflows on the right and bottom. For box (0,0,10,10)
        /// and (8,-2,5,5), the right edge at 13 shifts X by -3 and the top at -2 shifts Y by +2,
        /// giving (5,0,5,5).
        /// </summary>
        public RectangleD FitWithin(RectangleD box)
        {
            var newBox = new RectangleD(Location, Size);
            if(box.Bottom < newBox.Bottom)
                newBox.Offset(0.0, box.Bottom - newBox.Bottom);
            if(box.Right < newBox.Right)
                newBox.Offset(box.Right - newBox.Right, 0.0);
            if(box.Top > newBox.Top)
                newBox.Offset(0.0, box.Top - newBox.Top);
            if(box.Left > newBox.Left)
                newBox.Offset(box.Left - newBox.Left, 0.0);
            return newBox;
        }

        public void Serialize(Serializer ser)
        {
            ser.Serialize(1, "V");
            // The origin and size are written as nested values under the keys Origin and Size.
            ser.Serialize(m_origin, "Origin");
            ser.Serialize(m_size, "Size");
        }
        
        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("V");
            if(version == 1)
            {
                m_origin = ser.Deserialize<PointD>("Origin");
                m_size = ser.Deserialize<SizeD>("Size");
            }
            else
                throw new ArgumentOutOfRangeException("Version", String.Format("Value out of range in RectangleD: {0}", version));
        }
    }
}
