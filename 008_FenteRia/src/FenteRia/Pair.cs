using System;
using Mango.Serialization;

namespace FenteRia
{
    /// <summary>
    /// A pair of values.
    /// </summary>
    /// <typeparam name="T1">The type of the first value in the pair.</typeparam>
    /// <typeparam name="T2">The type of the second value in the pair.</typeparam>
    public struct Pair<T1, T2> : IMangoSerializable
    {
        /// <summary>
        /// The first value in the pair.
        /// </summary>
        public T1 First;

        /// <summary>
        /// The second value in the pair.
        /// </summary>
        public T2 Second;

        /// <summary>
        /// Creates a pair.
        /// </summary>
        /// <param name="first">The first value in the pair.</param>
        /// <param name="second">The second value in the pair.</param>
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        /// <summary>
        /// Gets the string value to display to the console.
        /// </summary>
        /// <returns>The string value to display to the console.</returns>
        public override string ToString()
        {
            // base.ToString() gives the full type name, so the output is the type name followed by
            // "(first, second)".
            return base.ToString() + string.Format("({0}, {1})", First, Second);
        }

        public override bool Equals(object obj)
        {
            // Default struct equality is tried first; the field comparison then runs only when it
            // fails.
            if (base.Equals(obj))
                return true;
            if (obj == null || obj.GetType() != typeof(Pair<T1,T2>))
                return false;
            var other = (Pair<T1,T2>)obj;
            return Equals(First, other.First) && Equals(Second, other.Second);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="object"/>.</returns>
        public override int GetHashCode()
        {
            // Checks for null before hashing reference types; the XOR makes (a,b) and (b,a) hash
            // alike, and (x,x) hash to 0.
            int hash1 = typeof(T1).IsValueType || First != null ? First.GetHashCode() : 0,
                hash2 = typeof(T2).IsValueType || Second != null ? Second.GetHashCode() : 0;

            return hash1 ^ hash2;
        }

        public void Serialize(Serializer ser)
        {
            // Version tag 1; Deserialize rejects any other value with ArgumentOutOfRangeException.
            ser.Serialize(1, "V");
            ser.Serialize(First, "First");
            ser.Serialize(Second, "Second");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("V");
            if (version == 1)
            {
                First = ser.Deserialize<T1>("First");
                Second = ser.Deserialize<T2>("Second");
            }
            else
                throw new ArgumentOutOfRangeException("Version", string.Format("Unknown version number for Band: {0}", version));
        }
    }
}
