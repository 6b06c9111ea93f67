/*
 * Forces a full collection, runs finalizers, then collects what they released.
 */
using System;

namespace FenteRia
{
    public static class MemUtil
    {
        public static void ReleaseMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
