using System;

namespace Mango.Data
{
    /// <summary>
    /// Short-hand for commonly used Camera Api version utility functions.
    /// </summary>
    public struct CameraApiVersion : IEquatable<CameraApiVersion>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="major">Major.</param>
        /// <param name="minor">Minor.</param>
        public CameraApiVersion(int major, int minor)
        {
            // Assignment order does not matter; both fields are independent value copies.
            this.minor = minor;
            this.major = major;
        }

        public int Major { get { return major; } }
        private int major;

        public int Minor { get { return minor; } }
        private int minor;

        /// <summary>
        /// Returns a deep copy of the current instance.
        /// </summary>
        public CameraApiVersion DeepCopy()
        {
            // The struct holds only two ints, so this is the same as a plain copy.
            return new CameraApiVersion(Major, Minor);
        }

        /// <summary>
        /// Determines if two instances of the same type are equal based on property values.
        /// </summary>
        /// <param name="obj">Instance to compare against.</param>
        public override bool Equals(object obj)
        {
            // A boxed CameraApiVersion is unboxed; null or any other type is unequal.
            if (obj is CameraApiVersion) return Equals((CameraApiVersion)obj);
            return false;
        }

        /// <summary>
        /// Determines if two instances of the same type are equal based on property values.
        /// </summary>
        /// <param name="arg">Instance to compare against.</param>
        public bool Equals(CameraApiVersion arg)
        {
            // Equal only when both Major and Minor match.
            if (Major.Equals(arg.Major))
                return Minor.Equals(arg.Minor);

            return false;
        }

        /// <summary>
        /// Determines if two instances of the same type are identical based on property values.
        /// </summary>
        /// <param name="a">Instance to compare against.</param>
        /// <param name="b">Instance to compare against.</param>
        public static bool operator ==(CameraApiVersion a, CameraApiVersion b)
        {
            return a.Equals(b);
        }

        /// <summary>
        /// Determines if two instances of the same type are equal based on property values.
        /// </summary>
        /// <param name="a">Instance to compare against.</param>
        /// <param name="b">Instance to compare against.</param>
        public static bool operator !=(CameraApiVersion a, CameraApiVersion b)
        {
            // Defined through == so the two operators cannot disagree.
            return !(a == b);
        }

        /// <summary>
        /// Returns a hash code for the current version.
        /// </summary>
        public override int GetHashCode()
        {
            // Minor is weighted so that swapped values differ: (1,2) gives 1^6=7, (2,1) gives
            // 2^3=1. Equal versions always give equal hashes.
            const int prime = 3;
            int hash = Major.GetHashCode();

            hash ^= prime * Minor.GetHashCode();
            return hash;
        }
    }
}
