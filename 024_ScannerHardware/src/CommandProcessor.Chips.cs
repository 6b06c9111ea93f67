using System.Collections.Generic;

namespace Scanner.Hardware
{
    public partial class CommandProcessor
    {
        /// <summary>
        /// Reserves the given chips for the calling thread: other callers' commands to them wait
        /// until DeactivateChips, called on the same thread.
        /// </summary>
        internal void ActivateChips(IEnumerable<int> chips) => LockWaitHandles(chips);

        /// <summary>
        /// Releases chips reserved with ActivateChips.
        /// </summary>
        internal void DeactivateChips(IEnumerable<int> chips) => UnlockWaitHandles(chips);
    }
}
