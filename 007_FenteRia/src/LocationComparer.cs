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
        /// Items equal by distance must share a hash, and distance alone gives no finer key, so
        /// every item hashes alike.
        /// </summary>
        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
