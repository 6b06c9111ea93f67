using System.Collections.Generic;
using System.Linq;

namespace FenteRia
{
    /// <summary>
    /// Tells whether a sequence is missing or has no elements.
    /// </summary>
    public static class EnumerableIsNullOrEmptyExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }
    }
}
