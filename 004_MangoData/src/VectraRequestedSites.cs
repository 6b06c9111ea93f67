using System;
using System.Collections.Generic;
using System.IO;

using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
	/// <summary>
	/// A Vectra Data Library class for a Requested Sites.
	/// </summary>
	public class VectraRequestedSites : IMangoSerializable
	{
		/// <summary> The (RectangleD) position and size of the requested sites </summary>
		public List<RectangleD> Sites = new List<RectangleD>();
		/// <summary> The full name of the objective from which these sites were selected </summary>
		public string ObjectiveName;
		/// <summary> The last time these requested sites were edited </summary>
		public DateTime LastEditTime = DateTime.MinValue;

		#region IMangoSerializable implementation
		/// <summary>
		/// Serialize this object.
		/// </summary>
		public void Serialize( Serializer ser )
		{
			const int serializeVersionNum = 1;
			ser.Serialize( serializeVersionNum, "SerializeVersion" );
			{
				ser.Serialize( LastEditTime, "LastEditTime" );
				ser.Serialize( Sites, "Sites" );
				ser.Serialize( ObjectiveName, "ObjectiveName" );
			} // end version 1	
		} // end Serialize

		/// <summary>
		/// Deserialize this object.
		/// </summary>
		public void Deserialize( Serializer ser )
		{
			int version = ser.Deserialize<int>( "SerializeVersion" );
			// Only one layout exists. Any other number, including one from a newer writer, is
			// rejected rather than partially read.
			if ( version != 1 )
				throw new ArgumentOutOfRangeException( string.Format( "unknown version number of: {0}", version ) );

			// Reads must follow the write order in Serialize: time, sites, objective.
			LastEditTime = ser.Deserialize<DateTime>( "LastEditTime" );
			Sites = ser.Deserialize<List<RectangleD>>( "Sites" );
			ObjectiveName = ser.Deserialize<string>( "ObjectiveName" );
		} // end Deserialize

		#endregion

		/// <summary> Serialize this object instance to the specified file name.</summary>
		/// <param name="path">The path.</param>
		/// <seealso cref="DeserializeFromFile(string)" />
		public void SerializeToFile( string path )
		{
			Serializer.SerializeToFile( path, this, "VectraRequestedSites" );
		}

		/// <summary> Create a VectraRequestedSites instance from the serialized data in the file with the specified name.</summary>
		/// <param name="path">The path.</param>
		/// <returns>
		/// Deserialized instance, or null when the file does not exist
		/// </returns>
		/// <seealso cref="SerializeToFile(string)" />
		public static VectraRequestedSites DeserializeFromFile( string path )
		{
			// allow file not to exist, caller should know if its needed or not
			if ( !File.Exists( path ) )
				return null;

			return Serializer.DeserializeFromFile<VectraRequestedSites>( path, "VectraRequestedSites" );
		}
	}
}
