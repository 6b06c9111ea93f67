using Mango.Serialization;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FenteRia
{
  /// <summary>
  /// Double based size
  /// </summary>
  [TypeConverter(typeof(SizeDConverter))]
  public struct SizeD : IMangoSerializable, IEquatable<SizeD>, IHaveWidthHeight<double>, IFormattable
  {
    /// <summary>
    /// default(SizeD) has both fields at 0, which equals Empty.
    /// </summary>
    private double width;
    private double height;

    #region Constructor
    /// <summary>
    /// Create a size from <paramref name="w"/> width and <paramref name="h"/> height
    /// </summary>
    /// <param name="w"></param>
    /// <param name="h"></param>
    public SizeD(double w, double h)
    {
      this.width = w;
      this.height = h;
    }

    /// <summary>
    /// Create a size from <paramref name="s"/> size
    /// </summary>
    /// <param name="s"></param>
    public SizeD(System.Drawing.SizeF s)
    {
      // Widening float to double is exact.
      this.width = s.Width;
      this.height = s.Height;
    }

    /// <summary>
    /// Create a size from point coordinates
    /// </summary>
    /// <param name="p"></param>
    public SizeD(Point p)
    {
      // The point's X and Y become width and height.
      this.width = p.X;
      this.height = p.Y;
    }

    /// <summary>
    /// Create a size from any object with a width and height
    /// </summary>
    /// <param name="s"></param>
    public SizeD(IHaveWidthHeight<double> s)
    {
      this.width = s.Width;
      this.height = s.Height;
    }

    /// <summary>
    /// Create a size from any object with x/y coordinates
    /// </summary>
    /// <param name="p"></param>
    public SizeD(IHaveXY<double> p)
    {
      this.width = p.X;
      this.height = p.Y;
    }
    #endregion

    #region Properties
    /// <summary>
    /// The width of the size
    /// </summary>
    public double Width
    {
      get { return this.width; }
      set { this.width = value; }
    }

    /// <summary>
    /// The height of the size
    /// </summary>
    public double Height
    {
      get { return this.height; }
      set { this.height = value; }
    }

    /// <summary>
    /// Check if width/height are both 0
    /// </summary>
    public bool IsEmpty { get { return this == SizeD.Empty; } }

    /// <summary>
    /// An empty size, where width and height are 0
    /// </summary>
    public static SizeD Empty { get { return new SizeD(0, 0); } }

    /// <summary>
    /// Euclidean distance between the width and height
    /// </summary>
    public double Distance { get { return Math.Sqrt(Math.Pow(this.Width, 2) + Math.Pow(this.Height, 2)); } }

    /// <summary>
    /// Area of the size
    /// </summary>
    public double Area { get { return this.Width * this.Height; } }

    /// <summary>
    /// Round the size
    /// </summary>
    /// <param name="digits">Digits to round to</param>
    /// <returns></returns>
    public SizeD RoundToDigits(int digits)
    {
      // Math.Round rounds midpoints to even, so (2.5, 3.5) with 0 digits gives (2, 4). Digits
      // outside 0..15 throw ArgumentOutOfRangeException.
      return new SizeD(Math.Round(this.Width, digits), Math.Round(Height, digits));
    }

    /// <summary>
    /// SizeD with each dimension Ceiling'ed
    /// </summary>
    [JsonIgnore]
    public SizeD Ceiling { get { return new SizeD(Math.Ceiling(Width), Math.Ceiling(Height)); } }

    /// <summary>
    /// SizeD with each dimension Floor'ed
    /// </summary>
    [JsonIgnore]
    public SizeD Floor { get { return new SizeD(Math.Floor(Width), Math.Floor(Height)); } }

    /// <summary>
    /// Returns Size object with rounded values
    /// </summary>
    public System.Drawing.Size ToSize
    {
      // Midpoints round to even, so 2.5 gives 2 and 3.5 gives 4. NaN, or values outside the int
      // range, make Convert.ToInt32 throw OverflowException.
      get { return new Size(Convert.ToInt32(Math.Round(Width)), Convert.ToInt32(Math.Round(Height))); }
    }

    /// <summary>
    /// Returns PointD with the values of the size's width and height
    /// </summary>
    [JsonIgnore]
    public PointD ToPointD
    {
      get { return new PointD(Width, Height); }
    }

    /// <summary>
    /// Returns SizeF object
    /// </summary>
    [JsonIgnore]
    public System.Drawing.SizeF ToSizeF
    {
      // The float cast drops precision, and values beyond the float range become infinity.
      get { return new System.Drawing.SizeF((float)Width, (float)Height); }
    }
    #endregion

    #region Operators
    /// <summary>
    /// Add two sizes, using the width and height instead
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static SizeD operator +(SizeD a, SizeD b)
    {
      return new SizeD(a.Width + b.Width, a.Height + b.Height);
    }

    /// <summary>
    /// Subtract a size from another, and use width/height instead
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static SizeD operator -(SizeD a, SizeD b)
    {
      return new SizeD(a.Width - b.Width, a.Height - b.Height);
    }

    /// <summary>
    /// Divide a size by another, using their width/height
    /// </summary>
    /// <param name="s"></param>
    /// <param name="div"></param>
    /// <returns></returns>
    public static SizeD operator /(SizeD s, double div)
    {
      // Double division never throws. Dividing by 0 gives infinity, or NaN for 0/0.
      return new SizeD(s.Width / div, s.Height / div);
    }

    /// <summary>
    /// Divide a size by another size, using width/height
    /// </summary>
    /// <param name="s"></param>
    /// <param name="div"></param>
    /// <returns></returns>
    public static SizeD operator /(SizeD s, SizeD div)
    {
      // Works per component, so (10, 6) / (2, 3) = (5, 2). A zero component gives infinity or NaN
      // in that dimension.
      return new SizeD(s.Width / div.Width, s.Height / div.Height);
    }

    /// <summary>
    /// Divize a size by another size, using width/height
    /// </summary>
    /// <param name="s"></param>
    /// <param name="div"></param>
    /// <returns></returns>
    public static SizeD operator /(SizeD s, System.Drawing.Size div)
    {
      // System.Drawing.Size converts implicitly to SizeF, so the SizeF constructor is used here.
      return s / new SizeD(div);
    }

    /// <summary>
    /// Divide a size by another size, using width/height
    /// </summary>
    /// <param name="s"></param>
    /// <param name="div"></param>
    /// <returns></returns>
    public static SizeD operator /(System.Drawing.Size s, SizeD div)
    {
      return new SizeD(s) / div;
    }

    /// <summary>
    /// Multiply a size by a double value
    /// </summary>
    /// <param name="s"></param>
    /// <param name="mul"></param>
    /// <returns></returns>
    public static SizeD operator *(SizeD s, double mul)
    {
      return new SizeD(s.Width * mul, s.Height * mul);
    }

    /// <summary>
    /// Multiply a size by another size, using width/height
    /// </summary>
    /// <param name="s"></param>
    /// <param name="mul"></param>
    /// <returns></returns>
    public static SizeD operator *(SizeD s, SizeD mul)
    {
      // Works per component, not as a scalar or cross product, so (2, 3) * (4, 5) = (8, 15).
      return new SizeD(s.Width * mul.Width, s.Height * mul.Height);
    }

    /// <summary>
    /// Multiply a size by another size, using width/height
    /// </summary>
    /// <param name="s"></param>
    /// <param name="mul"></param>
    /// <returns></returns>
    public static SizeD operator *(System.Drawing.Size s, SizeD mul)
    {
      return new SizeD(s) * mul;
    }

    /// <summary>
    /// Multiply a size by another size, using width/height
    /// </summary>
    /// <param name="s"></param>
    /// <param name="mul"></param>
    /// <returns></returns>
    public static SizeD operator *(SizeD s, System.Drawing.Size mul)
    {
      return s * new SizeD(mul);
    }

    /// <summary>
    /// Checks if two sizes are equal
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool operator ==(SizeD a, SizeD b) => a.Equals(b);

    /// <summary>
    /// Checks if two sizes are different
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool operator !=(SizeD a, SizeD b) => !a.Equals(b);
    #endregion

    #region Overrides
    /// <summary>
    /// Get the string representation of the vector
    /// </summary>
    /// <returns></returns>
    public override string ToString() => this.ToString(null);

    /// <summary>
    /// <see cref="ToString(string, IFormatProvider)"/> with <see cref="CultureInfo.InvariantCulture"/>
    /// </summary>
    /// <param name="fmtStr"></param>
    /// <returns></returns>
    public string ToString(string fmtStr) => this.ToString(fmtStr, CultureInfo.InvariantCulture);

    /// <summary>
    /// Get the string representation of the vector
    /// </summary>
    /// <param name="fmtStr"></param>
    /// <param name="formatProvider"></param>
    /// <returns></returns>
    public string ToString(string fmtStr, IFormatProvider formatProvider)
    {
      // A null provider falls back to the invariant culture, so the output does not depend on the
      // thread culture.
      if (formatProvider == null)
      {
        formatProvider = CultureInfo.InvariantCulture;
      }

      // The resource format gets width as argument 0 and height as argument 1.
      string fmt = this.GetFormat();
      return string.Format(
        fmt,
        this.Width.ToString(fmtStr, formatProvider),
        this.Height.ToString(fmtStr, formatProvider));
    }

    string GetFormat() { return StringResources.GetString(-2074092585); }

    /// <summary>
    /// Method to parse a string to a size
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static SizeD Parse(string s)
    {
      // Strips the resource tokens first. What remains must start with two comma-separated
      // numbers. A null string throws here.
      s = s.Replace(StringResources.GetString(-2074092414), string.Empty);
      s = s.Replace(StringResources.GetString(-2074092401), string.Empty);
      s = s.Replace(StringResources.GetString(-2074091775), string.Empty);
      s = s.Replace(StringResources.GetString(-2074097486), string.Empty);

      // Parts after the second are ignored. With fewer than two parts, parts[1] throws
      // IndexOutOfRangeException.
      string[] parts = s.Split(new char[] { ',' });
      // double.Parse here reads with the invariant culture, matching ToString.
      return new SizeD(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Check if the Size is equal to another object
    /// </summary>
    /// <param name="a"></param>
    /// <returns></returns>
    public override bool Equals(object a)
    {
      if (a is SizeD)
      {
        return this.Equals((SizeD)a);
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Checks if this size is equal to <see cref="SizeD"/>
    /// </summary>
    /// <param name="a"></param>
    /// <returns></returns>
    public bool Equals(SizeD a)
    {
      // Exact comparison with no tolerance. A NaN component makes a size unequal to itself.
      if (a.Width == this.Width && a.Height == this.Height)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Gets hashcode of the vector
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
      double temp = this.Width;
      // XOR is symmetric, so (3, 5) and (5, 3) get the same hash, and a size with equal width and
      // height hashes to 0.
      return temp.GetHashCode() ^ this.Height.GetHashCode();
    }
    #endregion

    #region Flip
    /// <summary>
    /// Flips the x axis of the <see cref="SizeD"/>
    /// </summary>
    /// <returns></returns>
    public SizeD FlipX()
    {
      // Negates only the width, so (3, 4) becomes (-3, 4).
      return new SizeD(-this.Width, this.Height);
    }

    /// <summary>
    /// Flips the y axis of the <see cref="SizeD"/>
    /// </summary>
    /// <returns></returns>
    public SizeD FlipY()
    {
      return new SizeD(this.Width, -this.Height);
    }
    #endregion

    #region Serialization
    /// <summary>
    /// Serialize the sidesd
    /// </summary>
    /// <param name="ser"></param>
    public void Serialize(Serializer ser)
    {
      // Version
      ser.Serialize(1, StringResources.GetString(-2074091631));

      // Data
      ser.Serialize(this.Width, StringResources.GetString(-2074092745));
      // Deserialize reads the same version key and field keys. Changing names or the version here
      // needs a matching branch there.
      ser.Serialize(this.Height, StringResources.GetString(-2074092797));
    }

    /// <summary>
    /// Deserialize the sides
    /// </summary>
    /// <param name="ser"></param>
    public void Deserialize(Serializer ser)
    {
      // Version
      var version = ser.Deserialize<int>(StringResources.GetString(-2074091631));
      // Only version 1 is understood. A new layout needs both a new version number in Serialize
      // and a branch here.
      if (version == 1)
      {
        // Data
        this.Width = ser.Deserialize<double>(StringResources.GetString(-2074092745));
        this.Height = ser.Deserialize<double>(StringResources.GetString(-2074092797));
      }
      else
      {
        // An unknown version throws rather than leaving the size at its previous values.
        throw new ArgumentOutOfRangeException(StringResources.GetString(-2074091530), string.Format(StringResources.GetString(-2074092788), version));
      }
    }
    #endregion
  }
}
