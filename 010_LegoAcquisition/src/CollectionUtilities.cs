using System.Collections.Generic;

namespace Lego.Acquisition
{
    internal static class CollectionUtilities
    {
        /// <summary>True when the collection exists and holds at least one item.</summary>
        internal static bool HasItems<T>(ICollection<T> collection)
        {
            return collection != null && collection.Count > 0;
        }
    }
}
