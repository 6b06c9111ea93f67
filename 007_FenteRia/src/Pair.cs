/*
 * A generic two-field value type with value-based equality and hashing and versioned
 * serialization. Serialize writes a version number before the fields, and Deserialize reads them
 * back in that same order.
 */
using System;

using Mango.Serialization;

namespace FenteRia
{
    public struct Pair<T1, T2> : IMangoSerializable
    {
        public T1 First;
        public T2 Second;

        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public override string ToString()
        {
            return base.ToString() + string.Format("[{0}, {1}]", First, Second);
        }

        public override bool Equals(object obj)
        {
            // The ValueType base comparison checks field by field, so equal pairs can return here
            // before the explicit type check.
            if (base.Equals(obj))
                return true;

            if (obj == null || obj.GetType() != typeof(Pair<T1, T2>))
                return false;

            Pair<T1, T2> other = (Pair<T1, T2>)obj;

            return object.Equals(First, other.First) && object.Equals(Second, other.Second);
        }

        public override int GetHashCode()
        {
            // A null reference component contributes 0. XOR gives the same hash when the two
            // components are swapped.
            var hash1 = typeof(T1).IsValueType || First != null ? First.GetHashCode() : 0;
            var hash2 = typeof(T2).IsValueType || Second != null ? Second.GetHashCode() : 0;

            return hash1 ^ hash2;
        }

        #region IMangoSerializable implementation

        public void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            ser.Serialize(First, "First");
            ser.Serialize(Second, "Second");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");

            // Only version 1 can be read; any other stored version throws rather than guessing the
            // layout.
            if (version == 1)
            {
                First = ser.Deserialize<T1>("First");
                Second = ser.Deserialize<T2>("Second");
            }
            else
                throw new ArgumentOutOfRangeException("version", string.Format("unknown version: {0}", version));
        }
        #endregion
    }
}
