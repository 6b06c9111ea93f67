using System;
using Mango.Serialization;
using System.Linq;
using System.Xml.Serialization;
using System.Drawing;
using System.Globalization;
using System.ComponentModel;

namespace FenteRia {
	/// <summary>
	/// A Rectangle class working with doubles. Size, Location, and Corner are all PointDs
	/// </summary>
	[TypeConverter(typeof(RectangleDConverter))]
	public struct RectangleD : IMangoSerializable, IEquatable<RectangleD>, IFormattable {

		/// <summary>
		/// Location is the upper-left corner; the size is stored as given, so a negative width or
		/// height is kept and makes Right less than Left.
		/// </summary>
		public RectangleD(PointD origin, SizeD size) {
			location = origin;
			extent = size;
		}

		public RectangleD(Point origin, Size size) {
			location = new PointD(origin);
			extent = new SizeD(size);
		}

		/// <summary>
		/// Copies the integer location and size of a System.Drawing rectangle into double
		/// precision.
		/// </summary>
		public RectangleD(Rectangle r) {
			location = new PointD(r.Location);
			extent = new SizeD(r.Size);
		}

		/*
		 * Ojects
		*/

		/// <summary>
		/// A RectangleD whose Location and Size are equal to PointD.Empty and SizeD.Empty.
		/// Located at the origin of 0,0.
		/// </summary>
		public static RectangleD Empty {
			// Returns a new value each time; being a struct, it cannot be shared or mutated by
			// callers.
			get {
				return new RectangleD(PointD.Empty, SizeD.Empty);
			}
		}

