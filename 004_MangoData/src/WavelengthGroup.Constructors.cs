using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{
	public partial struct WavelengthGroup
	{
		/// <summary>
		/// A wavelength group from plain wavelengths: one tunable filter state per wavelength, with
		/// no retardances.
		/// </summary>
		public WavelengthGroup( TunableFilterBandwidth filterBandwidth, IEnumerable<float> wavelengths )
			: this( filterBandwidth, wavelengths?.Select( w => new TunableFilterState( w, null ) ).ToArray() )
		{
		}
	}
}
