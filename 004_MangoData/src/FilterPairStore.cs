/*
 * Persists filter pairs through TurretObjectStore. It writes a format-1 version marker ahead of
 * the base class's serialized data and needs a store path before that path is read.
 */
using Mango.Serialization;
using System;

namespace Mango.Data
{
	[MangoSerialization(SerializeAs = "FilterPairStore")]
	public class FilterPairStore : TurretObjectStore<FilterPair>
	{
		/// <summary>
		/// Leaves the path unset, so reading StorePath throws until a path is assigned.
		/// </summary>
		public FilterPairStore() { }

		/// <summary>A store saved to and loaded from storePath.</summary>
		public FilterPairStore(string storePath) { StorePath = storePath; }

		protected override string StorePath {
			get {
				// Both null and empty count as unset and raise MissingMemberException.
				if (string.IsNullOrEmpty(this.m_storePath))
					throw new MissingMemberException("StorePath property not set.");
				return this.m_storePath;
			}
			set {
				this.m_storePath = value;
			}
		}

		public override void Serialize(Serializer ser)
		{
			ser.Serialize(1, "SerializationVersion");
			base.Serialize(ser);
		}

		public override void Deserialize(Serializer ser)
		{
			int version = ser.Deserialize<int>("SerializationVersion");
			// The version is checked before the base data is read, so an unknown format stops
			// deserialization at once.
			if (version != 1)
				throw new ArgumentOutOfRangeException(string.Format("Unrecognized FilterPairStore serialization version: {0}", version));
			base.Deserialize(ser);
		}
	}
}
