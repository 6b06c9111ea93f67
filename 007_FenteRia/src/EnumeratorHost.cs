/*
 * Produces seven ints that StringResources folds into its seed, two of them XORed with the Source
 * value. GetEnumerator copies Source into the cursor it returns, and MoveNext advances a state
 * number through cases 0 to 7; Reset throws and Dispose does nothing.
 */
using System;
using System.Diagnostics;
using System.Threading;

internal static class EnumeratorHost
{
	internal sealed class SequenceEnumerator : SequenceBase<int>, IEnumerableSource, IItemIterator<int>, IDisposeHandle, IEnumeratorSource
	{
		private int state;

		private int current;

		private int initialThreadId;

		private int sourceValue;

		public int Source;

		[DebuggerHidden]
		public SequenceEnumerator(int state)
		{
			this.state = state;
			this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		[DebuggerHidden]
		void IDisposeHandle.Dispose()
		{
		}

		bool IEnumeratorSource.MoveNext()
		{
			switch (this.state)
			{
			default:
				return false;
			// Each case parks state at -1 while it runs, then sets the next case; only cases 2 and
			// 4 use sourceValue.
			case 0:
				this.state = -1;
				this.current = -254093634;
				this.state = 1;
				return true;
			case 1:
				this.state = -1;
				this.current = -1264318764;
				this.state = 2;
				return true;
			case 2:
				this.state = -1;
				this.current = this.sourceValue ^ -1543761679;
				this.state = 3;
				return true;
			case 3:
				this.state = -1;
				this.current = -1210749062;
				this.state = 4;
				return true;
			case 4:
				this.state = -1;
				this.current = this.sourceValue ^ 154901493;
				this.state = 5;
				return true;
			case 5:
				this.state = -1;
				this.current = 195026581;
				this.state = 6;
				return true;
			case 6:
				this.state = -1;
				this.current = -1345136893;
				this.state = 7;
				return true;
			// The eighth call returns false and leaves state at -1, so every later call falls to
			// default and also returns false.
			case 7:
				this.state = -1;
				return false;
			}
		}

		[DebuggerHidden]
		int IItemIterator<int>.GetCurrent()
		{
			return this.current;
		}

		[DebuggerHidden]
		void IEnumeratorSource.Reset()
		{
			throw new NotSupportedException();
		}

		[DebuggerHidden]
		object IEnumeratorSource.GetCurrent()
		{
			return this.current;
		}

		[DebuggerHidden]
		IItemIterator<int> SequenceBase<int>.GetEnumerator()
		{
			EnumeratorHost.SequenceEnumerator enumerator;
			// The instance reuses itself only when still at -2 on its creating thread; otherwise a
			// new cursor starting at case 0 is made.
			if (this.state == -2 && this.initialThreadId == Thread.CurrentThread.ManagedThreadId)
			{
				this.state = 0;
				enumerator = this;
			}
			else
			{
				enumerator = new EnumeratorHost.SequenceEnumerator(0);
			}
			enumerator.sourceValue = this.Source;
			return enumerator;
		}

		[DebuggerHidden]
		IEnumeratorSource IEnumerableSource.GetEnumerator()
		{
			return ((SequenceBase<int>)this).GetEnumerator();
		}
	}
}
