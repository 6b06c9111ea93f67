/*
 * Holds a three-dimensional extent or offset in double precision, the value that PointD_3D adds,
 * subtracts and divides by. It converts to and from a PointD_3D axis for axis, and it projects to
 * a 2D SizeD by dropping the Z extent. Text labels the third value Depth, while the serializer
 * stores it under ZExtent; Deserialize accepts only version 1.
 */
using System;
using System.Globalization;
using FenteRia;
using Mango.Serialization;

namespace FenteRia
{
    public struct SizeD_3D : IMangoSerializable, IEquatable<SizeD_3D>, IHaveWidthHeightZExtent<double>, IHaveWidthHeight<double>, IFormattable
    {
        private double m_width, m_height, m_zExtent;
        
        public double Width { get { return m_width; } set { m_width = value; } }
        public double Height { get { return m_height; } set { m_height = value; } }
        public double ZExtent { get { return m_zExtent; } set { m_zExtent = value; } }

        public SizeD_3D(double w, double h, double ze)
        {
            m_width = w;
            m_height = h;
            m_zExtent = ze;
        }
        
        public SizeD_3D(SizeD xy, double ze)
        {
            m_width = xy.Width;
            m_height = xy.Height;
            m_zExtent = ze;
        }
        
        /// <summary>
        /// Maps X, Y and Z to Width, Height and ZExtent, turning a position into the offset from
        /// the origin to that position.
        /// </summary>
        public SizeD_3D(IHaveXYZ<double> p)
            : this(p.X, p.Y, p.Z)
        {
        }

        public static SizeD_3D Empty { get { return new SizeD_3D(0.0, 0.0, 0.0); } }
        /// <summary>
        /// Inverse of the IHaveXYZ constructor: each component becomes the matching coordinate.
        /// </summary>
        public PointD_3D ToPointD_3D {get { return new PointD_3D(Width, Height, ZExtent); }}
        public SizeD SizeD {
            get { return new SizeD(Width, Height); }
        }
        
        public SizeD_3D RoundToDigits(int digits)
        {
            return new SizeD_3D(Math.Round(Width, digits), Math.Round(Height, digits), Math.Round(ZExtent, digits));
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
            // A null provider selects the invariant culture, matching what Parse expects.
            return String.Format(FormatBase, Width.ToString(fmtStr, formatProvider), Height.ToString(fmtStr, formatProvider), ZExtent.ToString(fmtStr, formatProvider));
        }

        private string FormatBase {
            // The third value is labeled Depth here, and Parse strips that label, but the
            // serializer key for it is ZExtent.
            get { return "{{Width={0},Height={1},Depth={2}}}"; }
        }
        
        /// <summary>
        /// Expects exactly the ToString shape; fewer than three comma-separated numbers throw
        /// IndexOutOfRangeException, and parsing uses the invariant culture.
        /// </summary>
        public static SizeD_3D Parse(string s)
        {
            s = s.Replace("{", "").Replace("}", "");
            s = s.Replace("Width=", "").Replace("Height=", "").Replace("Depth=", "");
            string[] bits = s.Trim().Split(new[] {','});
            return new SizeD_3D(Double.Parse(bits[0], CultureInfo.InvariantCulture), Double.Parse(bits[1], CultureInfo.InvariantCulture), Double.Parse(bits[2], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Componentwise sum; (1,2,3) + (4,5,6) is (5,7,9).
        /// </summary>
        public static SizeD_3D operator+(SizeD_3D a, SizeD_3D b)
        {
            return new SizeD_3D(a.Width + b.Width, a.Height + b.Height, a.ZExtent + b.ZExtent);
        }

        /// <summary>
        /// Divides each component; a div of zero gives infinities, or NaN for a zero component.
        /// </summary>
        public static SizeD_3D operator/(SizeD_3D s, double div)
        {
            return new SizeD_3D(s.Width/div, s.Height/div, s.ZExtent/div);
        }

        public static SizeD_3D operator*(SizeD_3D s, double mul)
        {
            return new SizeD_3D(s.Width*mul, s.Height*mul, s.ZExtent*mul);
        }
        
        public static bool operator==(SizeD_3D a, SizeD_3D b)
        {
            return a.Equals(b);
        }
        
        public static bool operator!=(SizeD_3D a, SizeD_3D b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object a)
        {
            return a is SizeD_3D && Equals((SizeD_3D)a);
        }
        
        public bool Equals(SizeD_3D a)
        {
            // Exact per-component comparison with no tolerance.
            return a.Width == Width && a.Height == Height && a.ZExtent == ZExtent;
        }
        
        public override int GetHashCode()
        {
            return Width.GetHashCode() ^ Height.GetHashCode() ^ ZExtent.GetHashCode();
        }

        public void Serialize(Serializer ser)
        {
            // The version key goes first so Deserialize can check the layout before reading.
            ser.Serialize(1, "V");
            ser.Serialize(Width, "Width");
            ser.Serialize(Height, "Height");
            ser.Serialize(ZExtent, "ZExtent");
        }
        
        public void Deserialize(Serializer ser)
        {
            // Any version other than 1 throws ArgumentOutOfRangeException before a component is
            // assigned.
            int version = ser.Deserialize<int>("V");
            if(version == 1)
            {
                Width = ser.Deserialize<double>("Width");
                Height = ser.Deserialize<double>("Height");
                ZExtent = ser.Deserialize<double>("ZExtent");
            }
            else
                throw new ArgumentOutOfRangeException("Version", String.Format("Value out of range in SizeD_3D: {0}", version));
        }
    }    
}
