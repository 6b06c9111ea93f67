using Mango.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace MsiEngine
{
	/// <summary>
	/// Groups several spectra into a library with a shared wavelength. Provides basic operations used in 'Library matching'
	/// </summary>
	public partial class SpectralLibrary : IEnumerable<SpectralLibraryElement>, IMangoSerializable
	{
		private List<SpectralLibraryElement> m_SpectraList;

		/// <summary>
		/// Construct a library from the given list of spectra.
		/// </summary>
		/// <param name="spectraList">The list to use.</param>
		public SpectralLibrary(List<SpectralLibraryElement> spectraList)
		{
			// The list is kept by reference, not copied, so outside changes to it show up in the
			// library.
			m_SpectraList = spectraList;
		}

		/// <summary>
		/// Wavelengths of the first spectrum.  All must match.
		/// </summary>
		public float[] Wavelengths
		{
			// Throws if the library is empty; the wavelengths of later spectra are not checked
			// here.
			get { return m_SpectraList[0].Spectrum.Wavelengths; }
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Get the enumerator for iterating the spectra list.
		/// </summary>
		/// <returns>Enumerator for SpectralLibraryElement class.</returns>
		public IEnumerator<SpectralLibraryElement> GetEnumerator()
		{
			return m_SpectraList.GetEnumerator();
		}

		/// <summary>
		/// Obtain the spectrum corresponding to a particular name or null if not found.
		/// </summary>
		/// <param name="name">The name of the spectrum to retrieve.</param>
		/// <returns>Spectrum associated with the name or null if not found.</returns>
		public SpectralLibraryElement GetNamedElement(string name)
		{
			// Returns the first match when names repeat; the comparison is ordinal and
			// case-sensitive.
			return m_SpectraList.FirstOrDefault((a) => { return a.Name == name; });
		}

		#region IMangoSerializable Members

		/// <summary>
		/// Serialize this object to the given serializer.
		/// </summary>
		/// <param name="ser">The object used to serialize the library.</param>
		public void Serialize(Serializer ser)
		{
			ser.Serialize(1, d.ju(-1230558320));
			ser.Serialize(m_SpectraList, d.ju(-1230522176));
		}

		/// <summary>
		/// Deserialize this object from the given serializer.
		/// </summary>
		/// <param name="ser">The object used to deserialize the library.</param>
		public void Deserialize(Serializer ser)
		{
			int version = ser.Deserialize<int>(d.ju(-1230558320));
			// Any version other than 1 throws rather than loading a partly read list.
			if (version == 1)
				m_SpectraList = ser.Deserialize<List<SpectralLibraryElement>>(d.ju(-1230522176));
			else
				throw SerializerUtilities.MakeBadVersionException(this, version, d.ju(-1230558842));
		}
		#endregion
	}
}
