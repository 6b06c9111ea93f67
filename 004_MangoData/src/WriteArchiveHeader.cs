using System;
using System.Collections.Generic;
using System.IO;

namespace Mango.Data
{
	/// <summary>
	/// Archive entry which can be writen to an archive.  All the
	/// writing portions are found in a partial class of this
	/// object (WriteArchiveHeader).
	/// </summary>
	internal partial class WriteArchiveHeader : ArchiveHeaderWithSubGroups<WriteArchiveHeader>
	{
		private long m_ChunkSizePos;
		/// <summary>
		/// Element size in bytes per archive type, used to size the raw block copy of array data;
		/// String has no entry, so strings never take the block-copy path.
		/// </summary>
		private static Dictionary<ArchiveTypes, int> m_Data2nBytesTable;
		private static Dictionary<ArchiveTypes, TypeCode> m_Data2TCTable;
		private static Dictionary<TypeCode, ArchiveTypes> m_TC2TypeIDTable;
		private object m_Data;

		#region Constructors
		internal WriteArchiveHeader(string name, int v)
			: this(name, ArchiveTypes.Int, null)
		{ SetData(v); }

		internal WriteArchiveHeader(string name, uint v)
			: this(name, ArchiveTypes.UInt, null)
		{ SetData(v); }

		internal WriteArchiveHeader(string name, byte v)
			: this(name, ArchiveTypes.Byte, null)
		{ SetData(v); }

		/// <summary>
		/// A null string is stored as empty so WriteString never has to handle null.
		/// </summary>
		internal WriteArchiveHeader(string name, string v)
			: this(name, ArchiveTypes.String, null)
		{
			if (v == null)
				v = string.Empty;

			SetData(v);
		}

		internal WriteArchiveHeader(string name, bool v)
			: this(name, ArchiveTypes.Bool, null)
		{ SetData(v); }

		internal WriteArchiveHeader(string name, float v)
			: this(name, ArchiveTypes.Float, null)
		{ SetData(v); }

		internal WriteArchiveHeader(string name, double v)
			: this(name, ArchiveTypes.Double, null)
		{ SetData(v); }

		/// <summary>
		/// The field is declared Int, but the stored value is the boxed ArchiveTypes enum; SetData
		/// checks it against Int32, which matches only if the enum's underlying type is int.
		/// </summary>
		internal WriteArchiveHeader(string name, TypeCode v)
			: this(name, ArchiveTypes.Int, null)
		{
			ArchiveTypes type = m_TC2TypeIDTable[v];
			SetData(type);
		}

		internal WriteArchiveHeader(string name, Guid v)
			: this(name, ArchiveTypes.String, null)
		{
			string s = v.ToString();
			SetData(s);
		}

		internal WriteArchiveHeader(string name, string[] v)
			: this(name, ArchiveTypes.String, getShape(v))
		{
			SetData(v);
		}

		internal WriteArchiveHeader(string name, int[] v)
			: this(name, ArchiveTypes.Int, getShape(v))
		{
			SetData(v);
		}

		internal WriteArchiveHeader(string name, float[] v)
			: this(name, ArchiveTypes.Float, getShape(v))
		{
			SetData(v);
		}

		internal WriteArchiveHeader(string name, double[] v)
			: this(name, ArchiveTypes.Double, getShape(v))
		{
			SetData(v);
		}

