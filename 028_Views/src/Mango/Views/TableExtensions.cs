using System.Collections.Generic;

namespace Mango.Views
{
    public static class TableExtensions
    {
        /// <summary>
        /// Wraps one table as a sequence; a null table gives an empty sequence.
        /// </summary>
        public static IEnumerable<ITable> ToEnumerable(this ITable item)
        {
            if(item != null)
            {
                yield return item;
            }
        }
    }
}
