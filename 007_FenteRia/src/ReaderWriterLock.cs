using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Threading;

namespace FenteRia
{
    /// <summary>
    /// Cross-process reader/writer lock. All lock state lives in a shared serialized state file
    /// guarded by SharedStateMutex, and holders are told apart by ID string, not by thread.
    /// </summary>
    public class ReaderWriterLock
    {
        private SharedStateMutex<state> mutex;
        private string identifier = null;

        // Time to wait per attempt at the state mutex
        private int lockRetryTimeout = 20; // ms

        // Number of attempts at the state mutex
        private int lockCheckRetries = 200;

        // local iteration (nested acquire) counter, with no external state
        private int counter;

        /// <summary>
        /// failFast only shortens the wait for the state mutex, to about 2 ms × 2 tries instead of
        /// 20 ms × 200. The retries argument still sets the lock wait itself.
        /// </summary>
        public ReaderWriterLock(string path, bool failFast = false, string id = null)
        {
            // Locks nest per ID, so two instances given the same id share the same read and write
            // counts.
            id = SetAndGetIdentifier(id);
            this.mutex = new SharedStateMutex<state>(path);

            if (failFast)
            {
                this.lockCheckRetries = 2;
                this.lockRetryTimeout = 2;
            }
        }

        public string ID
        {
            get
            {
                return this.identifier;
            }
        }

        private void SetID(string val)
        {
            this.identifier = val;
        }

        internal int GetCounter()
        {
            return this.counter;
        }

        internal void SetCounter(int val)
        {
            this.counter = val;
        }

        /// <summary>
        /// The number of read or write locks this identifier holds.
        /// </summary>
        public int LockCount
        {
            get
            {
                int retVal;

                // Aquire STATE Mutex / Version Counter
                this.SafeAcquire();

                try
                {
                    // A writer's count is writeCount, and a reader's count is its entry in the
                    // reader dictionary; one ID never holds both at once.
                    if (StringUtil.EqualsSafe(this.mutex.State.GetLocker(), this.ID))
                    {
                        //writer
                        retVal = this.mutex.State.GetWriteCount();
                        return retVal;
                    }

                    if (this.mutex.State.GetReaderDictionary().ContainsKey(ID))
                    {
                        //reader
                        retVal = this.mutex.State.GetReaderDictionary()[ID];
                        return retVal;
                    }

                    retVal = 0;
                }
                finally
                {
                    // Release STATE Mutex
                    this.SafeRelease();
                }

                return retVal;
            }
        }

        private string SetAndGetIdentifier(string stringToUse)
        {
            if (stringToUse == null)
            {
                // Generate a unique identifier
                stringToUse = string.Format(d.ct(Key.FenteRia_ReaderWriterLock_1), // {0}_{1}_{2}
                    SysUtil.ProgramName(),
                    SysUtil.MachineName(),
                    Guid.NewGuid());
            }

            this.SetID(stringToUse);
            return stringToUse;
        }

        public bool AcquireRead(int timeout = 10, int retries = 400)
        {
            bool retVal;

            // Aquire STATE Mutex / Version Counter
            this.SafeAcquire();

            try
            {
                // Incrament global Reader Count if not a recursive lock.
                if (StringUtil.EqualsSafe(this.mutex.State.GetLocker(), this.ID))
                {
                    // nested lock, just add to the local lock count
                    this.mutex.State.SetWriteCount(this.mutex.State.GetWriteCount() + 1);
                    retVal = true;
                    return retVal;
                }

                // counter is instance state, not a local, so calls that overlap on one instance
                // reset each other's retry count.
                this.SetCounter(0);
                while (this.GetCounter() < retries)
                {
                    if (this.mutex.State.GetLocker() == null) // not locked for write yet (a write task is not a lock)
                    {
                        // Pending writers or a read-to-write conversion block new readers so
                        // writers cannot starve. Only IDs already reading may nest.
                        if (this.mutex.State.GetUpdateCount() > 0 || this.mutex.State.GetWriteTasks().Count > 0)
                        {
                            // Conversion or Write requests pending.  Only a nested read may go on, others wait their turn.
                            if (this.mutex.State.GetReaderDictionary().ContainsKey(ID))
                            {
                                // Nested read lock.
                                this.mutex.State.GetReaderDictionary()[ID] += 1;
                                retVal = true;
                                return retVal;
                            }
                        }
                        else
                        {
                            // This is a read task.
                            int val = 0;
                            this.mutex.State.GetReaderDictionary().TryGetValue(ID, out val); // defaults to 0
                            this.mutex.State.GetReaderDictionary()[ID] = val + 1; // increment
                            retVal = true;
                            return retVal;
                        }
                    }

                    // Release Version Counter / System Mutex so that other tasks can work.
                    this.SafeRelease();

                    Thread.Sleep(timeout);

                    // Re-Aquire Version Counter / System Mutex
                    this.SafeAcquire();
                    this.SetCounter(this.GetCounter() + 1);
                }

                // The retries attempts ran out while waiting, about timeout × retries ms in total;
                // no state has been changed.
                retVal = false;
            }
            finally
            {
                // Release STATE Mutex
                this.SafeRelease();
            }

            return retVal;
        }

