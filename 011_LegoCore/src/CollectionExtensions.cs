using System.Collections.Generic;
using FenteRia;

namespace Lego.Core
{
    internal static class CollectionExtensions
    {
        /// <summary>True when the sequence is not null and holds at least one item.</summary>
        internal static bool NonNull<T>(this IEnumerable<T> items)
        {
            return !items.IsNullOrEmpty();
        }

        /// <summary>True when the sequence is not null and holds at least one item.</summary>
        internal static bool HasItems<T>(this IEnumerable<T> items)
        {
            return !items.IsNullOrEmpty();
        }
    }
}
