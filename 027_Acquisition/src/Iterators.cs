/*
 * Supplies the seven integers that StringResources mixes into its key, in a fixed order, with two
 * of them XORed with a seed. SeedEnumerable is built with state -2 and its own thread id.
 * GetEnumerator returns the same instance on that thread and a fresh one on any other, copying the
 * public Seed into the private seed either way. MoveNext then steps through the values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

internal static class Iterators
{
    internal sealed class SeedEnumerable : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
    {
        /// <summary>
        /// -2 means not yet enumerated, 0 to 6 pick the next value, and -1, 7 or any other value
        /// end enumeration.
        /// </summary>
        private int state;

        private int current;

        private int initialThreadId;

        private int seed;

        /// <summary>
        /// Copied by GetEnumerator, so it has to be set before that call; later changes don't reach
        /// a running enumeration.
        /// </summary>
        public int Seed;

        [DebuggerHidden]
        public SeedEnumerable(int state)
        {
            this.state = state;
            initialThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        [DebuggerHidden]
        void IDisposable.Dispose()
        {
        }

        /// <summary>
        /// Each case sets state to -1, stores its value, then moves to the next step; the third and
        /// fifth values XOR the seed and the others are constants, and the eighth call returns
        /// false.
        /// </summary>
        bool IEnumerator.MoveNext()
        {
            switch (state)
            {
                default:
                    return false;
                case 0:
                    state = -1;
                    current = -254093634;
                    state = 1;
                    return true;
                case 1:
                    state = -1;
                    current = -1264318764;
                    state = 2;
                    return true;
                case 2:
                    state = -1;
                    current = seed ^ -1543761679;
                    state = 3;
                    return true;
                case 3:
                    state = -1;
                    current = -1210749062;
                    state = 4;
                    return true;
                case 4:
                    state = -1;
                    current = seed ^ 154901493;
                    state = 5;
                    return true;
                case 5:
                    state = -1;
                    current = 195026581;
                    state = 6;
                    return true;
                case 6:
                    state = -1;
                    current = -1345136893;
                    state = 7;
                    return true;
                case 7:
                    state = -1;
                    return false;
            }
        }

        int IEnumerator<int>.Current
        {
            [DebuggerHidden]
            get
            {
                return current;
            }
        }

        [DebuggerHidden]
        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }

        object IEnumerator.Current
        {
            [DebuggerHidden]
            get
            {
                return current;
            }
        }

        [DebuggerHidden]
        IEnumerator<int> IEnumerable<int>.GetEnumerator()
        {
            SeedEnumerable enumerator;
            if (state == -2 && initialThreadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = 0;
                enumerator = this;
            }
            else
            {
                enumerator = new SeedEnumerable(0);
            }
            enumerator.seed = Seed;
            return enumerator;
        }

        [DebuggerHidden]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<int>)this).GetEnumerator();
        }
    }
}
