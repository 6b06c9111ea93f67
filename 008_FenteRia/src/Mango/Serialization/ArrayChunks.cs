using System;

namespace Mango.Serialization
{
	/// <summary>
	/// Fills a primitive array from a stream of byte chunks, in the array's memory order. A chunk
	/// may end inside an element; the next chunk goes on from there.
	/// </summary>
	internal abstract class ArrayChunkReader
	{
		private readonly byte[] m_buf;
		private readonly Array m_dest;
		private readonly int m_totalBytes;
		private int m_offset;

		protected ArrayChunkReader(byte[] buf, Array dest, int elemSize)
		{
			m_buf = buf;
			m_dest = dest;
			m_totalBytes = dest.Length * elemSize;
		}

		internal static ArrayChunkReader Create(byte[] buf, Array dest)
		{
			switch (Type.GetTypeCode(dest.GetType().GetElementType()))
			{
				case TypeCode.Char: return new ArrayChunkReaderChar(buf, dest);
				case TypeCode.Int16: return new ArrayChunkReaderInt16(buf, dest);
				case TypeCode.Int32: return new ArrayChunkReaderInt32(buf, dest);
				case TypeCode.Int64: return new ArrayChunkReaderInt64(buf, dest);
				case TypeCode.UInt16: return new ArrayChunkReaderUInt16(buf, dest);
				case TypeCode.UInt32: return new ArrayChunkReaderUInt32(buf, dest);
				case TypeCode.UInt64: return new ArrayChunkReaderUInt64(buf, dest);
				case TypeCode.Single: return new ArrayChunkReaderSingle(buf, dest);
				case TypeCode.Double: return new ArrayChunkReaderDouble(buf, dest);
				case TypeCode.Boolean: return new ArrayChunkReaderBoolean(buf, dest);
				case TypeCode.Byte:
				case TypeCode.SByte: return new ArrayChunkReaderByte(buf, dest);
				default: throw new NotSupportedException("Cannot read an array of " + dest.GetType().GetElementType());
			}
		}

		/// <summary>Takes the first count bytes of the buffer as the next part of the array.</summary>
		internal void Eat(int count)
		{
			if (m_offset + count > m_totalBytes)
			{
				throw new System.Xml.XmlException("Array data is longer than its dimensions allow");
			}
			Buffer.BlockCopy(m_buf, 0, m_dest, m_offset, count);
			m_offset += count;
		}
	}

	internal class ArrayChunkReaderByte : ArrayChunkReader
	{
		internal ArrayChunkReaderByte(byte[] buf, Array dest)
			: base(buf, dest, 1)
		{
		}
	}

	/// <summary>
	/// Copies a primitive array into a buffer a chunk at a time, in the array's memory order.
	/// </summary>
	internal class ArrayChunkWriter
	{
		private readonly Array m_source;
		private readonly byte[] m_buf;
		private readonly int m_totalBytes;
		private int m_offset;

		private ArrayChunkWriter(Array source, byte[] buf)
		{
			m_source = source;
			m_buf = buf;
			m_totalBytes = Buffer.ByteLength(source);
		}

		internal static ArrayChunkWriter Create(Array source, byte[] buf)
		{
			return new ArrayChunkWriter(source, buf);
		}

		/// <summary>Fills the buffer with the next chunk; returns its length, 0 when all is written.</summary>
		internal int Next()
		{
			int count = Math.Min(m_buf.Length, m_totalBytes - m_offset);
			if (count <= 0) { return 0; }
			Buffer.BlockCopy(m_source, m_offset, m_buf, 0, count);
			m_offset += count;
			return count;
		}
	}
}
