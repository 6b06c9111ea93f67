using System;
using System.Linq;
using Mango.Serialization;
using System.Drawing;
using FenteRia;

namespace Mango.Data
{
	/// <summary>
	/// Holds an image for a given HED, AEC, QF, etc component, the unit scaling information for the image, 
	/// and the reference spectra library element used to produce the componen. Note that the element member will
	/// be null if someone created this with the (float[,], EPixelUnitType) constructor
	/// </summary>
	[MangoSerializationAttribute (SerializeAs = "ComponentImage")]
	public partial class ComponentImage: IComponentImage, IConvertiblePixelUnits, IMangoSerializable
	{
		SpectralLibraryElement m_element;
		float[,]               m_image;
		EPixelUnitType         m_units;
		UnitConversionTable    m_scaleInfo;
		
		public ComponentImage (float[,] image,
		                       SpectralLibraryElement libraryElement,
		                       EPixelUnitType units,
		                       UnitConversionTable scalingInfo)
		{
			Image = image;
			NativePixelUnits = units;
			ScalingInfoTable = scalingInfo;
			SpectralLibraryElement = libraryElement;
		}
		
		/// <summary>
		/// The spectra from the library used to create this image, if any.
		/// </summary>
		public SpectralLibraryElement SpectralLibraryElement
		{
			get{ return m_element; }
			private set{ m_element = value; }
		}
		
		/// <summary>
		/// Gets the image - should always be in native pixel  units and not null.
		/// </summary>
		public float[,] Image
		{
			get{ return m_image; }
			private set{ m_image = value; }
		}
		
        /// <summary>
        /// Name of the heme or DAB or HED or whatever it is
        /// </summary>
        public string Name
        {
            // Throws NullReferenceException when the spectral library element is null.
            get { return SpectralLibraryElement.Name; }
        }

		/// <summary>
		/// Never null.
		/// </summary>
		public EPixelUnitType NativePixelUnits
		{
			get{ return m_units; }
			private set {m_units = value;}
		}
		
		/// <summary>
		/// Never null
		/// </summary>
		public UnitConversionTable ScalingInfoTable
		{
			get{ return m_scaleInfo;}
			private set{m_scaleInfo = value;}
		}
		
		/// <summary>
		/// Convenience method to get values in the native pixel units set from
		/// the data
		/// </summary>
		/// <param name="p">the point to query</param>
		public float GetValueAt (Point p)
		{
            // Bounds come from the image size; the point is tested as (X, Y) but the array is
            // indexed [row, column], i.e. [Y, X].
            Rectangle r = Image.Rectangle();
			if (r.Contains(p))
				return Image[p.Y, p.X];
			else
				throw new ArgumentOutOfRangeException ("p not in IComponentImage bounds");
		}
		
		/// <summary>
		/// Throws an argument exception if the specified unit type is unsupported.
		/// </summary>
		/// <param name="toType">The units to convert to</param>
		/// <returns>The ILinearScaleInfo object that defines the requested conversion</returns>
		public Cyvirel.ImageMath.ILinearScaleInfo<double> ConversionToUnits(EPixelUnitType toType)
		{
			// Delegates to the scaling table, which decides which target units are supported.
			return ScalingInfoTable.ConversionToUnits (toType);
		}

    #region Serializer

        public void Serialize(Serializer ser)
        {
            // Field order here must match Deserialize exactly; the version is read back but not
            // checked.
            ser.Serialize(1, "Version");

            ser.Serialize(SpectralLibraryElement, "m_element");
            ser.Serialize(ScalingInfoTable, "m_scaleInfo");
            ser.Serialize(NativePixelUnits, "m_units");
            ser.Serialize(Image, "m_image");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");

            // The version read above is not checked, so any version number is accepted with this
            // layout.
            SpectralLibraryElement = ser.Deserialize<SpectralLibraryElement>("m_element");
            ScalingInfoTable = ser.Deserialize<UnitConversionTable>("m_scaleInfo");
            NativePixelUnits = ser.Deserialize<EPixelUnitType>("m_units");
            Image = ser.Deserialize<float[,]>("m_image");
        }
    #endregion
	}
}
