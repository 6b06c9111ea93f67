/*
 * Concrete readers for ten primitive element types. Each one passes its byte buffer and
 * destination array to the ArrayChunkReader base, together with the size in bytes of one element.
 * The base therefore receives 2 for Char, Int16 and UInt16; 4 for Int32, UInt32 and Single; 8 for
 * Int64, UInt64 and Double; and 1 for Boolean.
 */
using System;

namespace Mango.Serialization
{
	internal class ArrayChunkReaderChar : ArrayChunkReader
	{
		internal ArrayChunkReaderChar(byte[] buf, Array dest)
			: base(buf, dest, sizeof(char))
		{
		}
	}

	internal class ArrayChunkReaderInt16 : ArrayChunkReader
	{
		internal ArrayChunkReaderInt16(byte[] buf, Array dest)
			: base(buf, dest, sizeof(Int16))
		{
		}
	}

	internal class ArrayChunkReaderInt32 : ArrayChunkReader
	{
		internal ArrayChunkReaderInt32(byte[] buf, Array dest)
			: base(buf, dest, sizeof(Int32))
		{
		}
	}

	internal class ArrayChunkReaderInt64 : ArrayChunkReader
	{
		internal ArrayChunkReaderInt64(byte[] buf, Array dest)
			: base(buf, dest, sizeof(Int64))
		{
		}
	}

	internal class ArrayChunkReaderUInt16 : ArrayChunkReader
	{
		internal ArrayChunkReaderUInt16(byte[] buf, Array dest)
			: base(buf, dest, sizeof(UInt16))
		{
		}
	}

	internal class ArrayChunkReaderUInt32 : ArrayChunkReader
	{
		internal ArrayChunkReaderUInt32(byte[] buf, Array dest)
			: base(buf, dest, sizeof(UInt32))
		{
		}
	}

	internal class ArrayChunkReaderUInt64 : ArrayChunkReader
	{
		internal ArrayChunkReaderUInt64(byte[] buf, Array dest)
			: base(buf, dest, sizeof(UInt64))
		{
		}
	}

	internal class ArrayChunkReaderSingle : ArrayChunkReader
	{
		internal ArrayChunkReaderSingle(byte[] buf, Array dest)
			: base(buf, dest, sizeof(Single))
		{
		}
	}

	internal class ArrayChunkReaderDouble : ArrayChunkReader
	{
		internal ArrayChunkReaderDouble(byte[] buf, Array dest)
			: base(buf, dest, sizeof(Double))
		{
		}
	}

	internal class ArrayChunkReaderBoolean : ArrayChunkReader
	{
		/// <summary>
		/// Boolean passes its element width as the literal 1 rather than through sizeof, so each
		/// element takes one byte.
		/// </summary>
		internal ArrayChunkReaderBoolean(byte[] buf, Array dest)
			: base(buf, dest, 1)
		{
		}
	}
}
