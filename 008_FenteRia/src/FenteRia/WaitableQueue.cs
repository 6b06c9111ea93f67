using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace FenteRia
{
    /// <summary>
    /// Thread-safe first-in first-out queue between a producer and a consumer. Enumerating it
    /// takes items out as they arrive, waiting for each, and ends at a null item (the producer's
    /// end marker, added with AddOne(null)) or when the queue is disposed.
    /// </summary>
    public class WaitableQueue<T> : IEnumerable<T>, IDisposable where T : class
    {
        private readonly Queue<T> m_items = new Queue<T>();
        private readonly SemaphoreSlim m_available = new SemaphoreSlim(0);
        private volatile bool m_disposed;

        /// <summary>Number of items waiting, the end marker included.</summary>
        public int Count
        {
            get { lock (m_items) return m_items.Count; }
        }

        /// <summary>Adds an item; null marks the end for an enumerating consumer.</summary>
        public void AddOne(T item)
        {
            if (m_disposed)
                throw new ObjectDisposedException(GetType().Name);
            lock (m_items)
                m_items.Enqueue(item);
            m_available.Release();
        }

        /// <summary>
        /// Takes the next item, waiting up to timeoutMs for one; null when none came in time (or
        /// the item taken was the end marker).
        /// </summary>
        public T TryGetNext(int timeoutMs)
        {
            T item;
            TryTake(timeoutMs, out item);
            return item;
        }

        private bool TryTake(int timeoutMs, out T item)
        {
            item = null;
            if (m_disposed || !m_available.Wait(timeoutMs))
                return false;
            lock (m_items)
                item = m_items.Dequeue();
            return true;
        }

        public IEnumerator<T> GetEnumerator()
        {
            while (!m_disposed)
            {
                T item;
                if (!TryTake(100, out item))
                    continue;
                if (item == null)
                    yield break;
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            m_disposed = true;
            m_available.Dispose();
        }
    }
}
