using System;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// A closed interval [Min, Max] like FenteRia.Range, which can also be saved by the Mango
    /// serializer. A struct, so copies never share their bounds.
    /// </summary>
    public struct SerializableRange<T> : IRange<T>, IMangoSerializable, IEquatable<SerializableRange<T>>
        where T : IComparable<T>, IComparable, IEquatable<T>
    {
        private const string MinTag = "Min";
        private const string MaxTag = "Max";

        private T m_min, m_max;

        public SerializableRange(T min, T max)
        {
            if (min.CompareTo(max) > 0)
                throw new ArgumentException("Min cannot exceed Max.");
            m_min = min;
            m_max = max;
        }

        public SerializableRange(IRange<T> r)
        {
            m_min = r.Min;
            m_max = r.Max;
        }

        public T Min => m_min;
        public T Max => m_max;
        public bool IsEmpty => m_min.Equals(m_max);

        public bool Contains(T val) => val.CompareTo(m_min) >= 0 && val.CompareTo(m_max) <= 0;

        public bool IntersectsWith(IRange<T> other)
        {
            return Contains(other.Min) || Contains(other.Max) || other.Contains(Min) || other.Contains(Max);
        }

        public T Bound(T val)
        {
            if (val.CompareTo(m_min) < 0) return m_min;
            if (val.CompareTo(m_max) > 0) return m_max;
            return val;
        }

        public IRange<T> Bound(IRange<T> range) => new SerializableRange<T>(Bound(range.Min), Bound(range.Max));

        /// <summary>Widens this range to cover both; changes this copy only.</summary>
        public void Merge(IRange<T> range)
        {
            m_min = Min.CompareTo(range.Min) > 0 ? range.Min : Min;
            m_max = Max.CompareTo(range.Max) < 0 ? range.Max : Max;
        }

        public bool Equals(SerializableRange<T> other) => m_min.Equals(other.m_min) && m_max.Equals(other.m_max);
        public override bool Equals(object obj) => obj is SerializableRange<T> r && Equals(r);
        public override int GetHashCode() => (m_min?.GetHashCode() ?? 0) * 397 ^ (m_max?.GetHashCode() ?? 0);
        public static bool operator ==(SerializableRange<T> a, SerializableRange<T> b) => a.Equals(b);
        public static bool operator !=(SerializableRange<T> a, SerializableRange<T> b) => !a.Equals(b);

        public override string ToString() => $"[{m_min}, {m_max}]";

        public void Serialize(Serializer ser)
        {
            ser.Serialize(m_min, MinTag);
            ser.Serialize(m_max, MaxTag);
        }

        public void Deserialize(Serializer ser)
        {
            m_min = ser.Deserialize<T>(MinTag);
            m_max = ser.Deserialize<T>(MaxTag);
        }
    }
}
