/*
 * Cross-process reader/writer lock whose whole state lives in a file guarded by SharedStateMutex.
 * Every operation takes the file mutex, reads the LockState, changes it, and writes it back on
 * release. Callers are told apart by ID, and each ID's holds are counted, so acquisitions nest and
 * each needs its own Release. Waiting writers, and a reader upgrading to writer, block new
 * readers, but an ID that already reads may read again. Waits work by polling: the file mutex is
 * dropped, the thread sleeps, and the state is read again.
 */
using System;
using System.Collections.Generic;
using Mango.Serialization;

namespace FenteRia
{
    public class ReaderWriterLock
    {
        #region class LockState
        /// <summary>
        /// Serialized shared state: Writer is the owning ID or null, and WriterCount is its nesting
        /// depth. UpgradeWriterCount is the read count carried by a reader waiting to upgrade.
        /// PendingWriters is the writer queue in arrival order, and Readers maps each reading ID to
        /// its hold count.
        /// </summary>
        class LockState : IMangoSerializable
        {
            public string Writer { get; set; }
            public int WriterCount { get; set; }
            public int UpgradeWriterCount { get; set; }
            public List<string> PendingWriters { get; set; }
            public Dictionary<string, int> Readers { get; set; }

            public LockState()
            {
                Writer = null;
                WriterCount = 0;
                UpgradeWriterCount = 0;
                PendingWriters = new List<string>();
                Readers = new Dictionary<string, int>();
            }

            public void Serialize(Serializer ser)
            {
                ser.Serialize(Writer, "Writer");
                ser.Serialize(WriterCount, "WriterCount");
                ser.Serialize(UpgradeWriterCount, "UpgradeWriterCount");
                ser.Serialize(PendingWriters, "PendingWriters");
                ser.Serialize(Readers, "Readers");
            }

            public void Deserialize(Serializer ser)
            {
                Writer = ser.Deserialize<string>("Writer");
                WriterCount = ser.Deserialize<int>("WriterCount");
                UpgradeWriterCount = ser.Deserialize<int>("UpgradeWriterCount");
                PendingWriters = ser.Deserialize<List<string>>("PendingWriters");
                Readers = ser.Deserialize<Dictionary<string, int>>("Readers");
            }
        }
        #endregion

        private SharedStateMutex<LockState> m_mutex;
        /// <summary>
        /// Wait in milliseconds between tries, and the number of tries, for the file mutex itself.
        /// failFast shrinks both to 2, so a busy file fails quickly with TimeoutException.
        /// </summary>
        private int m_mutexTimeout = 20, m_mutexRetries = 200;

        public string ID { get; private set; }
        internal int RetryCount { get; set; }

        /// <summary>
        /// For the writing ID this is WriterCount, which includes any reads taken while writing or
        /// carried over by an upgrade. For any other ID it is that ID's read count, or 0.
        /// </summary>
        public int LockCount
        {
            get
            {
                AcquireMutex();
                try
                {
                    if (StringUtil.EqualsSafe(m_mutex.State.Writer, ID))
                        return m_mutex.State.WriterCount;
                    return (m_mutex.State.Readers.ContainsKey(ID)) ? m_mutex.State.Readers[ID] : 0;
                }
                finally
                {
                    ReleaseMutex();
                }
            }
        }

        public ReaderWriterLock(string path, bool failFast = false, string id = null)
        {
            id = SetID(id);
            m_mutex = new SharedStateMutex<LockState>(path);
            if (failFast)
            {
                m_mutexRetries = 2;
                m_mutexTimeout = 2;
            }
        }

        private string SetID(string id)
        {
            // The new Guid keeps two lock objects in the same program on the same machine from
            // sharing an ID, which would make them count as one holder.
            if (id == null)
                id = string.Format("{0} on {1} / {2}", SysUtil.ProgramName(), SysUtil.MachineName(), Guid.NewGuid());
            
            ID = id;
            return id;
        }

        public bool AcquireRead(int timeout = 10, int retries = 400)
        {
            AcquireMutex();
            try
            {
                // A writer asking to read only deepens its write hold, so the matching Release
                // lowers WriterCount.
                if (StringUtil.EqualsSafe(m_mutex.State.Writer, ID))
                {
                    ++m_mutex.State.WriterCount;
                    return true;
                }
                RetryCount = 0;
                while (RetryCount < retries)
                {
                    if (m_mutex.State.Writer == null)
                    {
                        // While a writer is queued or an upgrade is waiting, only an ID that
                        // already reads may add a read. A newcomer waits, so a steady stream of
                        // readers cannot hold writers off.
                        if (m_mutex.State.UpgradeWriterCount > 0 || m_mutex.State.PendingWriters.Count > 0)
                        {
                            if (m_mutex.State.Readers.ContainsKey(ID))
                            {
                                ++m_mutex.State.Readers[ID];
                                return true;
                            }
                        }
                        else
                        {
                            int current;
                            m_mutex.State.Readers.TryGetValue(ID, out current);
                            m_mutex.State.Readers[ID] = current + 1;
                            return true;
                        }
                    }
                    // Sleeping with the file mutex released lets other processes acquire or
                    // release. timeout is the sleep in milliseconds, so the defaults allow 400
                    // waits of 10 ms.
                    ReleaseMutex();
                    System.Threading.Thread.Sleep(timeout);
                    AcquireMutex();
                    ++RetryCount;
                }
                return false;
            }
            finally
            {
                ReleaseMutex();
            }
        }