		static WriteArchiveHeader()
		{
			m_Data2nBytesTable = new Dictionary<ArchiveTypes, int>()
			{
				{ ArchiveTypes.Bool, 1 },
				{ ArchiveTypes.Byte, 1 },
				{ ArchiveTypes.Double, 8 },
				{ ArchiveTypes.Float, 4 },
				{ ArchiveTypes.Int, 4 },
				{ ArchiveTypes.SByte, 1 },
				{ ArchiveTypes.Short, 2 },
				{ ArchiveTypes.UInt, 4 },
				{ ArchiveTypes.UShort, 2 },
			};

			// Maps an archive type to the CLR TypeCode that SetData requires of the value; a type
			// missing here is rejected by SetData.
			m_Data2TCTable = new Dictionary<ArchiveTypes, TypeCode>()
			{
				{ ArchiveTypes.Bool, TypeCode.Boolean },
				{ ArchiveTypes.Byte, TypeCode.Byte },
				{ ArchiveTypes.Double, TypeCode.Double },
				{ ArchiveTypes.Float, TypeCode.Single },
				{ ArchiveTypes.Int, TypeCode.Int32 },
				{ ArchiveTypes.SByte, TypeCode.SByte },
				{ ArchiveTypes.Short, TypeCode.Int16 },
				{ ArchiveTypes.String, TypeCode.String },
				{ ArchiveTypes.UInt, TypeCode.UInt32 },
				{ ArchiveTypes.UShort, TypeCode.UInt16 },
			};

			// Only Byte, UInt16 and Single TypeCodes are accepted; any other TypeCode passed to
			// the TypeCode constructor throws KeyNotFoundException.
			m_TC2TypeIDTable = new Dictionary<TypeCode, ArchiveTypes>()
			{
				{ TypeCode.Byte, ArchiveTypes.Byte },
				{ TypeCode.UInt16, ArchiveTypes.UShort },
				{ TypeCode.Single, ArchiveTypes.Float },
			};
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// A null array still yields a rank-1 shape with length 0, so the header records an empty
		/// array rather than a missing one.
		/// </summary>
		private static int[] getShape<T>(T[] array)
		{
			if (array != null)
			{
				return new int[1] { array.Length };
			}

			return new int[1];
		}

		#endregion

		public void SetData(object data)
		{
			if (IsDateTimeClass)
			{
				if (Type.GetTypeCode(data.GetType()) != TypeCode.DateTime)
					throw new InvalidDataException(d.ju(-1230521402));

				m_Data = data;
				return;
			}


			if (!m_Data2TCTable.ContainsKey(TypeId))
				throw new ArgumentException(d.ju(-1230521375));

			// A null array is recorded as empty; its shape already has length 0.
			if (Rank != 0 && data == null)
			{
				m_Data = null;
				return;
			}

			// For arrays the element type is checked, so an int[] header rejects a float[] value;
			// for scalars the value's own type is checked.
			TypeCode tc = Rank != 0 ? Type.GetTypeCode(data.GetType().GetElementType()) : Type.GetTypeCode(data.GetType());

			TypeCode expected = m_Data2TCTable[TypeId];
			if (tc != expected)
				throw new InvalidDataException(string.Format(d.ju(-1230521595), expected));

			// Bool is stored as int 0 or 1, so the scalar writer can cast it to int alongside Int.
			// This applies only to scalars: a bool array would fail the cast here.
			m_Data = TypeId == ArchiveTypes.Bool ? ((bool)data ? 1 : 0) : data;
		}

		/// <summary>
		/// Writes the archive to the stream provided
		/// </summary>
		public void Write(BinaryWriter w)
		{
			if (w == null)
				throw new ArgumentNullException(d.ju(-1230521573));

			if (!w.BaseStream.CanWrite)
				throw new ArgumentException(d.ju(-1230521551));


			// Header
			WriteString(Name, w, true);

			// The size slot is remembered so it can be patched after the contents are written; the
			// stream must therefore support seeking.
			m_ChunkSizePos = w.BaseStream.Position;
			w.Write(0); // MetaData + content size will be written back later
			w.Write((int)TypeId);
			w.Write(Shape.Length);
			foreach (int dim in Shape)
				w.Write(dim);

			// A concrete type or a header with no subgroups writes its own value; otherwise only
			// subgroups are written.
			ContentsPosition = w.BaseStream.Position;
			// the header information for this group is written -- let's write the data
			if (IsConcreteType || !HasSubGroups)
			{
				if (IsDateTimeClass)
					writeDateTimeData(w);
				else
					writeData(w);
			}
			else
			{ // if the type is not concrete, and there are subgroups, write the sugroups.  If there are no sub groups, 
				// it is a structure with a group but no value
				foreach (WriteArchiveHeader subg in SubGroups)
					subg.Write(w);
			}


			// write a terminator (nested-group-count=0) and return to the beginning of the chunk to write the chunk
			// size
			w.Write(0);
			EndPosition = w.BaseStream.Position;
			// The span covers the size field itself through the terminator, but not the name.
			// Example: empty shape, no data gives 4 size + 4 type + 4 rank + 4 terminator = 16.
			long span = EndPosition - m_ChunkSizePos;
			w.BaseStream.Seek(m_ChunkSizePos, SeekOrigin.Begin);
			w.Write((int)span);
			// Returns to the end so the next sibling chunk is appended after this one rather than
			// overwriting it.
			w.BaseStream.Seek(EndPosition, SeekOrigin.Begin);
		}

		// private methods handling the writing of data to the stream.

		private void writeData(BinaryWriter w)
		{
			// If no data, jump out
			if (m_Data == null)
				return;

			// scalar data
			if (Rank == 0)
			{
				switch (TypeId)
				{
					case ArchiveTypes.Int:
					case ArchiveTypes.Bool:
						w.Write((int)m_Data); break;
					case ArchiveTypes.Double:
						w.Write((double)m_Data); break;
					case ArchiveTypes.Float:
						w.Write((float)m_Data); break;
					case ArchiveTypes.SByte:
						w.Write((sbyte)m_Data); break;
					case ArchiveTypes.Short:
						w.Write((Int16)m_Data); break;
					case ArchiveTypes.UInt:
						w.Write((UInt32)m_Data); break;
					case ArchiveTypes.UShort:
						w.Write((UInt16)m_Data); break;
					case ArchiveTypes.Byte:
						w.Write((Byte)m_Data); break;
					case ArchiveTypes.String:
						WriteString((string)m_Data, w, false); break;
					default: throw new InvalidOperationException(string.Format(d.ju(-1230521509), TypeId));
				}
			}
			else
			{
				// array data
				switch (TypeId)
				{
					case ArchiveTypes.Byte:
					case ArchiveTypes.SByte:
					case ArchiveTypes.UShort:
					case ArchiveTypes.Short:
					case ArchiveTypes.UInt:
					case ArchiveTypes.Int:
					case ArchiveTypes.Float:
					case ArchiveTypes.Double:
					case ArchiveTypes.Bool:
						// Byte count is element count times element size, e.g. 10 floats give 40
						// bytes; Buffer.BlockCopy accepts only primitive arrays, which is why
						// strings go a separate way.
						byte[] dataBytes = new byte[ElementCount * m_Data2nBytesTable[TypeId]];
						Buffer.BlockCopy((Array)m_Data, 0, dataBytes, 0, dataBytes.Length);
						w.Write(dataBytes);
						break;
					case ArchiveTypes.String:
						foreach (string s in (string[])m_Data)
							WriteString(s, w, false);
						break;
					default: throw new InvalidOperationException(string.Format(d.ju(-1230521509), TypeId));
				}
			}
		}

		// This is an abomination.  With the extra datatype, we need to be propagating the need for this data type all the way through,
		// but that's even more painful than taking the date paramter as a parameter.
		private void writeDateTimeData(BinaryWriter w)
		{
			DateTime date = (DateTime)m_Data;
			WriteString(date.ToString("yyyyMMdd'-T'HHmmss.fffffff'U'", System.Globalization.CultureInfo.InvariantCulture), w, false);
		}

		/// <summary>
		/// Writes a string to the stream, including a length
		/// prefix in bytes
		/// </summary>
		/// <param name="s"></param>
		/// <param name="w"></param>
		/// <param name="metaData">wether to write it as metadata</param>
		public void WriteString(string s, BinaryWriter w, bool metaData = false)
		{
			//Is the string part of the group name which is considered the metadata?
			if (metaData || !isMemoryMapped(Name))
			{
				// Write the data in unicode as an byte array. Prefix the array by its length
				byte[] arr = System.Text.Encoding.UTF8.GetBytes(s.ToCharArray());
				// The prefix is a byte count, not a character count, because UTF-8 may use several
				// bytes per character.
				w.Write(arr.Length);
				w.Write(arr);
			}
			else
			{
				// human-understandable log or script files which shouldn't be memory mapped, and instead streamed from a file.
				char[] arr = s.ToCharArray();
				// A negative length marks a char-written string, so a reader can tell it from the
				// UTF-8 byte form by sign; an empty string gives 0 in both forms.
				w.Write(-1 * arr.Length);
				w.Write(arr);
			}
		}

		/// <summary>
		/// Returns false only for the one reserved name.
		/// </summary>
		private static bool isMemoryMapped(string name)
		{
			// script file is not to be written as metadata & prevented from being memory mapped as it causes an interesting race condtion caused by mix of chunks in
			// a file and memory map files.
			return name != d.ju(-1230554190);
		}

	}
}
