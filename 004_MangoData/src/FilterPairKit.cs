/*
 * Holds a named list of filter pairs and round-trips it through the Mango serializer as format 1,
 * writing the name before the list.
 */
using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{
	[MangoSerialization(SerializeAs = "FilterPairKit")]
	public partial class FilterPairKit : IMangoSerializable
	{
		public List<FilterPair> Filters { get; private set; }
		public string Name { get; private set; }

		public FilterPairKit(IEnumerable<FilterPair> filters, string name)
		{
			// ToList copies the sequence, so later changes to the caller's collection don't reach
			// the kit. A null sequence throws ArgumentNullException.
			this.Filters = filters.ToList();
			this.Name = name;
		}

		public void Serialize(Serializer ser)
		{
			ser.Serialize(1, "SerializationVersion");
			ser.Serialize(this.Name, "Name");
			ser.Serialize(this.Filters, "Filters");
		}

		public void Deserialize(Serializer ser)
		{
			int version = ser.Deserialize<int>("SerializationVersion");
			// Any format other than 1 is rejected before Name or Filters are read.
			if (version != 1)
				throw new ArgumentOutOfRangeException("SerializationVersion", string.Format("Unrecognized FilterPairKit serialization version: {0}", version));
			this.Name = ser.Deserialize<string>("Name");
			this.Filters = ser.Deserialize<List<FilterPair>>("Filters");
		}
	}
}
