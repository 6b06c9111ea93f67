using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace FenteRia {

// This is a wrapper for getting ArrayPool stats for every size of array allocated.

public struct ArrayPoolStats {
	public int BufferLength;
	public int MaxAllocCount;
	public int CurrentAllocCount;
	public int AvailableCount;
	public int TotalAllocCount;

	internal ArrayPoolStats( int bufferLength, int currentAllocCount, int maxAllocCount, int availableCount, int totalAllocCount ) {
		this.BufferLength = bufferLength;
		this.CurrentAllocCount = currentAllocCount;
		this.MaxAllocCount = maxAllocCount;
		this.AvailableCount = availableCount;
		this.TotalAllocCount = totalAllocCount;
	}

	static Dictionary<int,string> bytesMap = new Dictionary<int,string>() { 
		{ 180*1024, "180K" }, { 256*1024, "256K" }, { 1*1024*1024, "1M" }, { 1447680, "1.4M" },
		{ 675*1024, "675K"}, { 2700*1024, "2.7M" } };

    // for debug and easy logging
	public override string ToString() {
        return FormatStats( "bufferPool" );
	}

	public string FormatStats( string name ) {
		// The last field is bytes at peak, computed as long so it cannot overflow.
		return string.Format( "{0} {1} maxAlloc: {2} curAlloc: {3} avail: {4} total: {5} maxBytesAlloced: {6}", 
            name, BytesToString( BufferLength ), MaxAllocCount, CurrentAllocCount, AvailableCount, TotalAllocCount, (long)BufferLength*(long)MaxAllocCount );
	}
	
    private static string BytesToString( int bytes ) {
		foreach( var b in bytesMap ) {
				var c = b.Key;
				if( bytes == c )
					return BytesToString( bytes, b.Value, string.Empty );
				// Multiples are tested per map entry in the dictionary's own order, so a length
				// matching more than one entry takes whichever comes first; 512K matches 256K
				// "*2".
				if( bytes == c * 2 )
					return BytesToString( bytes, b.Value, "*2");
				if( bytes == c * 3 )
					return BytesToString( bytes, b.Value, "x3");
				if( bytes == c * 6 )
					return BytesToString( bytes, b.Value, "x6");
		}
		// Lengths matching no entry or multiple fall back to a plain number with group separators.
		return bytes.ToString("N0");
	}
	
	private static string BytesToString( int r, string str, string mutStr ) {
		return string.Format( "{0} {1} {2}", r, str, mutStr);
	}
}	

// You allocate a ArrayPool<T> of the type of array you want to use, i.e. float, short, byte much like below.
// When done, the buffer is freed, by calling Free. 

//  you can run ArrayPool<T>.FormatStats to get a string of stats, for debugging

public class ArrayPool<T> : IArrayPool<T>
	{
        // pools indexed by buffer length. Each entry corresponds to a different length of array
        // but the arrays are of the same type T
        ConcurrentDictionary <int,ArrayImpl<T>> arrayDict;

		public ArrayPool()
		{
			arrayDict = new ConcurrentDictionary<int,ArrayImpl<T>>();
		}

        // formatted string of stats for each buffer length and the total in megabytes
		public string FormatStats {
			get {
				List<ArrayPoolStats> stats = GetStats();
				var str = string.Join(";", stats.Select( a => a.ToString() ).ToArray() );

				double bytesInMegabyte = 1024.0 * 1024.0;
				// Each length contributes its peak footprint, not current use; e.g. 1M buffers
				// with a peak of 3 count as 3 MB. The long cast keeps large peaks from overflowing
				// int.
				double total = stats.Sum(a => ( (long)a.BufferLength * a.MaxAllocCount) / bytesInMegabyte );
				return string.Format( " {0} total: {1} MB", str, total );
			}
		}
		
        // allocate a buffer of the specified length
		public T[] Alloc(int length) {
			// GetOrAdd may run the factory more than once under contention, but only one pool per
			// length is kept and used.
			return arrayDict.GetOrAdd(length, b => new ArrayImpl<T>(b)).Alloc();
		}

        // free a buffer -- returning it to the pool
		public void Free(T[] buffer) {
			if( buffer == null )
				throw new ArgumentNullException("buffer");

			ArrayImpl<T> b;
			// A buffer whose length was never allocated has no pool and is silently dropped rather
			// than kept.
			if( arrayDict.TryGetValue(buffer.Length, out b) )
				b.Free(buffer);
		}

        // a list of stats for each allocated buffer length
		public List<ArrayPoolStats> GetStats() {
			// Sorted by length so the formatted output is stable regardless of dictionary order.
			return arrayDict.Values.Select(b => b.GetStats()).OrderBy( a => a.BufferLength ).ToList();
		}
	}
}
