using System;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;

using Newtonsoft.Json;

using Mango.Serialization;

namespace FenteRia {
    /// <summary>
    /// Defines a Point via a three double-precision floating point numbers.
    /// </summary>
    [TypeConverter(typeof(PointD_3DConverter))]
	public struct PointD_3D : IMangoSerializable, IEquatable<PointD_3D>, IHaveXYZ<double>, IHaveXY<double> , IFormattable {
		/// <summary>
		/// Mutable fields. XY and the conversions below return new values, so later changes to this
		/// point do not affect them.
		/// </summary>
		private double x, y, z;
		/// <summary>Instantiate a new PointD_3D from a double-precision triple.</summary>
		public PointD_3D(double x, double y, double z ) { this.x = x; this.y = y; this.z = z; }

		/// <summary>Instantiate a new PointD_3D from a PointD and an addition double for the Z-component.</summary>
		public PointD_3D(PointD p, double z ) { x = p.X; y = p.Y; this.z = z; }
		/// <summary>
		/// Convert a <see cref="PointF"/> and a Z-component to a <see cref="PointD_3D"/>.
		/// </summary>
		/// <param name="p">the <see cref="PointF"/> to convert</param>
		public PointD_3D(PointF p, double z ) { x = p.X; y = p.Y; this.z = z; }

		/// <summary>Instantiate a new PointD_3D from an IHaveXYZ (overload of PointD_3D( double,double,double ) constructor).</summary>		
		public PointD_3D(IHaveXYZ<double> p ) { x = p.X; y = p.Y; z = p.Z; }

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

        ///<summary>Z coordinate.</summary>
        public double Z {
			get { return z; }
			set { z = value; }
		} // Z
		
        /// <summary>
        /// A point at the origin (0,0,0).
        /// </summary>
        public static PointD_3D Empty {
			get { return (new PointD_3D(0,0,0)); }
        } // Empty

        /// <summary>
        /// Checks X, Y and Z coords of this PointD_3D to ensure valid.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if any values are not valid.</exception>
        public void ValidateValues() {
			// X and Y are checked first through the 2-D rule, so a bad X or Y throws before Z is
			// looked at. The message is the same either way.
			this.XY.ValidateValues();
			if (Double.IsNaN(Z) || Double.IsNegativeInfinity(Z) || Double.IsPositiveInfinity(Z))
				throw new ArgumentOutOfRangeException("One or more components are invalid.");
        } // ValidateValues

		/// <summary>
		/// Converts this PointD_3D to a PointD with only the X and Y coordinates.
		/// </summary>
		public PointD XY { get { return new PointD(X, Y); } }

		/// <summary>
		/// Converts this PointD_3D definition to a SizeD_3D through an erasure of the coordinate semantics (no different than simple output).
		/// </summary>
		public SizeD_3D ToSizeD_3D { get { return new SizeD_3D(X, Y, Z); } }

		/// <summary>
		/// Converts this PointD_3D to a size (coerces the X and Y coordinate into the Width and Height extent of the returned SizeD).
		/// </summary>
		public SizeD ToSizeD { get { return new SizeD(X, Y); } }

		/// <summary>
		/// Returns a new PointD_3D equal to this Point with X, Y and Z rounded to a specific number of decimal digits.
		/// </summary>
		public PointD_3D RoundToDigits(int digits) {
			return (new PointD_3D(Math.Round(this.X, digits), Math.Round(this.Y, digits), Math.Round(this.Z, digits)) );
		} // RoundToDigits

        /// <summary>
        /// Returns a string representaion of a PointD_3D in the form "X,Y,Z".
        /// </summary>
        public override string ToString() {
            // A null format with the invariant culture. (1,2,3) prints as "[1,2,3]".
            return ToString(null);
        } // ToString

        ///<summary>
        /// Returns string representaion of a PointD_3D in the form "X, Y, Z" using the supplied string as the output format of each component.
        /// </summary>
        /// <param name="fmtStr">a String containing the Format to use for outputing a value</param>
        public string ToString(string fmtStr) {
            return ToString(fmtStr, CultureInfo.InvariantCulture);
        } // ToString

        ///<summary>
        /// Returns string representaion of a PointD_3D in the form "X, Y, Z" using the supplied string as the output format of each component.
        /// </summary>
		/// <param name="formatProvider">an IFormatProvider to format the underlying fields</param>
		/// <param name="fmtStr">a String containing the Format to use for outputing a value</param>
		public string ToString(string fmtStr, IFormatProvider formatProvider) {
			if (formatProvider == null)
				formatProvider = CultureInfo.InvariantCulture;
			// Unlike PointD, the three components are wrapped in square brackets by
			// ThisFormatString.
			return (String.Format(ThisFormatString, (object)X.ToString(fmtStr, formatProvider), (object)Y.ToString(fmtStr, formatProvider), (object)Z.ToString(fmtStr, formatProvider)));
        } // ToString

