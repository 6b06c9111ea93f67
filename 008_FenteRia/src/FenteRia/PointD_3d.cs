/*
 * Holds a three-dimensional point in double precision, mirroring PointD with a Z coordinate. It
 * builds from a PointD or PointF plus a height, exposes its X and Y as a PointD through XY, and
 * offsets by either a SizeD_3D or a plain SizeD that leaves Z alone. Point minus point gives a
 * SizeD_3D, whose length DistanceTo returns. ToString and Parse share the braced "X=..,Y=..,Z=.."
 * shape under the invariant culture, and Deserialize accepts only version 1.
 */
using System;
using System.Drawing;
using System.Globalization;
using FenteRia;
using Mango.Serialization;

namespace FenteRia
{
    public struct PointD_3D : IMangoSerializable, IEquatable<PointD_3D>, IHaveXYZ<double>, IHaveXY<double>, IFormattable
    {
        private double m_X, m_Y, m_Z;
        
        public double X { get { return m_X; } set { m_X = value; } }
        public double Y { get { return m_Y; } set { m_Y = value; } }
        public double Z { get { return m_Z; } set { m_Z = value; } }

        public PointD_3D(double x, double y, double z)
        {
            m_X = x;
            m_Y = y;
            m_Z = z;
        }
        
        public PointD_3D(PointD p, double z)
        {
            m_X = p.X;
            m_Y = p.Y;
            m_Z = z;
        }
        
        public PointD_3D(PointF p, double z)
        {
            m_X = p.X;
            m_Y = p.Y;
            m_Z = z;
        }

        /// <summary>
        /// Copies all three coordinates from any IHaveXYZ&lt;double&gt;, such as a TriangleWithZ
        /// vertex.
        /// </summary>
        public PointD_3D(IHaveXYZ<double> p)
        {
            m_X = p.X;
            m_Y = p.Y;
            m_Z = p.Z;
        }

        public static PointD_3D Empty { get { return new PointD_3D(0.0, 0.0, 0.0); } }

        public void ValidateValues()
        {
            // X and Y are checked through PointD first, so a bad X or Y throws with PointD's
            // message before Z is examined.
            XY.ValidateValues();
            if(Double.IsNaN(Z) || Double.IsNegativeInfinity(Z) || Double.IsPositiveInfinity(Z))
            {
                throw new ArgumentOutOfRangeException("z value invalid or out of range");
            }
        }
        
        /// <summary>
        /// Drops Z; the result is a new value, so setting its X or Y does not change this point.
        /// </summary>
        public PointD XY { get { return new PointD(X, Y); } }
        
        public SizeD_3D ToSizeD_3D { get { return new SizeD_3D(X, Y, Z); }}
        
        public SizeD ToSizeD { get { return new SizeD(X, Y); }}
        
        public PointD_3D RoundToDigits(int digits)
        {
            return new PointD_3D(Math.Round(X, digits), Math.Round(Y, digits), Math.Round(Z, digits));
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
            // A null provider falls back to the invariant culture, so Parse can split the output
            // on commas.
            return String.Format(FormatBase, X.ToString(fmtStr, formatProvider), Y.ToString(fmtStr, formatProvider), Z.ToString(fmtStr, formatProvider));
        }

        private string FormatBase {
            get { return "{{X={0},Y={1},Z={2}}}"; }
        }
        