        public bool AcquireWrite(int timeout = 10, int retries = 400)
        {
            bool upgradable = false;
            AcquireMutex();
            try
            {
                if (StringUtil.EqualsSafe(m_mutex.State.Writer, ID))
                {
                    ++m_mutex.State.WriterCount;
                    return true;
                }
                // A reader asking to write becomes an upgrader: its read count moves into
                // UpgradeWriterCount and it leaves Readers. A second upgrader throws, since it
                // still holds reads that the first one waits on.
                if (m_mutex.State.Readers.ContainsKey(ID))
                {
                    if (m_mutex.State.UpgradeWriterCount > 0)
                        throw new InvalidOperationException("Inevitable dead lock, denying write lock");
                    upgradable = true;
                    m_mutex.State.UpgradeWriterCount = m_mutex.State.Readers[ID];
                    m_mutex.State.Readers.Remove(ID);
                }
                else
                {
                    // Other IDs join the end of the queue. Only the queue head can take the lock
                    // below, so writers are served in arrival order.
                    m_mutex.State.PendingWriters.Add(ID);
                }
                RetryCount = 0;
                while (RetryCount < retries)
                {
                    if (m_mutex.State.Readers.Count == 0 && m_mutex.State.Writer == null)
                    {
                        // A waiting upgrader outranks queued writers; the head of the queue waits
                        // until the upgrade completes.
                        if (m_mutex.State.UpgradeWriterCount > 0)
                        {
                            if (upgradable)
                            {
                                m_mutex.State.Writer = ID;
                                // Reads carried over are kept: a reader holding 2 reads becomes
                                // writer with WriterCount 3, and it takes three calls to Release
                                // to free it.
                                m_mutex.State.WriterCount = m_mutex.State.UpgradeWriterCount + 1;
                                m_mutex.State.UpgradeWriterCount = 0;
                                return true;
                            }
                        }
                        else if (m_mutex.State.PendingWriters[0].Equals(ID))
                        {
                            m_mutex.State.Writer = ID;
                            m_mutex.State.WriterCount = 1;
                            m_mutex.State.PendingWriters.RemoveAt(0);
                            return true;
                        }
                    }
                    ReleaseMutex();
                    System.Threading.Thread.Sleep(timeout);
                    // Keeps trying, since giving up here would leave this ID's waiting state in the
                    // shared file.
                    while (!m_mutex.Acquire(m_mutexTimeout, m_mutexRetries))
                        System.Threading.Thread.Sleep(timeout);
                    ++RetryCount;
                }
                // On giving up, the waiting state is undone: an upgrader gets its reads back, or
                // the ID leaves the writer queue.
                if (upgradable)
                {
                    m_mutex.State.Readers[ID] = m_mutex.State.UpgradeWriterCount;
                    m_mutex.State.UpgradeWriterCount = 0;
                }
                else
                {
                    m_mutex.State.PendingWriters.Remove(ID);
                }
                return false;
            }
            finally
            {
                ReleaseMutex();
            }
        }

        public void Release()
        {
            AcquireMutex();
            try
            {
                // Drops one level. The writer slot frees only when WriterCount reaches 0, and an
                // ID holding nothing throws.
                if (StringUtil.EqualsSafe(m_mutex.State.Writer, ID))
                {
                    --m_mutex.State.WriterCount;
                    if (m_mutex.State.WriterCount == 0)
                    {
                        m_mutex.State.Writer = null;
                    }
                }
                else if (m_mutex.State.Readers.ContainsKey(ID))
                {
                    --m_mutex.State.Readers[ID];
                    if (m_mutex.State.Readers[ID] == 0)
                    {
                        m_mutex.State.Readers.Remove(ID);
                    }
                }
                else
                    throw new InvalidOperationException("Trying to release unheld lock");
            }
            finally
            {
                ReleaseMutex();
            }
        }

        public void ReleaseAll()
        {
            AcquireMutex();
            try
            {
                // Drops every level this ID holds at once; an ID holding nothing is left alone.
                if (StringUtil.EqualsSafe(m_mutex.State.Writer, ID))
                {
                    m_mutex.State.WriterCount = 0;
                    m_mutex.State.Writer = null;
                }
                // Else throw no error if you try to release a release you don't have
                else if (m_mutex.State.Readers.ContainsKey(ID))
                {
                    m_mutex.State.Readers[ID] = 0;
                    m_mutex.State.Readers.Remove(ID);
                }
            }
            finally
            {
                ReleaseMutex();
            }
        }

        internal int GetNumberOfReaders()
        {
            AcquireMutex();
            try
            {
                // Counts reading IDs, not the number of reads each one holds.
                return m_mutex.State.Readers.Count;
            }
            finally
            {
                ReleaseMutex();
            }
        }

        private void AcquireMutex()
        {
            // Failing to get the file within the configured tries surfaces as TimeoutException.
            if (!m_mutex.Acquire(m_mutexTimeout, m_mutexRetries))
                throw new TimeoutException("Unable to acquire ReaderWriterLock mutex");
        }

        private void ReleaseMutex()
        {
            // Releasing writes the changed LockState back to the file.
            m_mutex.Release();
        }
    }
}
