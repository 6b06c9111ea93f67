/*
 * Holds a Monitor lock on the given object from construction until Dispose, so a using block
 * brackets a critical section.
 */
using System;

namespace Dralaren.Acquisition.Impl
{
    class Lock : IDisposable
    {
        object m_pObject;

        public Lock(object ob)
        {
            System.Threading.Monitor.Enter(m_pObject = ob);
        }

        private void Release()
        {
            System.Threading.Monitor.Exit(m_pObject);
        }

        #region IDisposable Members

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Dispose must run once, on the thread that created this instance, since
                // Monitor.Exit requires that thread to own the lock.
                System.Threading.Monitor.Exit(m_pObject);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
