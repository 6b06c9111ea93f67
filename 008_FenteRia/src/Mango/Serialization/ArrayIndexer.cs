using System;
using System.Collections;

namespace Mango.Serialization
{
    // Changes an array of any rank into an enumerable collection of its elements
    public class ArrayIndexer : IEnumerable, IEnumerator
    {
        #region Public API

        public bool Done { get; private set; }

        public int[] Indices { get; private set; }

        public object Current
        {
            get { return m_array.GetValue(Indices); }
            set { m_array.SetValue(value, Indices); }
        }

        public ArrayIndexer(Array array)
        {
            m_array = array;
            Reset();
        }

        public IEnumerator GetEnumerator()
        {
            // The indexer is its own enumerator, so two loops over one instance share position;
            // Reset is needed before enumerating again.
            return this;
        }

        public void Reset()
        {
            Indices = new int[m_array.Rank];
            // Starting the minor index at -1 makes the first MoveNext land on the all-zero index,
            // so element zero is not skipped.
            Indices[m_array.Rank-1] = -1;
            Done = false;
        }

        public bool MoveNext()
        {
            if (Done)
                return false;
            
            IncArray();
            return !Done;
        }

        #endregion Public API

        #region Private implementation

        private Array m_array;

        private void IncArray()
        {
			int rank = m_array.Rank;

			// Increment the minor index first
			Indices[rank-1]++;
			
			// Then, from minor to major, see if any element is up to its
			// bound.  If so, set it to zero, and increment its parent.
			// If any element in the entire array is overflowed, ie,
			// we increment the 0th index past its upper bound, we're done
			// and leave.
			for (int i = rank-1; i >= 0; i--)
			{
				// Compares against GetUpperBound rather than length, so the bound is inclusive.
				if (Indices[i] > m_array.GetUpperBound(i))
				{
					// Overflow of major index, all done
					if (i == 0)
					{
						Done = true;
						return;
					}
					
					// Zeroes this index and every more minor one before carrying into the parent;
					// a carry of several levels is then handled as the loop keeps walking toward
					// index 0.
					for (int j = i; j < rank; j++)
						Indices[j] = 0;
					
					// Increment the parent node
					Indices[i-1]++;
				}
			}
		}
        #endregion Private implementation
    }
}
