using System;

namespace FenteRia
{
    /// <summary>
    /// A representation of a range. Provides methods for testing whether a given element is in the range,
    /// and bounding an element by a range.
    /// </summary>
    public struct Range<T> : IRange<T>, IEquatable<Range<T>> where T : IComparable<T>, IComparable, IEquatable<T>
    {
        private T min;
        private T max;

        public Range(T min, T max)
        {
            // Equal bounds are allowed, which gives a range that IsEmpty reports as empty.
            if (min.CompareTo(max) > 0)
            {
                throw new ArgumentException(d.ct(Key.FenteRia_Range_1)); // Min must be equal to or smaller than max
            }

            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public Range(IRange<T> r)
        {
            // The bounds are copied without the min <= max check, so an IRange whose Min is above
            // Max gives an inverted range.
            this.max = r.Max;
            this.min = r.Min;
        }

        /// <returns>
        /// Returns val if val is between min and max (inclusive), otherwise returns the closer of min and max.
        /// </returns>
        public T Bound(T val)
        {
            if (val.CompareTo(this.min) < 0)
            {
                return this.min;
            }
            else if (val.CompareTo(this.max) > 0)
            {
                return this.max;
            }
            else
            {
                return val;
            }
        }

        public IRange<T> Bound(IRange<T> range)
        {
            // Clamping both ends into this range keeps min <= max, so the checking constructor
            // does not throw.
            return new Range<T>(this.Bound(range.Min), this.Bound(range.Max));
        }

        /// <summary>
        /// Returns true if this range and the other range overlap.
        /// </summary>
        public bool IntersectsWith(IRange<T> other)
        {
            // Bounds are inclusive, so ranges that only touch at one point count as overlapping,
            // e.g. [1,3] and [3,5].
            return this.Contains(other.Min) || this.Contains(other.Max) || other.Contains(this.Min) || other.Contains(this.Max);
        }

        /// <returns>
        /// True if val >= min and val <= max
        /// </returns>
        public bool Contains(T val)
        {
            // Use IComparable.CompareTo instead of the >, < operators, so that the method works properly for strings,
            // which do not support these operators.
            if (val.CompareTo(this.min) >= 0 && val.CompareTo(this.max) <= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same as Contains(), but with the comparison on Max being exlusive instead of inclusive.
        /// </summary>
        public bool ContainsOpenRight(T val)
        {
            // Half-open [min, max): an empty range (min == max) contains nothing here, although
            // Contains still matches that one value.
            if (val.CompareTo(this.min) >= 0 && val.CompareTo(this.max) < 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public T Max
        {
            get
            {
                return this.max;
            }
        }

        public T Min
        {
            get
            {
                return this.min;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // A range with min == max still contains its single value through Contains.
                return this.Min.Equals(this.Max);
            }
        }

        public override string ToString()
        {
            return string.Format(d.ct(Key.FenteRia_Range_2), this.Min, this.Max); // [{0},{1}]
        }

        public override bool Equals(object obj)
        {
            if (obj is Range<T>)
            {
                return Equals((Range<T>)obj);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// IEquatable
        /// </summary>
        public bool Equals(Range<T> arg)
        {
            return this.Max.Equals(arg.Max) && this.Min.Equals(arg.Min);
        }

        public static bool operator ==(Range<T> a, Range<T> b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Range<T> a, Range<T> b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // XOR is symmetric, so [a,b] and [b,a] hash alike, and any range whose Min and Max
            // hash alike gives 0.
            return this.Max.GetHashCode() ^ this.Min.GetHashCode();
        }

        public static int SafeHash(Range<T> range)
        {
            return range.GetHashCode();
        }
    }
}
