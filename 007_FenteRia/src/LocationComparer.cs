using System.Collections.Generic;

namespace FenteRia
{

    /// <summary>
    /// Treats two items as equal when their distance is below epsilon.
    /// </summary>
    public class LocationComparer<T> : IEqualityComparer<T> where T : IDistanceMetric<T>
    {
        private float epsilon;

        public LocationComparer(float epsilon)
        {
            this.epsilon = epsilon;
        }

        public LocationComparer()
        {
            this.epsilon = float.Epsilon;
        }

        public bool Equals(T a, T b)
        {
            return a.DistanceTo(b) < this.epsilon;
        }

        /// <summary>
        /// Uses the object's own hash, so items equal by distance can hash differently and miss in
        /// hash-based collections.
        /// </summary>
        public int GetHashCode(T obj)
        {
            return obj.GetHashCode();
        }
    }
}
