/*
 * Extension helpers that read archive content through a BinaryReader. They cover absolute seeks,
 * length-prefixed strings, typed data vectors described by a ReadArchiveHeader, and the text form
 * of archive timestamps. GetData seeks to the header's contents, matches the requested C# type
 * against the header's type id, and hands a per-element reader to ReadVector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Mango.Data
{
	static class ReadArchiveUtils
	{
		public static void SetPosition(this BinaryReader reader, long position)
		{
			reader.BaseStream.Seek(position, SeekOrigin.Begin);
		}

		public static string ReadArchiveString(this BinaryReader reader)
		{
			// The sign of the prefix picks the encoding: a negative value such as -3 reads 3 chars
			// with the reader's own encoding, while a value of zero or more is a byte count
			// decoded as UTF-8.
			int len = reader.ReadInt32();
			if (len < 0)
				return new string(reader.ReadChars(-1 * len));
			byte[] bytes = reader.ReadBytes(len);
			return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Reads the data vector described by the header.
		/// </summary>
		/// <remarks>
		/// Only the first dimension of the shape is read.
		/// </remarks>
		public static T[] GetData<T>(this ReadArchiveHeader header, BinaryReader reader)
		{
			// Only the first dimension sets the count, so shape [5, 3] reads 5 elements, not 15. A
			// rank of zero, an empty shape, or a first dimension of zero or less all fall back to
			// a single element.
			int length = header.Rank > 0 && header.Shape.Length > 0 && header.Shape[0] > 0
				? header.Shape[0]
				: 1;
			// The seek is needed because the reader may have been moved since the header was read.
			SetPosition(reader, header.ContentsPosition);
			switch (Type.GetTypeCode(typeof(T)))
			{
				case TypeCode.Boolean:
					// Both Bool and Int headers store each element as an int32, and any nonzero
					// value becomes true.
					if ((header.TypeId == ArchiveHeader.ArchiveTypes.Bool) || (header.TypeId == ArchiveHeader.ArchiveTypes.Int))
						return ReadVector(() => reader.ReadInt32() != 0, length) as T[];  // NOTE: Matlab, by default, writes bool arrays as ints.						
					else throw header.InvalidHeaderType(TypeCode.Boolean);
				case TypeCode.Byte:
					if ((header.TypeId == ArchiveHeader.ArchiveTypes.Byte))
						return reader.ReadBytes(length) as T[];
					else throw header.InvalidHeaderType(TypeCode.Byte);
				case TypeCode.DateTime:     // Special case
					// Each timestamp element is stored as an archive string and is parsed by
					// ArchiveDateTime.
					if (header.IsDateTimeClass)
						return ReadVector(() => ArchiveDateTime(reader.ReadArchiveString()), length) as T[];
					else throw header.InvalidHeaderType(TypeCode.DateTime);
				case TypeCode.Double:
					if (header.TypeId == ArchiveHeader.ArchiveTypes.Double)
						return ReadVector(() => reader.ReadDouble(), length) as T[];
						
					else throw header.InvalidHeaderType(TypeCode.Double);
				case TypeCode.Int16:
					if ((header.TypeId == ArchiveHeader.ArchiveTypes.Short))
						return ReadVector(() => reader.ReadInt16(), length) as T[];
						
					else throw header.InvalidHeaderType(TypeCode.Int16);
				case TypeCode.Int32:
					if ((header.TypeId == ArchiveHeader.ArchiveTypes.Int))
						return ReadVector(() => reader.ReadInt32(), length) as T[];
						
					else throw header.InvalidHeaderType(TypeCode.Int32);
				case TypeCode.Single:
					if (header.TypeId == ArchiveHeader.ArchiveTypes.Float)
						return ReadVector(() => reader.ReadSingle(), length) as T[];
						
					else throw header.InvalidHeaderType(TypeCode.Single);
				case TypeCode.String:
					if(header.TypeId == ArchiveHeader.ArchiveTypes.String)
						return ReadVector(() => reader.ReadArchiveString(), length) as T[];
					else throw header.InvalidHeaderType(TypeCode.String);
				case TypeCode.UInt16:
					if ((header.TypeId == ArchiveHeader.ArchiveTypes.UShort))
						return ReadVector(() => reader.ReadUInt16(), length) as T[];						
					else throw header.InvalidHeaderType(TypeCode.UInt16);
				case TypeCode.UInt32:
					if (header.TypeId == ArchiveHeader.ArchiveTypes.UInt)
						return ReadVector(() => reader.ReadUInt32(), length) as T[];
						
					throw header.InvalidHeaderType(TypeCode.UInt32);
				case TypeCode.Char:
				case TypeCode.SByte:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.DBNull:
				case TypeCode.Decimal:
				case TypeCode.Empty:
				case TypeCode.Object:
				// Any type code without a matching case lands here and throws, including Char,
				// Int64 and Object.
				default:
					throw new ArchiveReadException(string.Format("Cannot deserialize C# type '{0}' from a MAT file.", typeof(T).Name));
			}
		}

		/// <summary>
		/// Calls itemReader exactly length times, in order, and returns the results in that order;
		/// a length of zero yields an empty array.
		/// </summary>
		public static T[] ReadVector<T>(Func<T> itemReader, int length)
		{
			List<T> results = new List<T>();
			for (int i = 0; i < length; i++)
			{
				results.Add(itemReader());
			}
			return results.ToArray();
		}

		/// <summary>
		/// The message lists the header name, then its stored type id, then the type code that was
		/// requested.
		/// </summary>
		public static ArchiveReadException InvalidHeaderType(this ArchiveHeader header, TypeCode typeToRead)
		{
			return new ArchiveReadException(
					string.Format("Cannot read required data ({2}) from {0} ({1}).",
										header.Name,
										header.TypeId, typeToRead));
		}

		public static DateTime ArchiveDateTime(string line)
		{
			// for some reason, archive dates are written YYYYMMDD-Thhmmss.fffffffU
			int year = int.Parse(line.Substring(0, 4));
			int month = int.Parse(line.Substring(4, 2));
			int day = int.Parse(line.Substring(6, 2));
			// Splitting on 'T' and '.' puts the hhmmss digits at index 1 and the fractional part
			// at index 2.
			string[] timeparts = line.Split(new char[] { 'T', '.' });
			int hour = int.Parse(timeparts[1].Substring(0, 2));
			int min = int.Parse(timeparts[1].Substring(2, 2));
			int sec = int.Parse(timeparts[1].Substring(4, 2));
			// Only the first three fractional digits are kept, as milliseconds; later digits and
			// the trailing suffix are ignored, and the result is always marked UTC.
			int millisecond = int.Parse(timeparts[2].Substring(0, 3));
			return new DateTime(year, month, day, hour, min, sec, millisecond, DateTimeKind.Utc);
		}
	}


}
