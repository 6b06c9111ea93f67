/*
 * Disposes each IDisposable found in a sequence of objects by handing them, with a Dispose
 * callback, to UniqueObjectServicer.
 */
using System;
using System.Collections.Generic;

using FenteRia;

namespace Dralaren.Acquisition.Impl
{
    internal static class DisposeHelper
    {
        internal static void DisposeAll(IEnumerable<object> objects)
        {
            UniqueObjectServicer<IDisposable>.ServiceAll(objects, d => d.Dispose());
        }
    }
}
