using System;
using System.Diagnostics;
using System.Threading;

internal static class Iterators
{
    /// <summary>
    /// Hand-written iterator state machine. State -2 means not yet handed out, 0 to 6 produce
    /// values, and -1 marks running or finished.
    /// </summary>
    internal sealed class SeedEnumerable : IGenericSequence<int>, IStepSequence, IGenericEnumerator<int>, IReleasable, IStepEnumerator
    {
        private int state;

        private int current;

        private int initialThreadId;

        private int seed;

        public int Seed;

        [DebuggerHidden]
        public SeedEnumerable(int state)
        {
            this.state = state;
            initialThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        [DebuggerHidden]
        void IReleasable.Release()
        {
        }

        bool IStepEnumerator.MoveNext()
        {
            // Yields seven values in a fixed order; the third and fifth are XORed with seed.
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

        [DebuggerHidden]
        int IGenericEnumerator<int>.GetCurrent()
        {
            return current;
        }

        [DebuggerHidden]
        void IStepEnumerator.Reset()
        {
            // Restarting is not supported; a new enumerator must be requested.
            throw new NotSupportedException();
        }

        [DebuggerHidden]
        object IStepEnumerator.GetCurrent()
        {
            return current;
        }

        [DebuggerHidden]
        IGenericEnumerator<int> IGenericSequence<int>.GetEnumerator()
        {
            SeedEnumerable enumerator;
            // The instance reuses itself only once, on the thread that created it. Any other
            // request gets a fresh instance, so separate enumerations never share position.
            if (state == -2 && initialThreadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = 0;
                enumerator = this;
            }
            else
            {
                enumerator = new SeedEnumerable(0);
            }
            // Seed is copied here, so later changes to the field do not affect this enumerator.
            enumerator.seed = Seed;
            return enumerator;
        }

        [DebuggerHidden]
        IStepEnumerator IStepSequence.GetStepper()
        {
            return ((IGenericSequence<int>)this).GetEnumerator();
        }
    }
}
