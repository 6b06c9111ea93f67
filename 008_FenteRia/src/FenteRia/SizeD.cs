/*
 * Holds a mutable double-precision width and height, with arithmetic operators, conversions to and
 * from the System.Drawing integer and float types, and exact componentwise equality. Text output
 * has the form {Width=w, Height=h} and uses the invariant culture by default, and Parse reads that
 * same form back. For the Mango serializer, Serialize writes a version number ahead of the two
 * fields, and Deserialize dispatches on that number to read them back into the struct. Several
 * derived properties are marked JsonIgnore so that Json.NET skips them.
 */
using System;
using System.Drawing;
using System.Globalization;
using Newtonsoft.Json;
using Mango.Serialization;

namespace FenteRia
{
    public struct SizeD : IMangoSerializable, IEquatable<SizeD>, IHaveWidthHeight<double>, IFormattable
    {
        double m_width;

        public double Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        double m_height;

        public double Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        public bool IsEmpty
        {
            // This is an exact comparison with (0, 0): -0.0 counts as zero, while a NaN component
            // or a tiny rounding residue such as 1e-17 makes the size non-empty.
            get { return this == Empty; }
        }

        public static SizeD Empty
        {
            get { return new SizeD(0, 0); }
        }

        /// <summary>
        /// Length of the diagonal: (3, 4) gives 5.
        /// </summary>
        public double Distance
        {
            get { return Math.Sqrt(Math.Pow(Width, 2) + Math.Pow(Height, 2)); }
        }

        public double Area
        {
            get { return Width * Height; }
        }

        public SizeD RoundToDigits(int digits)
        {
            // Math.Round here rounds half to even, so with 0 digits 2.5 becomes 2 and 3.5 becomes
            // 4.
            return new SizeD(Math.Round(Width, digits), Math.Round(Height, digits));
        }

        [JsonIgnore]
        public SizeD Ceiling
        {
            get { return new SizeD(Math.Ceiling(Width), Math.Ceiling(Height)); }
        }

        [JsonIgnore]
        public SizeD Floor
        {
            get { return new SizeD(Math.Floor(Width), Math.Floor(Height)); }
        }

        /// <summary>
        /// Converts to int-based Size; rounds to nearest value.
        /// </summary>
        public Size ToSize
        {
            // Uses the same half-to-even rounding as RoundToDigits; Convert.ToInt32 throws
            // OverflowException when a rounded component is NaN or outside the int range.
            get { return new Size(Convert.ToInt32(Math.Round(Width)), Convert.ToInt32(Math.Round(Height))); }
        }

        [JsonIgnore]
        public PointD ToPointD
        {
            get { return new PointD(Width, Height); }
        }

        /// <summary>
        /// Converts to floating-point size.
        /// </summary>
        [JsonIgnore]
        public SizeF ToSizeF
        {
            get { return new SizeF((float)(Width), (float)(Height)); }
        }

        public SizeD(double w, double h)
        {
            m_width = w;
            m_height = h;
        }

        public SizeD(SizeF s)
        {
            m_width = s.Width;
            m_height = s.Height;
        }

        public SizeD(Point p)
        {
            m_width = p.X;
            m_height = p.Y;
        }

        public SizeD(IHaveWidthHeight<double> s)
        {
            m_height = s.Height;
            m_width = s.Width;
        }

        /// <summary>
        /// X supplies the width and Y the height.
        /// </summary>
        public SizeD(IHaveXY<double> p)
        {
            m_height = p.Y;
            m_width = p.X;
        }

        public static SizeD operator +(SizeD a, SizeD b)
        {
            return new SizeD(a.Width + b.Width, a.Height + b.Height);
        }

        public static SizeD operator -(SizeD a, SizeD b)
        {
            return new SizeD(a.Width - b.Width, a.Height - b.Height);
        }

        public static SizeD operator /(SizeD s, double div)
        {
            // This is plain double division: a zero divisor yields infinite or NaN components
            // rather than an exception.
            return new SizeD(s.Width / div, s.Height / div);
        }

        public static SizeD operator /(SizeD s, SizeD div)
        {
            return new SizeD(s.Width / div.Width, s.Height / div.Height);
        }

        public static SizeD operator /(SizeD s, Size div)
        {
            // The integer Size is converted into a SizeD first, so the SizeD-by-SizeD operator
            // does the componentwise division.
            return s / new SizeD(div);
        }

