using System;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;

using Newtonsoft.Json;

using Mango.Serialization;

namespace FenteRia {
    /// <summary>
    /// Defines a Point via a pair of double-precision floating point numbers.
    /// </summary>
    [TypeConverter(typeof(PointDConverter))]
	public struct PointD : IMangoSerializable, IEquatable<PointD>, IHaveXY<double> , IFormattable {
        #region ivars
		/// <summary>
		/// Both fields are mutable and every member reads them through X and Y, so a copy of the
		/// struct never shares state with the original.
		/// </summary>
		private double x, y;
        #endregion

        #region construction
		public PointD(IHaveXY<double> p) { x = p.X; y = p.Y; }
		public PointD(double x, double y) { this.x = x; this.y = y; }
        /// <summary>
        /// Convert a <see cref="PointF"/> to a <see cref="PointD"/>.
        /// </summary>
        /// <param name="p">the <see cref="PointF"/> to convert</param>
		public PointD(PointF p) { x = p.X; y = p.Y; }
        /// <summary>
        /// Convert a <see cref="Point"/> to a <see cref="PointD"/>.
        /// </summary>
        /// <param name="p">the <see cref="Point"/> to convert</param>        
		public PointD(Point p) { x = p.X; y = p.Y; }
        #endregion

        ///<summary>X coordinate.</summary>
		public double X {
			get { return x; }
			set { x = value; }
		} // X

        ///<summary>Y coordinate.</summary>
        public double Y {
			get { return y; }
			set { y = value; }
		} // Y

        /// <summary>
        /// A point at the origin (0,0).
        /// </summary>
        public static PointD Empty {
			// A new value on each call; equal to default(PointD).
			get { return (new PointD(0,0)); }
        }

        /// <summary>
        /// Converts the given PointD to a Point by calling this.RoundToDigits( 0 ).
        /// </summary>
        public Point ToPoint { get { var p = RoundToDigits(0); return new Point(Convert.ToInt32(p.X), Convert.ToInt32(p.Y)); } }

        ///<summary>Returns a PointD equal to (Math.Ceiling( X ), and Math.Ceiling(Y)).</summary>
        [JsonIgnore]
        public PointD Ceiling { get { return new PointD(Math.Ceiling(X), Math.Ceiling(Y)); } }

        ///<summary>Returns a PointD equal to (Math.Floor( X ), and Math.Floor(Y)).</summary>
        [JsonIgnore] 
        public PointD Floor { get { return new PointD(Math.Floor(X), Math.Floor(Y)); } }

        /// <summary>
        /// Converts this point to a size (coerces the X and Y coordinate into the Width and Height extent).
        /// </summary>
        [JsonIgnore]
        public SizeD ToSizeD { get { return new SizeD(X, Y); } }

        /// <summary>
        /// Converts this PointD to a PointF.
        /// </summary>
        [JsonIgnore]
        public PointF ToPointF {
			get {
				// The narrowing to float drops precision, so converting back through the PointF
				// constructor may not give an equal PointD.
				return (new PointF((float)X, (float)Y));
            }
		}

		/// <summary>
		/// Returns a format string for outputing a PointD by calling String.Format.
		/// </summary>
		private string ThisFormatString
		{
			get { return "{0},{1}"; }
		} // ThisFormatString

        /// <summary>
        /// Returns a new PointD equal to this Point pwith X and Y rounded to a specific number of decimal digits.
        /// </summary>
        public PointD RoundToDigits(int digits) {
			// Midpoints round to even: RoundToDigits(1) on (0.25, 0.35) gives (0.2, 0.4). Valid
			// digits for Math.Round are 0 to 15; other values throw ArgumentOutOfRangeException.
			return (new PointD(Math.Round(this.X, digits), Math.Round(this.Y, digits)) );
        }

