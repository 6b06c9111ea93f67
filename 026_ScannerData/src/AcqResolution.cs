/*
 * Describes one acquisition setting as an objective name plus a camera binning, and derives an
 * integer magnification and a pixel size in microns from the objective's nominal magnification
 * when it is constructed. Both derived values are stored and serialized under a version 1 tag, and
 * are read back as stored rather than recomputed on load. Also defines an exception that carries
 * how many camera frames were still pending when acquisition stalled.
 */
using System;
using Mango.Serialization;
using FenteRia;

namespace Scanner.Data
{
	/// <summary>
	/// Data element to encapsulate an acquisition resolution of one stage
	/// position
	/// </summary>
    public class AcqResolution : IMangoSerializable, IValueEqualityComparable<AcqResolution>
    {
        double m_pixelSizeMicrons;
        int m_magnification;
		string m_objectiveName;
		byte m_binning;

		// For the serializer, which fills the fields in Deserialize.
		private AcqResolution() { }

		public AcqResolution( string objectiveName, float nominalMag, byte binning )
		{
			ObjectiveName = objectiveName;
			Binning = binning;

			// The helper writes the Magnification property itself instead of returning a value.
			GetMagnification(nominalMag, binning);
			// For a 20x objective at binning 2, the pixel size is 5 / 20 * 2 = 0.5 µm.
			PixelSizeMicrons = GetPixelSize(nominalMag, binning);
		}

		public AcqResolution( Mango.Data.Objective objective, byte binning = 1 )
			: this( objective.Name, objective.NominalMag, binning )
		{
		}

		public double PixelSizeMicrons
		{
			get { return m_pixelSizeMicrons; }

			private set { m_pixelSizeMicrons = value; }
		}

		public int Magnification
		{
			get { return m_magnification; }

			private set { m_magnification = value; }
		}

		public string MagnificationText
		{
			get
			{
				return String.Format("{0}x", Magnification);
			}
		}

		public string ObjectiveName
		{
			get { return m_objectiveName; }

			private set { m_objectiveName = value; }
		}

		public byte Binning
		{
			get { return m_binning; }

			private set { m_binning = value; }
		}

		public string DisplayName
		{
			get
			{
				return String.Format("{0} µm @{1}", PixelSizeMicrons, MagnificationText);
			}
		}
		/// <summary>
		/// 2 pixels per micron*mag*bin
		/// </summary>
		private void GetMagnification(float nominalMag, int binning)
		{
			// Adding 0.5 before the int cast rounds to the nearest whole number for positive
			// values; a 20x objective at binning 2 gives 20 * 2 / 2 + 0.5 = 20.5, which truncates
			// to 20.
			Magnification = (int)((nominalMag*2 / binning) + 0.5);
		}

		private double GetPixelSize(float nominalMag, int binning)
		{
			double mag = 5 / nominalMag;
			return mag * binning;
		}

        /// <summary>
        /// Pixel size and magnification are ignored, so two instances with the same objective name
        /// and binning compare equal.
        /// </summary>
        public bool ValueEquals( AcqResolution arg )
        {
            return arg != null
                && this.ObjectiveName.Equals( arg.ObjectiveName )
                && this.Binning.Equals( arg.Binning );
        }
        #region Serialization
        /// <summary>
		/// Serializes all properties with # definition version compatibility
		/// Current version 1
		/// </summary>
		/// <param name="ser">Serialization context</param>
		public void Serialize( Serializer ser )
		{
			ser.Serialize( /*mem version=*/1,	"Definition" );

			ser.Serialize( PixelSizeMicrons,	"PixelSizeMicrons" );
			ser.Serialize( Magnification,		"Magnification" );
			ser.Serialize( ObjectiveName,		"ObjectiveName" );
			ser.Serialize( Binning,				"Binning" );
		}
		/// <summary>
		/// Desrializes with forward compatibility
		/// </summary>
		/// <param name="ser">Deserialization context</param>
		public void Deserialize( Serializer ser )
		{
			// The version tag is read first, and any version other than 1 throws, so the field
			// reads below must follow the order written by Serialize.
			int version = ser.Deserialize<int>( "Definition" );

			if( version == /*mem version=*/1 )
			{
				PixelSizeMicrons	= ser.Deserialize<double>( "PixelSizeMicrons" );
				Magnification		= ser.Deserialize<int>( "Magnification" );
				ObjectiveName		= ser.Deserialize<string>( "ObjectiveName" );
				Binning				= ser.Deserialize<byte>( "Binning" );

			}
			else
			{
				throw SerializerUtilities.MakeBadVersionException( this,
					version, "Definition" );
			}
		}
		#endregion 
    }

	public class AcquisitionSequenceStalledException:Exception
	{
		public AcquisitionSequenceStalledException(string s, int pendingCount)
			:base(s)
		{
            PendingCameraFrameCount = pendingCount;
		}
		
		/// <summary>
		/// Holds the pending frame count passed in by whoever raised the exception, for handlers to
		/// inspect.
		/// </summary>
		public int PendingCameraFrameCount { get;set; }
	}

}
