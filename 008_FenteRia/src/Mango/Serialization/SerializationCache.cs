/*
 * Gives each distinct object instance a reference id of the form "ref0", "ref1", and so on, in
 * first-seen order. Objects are bucketed by GetHashCode and matched by reference inside each
 * bucket.
 */
using System.Collections.Generic;

namespace Mango.Serialization
{
    internal class SerializationCache
    {
        private Dictionary<int, List<Entry>> m_hash = new Dictionary<int, List<Entry>>();
        private int m_nextId = 0;

        /// <summary>
        /// Lookup also registers the value: on a miss it stores the value, returns a new id and
        /// returns false. Later calls with the same instance return true with that id. A null value
        /// throws.
        /// </summary>
        public bool Contains(object value, out string refId)
        {
            int hash = value.GetHashCode();
            List<Entry> bucket;
            if (!m_hash.TryGetValue(hash, out bucket))
            {
                bucket = new List<Entry>();
                m_hash[hash] = bucket;
            }

            // The == operator on object operands compares references, so distinct instances that
            // are equal by value get separate ids.
            Entry found = bucket.Find((entry_) => entry_.Value == value);
            if (found != null)
            {
                refId = found.RefId;
                return true;
            }
            else
            {
                found = new Entry();
                found.Value = value;
                refId = found.RefId = MakeRefId();
                bucket.Add(found);
                return false;
            }
        }

        private string MakeRefId()
        {
            string id = string.Format("ref{0}", m_nextId);
            m_nextId += 1;
            return id;
        }

        private class Entry
        {
            public object Value { get; set; }
            public string RefId { get; set; }
        }
    }
}
