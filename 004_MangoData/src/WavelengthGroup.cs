using System;
using System.Collections.Generic;
using System.Linq;

using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
	/// <summary>
	/// A Vectra Data Library class a group of wavelengths.
	/// </summary>
	public partial struct WavelengthGroup : IMangoSerializable, IValueEqualityComparable<WavelengthGroup>
	{
		#region Private/Protected Fields
		/// <summary>
		/// As a struct, default(WavelengthGroup) leaves tunableFilterStates null. Wavelengths then
		/// throws, and GetRange throws its own empty-list exception.
		/// </summary>
		TunableFilterBandwidth filterBandwidth;
		TunableFilterState[] tunableFilterStates;

		#endregion

		#region Construction

		/// <summary>
		/// Create a wavelength group from deep copies of the given filter states.
		/// </summary>
		/// <param name="filterBandwidth">The tunable filter bandwidth.</param>
		/// <param name="tunableFilterStates">The tunable filter states; may be null.</param>
		public WavelengthGroup( TunableFilterBandwidth filterBandwidth, IEnumerable<TunableFilterState> tunableFilterStates )
		{
			this.filterBandwidth = filterBandwidth;
			// Each state is deep-copied so that later changes to the caller's states do not change
			// this group. A null input stays null rather than becoming empty.
			this.tunableFilterStates = tunableFilterStates?.Select( a => a.DeepCopy() ).ToArray();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the optical bandwidth for this wl group.
		/// </summary>
		public TunableFilterBandwidth TunableFilterBandwidth => filterBandwidth;

		/// <summary>
		/// Gets the filter states in this group.
		/// </summary>
		public TunableFilterState[] TunableFilterStates => tunableFilterStates;

		/// <summary>
		/// Gets the wavelengths values associated with this wl group.
		/// </summary>
		public float[] Wavelengths => tunableFilterStates.Select( a => a.Wavelength ).ToArray();

		/// <summary>
		/// Create and return a 'deep' copy of this wavelength group.
		/// </summary>
		/// <returns>a copy of this object instance</returns>
		public WavelengthGroup DeepCopy()
		{
			// Copies by serializing and reading back, so only fields that go through Serialize are
			// copied.
			return (WavelengthGroup) Serializer.DeepCopyOf( this );
		}

		/// <summary>
		/// Gets the range from the smallest to the largest wavelength in this group.
		/// </summary>
		public Range<float> GetRange()
		{
			// Min and Max throw on an empty sequence. This check turns that and the null case into
			// one clear error.
			if ( TunableFilterStates == null || TunableFilterStates.Length == 0 )
				throw new Exception( "Empty tunable filter state list." );

			// With wavelengths 500, 520 and 510 this gives the range 500 to 520, whatever the
			// order of the states.
			return new Range<float>(
				TunableFilterStates.Min( a => a.Wavelength ),
				TunableFilterStates.Max( a => a.Wavelength ) );
		}

		/// <summary>
		/// Compares the bandwidth and the filter states of this group with those of another.
		/// </summary>
		public bool ValueEquals( WavelengthGroup rhs )
		{
			if ( TunableFilterBandwidth != rhs.TunableFilterBandwidth )
				return false;

			// Order-sensitive element-by-element comparison by value. The same states in a
			// different order are unequal.
			return ArrayUtil.ElementsEqual( TunableFilterStates, rhs.TunableFilterStates, new ValueEqualityComparer<TunableFilterState>() );
		}

		/// <summary>
		/// Serialize this object
		/// </summary>
		/// <param name="ser">The serializer.</param>
		public void Serialize( Serializer ser )
		{
			const int serializeVersionNum = 1;
			ser.Serialize( serializeVersionNum, "SerializeVersion" );
			{
				ser.Serialize( TunableFilterBandwidth, "TunableFilterBandwidth" );
				ser.Serialize( TunableFilterStates, "TunableFilterStates" );
			} // end version 1	
		} // end Serialize

		/// <summary>
		/// Deserialize this object.
		/// </summary>
		/// <param name="ser">the serializer</param>
		public void Deserialize( Serializer ser )
		{
			int version = ser.Deserialize<int>( "SerializeVersion" );
			switch ( version )
			{
				case 1:
					filterBandwidth = ser.Deserialize<TunableFilterBandwidth>( "TunableFilterBandwidth" );
					tunableFilterStates = ser.Deserialize<TunableFilterState[]>( "TunableFilterStates" );
					break;
				default:
					throw new ArgumentOutOfRangeException( "SerializeVersion", string.Format( "unknown version number of: {0}", version ) );
			}
		}
		#endregion
	}
}
