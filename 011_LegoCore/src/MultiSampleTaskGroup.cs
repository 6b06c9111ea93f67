/*
 * Pairs the tasks for sample 1 with the tasks for sample 2 and exposes each list as a read-only
 * sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Mango.Data;

namespace Lego.Core
{
    public class MultiSampleTaskGroup
    {
        private List<IInstrumentTask> m_sample1Tasks;

        private List<IInstrumentTask> m_sample2Tasks;
        /// <summary>
        /// Null inputs become empty lists. Other inputs are copied with ToList, so later changes to
        /// the source sequences do not affect the group.
        /// </summary>
        public MultiSampleTaskGroup(IEnumerable<IInstrumentTask> s1Tasks, IEnumerable<IInstrumentTask> s2Tasks)
        {
            m_sample1Tasks = ((s1Tasks == null) ? new List<IInstrumentTask>() : s1Tasks.ToList());
            m_sample2Tasks = ((s2Tasks != null) ? s2Tasks.ToList() : new List<IInstrumentTask>());
        }

        public IEnumerable<IInstrumentTask> Sample1Tasks
        {
            get { return m_sample1Tasks; }
        }

        public IEnumerable<IInstrumentTask> Sample2Tasks
        {
            get { return m_sample2Tasks; }
        }
    }
}
