using System;
using System.Collections.Generic;


namespace FenteRia
{
    /// <summary>
    /// Equality is whatever the supplied function says; hashing is constant, so hash-based lookups
    /// degrade to linear comparison.
    /// </summary>
    public class EqualityComparer<T> : IEqualityComparer<T>
    {
        private Func<T, T, bool> func;
        public EqualityComparer(Func<T, T, bool> func) { this.func = func; }

        /// <summary>Constant hash so that items judged equal by the custom function always land in the same bucket.</summary>
        public int GetHashCode(T a) => 0;
        public bool Equals(T a, T b) => this.func(a, b);
    }
}
