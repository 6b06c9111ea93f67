/*
 * Extends cassettes with an emptiness test that treats a null cassette as empty.
 */
using System;
using System.Linq;
using FenteRia;

namespace Mango.Data
{
    public static class MaterialsHelpers
    {
        public static bool IsEmpty<T>(this Cassette<T> cassette) where T : class
        {
            if (cassette == null) return true;
            return cassette.Contents.Count() == 0;
        }
    }
}
