using System;
using System.Runtime;


namespace FenteRia
{
    /// <summary>
    /// A class of memory utilities
    /// </summary>
    public static class MemUtil
    {

        /// <summary>
        /// Blocking full collections; calling this on a hot path stalls every thread.
        /// </summary>
        public static void ReleaseMemory()
        {
            GC.Collect(); // Causes all current objects to move to Gen+1. 
            // Finalizers run between the two collections, so objects they release are reclaimed by
            // the second collect.
            GC.WaitForPendingFinalizers();
            GC.Collect(); // Causes what was gen+1 to become gen + 2, causing all stale objects to be cleared       
        }
    }
}