        public bool AcquireWrite(int timeout = 10, int retries = 400)
        {
            bool retVal;
            bool convertRead = false;
            bool held = true;

            // Aquire STATE Mutex / Version Counter
            this.SafeAcquire();

            try
            {
                if (StringUtil.EqualsSafe(this.mutex.State.GetLocker(), this.ID))
                {
                    // Nested Write Lock
                    this.mutex.State.SetWriteCount(this.mutex.State.GetWriteCount() + 1);
                    retVal = true;
                    return retVal;
                }

                if (this.mutex.State.GetReaderDictionary().ContainsKey(ID))
                {
                    // Converting read lock to write lock.
                    if (this.mutex.State.GetUpdateCount() > 0)
                    {
                        throw new InvalidOperationException(d.ct(Key.FenteRia_ReaderWriterLock_2)); // Write lock with other readers present
                    }

                    convertRead = true;
                    // The read nesting depth is parked in updateCount, and the dictionary entry is
                    // removed so that only other readers block the conversion.
                    this.mutex.State.SetUpdateCount(this.mutex.State.GetReaderDictionary()[ID]);
                    this.mutex.State.GetReaderDictionary().Remove(ID);
                }
                else
                {
                    // Add to write request queue
                    this.mutex.State.GetWriteTasks().Add(ID);
                }

                this.SetCounter(0);
                while (this.GetCounter() < retries)
                {
                    if (held && this.mutex.State.GetReaderDictionary().Count == 0 && this.mutex.State.GetLocker() == null)
                    {
                        // No readers present.
                        if (this.mutex.State.GetUpdateCount() > 0)
                        {
                            if (convertRead)
                            {
                                // Converted read lock.  Ready for write.
                                this.mutex.State.SetLocker(this.ID);
                                // Each parked read level becomes a write level, plus one for this
                                // acquire. For example, 2 reads then a conversion give writeCount
                                // 3, which needs 3 Releases.
                                this.mutex.State.SetWriteCount(this.mutex.State.GetUpdateCount() + 1); // compensate for the convert
                                this.mutex.State.SetUpdateCount(0);

                                retVal = true;
                                return retVal;
                            }
                        }
                        else
                        {
                            // Check request queue.  Ready for write.
                            if (this.mutex.State.GetWriteTasks()[0].Equals(this.ID))
                            {
                                this.mutex.State.SetLocker(this.ID);
                                this.mutex.State.SetWriteCount(1);
                                this.mutex.State.GetWriteTasks().RemoveAt(0);
                                retVal = true;
                                return retVal;
                            }
                        }
                    }

                    // Release Version Counter / System Mutex so that other tasks can work.
                    if (held)
                    {
                        this.SafeRelease();
                        held = false;
                    }

                    Thread.Sleep(timeout);

                    // Re-Aquire Version Counter / System Mutex
                    held = this.mutex.Acquire(this.lockRetryTimeout, this.lockCheckRetries);
                    this.SetCounter(this.GetCounter() + 1);
                }

                // Write attempt failed.
                if (!held)
                {
                    this.SafeAcquire();
                    held = true;
                }

                // Add read lock back if from a conversion.
                if (convertRead)
                {
                    this.mutex.State.GetReaderDictionary()[ID] = this.mutex.State.GetUpdateCount();
                    this.mutex.State.SetUpdateCount(0);
                }
                else // remove write request
                {
                    this.mutex.State.GetWriteTasks().Remove(ID);
                }

                retVal = false;
            }
            finally
            {
                // Release STATE Mutex
                if (held)
                {
                    this.SafeRelease();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Will free either a read or write lock.
        /// </summary>
        public void Release()
        {
            // Aquire STATE Mutex / Version Counter
            this.SafeAcquire();

            try
            {
                if (StringUtil.EqualsSafe(this.mutex.State.GetLocker(), this.ID))
                {
                    // Write lock... could be nested.

                    // Signal a write, even if nested.
                    this.mutex.State.SetWriteCount(this.mutex.State.GetWriteCount() - 1);

                    if (this.mutex.State.GetWriteCount() == 0)
                    {
                        // All write locks released.
                        this.mutex.State.SetLocker(null);
                    }
                }
                else
                {
                    if (this.mutex.State.GetReaderDictionary().ContainsKey(ID))
                    {
                        // Read lock.  May be nested read or converted write lock.
                        this.mutex.State.GetReaderDictionary()[ID] -= 1;
                        // The entry is removed at 0 so that AcquireWrite's empty-dictionary check
                        // can pass.
                        if (this.mutex.State.GetReaderDictionary()[ID] == 0)
                        {
                            this.mutex.State.GetReaderDictionary().Remove(ID);
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException(d.ct(Key.FenteRia_ReaderWriterLock_3)); // Tried to release a lock that doesn't exists
                    }
                }
            }
            finally
            {
                // Release STATE Mutex
                this.SafeRelease();
            }
        }

        private void SafeAcquire()
        {
            // Throws TimeoutException rather than returning false, so every public method can
            // throw when the state file stays locked.
            if (!this.mutex.Acquire(this.lockRetryTimeout, this.lockCheckRetries))
            {
                throw new TimeoutException(d.ct(Key.FenteRia_ReaderWriterLock_4)); // Max lock wait time exceeded
            }
        }

        private void SafeRelease()
        {
            this.mutex.Release();
        }

        /// <summary>
        /// Everything that must be seen by all processes lives here. Serialize and Deserialize must
        /// use the same keys and types.
        /// </summary>
        private sealed class state : IMangoSerializable
        {
            private string locker;
            private int writeCount;
            private int updateCount;
            private List<string> writeTasks;
            private Dictionary<string, int> readerDictionary;

            public state()
            {
                this.SetLocker(null);
                this.SetWriteCount(0);
                this.SetUpdateCount(0);
                this.SetWriteTasks(new List<string>());
                this.SetReaderDictionary(new Dictionary<string, int>());
            }

            public string GetLocker()
            {
                return this.locker;
            }

            public void SetLocker(string val)
            {
                this.locker = val;
            }

            public int GetWriteCount()
            {
                return this.writeCount;
            }

            public void SetWriteCount(int val)
            {
                this.writeCount = val;
            }

            public int GetUpdateCount()
            {
                return this.updateCount;
            }

            public void SetUpdateCount(int val)
            {
                this.updateCount = val;
            }

            public List<string> GetWriteTasks()
            {
                return this.writeTasks;
            }

            public void SetWriteTasks(List<string> val)
            {
                this.writeTasks = val;
            }

            public Dictionary<string, int> GetReaderDictionary()
            {
                return this.readerDictionary;
            }

            public void SetReaderDictionary(Dictionary<string, int> val)
            {
                this.readerDictionary = val;
            }

            public void Serialize(Serializer info)
            {
                info.Serialize(this.GetLocker(), d.ct(Key.FenteRia_ReaderWriterLock_5)); // Locker
                info.Serialize(this.GetWriteCount(), d.ct(Key.FenteRia_ReaderWriterLock_6)); // writeCount
                info.Serialize(this.GetUpdateCount(), d.ct(Key.FenteRia_ReaderWriterLock_7)); // updateCount
                info.Serialize(this.GetWriteTasks(), d.ct(Key.FenteRia_ReaderWriterLock_8)); // writeTasks
                info.Serialize(this.GetReaderDictionary(), d.ct(Key.FenteRia_ReaderWriterLock_9)); // readerDictionary
            }

            public void Deserialize(Serializer info)
            {
                this.SetLocker(info.Deserialize<string>(d.ct(Key.FenteRia_ReaderWriterLock_5))); // Locker
                this.SetWriteCount(info.Deserialize<int>(d.ct(Key.FenteRia_ReaderWriterLock_6))); // writeCount
                this.SetUpdateCount(info.Deserialize<int>(d.ct(Key.FenteRia_ReaderWriterLock_7))); // updateCount
                this.SetWriteTasks(info.Deserialize<List<string>>(d.ct(Key.FenteRia_ReaderWriterLock_8))); // writeTasks
                this.SetReaderDictionary(info.Deserialize<Dictionary<string, int>>(d.ct(Key.FenteRia_ReaderWriterLock_9))); // readerDictionary
            }
        }
    }
}
