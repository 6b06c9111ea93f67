using System;

namespace FenteRia
{
    // ReSharper disable once InconsistentNaming
    public struct Range<T> : IRange<T>, IEquatable<Range<T>> where T : IComparable<T>, IComparable, IEquatable<T>
    {
        private T m_min, m_max;

        /// <summary>
        /// Range constructor
        /// </summary>
        /// <param name="min">The minimum number.</param>
        /// <param name="max">The maximum number.</param>
        /// <exception cref="ArgumentException">Thrown if min > max.</exception>
        public Range(T min, T max)
        {
            // Only the value constructor checks that Min <= Max; the copy constructor and
            // default(Range<T>) skip it.
            if (min.CompareTo(max) > 0)
                throw new ArgumentException("Min cannot exceed Max.");
            m_min = min;
            m_max = max;
        }

        /// <summary>
        /// Range constructor
        /// </summary>
        /// <param name="r">Range to copy</param>
        public Range(IRange<T> r)
        {
            m_max = r.Max;
            m_min = r.Min;
        }

        /// <summary>
        /// Bound this value to within this range
        /// </summary>
        /// <param name="val">The value to bound.</param>
        /// <returns>If the params Value is &lt; Min then Min,
        /// if the params Value is &gt; Max then Max,
        /// Otherwise Value</returns>
        public T Bound(T val)
        {
            if (val.CompareTo(m_min) < 0) return m_min;
            if (val.CompareTo(m_max) > 0) return m_max;
            return val;
        }

        /// <summary>
        /// Bound the arg range within this range
        /// </summary>
        /// <param name="range">Range to bound</param>
        /// <returns>The range bounded to within this range</returns>
        public IRange<T> Bound(IRange<T> range)
        {
            return new Range<T>(Bound(range.Min), Bound(range.Max));
        }

        /// <summary>
        /// Merge the range into this range
        /// </summary>
        /// <param name="range">Range to merge into this one</param>
        public void Merge(IRange<T> range)
        {
            // Widens this range to cover both; it changes this copy only, so a Range held in a
            // readonly field or returned by value is not updated.
            m_min = Min.CompareTo(range.Min) > 0 ? range.Min : Min;
            m_max = Max.CompareTo(range.Max) < 0 ? range.Max : Max;
        }

        /// <summary>
        /// If we intersect with the other range
        /// </summary>
        /// <param name="other">The other range</param>
        /// <returns>If we intersect with the other range</returns>
        public bool IntersectsWith(IRange<T> other)
        {
            // Closed bounds: [1,2] and [2,3] intersect because they share 2.
            return Contains(other.Min) || Contains(other.Max) || other.Contains(Min) || other.Contains(Max);
        }

        /// <summary>
        /// If we are in the range
        /// </summary>
        /// <param name="val">The value to check</param>
        /// <returns>Is the value contained in the range, or on the Boundary</returns>
        public bool Contains(T val)
        {
            return (val.CompareTo(m_min) >= 0 && val.CompareTo(m_max) <= 0);
        }

        /// <summary>
        /// If we are in the range, with the interval open on the right.
        /// </summary>
        /// <param name="val">The value to check</param>
        /// <returns>Is the value contained in the range</returns>
        public bool ContainsOpenRight(T val)
        {
            return (val.CompareTo(m_min) >= 0 && val.CompareTo(m_max) < 0);
        }

        /// <summary>
        /// Maximum value
        /// </summary>
        public T Max
        {
            get { return m_max; }
        }

        /// <summary>
        /// Minimum Value
        /// </summary>
        public T Min
        {
            get { return m_min; }
        }

        /// <summary>
        /// Is this range empty? i.e. Max == Min
        /// </summary>
        public bool IsEmpty
        {
            // "Empty" means a single point; Contains still returns true for Min.
            get { return Min.Equals(Max); }
        }

        /// <summary>
        /// Create a string from this Range
        /// </summary>
        /// <returns>The string for this range</returns>
        public override string ToString()
        {
            return string.Format("[{0}, {1}]", Min, Max);
        }

        /// <summary>
        /// Generic Equals function
        /// </summary>
        /// <param name="obj">Obj to compare to</param>
        /// <returns>If this == Obj</returns>
        public override bool Equals(object obj)
        {
            return (obj is Range<T>) && Equals((Range<T>)obj);
        }

        /// <summary>
        /// Is this the same range as the other
        /// </summary>
        /// <param name="arg">The range to compare</param>
        /// <returns>True if arg.Max == Max and arg.Min == Min</returns>
        public bool Equals(Range<T> arg)
        {
            return (Max.Equals(arg.Max) && Min.Equals(arg.Min));
        }

        /// <summary>
        /// Equality operator (Same as Equals)
        /// </summary>
        /// <param name="a">One range</param>
        /// <param name="b">The other range</param>
        /// <returns>If both ranges are structurally equal</returns>
        public static bool operator ==(Range<T> a, Range<T> b)
        {
            return a.Equals(b);
        }

        /// <summary>
        /// Non-Equality operator
        /// </summary>
        /// <param name="a">One range</param>
        /// <param name="b">The other range</param>
        /// <returns>If both ranges are not equal</returns>
        public static bool operator !=(Range<T> a, Range<T> b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Hash this range, conforms with Equals
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Min and Max are XOR'd, so [a,b] and [b,a] would hash alike, and [x,x] hashes to 0.
            return (Max.GetHashCode() ^ Min.GetHashCode());
        }

        /// <summary>
        /// Call the get hash code function.
        /// </summary>
        /// <param name="range">Range to hash</param>
        /// <returns>Hash code of range</returns>
        public static int SafeHash(Range<T> range)
        {
            return range.GetHashCode();
        }

    }
}
