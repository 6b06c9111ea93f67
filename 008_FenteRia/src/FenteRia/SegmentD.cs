/*
 * Holds a segment as an array of exactly two endpoints of any point type with X and Y. Its
 * equality operators route through Equals, and its hash is built from both ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenteRia
{
    public partial struct SegmentD<T> : IEquatable<SegmentD<T>> where T : IHaveXY<double>, IEquatable<T>
    {
        private T[] m_ends;
        
        /// <summary>
        /// Returns a new list on each call, so callers cannot change the stored endpoints through
        /// it.
        /// </summary>
        public IReadOnlyList<T> Vertices => new List<T>(m_ends);

        public SegmentD(T a, T b)
            : this(new T[] {a, b})
        {
        }
        
        public SegmentD(IEnumerable<T> vertices)
        {
            // The sequence is enumerated twice, once to count and once to copy, so a lazily
            // computed sequence runs twice.
            if(vertices.Count() != 2) throw new ArgumentException("Segment must have exactly 2 vertices.");
            m_ends = vertices.ToArray();
        }
        
        public static bool operator==(SegmentD<T> a, SegmentD<T> b)
        {
            return a.Equals(b);
        }
        
        public static bool operator!=(SegmentD<T> a, SegmentD<T> b)
        {
            return !a.Equals(b);
        }
        
        public override bool Equals(object a)
        {
            return a is SegmentD<T> && Equals((SegmentD<T>)a);
        }

        public override int GetHashCode()
        {
            // XOR of the two end hashes ignores end order, so a segment and its reverse hash
            // alike.
            return m_ends[0].GetHashCode() ^ m_ends[1].GetHashCode();
        }
    }
}
