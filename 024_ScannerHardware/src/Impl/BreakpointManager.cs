/*
 * Lends each thread a hardware breakpoint from a small pool kept for each chip, and blocks the
 * caller until one is free. The constructor gives every chip two wrappers, one for Breakpoint1 and
 * one for Breakpoint2. GetBreakpoint marks a free wrapper as in use and records the calling
 * thread's managed ID on it. Calling Dispose on the returned wrapper clears both, which returns it
 * to the pool.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using FenteRia;

namespace Scanner.Hardware.Impl
{
    public class BreakpointManager
    {
        /// <summary>
        /// Indexed by chip index. Each list holds exactly two wrappers, so at most two threads can
        /// hold breakpoints on one chip at the same time.
        /// </summary>
        private List<BreakpointWrapper>[] m_breakpointsByChip;
        /// <summary>
        /// Pause between polls in GetBreakpoint while every breakpoint on the requested chip is
        /// taken.
        /// </summary>
        private int m_spinTimeMs = 10;

        public BreakpointManager(int chipCount)
        {
            m_breakpointsByChip = new List<BreakpointWrapper>[chipCount];
            for (int i = 0; i < chipCount; i++)
            {
                m_breakpointsByChip[i] = new List<BreakpointWrapper>()
                {
                    new BreakpointWrapper(PMDBreakpoint.Breakpoint1),
                    new BreakpointWrapper(PMDBreakpoint.Breakpoint2)
                };
            }
        }

        public int SpinTimeMs
        {
            set
            {
                if (m_spinTimeMs <= 0)
                    throw new ArgumentOutOfRangeException("SpinTime");

                m_spinTimeMs = value;
            }
        }

        /// <summary>
        /// Gets a free breakpoint. Will wait until one is available if necessary. Callers can NOT call this
        /// while already holding a breakpoint!
        /// </summary>
        public IBreakpointWrapper GetBreakpoint(int chipIndex)
        {
            if (chipIndex < 0 || chipIndex >= m_breakpointsByChip.Length)
                throw new ArgumentOutOfRangeException("chipIndex");

            int threadID = Thread.CurrentThread.ManagedThreadId;
            // The scan covers every chip, not just chipIndex. A thread that already holds a
            // breakpoint on any chip is rejected here rather than being left to wait.
            IEnumerable<BreakpointWrapper> allUsedBreakPoints = from chip in m_breakpointsByChip from bp in chip where bp.ThreadID == threadID select bp;

            if (allUsedBreakPoints.Any())
            {
                int chip = FenteRia.ArrayUtil.FindIndex(m_breakpointsByChip, breakpoints => breakpoints.Any(bp => bp.ThreadID == threadID));
                throw new InvalidOperationException(String.Format("Thread {0} has already acquired a breakpoint for chip {1}", threadID, chip));
            }

            while (true)
            {
                // Finding and claiming a free wrapper happen under one lock, so two threads can
                // never claim the same wrapper.
                lock (this)
                {
                    BreakpointWrapper freeBreakpoint = m_breakpointsByChip[chipIndex].FirstOrDefault(bp => bp.Available);

                    if (freeBreakpoint != null)
                    {
                        freeBreakpoint.SetInUse();
                        return freeBreakpoint;
                    }
                }

                // The sleep runs outside the lock, so other threads can still claim breakpoints
                // while this one waits.
                Thread.Sleep(m_spinTimeMs);
            }
        }

        /// <summary>
        /// ThreadID is 0 while the wrapper is unowned. Dispose only resets the flags and sends
        /// nothing to the hardware.
        /// </summary>
        private sealed class BreakpointWrapper : IBreakpointWrapper, IDisposable
        {
            private PMDBreakpoint m_breakpointID;
            private bool m_inUse = false;
            private int m_threadID = 0;

            public BreakpointWrapper(PMDBreakpoint breakpointID)
            {
                m_breakpointID = breakpointID;
            }

            public bool Available
            {
                get
                {
                    return !m_inUse;
                }
            }

            public PMDBreakpoint ID
            {
                get
                {
                    return m_breakpointID;
                }
            }

            public int ThreadID
            {
                get
                {
                    return m_threadID;
                }
            }

            public void Dispose()
            {
                m_inUse = false;
                m_threadID = 0;
            }

            public void SetInUse()
            {
                m_inUse = true;
                m_threadID = Thread.CurrentThread.ManagedThreadId;
            }
        }
    }
}
