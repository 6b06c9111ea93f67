/*
 * Parses one archive entry header from a BinaryReader: the name string, an int32 length, the type
 * id and the list of dimensions. It then jumps to the entry's last four bytes to find where any
 * sub-groups start, and finally rewinds the reader to the start of the contents, so a caller can
 * read the data straight after this returns.
 */
using System.Collections.Generic;
using System.IO;

namespace Mango.Data
{
	class ReadArchiveHeader : ArchiveHeaderWithSubGroups<ReadArchiveHeader>
	{
		private ReadArchiveHeader(string name, long contentsPosition, ArchiveTypes typeId, IEnumerable<int> shape, long end, long subGroupsPosition)
			: base(name, typeId, shape)
		{
			ContentsPosition = contentsPosition;
			EndPosition = end;
			InternalGroupPosition = subGroupsPosition;
		}
		internal static ReadArchiveHeader ReadBinary(BinaryReader reader)
		{
			long headerStart = reader.BaseStream.Position;
			string name = reader.ReadArchiveString();
			long length_position = reader.BaseStream.Position;
			int length = reader.ReadInt32();
			ArchiveTypes typeId = (ArchiveTypes)reader.ReadInt32();			
			int numDims = reader.ReadInt32();
			List<int> dims = new List<int>();
			for (int i = 0; i < numDims; i++)
				dims.Add(reader.ReadInt32());
			long contentsPosition = reader.BaseStream.Position;	// contents begin (immediately after the previous dims)
			// The length is counted from the position of the length field itself, so the name is
			// not included; for example a length field at 20 holding 200 gives an end of 220.
			long end = length_position + length;
			reader.SetPosition(end - 4);
			int subLength = reader.ReadInt32();
			// Reading the trailing int32 leaves the stream at end, so a sub-length of 100 places
			// the sub-groups at end - 100; a zero sub-length means there are none and is stored as
			// 0.
			long subGroupsPosition = (subLength == 0) ? 0 : reader.BaseStream.Position - subLength;
			reader.SetPosition(contentsPosition);		// return reader to starting position
			return new ReadArchiveHeader(name, contentsPosition, typeId, dims, end, subGroupsPosition);
		}
	}
}