        /// <summary>
        /// Converts the specified string representation of a point to its PointD equivalent.
        /// </summary>
        /// <param name="s">A string containing a point size to convert.</param>
        public static PointD Parse(string s) {
            // Accepts text such as "1.5,2" or "{1.5,2}", which becomes (1.5, 2).
            s = s.Replace("{", string.Empty).Replace("}", string.Empty);
            s = s.Replace("X:", string.Empty).Replace("Y:", string.Empty);
            // Empty entries are kept. Fewer than two pieces throws IndexOutOfRangeException, and
            // pieces after the second are ignored.
            var coords = s.Trim().Split(new char[] { ',' });

            // double.Parse uses the invariant culture here, as ToString() formats with the
            // invariant culture.
            return new PointD(double.Parse(coords[0], CultureInfo.InvariantCulture), double.Parse(coords[1], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns a string representaion of a PointD in the form "X, Y".
        /// </summary>
        public override string ToString() {
            // A null format gives the general format, so (1.5, -2) prints as "1.5,-2" with no
            // space.
            return ToString(null);
        }

        /// <summary>
        /// Returns string representaion of a PointD in the form "X,Y" with X and Y formatted to a specific number of decimal digits.
        /// </summary>
        /// <param name="fmtStr">a String containing the Format to use for outputing a value</param>
        public string ToString(string fmtStr) {
            return ToString(fmtStr, CultureInfo.InvariantCulture);
        }

		/// <summary>
		/// Returns a string representaion of a PointD in the form "X,Y" with X and Y formatted to a specific number of decimal digits and culture.
		/// </summary>
		/// <param name="fmtStr">a String containing the Format to use for outputing a value</param>
		/// <param name="formatProvider">an IFormatProvider to format the underlying fields</param>
		public string ToString(string fmtStr, IFormatProvider formatProvider) {
			// A null provider falls back to the invariant culture, so the output never depends on
			// the thread culture.
			if (formatProvider == null)
				formatProvider = CultureInfo.InvariantCulture;
			return (String.Format(ThisFormatString, (object)X.ToString(fmtStr, formatProvider), (object)Y.ToString(fmtStr, formatProvider)));
        }

        /// <summary>
        /// Checks X and Y coords of this PointD to ensure valid.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if any values are not valid.</exception>
        public void ValidateValues() {
			// Division by zero in the operators below produces NaN or infinity instead of
			// throwing, and this check is where such values are caught.
			if (Double.IsNaN(X) || Double.IsNaN(Y) || Double.IsNegativeInfinity(X) || Double.IsNegativeInfinity(Y) || Double.IsPositiveInfinity(X) || Double.IsPositiveInfinity(Y))
				throw new ArgumentOutOfRangeException("One or more components are invalid.");
        }

        /// <summary>
        /// Indicates whether some other object is equal to this one.
        /// </summary>
		public override bool Equals(object p) {
			if (p is PointD)
				return (Equals( (PointD)p));
            else
				return (false);
        }

        /// <summary>
        /// Indicates whether the values of this PointD group are equal to the values of the specified PointD.
        /// </summary>
		public bool Equals(PointD p) {
			// Exact double comparison, with no tolerance. A point holding NaN is never equal to
			// itself, but 0.0 and -0.0 compare equal.
			if (p.X == this.X && p.Y == this.Y)
				return (true);
            else
				return (false);
		}

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
		public override int GetHashCode() {
			// XOR is symmetric, so (1,2) and (2,1) share a hash code. Equals still tells them
			// apart.
			return (X.GetHashCode() ^ Y.GetHashCode());
		}

		/// <summary>
		/// Calculates the distance between this Point and another Point
		/// </summary>
		public double DistanceTo(IHaveXY<double> p) {
			// Example: from (0,0) to (3,4) gives 5.
			return (Math.Sqrt( Math.Pow(p.X - this.X, 2) + Math.Pow(p.Y - this.Y, 2) ));
		}

        /// <summary>
        /// Computes the distance between this <see cref="PointD"/> and as the specified <see cref="RectangleD"/>. If the PointD is inside the RectangleD the distance is zero.
        /// </summary>
        /// <param name="other">the <see cref="RectangleD"/> to measure this <see cref="PointD"/> to</param>
        public double DistanceTo(RectangleD other) {
            // Points that Contains accepts return 0 directly. The axis tests below then only
            // measure the gap outside the edges.
            if (other.Contains(this))
                return 0;

            double xDist = 0; 
            double yDist = 0;

            if (X < other.Left) {
                // This is negative when left of the rectangle. Squaring later removes the sign.
                xDist = X - other.Left;
            } else if (X > other.Right) {
                xDist = X - other.Right;
            } else {
                // Within the horizontal span the distance is purely vertical.
                xDist = 0; // with in the x bounds
            }

            if (Y < other.Top) {
                yDist = Y - other.Top;
            } else if (Y > other.Bottom) {
                yDist = Y - other.Bottom;
            } else {
                yDist = 0; // withing the y bounds
            }

            // Example: point (13,1) against Left 0, Right 10, Top 5, Bottom 9 gives xDist 3 and
            // yDist -4, so the result is 5.
            return Math.Sqrt(Math.Pow(xDist, 2) + Math.Pow(yDist, 2));
        }

        /// <summary>
        /// Constrains this Point to fit within the specified rectangle
        /// </summary>
        /// <param name="r">the rectangle that the Point will be fit into</param>
		public PointD FitWithin(RectangleD r) {
			// The clamp assumes Left <= Right and Top <= Bottom. Example: (-2,20) fit into a 0..10
			// by 0..8 rectangle gives (0,8).
			double newX = (this.X < r.Left) ? r.Left : ((this.X > r.Right) ? r.Right : this.X);
			double newY = (this.Y < r.Top) ? r.Top : ((this.Y > r.Bottom) ? r.Bottom : this.Y);

			return (new PointD(newX, newY));
		}

        #region Operators
        /// <summary>
        /// Offsets a point by LHS.Width and LHS.Height as RHS.X + LHS.Width and RHS.Y + LHS.Height
        /// </summary>
        public static PointD operator +(PointD p, SizeD off) {
            return new PointD(p.X + off.Width, p.Y + off.Height);
        }

        /// <summary>
        /// Offsets a point by RHS.Width and RHS.Height as LHS.X + RHS.Width and LHS.Y + RHS.Height
        /// </summary>
        public static PointD operator +(SizeD off, PointD p) {
            return new PointD(p.X + off.Width, p.Y + off.Height);
        }

        /// <summary>
        /// Offsets a point by LHS.Width and LHS.Height as RHS.X - LHS.Width and RHS.Y - LHS.Height.
        /// </summary>
        public static PointD operator -(PointD p, SizeD off) {
            return new PointD(p.X - off.Width, p.Y - off.Height);
        }

        /// <summary>
        /// Computes a size as the difference ofawo points as (A.X - B.X, A.Y - B.Y).
        /// </summary>
        public static SizeD operator -(PointD a, PointD b) {
            // The result is the offset that takes b to a, so b + (a - b) == a, up to rounding.
            return new SizeD(a.X - b.X, a.Y - b.Y);
        }

        /// <summary>
        /// Scales the X and Y coordinates of a point by LHS.Width and LHS.Height.
        /// </summary>
        public static PointD operator *(PointD p, SizeD scale) {
            return new PointD(p.X * scale.Width, p.Y * scale.Height);
        }

        /// <summary>
        /// Scales the X and Y coordinates of a point by RHS.Width and RHS.Height.
        /// </summary>
        public static PointD operator *(SizeD scale, PointD p) {
            return new PointD(p.X * scale.Width, p.Y * scale.Height);
        }

        /// <summary>
        /// Scales the X and Y coordinates by a scaler as (p.X * scale, p.Y * scale).
        /// </summary>
        public static PointD operator *(PointD p, double scale) {
            return new PointD(p.X * scale, p.Y * scale);
        }

        /// <summary>
        /// Scales this point by the Width and Height defined by a SizeD via a division.
        /// </summary>
        public static PointD operator /(PointD point, SizeD scale) {
            // A zero Width or Height yields infinity or NaN, not an exception.
            return new PointD(point.X / scale.Width, point.Y / scale.Height);
        }
        
        /// <summary>
        /// Scales this point by a scale via a division.
        /// </summary>
        public static PointD operator /(PointD point, double scale) {
            // Dividing by 0 yields infinity or NaN in each component.
            return new PointD(point.X / scale, point.Y / scale);
        }

        /// <summary>
        /// Compares two PointD objects. The return value is based on the equivalence of the X and Y properties.
        /// </summary>
        /// <returns>This operator returns true if <see cref="PointD.Equals(object)"/> returns true for a and b; otherwise, this operator returns false.</returns>
        public static bool operator ==(PointD a, PointD b) {
			return a.Equals(b);
		}

        /// <summary> 
        /// Compares two PointD objects. The return value is based on the equivalence of the X and Y properties.
        /// </summary>
        /// <returns>This operator returns true if <see cref="PointD.Equals(object)"/> returns false for a and b; otherwise, this operator returns true.</returns>
        public static bool operator !=(PointD a, PointD b) {
			return !a.Equals(b);
        }
        #endregion

        #region IMangoSerializable Members
        public void Serialize( Serializer ser ) {
			// The version is written first so Deserialize can choose the field layout before
			// reading any coordinate.
			ser.Serialize((int)1, "__ver__" );
			ser.Serialize(this.X, "x");
			ser.Serialize(this.Y, "y" );
        }

        /// <summary>
        /// Deserializes a (this) PointD from a Serializer.
        /// </summary>
        /// <param name="ser"></param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the version number is not less than or equal to the current version number.</exception>
		public void Deserialize( Serializer ser ) {
			// Only layout 1 is known. Any other number, including one written by a later layout,
			// throws instead of being read as x and y.
			int _ver = ser.Deserialize<int>("__ver__");
			switch (_ver) {
			case 1:
				// Fields are read by the same keys Serialize writes. Renaming a key breaks data
				// that is already stored.
				this.X = ser.Deserialize<double>("x");
				this.Y = ser.Deserialize<double>("y" );
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(ser), string.Format("PointD.Serialize, __ver__ of {0} can not be handled", _ver));
			} // switch
		}
        #endregion
	} // PointD	
}