		/// <summary>
		/// String format describing the 3-component model of a PointD_3D.
		/// </summary>
		private string ThisFormatString { get { return ("[{0},{1},{2}]"); } } // ThisFormatString

		/// <summary>
		/// Converts the specified string representation of a point to its PointD_3D equivalent.
		/// </summary>
		/// <param name="s">A string containing a point to convert.</param>
		public static PointD_3D Parse(string s) {
            // Accepts text such as "1,2,3", "{1,2,3}" or ToString's "[1,2,3]", which becomes (1,2,3).
            s = s.Replace("{", String.Empty).Replace("}", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty);
            s = s.Replace("X:", string.Empty).Replace("Y:", string.Empty).Replace("Z:", string.Empty);
            // Empty entries are kept. Fewer than three pieces throws IndexOutOfRangeException, and
            // extra pieces are ignored. double.Parse uses the invariant culture, as ToString does.
            var comps = s.Trim().Split(new char[] {','});
            return (new PointD_3D(Double.Parse(comps[0], CultureInfo.InvariantCulture), Double.Parse(comps[1], CultureInfo.InvariantCulture), Double.Parse(comps[2], CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// Returns a space delimited string of PointD_3D coordinates is the form: "X Y Z".
		/// </summary>
		public string ToCoordList() {
			// Space-separated and formatted with the current culture, so the decimal separator
			// follows the thread culture.
			return (String.Format("{0} {1} {2}", this.X, this.Y, this.Z));
		} // ToCoordList

        /// <summary>
        /// Computes the distance between two PointD_3D objects.
        /// </summary>
        /// <param name="other">the PointD_3D object to measure this one from.</param>
        public double DistanceTo(PointD_3D other) {
			// Example: (4,6,3) - (1,2,3) gives a size of (3,4,0), so the distance is 5.
			SizeD_3D d = this - other;
			return (Math.Sqrt( Math.Pow( d.Width, 2 ) + Math.Pow( d.Height, 2 ) + Math.Pow( d.ZExtent, 2 ) ));
		}

        #region Operators
        /// <summary>
        /// Offsets a Point_3D by LHS.Width, LHS.Height, and LHD.ZExtent as RHS.X + LHS.Width, RHS.Y + LHS.Height, and RHS.Z + LHD.ZExtent.
        /// </summary>
        public static PointD_3D operator +(PointD_3D p, SizeD_3D off) {
            return new PointD_3D(p.X + off.Width, p.Y + off.Height, p.Z + off.ZExtent);
        }

        /// <summary>
        /// Offsets a Point_3D by RHS.Width, RHS.Height, and RHS.ZExtent as LHS.X + RHS.Width, LHS.Y + RHS.Height, and LHS.Z + RHD.ZExtent.
        /// </summary>
        public static PointD_3D operator +(SizeD_3D off, PointD_3D p) {
            return new PointD_3D(p.X + off.Width, p.Y + off.Height, p.Z + off.ZExtent);
        }

        /// <summary>
        /// Offsets a use with SizeD with a PointD_3D.
        /// </summary>
        /// <param name="p">the PointD_3D to offset</param>
        /// <param name="off">the SizeD to use as the Width and Height when computing the offset. RHS.ZExtent is assumed zero.</param>
        public static PointD_3D operator +(PointD_3D p, SizeD off) {
            // Only X and Y move; Z is kept as it is.
            return new PointD_3D(p.X + off.Width, p.Y + off.Height, p.Z);
        }

        /// <summary>
        /// Offsets a point by LHS.Width, LHS.Height, and LHS.ZExtent as RHS.X - LHS.Width, RHS.Y - LHS.Height, and RHS.Z - LHS.ZExtent.
        /// </summary>
        public static PointD_3D operator -(PointD_3D p, SizeD_3D off) {
            return new PointD_3D(p.X - off.Width, p.Y - off.Height, p.Z - off.ZExtent);
        }

        /// <summary>
        /// Offsets a PointD_3D using a SizeD.
        /// </summary>
        /// <param name="p">the PointD_3D to offset</param>
        /// <param name="off">the SizeD to use as the Width and Height when computing the offset. RHS.ZExtent is assumed zero.</param>
        public static PointD_3D operator -(PointD_3D p, SizeD off) {
            // Z passes through unchanged.
            return new PointD_3D(p.X - off.Width, p.Y - off.Height, p.Z);
        }

        /// <summary>
        /// Computes a size as the difference ofawo points as (A.X - B.X, A.Y - B.Y, A.Z - B.Z).
        /// </summary>
        /// <param name="a">LHS</param>
        /// <param name="b">RHS</param>
        /// <returns>SizeD_3D with components as subtracted.</returns>
        public static SizeD_3D operator -(PointD_3D a, PointD_3D b) {
            return new SizeD_3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// Scales a PointD_3D via a division.
        /// </summary>
        /// <param name="a">LHS</param>
        /// <param name="b">value to scale each dimension by.</param>
        public static PointD_3D operator /(PointD_3D a, SizeD_3D b) {
            // A zero extent in any component yields infinity or NaN there, not an exception.
            return new PointD_3D(a.X / b.Width, a.Y / b.Height, a.Z / b.ZExtent);
        }
        
        /// <summary>
        /// Scales the X,Y,and Z coordinates of a PointD_3D by a scaler.
        /// </summary>
        /// <param name="a">LHS</param>
        /// <param name="b">the scaler for each dimenson of LHS</param>
        public static PointD_3D operator *(PointD_3D a, double b) { return new PointD_3D(a.X * b, a.Y * b, a.Z * b); }

        /// <summary>
        /// Scales a PointD_3D via a SizeD_3D.
        /// </summary>
        /// <param name="a">LHS</param>
        /// <param name="b">sets the extent of width, height, and zextent, respectively, on LHS</param>
        public static PointD_3D operator *(PointD_3D a, SizeD_3D b) {
            return new PointD_3D(a.X * b.Width, a.Y * b.Height, a.Z * b.ZExtent);
        }

        /// <summary>
        /// Compares two PointD_3D objects. The return value is based on the equivalence of the X, Y and Z properties.
        /// </summary>
        /// <returns>This operator returns true if <see cref="PointD_3D.Equals(object)"/> returns true for a and b; otherwise, this operator returns false.</returns>
        public static bool operator ==(PointD_3D a, PointD_3D b) {
			return a.Equals(b);
		}

        /// <summary> 
        /// Compares two PointD_3D objects. The return value is based on the equivalence of the X, Y and Z properties.
        /// </summary>
        /// <returns>This operator returns true if <see cref="PointD_3D.Equals(object)"/> returns false for a and b; otherwise, this operator returns true.</returns>
        public static bool operator !=(PointD_3D a, PointD_3D b) {
			return !a.Equals(b);
        }

        /// <summary>
        /// Indicates whether some other object is equal to this one.
        /// </summary>
		public override bool Equals(object p) {
			if (p is PointD_3D)
				return (Equals((PointD_3D)p));
            else
				return (false);
        }

        /// <summary>
        /// Indicates whether the values of this PointD_3D are equal to the values of the specified PointD_3D.
        /// </summary>
		public bool Equals(PointD_3D p) {
			// Exact comparison of all three components. Any NaN component makes the point unequal
			// to itself.
			if (p.X == this.X && p.Y == this.Y && p.Z == this.Z)
				return (true);
            else
				return (false);
		}

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
		public override int GetHashCode() {
			// XOR is symmetric, so permutations such as (1,2,3) and (3,2,1) collide. Equals still
			// tells them apart.
			return (X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode());
		}
	#endregion

        #region IMangoSerializable Members
        public void Serialize( Serializer ser ) {
			// The version is written before the coordinates so the reader can select a layout
			// first.
			ser.Serialize((int)1, "__ver__" );
			ser.Serialize(this.X, "x");
			ser.Serialize(this.Y, "y" );
			ser.Serialize(this.Z, "z");
        } // Serialize

        /// <summary>
        /// Deserializes a (this) PointD_3D from a Serializer.
        /// </summary>
        /// <param name="ser">serializer to handle the deserialization.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the version number is not less than or equal to the current version number.</exception>
		public void Deserialize( Serializer ser ) {
			// Only version 1 is understood. Any other value throws rather than reading mismatched
			// fields.
			int _ver = ser.Deserialize<int>("__ver__");
			switch (_ver) {
			case 1:
				// The keys must match those in Serialize, so renaming a key breaks stored data.
				this.X = ser.Deserialize<double>("x");
				this.Y = ser.Deserialize<double>("y" );
				this.Z = ser.Deserialize<double>("z" );
				break;

			default:
				throw new ArgumentOutOfRangeException(nameof(ser), string.Format("PointD_3D.Serialize, __ver__ of {0} can not be handled", _ver));
			} // switch
		} // Deserialize
        #endregion
	} // PointD_3D	
} // FenteRia namespace
