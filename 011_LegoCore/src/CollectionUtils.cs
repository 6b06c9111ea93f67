using System.Collections.Generic;
using FenteRia;

namespace Lego.Core
{
    internal static class CollectionUtils
    {
        /// <summary>True when the list of failures exists and holds at least one entry.</summary>
        internal static bool AnyFailures<T>(IEnumerable<T> failures)
        {
            return !failures.IsNullOrEmpty();
        }
    }
}
