/*
 * Cross-process mutex that holds a file open exclusively and keeps a value of T serialized inside
 * it. Acquire opens the file and reads the state, and State can be read or replaced only while the
 * mutex is held. Release writes the state back and closes the file, so calls must alternate
 * Acquire then Release. A new or empty file yields a fresh T.
 */
using System;
using System.IO;
using System.Threading;
using Mango.Serialization;

namespace FenteRia
{
    public class SharedStateMutex<T> : IDisposable where T : IMangoSerializable, new()
    {
        private T m_state;
        private string m_path;
        private Stream m_stream;
        private Serializer m_deserializer;

        private bool Acquired { get { return m_stream != null; } }
        public T State
        {
            get { if (Acquired) return m_state; else throw new InvalidOperationException(); }
            set { if (Acquired) m_state = value; else throw new InvalidOperationException(); }
        }

        public SharedStateMutex(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException();
            m_path = path;
        }

        public bool Acquire(int timeout = 10, int retries = 10)
        {
            if (timeout <= 0 || retries <= 0)
                throw new ArgumentException();
            // Not reentrant: acquiring twice on one instance throws.
            if (Acquired)
                throw new InvalidOperationException();
            for (int i = 0; i < retries; ++i)
            {
                try
                {
                    OpenAndReadFile();
                    if (Acquired)
                        break;
                }
                catch (IOException e)
                {
                    // A missing directory or an overlong path cannot change between tries, so
                    // these propagate. Other IOExceptions, such as the file being open elsewhere,
                    // are retried after sleeping timeout milliseconds.
                    if (e is PathTooLongException || e is DirectoryNotFoundException)
                        throw;
                    Thread.Sleep(timeout);
                }
            }
            return (Acquired);
        }

        private void OpenAndReadFile()
        {
            // File.Open will throw an IOException if anyone else has the file open.
            m_stream = File.Open(m_path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            if (m_stream.Length == 0)
            {
                m_state = new T();
                return;
            }
            using (new Serializer.InvariantLocale())
            {
                try
                {
                    m_deserializer = new Serializer(m_stream);
                    m_state = m_deserializer.Deserialize<T>("root");
                }
                catch
                {
                    // A failed read closes the file again, so Acquired stays false and the file is
                    // not left locked.
                    if (m_deserializer != null) m_deserializer.Dispose();
                    m_deserializer = null;
                    m_stream.Dispose();
                    m_stream = null;
                    throw;
                }
            }
        }

        public void Release()
        {
            if (!Acquired)
                throw new InvalidOperationException();
            m_stream.Seek(0, SeekOrigin.Begin);
            Serializer.SerializeToStream(m_stream, m_state, "root");
            // Truncates the file at the end of the new data, so bytes left over from a longer
            // earlier state do not remain.
            m_stream.SetLength(m_stream.Position);
            if (m_deserializer != null) m_deserializer.Dispose();
            m_stream.Dispose();
            m_deserializer = null;
            m_stream = null;
        }

        public void Dispose()
        {
            // Disposing while the mutex is held writes the current state back, just as Release
            // does.
            if (Acquired) Release();
        }
    }
}
