/*
 * Carries progress for event handlers: the current state index, the total number of states, and
 * whether the task has finished. The private setters mean the values are fixed once the object is
 * built.
 */
using Mango;

namespace Mango.Data
{
    public class ProgressEventArgs : System.EventArgs
    {
        #region variables
        private int m_stateIndex;
        private int m_totalStates;
        private bool m_taskComplete;
        #endregion variables

        #region properties
        public int StateIndex
        {
            get { return m_stateIndex; }
            private set { m_stateIndex = value; }
        }
        public int TotalStates
        {
            get { return m_totalStates; }
            private set { m_totalStates = value; }
        }
        public bool TaskComplete
        {
            get { return m_taskComplete; }
            private set { m_taskComplete = value; }
        }
        #endregion properties

        #region functions
        /// <summary>
        /// The values are stored as given, with no check on their range; taskComplete is false
        /// unless the caller passes true.
        /// </summary>
        public ProgressEventArgs(int thisState, int totalState, bool taskComplete = false)
        {
            StateIndex = thisState;
            TotalStates = totalState;
            TaskComplete = taskComplete;
        }
        #endregion functions
    }
}
