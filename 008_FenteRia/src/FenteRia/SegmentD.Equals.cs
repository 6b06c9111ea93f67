using System;

namespace FenteRia
{
    public partial struct SegmentD<T>
    {
        /// <summary>Two segments are equal when they join the same ends, in either order.</summary>
        public bool Equals(SegmentD<T> other)
        {
            return (m_ends[0].Equals(other.m_ends[0]) && m_ends[1].Equals(other.m_ends[1]))
                || (m_ends[0].Equals(other.m_ends[1]) && m_ends[1].Equals(other.m_ends[0]));
        }
    }
}
