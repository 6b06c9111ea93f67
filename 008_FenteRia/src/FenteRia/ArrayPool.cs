/*
 * Recycles arrays by exact length. ArrayPool maps each requested length to a bucket made on first
 * Alloc; the bucket returns a previously freed array from a concurrent stack or makes a new one,
 * and counts current, peak and total allocations. Free hands an array back to the bucket of its
 * length. DummyArrayPool shares the interface but never reuses anything.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FenteRia
{
	public interface IArrayPool<T>
	{
		T[] Alloc( int length );
		void Free( T[] buffer );
	}

	public class ArrayPool<T> : IArrayPool<T>
	{
		public ArrayPool()
		{
			m_buckets = new ConcurrentDictionary<int, ArrayPoolBucket<T>>();
		}

		public T[] Alloc( int length )
		{
			// GetOrAdd keeps one bucket per length even when threads race, so every Alloc of a
			// given length shares its stack and counters.
			return m_buckets.GetOrAdd( length, ( int l ) => new ArrayPoolBucket<T>( l ) ).Alloc();
		}

		public void Free( T[] buffer )
		{
			if ( buffer == null )
			{
				throw new ArgumentNullException( "buffer" );
			}

			ArrayPoolBucket<T> bucket;
			// An array of a length never allocated here has no bucket and is dropped without error
			// rather than kept.
			if ( m_buckets.TryGetValue( buffer.Length, out bucket ) )
			{
				bucket.Free( buffer );
			}
		}

		public string FormatStats
		{
			get
			{
				List<ArrayPoolStats> stats = GetStats();

				string str = string.Join( "\r\n", stats.Select( ( s ) => s.ToString() ).ToArray() );

				double mb = 1024.0 * 1024.0;
				// Sums length times peak count per bucket, in megabytes; a 262,144-length bucket
				// that peaked at 4 adds 1.0. The long cast keeps 2,764,800 × 1,000 from
				// overflowing int.
				double bytes = stats.Sum( ( s ) => ( ( long )s.BufferLength * s.MaxAllocCount ) / mb );

				return string.Format( "\r\n{0}\r\nTotal bytes used: {1:N1} MB", str, bytes );
			}
		}

		public List<ArrayPoolStats> GetStats()
		{
			// Each Stats is a struct copy taken now, so the list does not follow later
			// allocations.
			return m_buckets.Values.Select( ( bucket ) => bucket.Stats ).OrderBy( ( a ) => a.BufferLength ).ToList();
		}

		private ConcurrentDictionary<int, ArrayPoolBucket<T>> m_buckets;
	}

	public class DummyArrayPool<T> : IArrayPool<T>
	{
		public T[] Alloc( int length )
		{
			return new T[ length ];
		}

		public void Free( T[] buffer )
		{
		}
	}

	/// <summary>
	/// MaxAllocCount is the peak number of arrays outstanding at once.
	/// </summary>
	public struct ArrayPoolStats
	{
		internal ArrayPoolStats( int length, int current, int max, int available, int total )
				: this()
		{
			BufferLength = length;
			CurrentAllocCount = current;
			MaxAllocCount = max;
			AvailableCount = available;
			TotalAllocCount = total;
		}

		public override string ToString()
		{
			return FormatStats( "BucketStats" );
		}

		public string FormatStats( string name )
		{
			return string.Format( "{0}: Len: {1}, Max: {2}, Current: {3}, Avail: {4}, Total: {5}, Bytes: {6:N0}",
				name,
				FormatLength( BufferLength ),
				MaxAllocCount,
				CurrentAllocCount,
				AvailableCount,
				TotalAllocCount,
				( ( long )BufferLength * MaxAllocCount ) );
		}

		/// <summary>
		/// Checks each known width×height in dictionary order, first exact, then twice, three or
		/// six times it; 368,640 = 2 × 184,320 gives "368,640 (512x360x2)", other lengths just the
		/// grouped number.
		/// </summary>
		private static string FormatLength( int len )
		{
			foreach ( var kvp in m_commonSizes )
			{
				int key = kvp.Key;
				if ( len == key )
					return FormatLength( len, kvp.Value );

				if ( len == key * 2 )
					return FormatLength( len, kvp.Value, "x2" );

				if ( len == key * 3 )
					return FormatLength( len, kvp.Value, "x3" );

				if ( len == key * 6 )
					return FormatLength( len, kvp.Value, "x2x3" );
			}

			return len.ToString( "N0" );
		}

		private static string FormatLength( int len, string size, string mult = "" )
		{
			return string.Format( "{0:N0} ({1}{2})", len, size, mult );
		}

		public int BufferLength;
		public int MaxAllocCount;
		public int CurrentAllocCount;
		public int AvailableCount;
		public int TotalAllocCount;

		private static Dictionary<int, string> m_commonSizes = new Dictionary<int, string>()
		{
			{ 512 * 360, "512x360" },
			{ 512 * 512, "512x512" },
			{ 1024 * 1024, "1024x1024" },
			{ 1392 * 1040, "1392x1040" },
			{ 960 * 720, "960x720" },
			{ 1920 * 1440, "1920x1440" },
		};
	}

	internal sealed class ArrayPoolBucket<T>
	{
		/// <summary>
		/// AvailableCount is refreshed from the stack size only when read.
		/// </summary>
		public ArrayPoolStats Stats
		{
			get
			{
				m_stats.AvailableCount = m_data.Count;
				return m_stats;
			}
		}

		internal ArrayPoolBucket( int bufferLength )
		{
			m_data = new ConcurrentStack<T[]>();
			m_bufferLength = bufferLength;
			m_lock = new SpinLock();
			m_stats = new ArrayPoolStats( m_bufferLength, 0, 0, 0, 0 );
		}

		/// <summary>
		/// A popped array keeps whatever contents it had when freed; only new arrays start zeroed.
		/// </summary>
		internal T[] Alloc()
		{
			T[] buffer = null;

			// try to dequeue if likely populated
			if ( !m_data.TryPop( out buffer ) )
			{
				// nothing to dequeue: new new array
				buffer = new T[ m_bufferLength ];
			}

			bool lockTaken = false;

			try
			{
				m_lock.Enter( ref lockTaken );
				m_stats.CurrentAllocCount++;
				m_stats.TotalAllocCount++;
				m_stats.MaxAllocCount = Math.Max( m_stats.MaxAllocCount, m_stats.CurrentAllocCount );
			}
			finally
			{
				if ( lockTaken )
				{
					m_lock.Exit( false );
				}
			}

			return buffer;
		}

		internal void Free( T[] buffer )
		{
			m_data.Push( buffer );
			// Any array of this bucket's length is stacked for reuse, whether or not it came from
			// here.
			Interlocked.Decrement( ref m_stats.CurrentAllocCount );
		}

		public override string ToString()
		{
			return m_stats.FormatStats( "ArrayPoolBucket" );
		}

		private readonly ConcurrentStack<T[]> m_data;
		private readonly int m_bufferLength;
		private SpinLock m_lock;
		private ArrayPoolStats m_stats;
	}
}
