using System;
using System.Collections.Generic;
using System.Linq;

using FenteRia; 

namespace Mango.Data
{
	internal class ArchiveHeader 
	{
		internal ArchiveHeader(String name,ArchiveTypes type, IEnumerable<int> dims)
		{
			Name = name;
			TypeId = type;

			// A Class header always gets at least rank 1 so Shape[0] can hold its subgroup count;
			// with null or empty dims it starts at one zero-sized dimension.
			if (type == ArchiveTypes.Class)
			{
			    Shape = dims == null ? new int[1] : dims.ToArray();
			    if (Shape.Length == 0)
			        Shape = new int[1];
			}
			else
			    Shape = dims == null ? new int[0] : dims.ToArray();
		}

		public String Name
		{ get; private set; }

		public ArchiveTypes TypeId
		{ get; private set; }

		public int Rank
		{ get { return Shape.Length; } }

		public int[] Shape
		{ get; private set; }

		/// <summary>
		/// Byte through String are the concrete types, so the enum order below must keep Class
		/// first and String last.
		/// </summary>
		static Range<int> concreteRange = new Range<int>((int)ArchiveHeader.ArchiveTypes.Byte, (int)ArchiveHeader.ArchiveTypes.String);
        
        /// <summary>
        /// Product of all dimensions, e.g. Shape {3,4} gives 12; rank 0 gives 1, and any zero
        /// dimension gives 0.
        /// </summary>
        public int ElementCount
        { get { return Shape.Aggregate(1, (acc, next) => acc * next); } }

        //---------------------------------------------------------------------
        // These properties are filled in depending on the type of archive.
        // When reading, these properties are the full extent of the group.
        // Writing, they're the extent of data only; group prefix not written to file.
        //---------------------------------------------------------------------
        public long EndPosition
		{ get; protected set; }

        public long InternalGroupPosition
        { get; protected set; }

        /// <summary>
        /// A Class with zero subgroups has ElementCount 0, so it reports none.
        /// </summary>
        public bool HasSubGroups
		{ get { return TypeId == ArchiveTypes.Class && ElementCount > 0; } }
		
		public long ContentsPosition
        { get; protected set; }

		public String PrettyName
		{
			get
			{
				if (!String.IsNullOrEmpty(Name))
					return Name;
				else
					return "Grp"; // for unnamed archives. 
			}
		}


		public bool IsConcreteType
		{
			get 
			{
				if (concreteRange.Contains((int)TypeId))
					return true;

				// The date-time class counts as concrete even though its type is Class.
				return NameHelpers.NamesMatch(Name, TimeDateFields.ArchiveName);
			} 
		}


		public bool IsDateTimeClass
		{
			get
			{
				if (TypeId != ArchiveTypes.Class)
					return false;

				// Matches the name exactly, unlike IsConcreteType, which uses NamesMatch.
				return Name == TimeDateFields.ArchiveName; 
			}
		}



        // Stay in sync with ArchiveTypeInfo.ArchiveTypes 
		public enum ArchiveTypes
        {
			Class,
			Byte,
			SByte,
			UShort,
			Short,
			UInt,
			Int,
			Float,
			Double,
			Bool,
			String
		};

    }
}