		/// <summary>
		/// Tells whether this RectangleD has zero size and a 0,0 location or not.
		/// </summary>
		public bool IsEmpty {
			get {
				// Only a zero size at the origin counts as empty; a zero-size rectangle at 5,5 is
				// not empty.
				if (Location == PointD.Empty && Size == SizeD.Empty) {
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Gets the point which represents the upper-left corner of this RectangleD structure.
		/// </summary>
		public PointD Location {
			get { return location; }
			set { location = value; }
		}
		private PointD location;

		/// <summary>
		/// Gets the size of this RectangleD structure.
		/// </summary>
		public SizeD Size {
			get {
				return extent;
			}
			set {
				extent = value;
			}
		}
		private SizeD extent;

		/// <summary>
		/// Gets the x-coordinate of the upper-left corner of this RectangleD structure.
		/// </summary>
		public double Left {
			get {
				return location.X;
			}
		}

		/// <summary>
		/// Gets the x-coordinate that is the sum of the X and Width property values of this RectangleD structure.
		/// </summary>
		public double Right {
			get {
				// Right is exclusive for point containment: a rectangle at X=2 with Width=3 has
				// Right=5 and contains X=4.9 but not X=5.
				return location.X + extent.Width;
			}
		}

		/// <summary>
		/// Gets the y-coordinate of the upper-left corner of this RectangleD structure.
		/// </summary>
		public double Top {
			get {
				return location.Y;
			}
		}

		/// <summary>
		/// Gets the y-coordinate that is the sum of the Y and Height property values of this RectangleD.
		/// </summary>
		public double Bottom {
			get {
				return location.Y + extent.Height;
			}
		}

		/// <summary>
		/// Gets the width of this RectangleD structure.
		/// </summary>
		public double Width {
			get {
				return extent.Width;
			}
		}

		/// <summary>
		/// Gets the height of this RectangleD structure.
		/// </summary>
		public double Height {
			get {
				return extent.Height;
			}
		}

		/// <summary>
		/// Returns the bottom-right corner of the RectangleD.
		/// </summary>
		public PointD Corner {
			get {
				// Corner is Location plus Size, e.g. location 1,2 with size 3,4 gives 4,6; it lies
				// on the exclusive edges.
				return location + extent;
			}
		}

		/// <summary>
		/// Returns the center of the Rectangle.
		/// </summary>
		public PointD Center {
			get {
				// Half the size added to the location, e.g. location 0,0 with size 10,4 gives a
				// center of 5,2.
				return location + (extent / 2.0);
			}
		}

		/// <summary>
		/// Gets a Rectangle with equivalent position and size, casted to an integer. Rounds up.
		/// </summary>
		public Rectangle ToRectangle {
			get {
				// The size passed on is measured from the rounded location to the far corner, so
				// the far edge is not shifted by rounding the origin.
				SizeD size = location + extent - location.RoundToDigits(0);
				return new Rectangle(location.ToPoint, size.ToSize);
			}
		}

		/*
		 * Functions
		*/

		/// <summary>
		/// Offsets the current RectangleD by the given number of units.
		/// </summary>
		public void Offset(double x, double y) {
			// Mutates this value in place; calling it on a copy, such as a property result, leaves
			// the stored rectangle unchanged.
			location.X = location.X + x;
			location.Y = location.Y + y;
		}

		/// <summary>
		/// Inflates either dimension of the RectangleD by the given units from the center in both directions.
		/// </summary>
		public void Inflate(double byX, double byY) {
			Inflate(new PointD(byX, byY));
		}

		/// <summary>Inflates either dimension of the RectangleD by the given units from the center in both directions.</summary>
		public void Inflate(PointD by) {
			// Growing by N on each side moves the location back by N and adds 2N to the size, e.g.
			// inflating 0,0,10,10 by 1,2 gives -1,-2,12,14. Negative values shrink the rectangle.
			SizeD size = by.ToSizeD;
			Location -= size;
			Size += size * 2;
		}

		/*
		 * Equals overloads
		*/

		/// <summary> Equality.</summary>
		public static bool operator ==(RectangleD a, RectangleD b) {
			return a.Equals(b);
		}

		/// <summary> Inequality.</summary>
		public static bool operator !=(RectangleD a, RectangleD b) {
			return !a.Equals(b);
		}

		/// <summary>
		/// Whether the specified object has the same type and matches this instance.
		/// </summary>
		public override bool Equals(object a) {
			if (a is RectangleD) {
				return Equals((RectangleD)a);
			}
			return false;
		}

		/// <summary>
		/// Whether the specified RectangleD has the same location and size as this instance.
		/// </summary>
		public bool Equals(RectangleD a) {
			// Exact floating-point comparison of location and size; values that differ only by
			// rounding error are unequal.
			if (a.Location == this.Location && a.Size == this.Size) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the hash number for this instance.
		/// </summary>
		public override int GetHashCode() {
			// Equal rectangles hash alike because both parts come from the fields compared in
			// Equals.
			return Location.GetHashCode() ^ Size.GetHashCode();
		}

		/// <summary>
		/// Returns the string representation of this instance
		/// </summary>
		public override string ToString() {
			// Uses the invariant culture so the text round-trips regardless of the current
			// culture.
			return ToString(null);
		}

		/// <summary>
		/// Returns the string representation of this instance with the given format string
		/// </summary>
		public string ToString(string fmtStr) {
			return ToString(fmtStr, CultureInfo.InvariantCulture);
		}

		private string GetStringFormat() {
			return "{{X={0},Y={1},W={2},H={3}}}";
		}

		/// <summary>
		/// Returns the string representation of this instance with the given format string
		/// </summary>
		public string ToString(string fmtStr, IFormatProvider formatProvider) {
			// A null provider falls back to the invariant culture rather than the current one.
			if (formatProvider == null) {
				formatProvider = CultureInfo.InvariantCulture;
			}
			string format = GetStringFormat();
			return string.Format(format,
				location.X.ToString(fmtStr, formatProvider),
				location.Y.ToString(fmtStr, formatProvider),
				extent.Width.ToString(fmtStr, formatProvider),
				extent.Height.ToString(fmtStr, formatProvider));
		}

		/// <summary>
		/// Parses the RectangleD from a string
		/// </summary>
		public static RectangleD Parse(string s) {
			// Strips the field labels and braces so only the four comma-separated numbers remain,
			// in the order X, Y, W, H.
			s = s.Replace("{{X=", string.Empty).Replace("{X=", string.Empty);
			s = s.Replace("Y=", string.Empty).Replace("W=", string.Empty);
			s = s.Replace("H=", string.Empty).Replace("}", string.Empty);
			// Exactly the first four entries are read; fewer than four throws, and the numbers are
			// parsed with the invariant culture, as ToString formats them.
			String[] vals = s.Trim().Split(',');
			return new RectangleD(new PointD(double.Parse(vals[0], CultureInfo.InvariantCulture), double.Parse(vals[1], CultureInfo.InvariantCulture)), new SizeD(double.Parse(vals[2], CultureInfo.InvariantCulture), double.Parse(vals[3], CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// Whether the specified point is contained within this RectangleD.
		/// </summary>
		public bool Contains(int x, int y) {
			return Contains(new PointD(x, y));
		}

		/// <summary>
		/// Whether the specified point is contained within this RectangleD.
		/// </summary>
		public bool Contains(double x, double y) {
			return Contains(new PointD(x, y));
		}

		/// <summary>
		/// Whether the specified point is contained within this RectangleD.
		/// </summary>
		public bool Contains(Point p) {
			return Contains(new PointD(p));
		}

		/// <summary>
		/// Whether the specified point is contained within this RectangleD.
		/// </summary>
		public bool Contains(IHaveXY<double> p) {
			return ContainsXY(p);
		}

		private bool ContainsXY(IHaveXY<double> p) {
			// Half-open test: the left and top edges are inside, the right and bottom edges are
			// outside.
			if (p.X >= this.Left && p.X < this.Right &&
				p.Y >= this.Top && p.Y < this.Bottom) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Whether the specified point is contained within this RectangleD.
		/// </summary>
		public bool ContainsClosedRight(IHaveXY<double> p) {
			// Closed test: all four edges count as inside, so a point exactly on Right or Bottom
			// is contained.
			if (p.X >= this.Left && p.X <= this.Right &&
				p.Y >= this.Top && p.Y <= this.Bottom) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Whether the specified rectangle is contained within this RectangleD.
		/// </summary>
		public bool Contains(Rectangle r) {
			return Contains(new RectangleD(r));
		}

		/// <summary>
		/// Whether the specified rectangle is contained within this RectangleD.
		/// </summary>
		public bool Contains(RectangleD r) {
			// The corner is tested with closed edges because a contained rectangle may end exactly
			// on this rectangle's right or bottom edge; the location uses the half-open test.
			if (ContainsXY(r.Location) && ContainsClosedRight(r.Corner)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Replaces the contents of this rectangle with the intersection of itself with the specified other rectangle.
		/// </summary>
		/// <param name="other">Other rectangle to find the intersection of. Not modified.</param>
		public void IntersectWith(RectangleD other) {
			// Replaces the whole value; becomes Empty when the two rectangles do not overlap.
			this = IntersectWith(this, other);
		}

		/// <summary>
		/// Finds the intersection of this rectangle and another. If there is no intersection, returns RectangleD.Empty.
		/// </summary>
		/// <param name="self">This rectangle.</param>
		/// <param name="other">Other rectangle. Not modified.</param>
		/// <returns>New RectangleD that represents the intersection between this rectangle and the supplied rectangle, if they overlap; otherwise an empty rectangle, RectangleD.Empty.</returns>
		public static RectangleD IntersectWith(RectangleD self, RectangleD other) {
			// Checked first so that non-overlapping inputs give Empty instead of a rectangle with
			// negative size.
			if (!self.IntersectsWith(other)) {
				return RectangleD.Empty;
			}
			// The overlap runs from the larger of the two left edges to the smaller of the two
			// right edges, e.g. 0..10 and 4..12 give 4..10, width 6; the same holds vertically.
			double maxMinLeft = Math.Max(self.Left, other.Left);
			double minMaxRight = Math.Min(self.Right, other.Right);
			double maxMinTop = Math.Max(self.Top, other.Top);
			double minMaxBot = Math.Min(self.Bottom, other.Bottom);
			return new RectangleD(new PointD(maxMinLeft, maxMinTop), new SizeD(minMaxRight - maxMinLeft, minMaxBot - maxMinTop));
		}

		/// <summary>
		/// Returns whether this rectangle intersects with the other.
		/// </summary>
		public bool IntersectsWith(Rectangle other) {
			return IntersectsWith(new RectangleD(other));
		}

		/// <summary>
		/// Returns whether this rectangle intersects with the other.
		/// </summary>
		public bool IntersectsWith(RectangleD other) {
			// Overlap requires both the horizontal and the vertical spans to intersect; the edge
			// behaviour follows Range.IntersectsWith.
			Range<double> myX = new Range<double>(Left, Right);
			Range<double> myY = new Range<double>(Top, Bottom);
			Range<double> oX = new Range<double>(other.Left, other.Right);
			Range<double> oY = new Range<double>(other.Top, other.Bottom);
			if (myX.IntersectsWith(oX) && myY.IntersectsWith(oY)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the union of this rectangle and another.
		/// </summary>
		public static RectangleD Union(RectangleD self, RectangleD other) {
			// Smallest rectangle covering both, e.g. 0,0,2,2 and 5,5,1,1 give 0,0,6,6; Empty
			// inputs are included as a point at the origin.
			double minLeft = Math.Min(self.Left, other.Left);
			double maxRight = Math.Max(self.Right, other.Right);
			double minTop = Math.Min(self.Top, other.Top);
			double maxBot = Math.Max(self.Bottom, other.Bottom);
			return new RectangleD(new PointD(minLeft, minTop), new SizeD(maxRight - minLeft, maxBot - minTop));
		}

		/// <summary>
		/// Returns a copy shifted, never resized, so that it lies inside the box; this rectangle is
		/// not changed.
		/// </summary>
		public RectangleD FitWithin(RectangleD box) {
			RectangleD that = new RectangleD(this.Location, this.Size);
			// Bottom and right are corrected before top and left, so when this rectangle is larger
			// than the box its top-left edges win and it overflows at the bottom or right.
			if (box.Bottom < that.Bottom) {
				that.Offset(0.0, box.Bottom - that.Bottom);
			}
			if (box.Right < that.Right) {
				that.Offset(box.Right - that.Right, 0.0);
			}
			if (box.Top > that.Top) {
				that.Offset(0.0, box.Top - that.Top);
			}
			if (box.Left > that.Left) {
				that.Offset(box.Left - that.Left, 0.0);
			}
			return that;
		}

		#region Serialization

		/// <summary>Serialize</summary>
		public void Serialize(Serializer ser) {
			// The version is written first so Deserialize can pick the field layout before reading
			// anything else.
			ser.Serialize(1, "Version");
			ser.Serialize(location, "Origin");
			ser.Serialize(extent, "Size");
		}

		/// <summary>Deserialize</summary>
		public void Deserialize(Serializer ser) {
			int version = ser.Deserialize<int>("Version");
			// Only version 1 is understood; any other value throws rather than leaving the fields
			// half-read.
			if (version == 1) {
				location = ser.Deserialize<PointD>("Origin");
				extent = ser.Deserialize<SizeD>("Size");
			}
			else {
				throw new ArgumentOutOfRangeException("version", string.Format("Unsupported RectangleD version: {0}", version));
			}
		}

		#endregion

	}

	/// <summary>
	/// Converts a string to a RectangleD and back again.
	/// </summary>
	public class RectangleDConverter : GeometryBaseConverter {
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			if (value is string stringValue) {
				return ParseFromString(stringValue, culture);
			}
			if (value is RectangleD) {
				// A rectangle value is already the target type and is returned as it is.
				return (RectangleD)value;
			}
			return null;
		}

		protected override object ParseFromString(string stringValue, CultureInfo culture) {
			// Null or empty text converts to null rather than throwing.
			if (string.IsNullOrEmpty(stringValue)) {
				return null;
			}
			stringValue = stringValue.Replace("{{X=", string.Empty).Replace("{X=", string.Empty);
			stringValue = stringValue.Replace("Y=", string.Empty).Replace("W=", string.Empty);
			stringValue = stringValue.Replace("H=", string.Empty).Replace("}", string.Empty);
			// Empty entries are dropped, and anything other than exactly four numbers gives null
			// instead of an exception.
			string[] values = stringValue.Trim().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (values.Length == 4) {
				return new RectangleD(new PointD(DoubleParse(values[0], culture), DoubleParse(values[1], culture)),
					new SizeD(DoubleParse(values[2], culture), DoubleParse(values[3], culture)));
			}
			return null;
		}
	}

}
