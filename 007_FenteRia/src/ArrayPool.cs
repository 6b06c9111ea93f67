using System;
using System.Collections.Concurrent;
using System.Threading;
using FenteRia;

/// <summary>
/// Provides a pool of reusable arrays.
/// </summary>
internal sealed class ArrayPool<T0>
{
	/// <summary>
	/// Constructs a new pool to hold arrays of the specified size.
	/// </summary>
	/// <param name="arraySize">The size of the arrays contained by this pool.</param>
	internal ArrayPool(int arraySize)
	{
		this.stack = new ConcurrentStack<T0[]>();
		this.arraySize = arraySize;
		this.statsLock = default(SpinLock);
		this.stats = new ArrayPoolStats(this.arraySize, 0, 0, 0, 0);
	}

	/// <summary>
	/// Gets a <see cref="FenteRia.ArrayPoolStats"/> object that can be used to monitor the state of this pool.
	/// </summary>
	public ArrayPoolStats GetStats()
	{
		// AvailableCount is refreshed only when stats are requested.
		this.stats.AvailableCount = this.stack.Count;
		return this.stats;
	}

	/// <summary>
	/// Gets an array from the pool. If the pool is empty, a new array is allocated.
	/// </summary>
	internal T0[] Rent()
	{
		T0[] result = null;
		// Pooled arrays still hold whatever their last renter left in them.
		if (!this.stack.TryPop(out result))
		{
			result = new T0[this.arraySize];
		}
		bool flag = false;
		try
		{
			// Rent updates the counters under the spin lock, but Return decrements with
			// Interlocked alone. A stats read can therefore see counts mid-update.
			this.statsLock.Enter(ref flag);
			this.stats.CurrentAllocCount++;
			this.stats.TotalAllocCount++;
			this.stats.MaxAllocCount = Math.Max(this.stats.MaxAllocCount, this.stats.CurrentAllocCount);
		}
		finally
		{
			if (flag)
			{
				this.statsLock.Exit(false);
			}
		}
		return result;
	}

	/// <summary>
	/// Returns an array to the pool.
	/// </summary>
	/// <param name="item">The array to return.</param>
	internal void Return(T0[] item)
	{
		this.stack.Push(item);
		Interlocked.Decrement(ref this.stats.CurrentAllocCount);
	}

	/// <summary>
	/// Returns a string that formats the ArrayPoolStats for output.
	/// </summary>
	public override string ToString()
	{
		return this.stats.FormatStats(StringResources.GetString(-2074095624));
	}

	private readonly ConcurrentStack<T0[]> stack;

	private readonly int arraySize;

	/// <summary>
	/// Not readonly because SpinLock is a struct; on a readonly field, Enter and Exit would act on
	/// copies.
	/// </summary>
	private SpinLock statsLock;

	private ArrayPoolStats stats;
}