        /// <summary>
        /// Same parsing rules as ToString output; three numbers are required and the invariant
        /// culture applies.
        /// </summary>
        public static PointD_3D Parse(string s)
        {
            s = s.Replace("{", "").Replace("}", "");
            s = s.Replace("X=", "").Replace("Y=", "").Replace("Z=", "");
            string[] bits = s.Trim().Split(new[] {','});
            return new PointD_3D(Double.Parse(bits[0], CultureInfo.InvariantCulture), Double.Parse(bits[1], CultureInfo.InvariantCulture), Double.Parse(bits[2], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// String interpolation formats with the current culture, not the invariant one that
        /// ToString uses, and writes no braces or labels; (1.5, 2, 3) gives 1.5,2,3 under a culture
        /// with a '.' decimal point.
        /// </summary>
        public string ToCoordList()
        {
            return $"{X},{Y},{Z}";
        }
        
        /// <summary>
        /// Measures the length of the SizeD_3D difference; from (0,0,0) to (1,2,2) the result is 3.
        /// </summary>
        public double DistanceTo(PointD_3D other)
        {
            SizeD_3D diff = this-other;
            return Math.Sqrt(Math.Pow(diff.Width, 2) + Math.Pow(diff.Height, 2) + Math.Pow(diff.ZExtent, 2));
        }

        public static PointD_3D operator+(PointD_3D p, SizeD_3D off)
        {
            return new PointD_3D(p.X + off.Width, p.Y + off.Height, p.Z + off.ZExtent);
        }
        
        public static PointD_3D operator+(SizeD_3D off, PointD_3D p)
        {
            return new PointD_3D(p.X + off.Width, p.Y + off.Height, p.Z + off.ZExtent);
        }

        /// <summary>
        /// Shifts only X and Y; Z is carried over unchanged, so a 2D offset moves the point at
        /// constant height.
        /// </summary>
        public static PointD_3D operator+(PointD_3D p, SizeD off)
        {
            return new PointD_3D(p.X + off.Width, p.Y + off.Height, p.Z);
        }
        
        public static PointD_3D operator-(PointD_3D p, SizeD_3D off)
        {
            return new PointD_3D(p.X - off.Width, p.Y - off.Height, p.Z - off.ZExtent);
        }

        public static PointD_3D operator-(PointD_3D p, SizeD off)
        {
            return new PointD_3D(p.X - off.Width, p.Y - off.Height, p.Z);
        }
        
        public static SizeD_3D operator-(PointD_3D a, PointD_3D b)
        {
            return new SizeD_3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// Per-axis division; a zero component in the divisor gives an infinite or NaN coordinate,
        /// which ValidateValues would reject.
        /// </summary>
        public static PointD_3D operator/(PointD_3D a, SizeD_3D b)
        {
            return new PointD_3D(a.X / b.Width, a.Y / b.Height, a.Z / b.ZExtent);
        }
        
        public static PointD_3D operator*(PointD_3D a, double b)
        {
            return new PointD_3D(a.X * b, a.Y * b, a.Z * b);
        }
        
        public static PointD_3D operator*(PointD_3D a, SizeD_3D b)
        {
            return new PointD_3D(a.X * b.Width, a.Y * b.Height, a.Z * b.ZExtent);
        }
        
        public static bool operator==(PointD_3D a, PointD_3D b)
        {
            return a.Equals(b);
        }
        
        public static bool operator!=(PointD_3D a, PointD_3D b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object a)
        {
            return a is PointD_3D && Equals((PointD_3D)a);
        }
        
        public bool Equals(PointD_3D a)
        {
            // Exact comparison on all three axes with no tolerance.
            return a.X == X && a.Y == Y && a.Z == Z;
        }
        
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }

        public void Serialize(Serializer ser)
        {
            // The version is written before the coordinates so Deserialize can reject an unknown
            // layout before reading X, Y or Z.
            ser.Serialize(1, "V");
            ser.Serialize(X, "X");
            ser.Serialize(Y, "Y");
            ser.Serialize(Z, "Z");
        }
        
        public void Deserialize(Serializer ser)
        {
            // Any version other than 1 throws ArgumentOutOfRangeException before a coordinate is
            // assigned, leaving the point unchanged.
            int version = ser.Deserialize<int>("V");
            if(version == 1)
            {
                X = ser.Deserialize<double>("X");
                Y = ser.Deserialize<double>("Y");
                Z = ser.Deserialize<double>("Z");
            }
            else
                throw new ArgumentOutOfRangeException("Version", String.Format("Value out of range in PointD_3D: {0}", version));
        }
    }
}