        public static SizeD operator /(Size s, SizeD div)
        {
            return new SizeD(s) / div;
        }

        public static SizeD operator *(SizeD s, double mul)
        {
            return new SizeD(s.Width * mul, s.Height * mul);
        }

        public static SizeD operator *(SizeD s, SizeD mul)
        {
            return new SizeD(s.Width * mul.Width, s.Height * mul.Height);
        }

        public static SizeD operator *(Size s, SizeD mul)
        {
            return new SizeD(s) * mul;
        }

        public static SizeD operator *(SizeD s, Size mul)
        {
            return s * new SizeD(mul);
        }

        public static bool operator ==(SizeD a, SizeD b)
        {
            // Equality is an exact double comparison, so sizes that differ only by rounding error
            // are unequal.
            return a.Equals(b);
        }

        public static bool operator !=(SizeD a, SizeD b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return this.ToString(null);
        }

        public string ToString(string fmtStr)
        {
            return this.ToString(fmtStr, null);
        }

        public string ToString(string fmtStr, IFormatProvider formatProvider)
        {
            // A null provider falls back to the invariant culture, which is the culture Parse
            // reads with. The format string applies to both components, so "F1" on (1.5, 2) gives
            // {Width=1.5, Height=2.0}.
            formatProvider = formatProvider ?? CultureInfo.InvariantCulture;
            return string.Format(FormatBase, Width.ToString(fmtStr, formatProvider), Height.ToString(fmtStr, formatProvider));
        }

        private string FormatBase
        {
            // Doubled braces are literal braces in string.Format and produce the outer { and } of
            // the text.
            get { return "{{Width={0}, Height={1}}}"; }
        }
        #region IFormattable Members

        public static SizeD Parse(string s)
        {
            // Parse strips the labels and braces from the ToString output and uses the invariant
            // culture that ToString uses by default.
            s = s.Replace("Width=", "");
            s = s.Replace("Height=", "");
            s = s.Replace("{", "");
            s = s.Replace("}", "");
            // For "{Width=1.5, Height=2}" the cleaned text is "1.5, 2", and double.Parse accepts
            // the leading space of the second part; input without a comma throws
            // IndexOutOfRangeException.
            string[] words = s.Split(new char[] { ',' });
            return new SizeD(double.Parse(words[0], CultureInfo.InvariantCulture), double.Parse(words[1], CultureInfo.InvariantCulture));
        }

        #endregion

        public override bool Equals(object a)
        {
            // Null and boxed values of any other type compare unequal.
            return a is SizeD && this.Equals((SizeD)a);
        }

        public bool Equals(SizeD a)
        {
            return a.Width == Width && a.Height == Height;
        }
            
        public override int GetHashCode()
        {
            return Width.GetHashCode() ^ Height.GetHashCode();
        }

        /// <summary>
        /// Reverses the X coordinate of this size.
        /// </summary>
        public SizeD FlipX()
        {
            // Negates only the width: (2, 3) becomes (-2, 3).
            return new SizeD(-Width, Height);
        }

        /// <summary>
        /// Reverses the Y coordinate of this size.
        /// </summary>
        public SizeD FlipY()
        {
            return new SizeD(Width, -Height);
        }

        #region IMangoSerializable Members

        public void Serialize(Serializer ser)
        {
            // The version tag is written first so that Deserialize can choose how to read the
            // fields that follow; a format change needs a new number and a matching case in
            // Deserialize.
            const int currentVersion = 1;

            ser.Serialize(currentVersion, "V");
            ser.Serialize(Width, "Width");
            ser.Serialize(Height, "Height");
        }

        public void Deserialize(Serializer ser)
        {
            // The fields are assigned on this struct instance, so the result only persists when
            // Deserialize is called on a variable, not on a copy such as a property's return
            // value.
            int version = ser.Deserialize<int>("V");
            switch (version)
            {
                case 1:
                    Width = ser.Deserialize<double>("Width");
                    Height= ser.Deserialize<double>("Height");
                    break;
                default:
                    // Any version other than 1, including a later one, is rejected.
                    throw new ArgumentOutOfRangeException("Version", string.Format("Value out of range in SizeD: {0}", version));
            }
        }
        #endregion
    }
}
