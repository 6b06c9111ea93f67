using System;
using System.Collections.Generic;
using System.Linq;

using Mango.Serialization;
using FenteRia;

namespace Mango.Data
{
	/// <summary>
	/// A Vectra Data Library class for Component information.
	/// </summary>
    [MangoSerialization( SerializeAs = "VectraMetadata" )]
    public class VectraMetadata : IMangoSerializable
	{
        /// <summary> product version </summary>
		public string ProductVersion;
		/// <summary> product name </summary>
		public string ProductName = "Vectra"; // almost everywhere this is the value, so define once
		/// <summary> the organization this data was produced for </summary>
		public string Organization = "Prinera Biosciences"; // almost everywhere this is the value, so define once
		/// <summary> the computer on which the data was produced </summary>
		public string ComputerName;
		/// <summary> the user for whom the data was produced </summary>
		public string UserName;
		/// <summary> the (network) domain on which the data was produced </summary>
		public string Domain;
		/// <summary> information about the slide this file was generated from. </summary>
		public SlideInfo Slide = new SlideInfo();
		/// <summary> information about review of the fields from this file, holds null if review has not been performed </summary>
		public ReviewInfo ReviewInfo;
		/// <summary> information about the LPF </summary>
		public LPFInfo LowPowerField = new LPFInfo();
		/// <summary> information about the HPFs </summary>
		public List<HPFInfo> HighPowerFields = new List<HPFInfo>();
		/// <summary> information about the components </summary>
		public List<ComponentInfo> Components = new List<ComponentInfo>();
		/// <summary> calibration information for the instrument that acquired the data in this file </summary>
		public CalibrationInfo InstrumentCalibration = new CalibrationInfo();
		// NOTE this information lists all auxiliary files (e.g. Reduced-Res images and enhanced thumbnails - whose file path is stored here
		private AuxiliaryFileInfo auxFileInfo;
		/// <summary> path of the XML file containing this metadata </summary>
		public string XmlMetadataPath;

		/// <summary>
		/// Sets the AuxiliaryFileInfo for this instance
		/// </summary>
		public AuxiliaryFileInfo AuxiliaryFileInfo { set { auxFileInfo = value; } }

		/// <summary>
		/// Returns the field as it is, which may be null. The path helpers below depend on it being
		/// non-null.
		/// </summary>
		private AuxiliaryFileInfo getAuxFileInfo()
		{
			return auxFileInfo;
		}

		/// <summary>
		/// Returns a list of all accepted HPFs, or all HPFs when no review has been done.
		/// </summary>
		public List<HPFInfo> AcceptedHighPowerFields
		{
			get
			{
				if ( ReviewInfo == null )
					return HighPowerFields;

				// Every HPF must have an entry in FieldStatus, or the indexer throws
				// KeyNotFoundException. ValidateReviewInfo checks this beforehand. With no review,
				// the live HighPowerFields list is returned rather than a copy, so changes to the
				// result change this object.
				return HighPowerFields.Where( a => ReviewInfo.FieldStatus[ a ] == ReviewInfo.Status.Accepted ).ToList();
			}
		}

		/// <summary>
		/// Returned true if this data was acquired by an Aqua instrmnet.
		/// </summary>
		public bool IsAqua => null != Components && Components.Count > 0;

		/// <summary>
		/// Get a reduced-resolution image path for the given HP path.  This is used for reduced resolution HP images.
		/// </summary>
		/// <param name="fullResImagePath">Full resolution (absolute) HP path to use for calculating the file path.</param>
		public string HpReducedResRelativePath( string fullResImagePath )
		{
			// Throws NullReferenceException when no AuxiliaryFileInfo has been set or loaded. Only
			// a version 4 file supplies one on load, and the setter is the only other way in.
			return getAuxFileInfo().HpReducedResRelativePath( fullResImagePath );
		}

		/// <summary>
		/// Get an HP thumbnail path for the given HP path.  This is used for HP thumbnails.
		/// </summary>
		/// <param name="fullResImagePath">Full resolution (absolute) HP path to use for calculating the file path.</param>
		public string HpThumbnailRelativePath( string fullResImagePath )
		{
			return getAuxFileInfo().HpThumbnailRelativePath( fullResImagePath );
		}

		/// <summary>
		/// Get a reduced-resolution image path for the given LP path.  This is used for reduced resolution LP images.
		/// </summary>
		/// <param name="fullResImagePath">Full resolution (absolute) LP path to use for calculating the file path.</param>
		public string LpReducedResRelativePath( string fullResImagePath )
		{
			return getAuxFileInfo().LpReducedResRelativePath( fullResImagePath );
		}

		/// <summary>
		/// Get a reduced-resolution image path for the given Mosaic path.  This is used for reduced resolution Mosaic images.
		/// </summary>
		/// <param name="fullResMosaicPath">Full resolution (absolute) Mosaic path to use for calculating the file path.</param>
		public string MosaicReducedResRelativePath( string fullResMosaicPath )
		{
			return getAuxFileInfo().MosaicReducedResRelativePath( fullResMosaicPath );
		}

		/// <summary>
		/// Get a Mosaic thumbnail path for the given Mosaic path.  This is used for Mosaic thumbnails.
		/// </summary>
		/// <param name="fullResMosaicPath">Full resolution (absolute) Mosaic path to use for calculating the file path.</param>
		public string MosaicThumbnailRelativePath( string fullResMosaicPath )
		{
			return getAuxFileInfo().MosaicThumbnailRelativePath( fullResMosaicPath );
		}
		/// <summary>
		/// Check to see if the field status dictionary has an entry for each HPF, otherwise throw.
		/// </summary>
		public void ValidateReviewInfo()
		{
			if ( ReviewInfo == null )
				return;

			if ( ReviewInfo.FieldStatus == null )
				throw new InvalidOperationException( "Field status dictionary is null." );

			// This count check is only a quick early exit. Extra keys for HPFs no longer in the
			// list still pass, so the per-field loop below is what proves full coverage.
			if ( ReviewInfo.FieldStatus.Count < HighPowerFields.Count )
				throw new InvalidOperationException( "Missing field status dictionary entries for some HPFs." );

			// Lookup goes through the dictionary's comparer on HPFInfo, so an entry for an equal
			// but separately loaded HPF counts only if HPFInfo defines equality to match.
			foreach ( HPFInfo fieldInfo in HighPowerFields )
				if ( !ReviewInfo.FieldStatus.ContainsKey( fieldInfo ) )
					throw new InvalidOperationException( "Missing a field status dictionary entry, with key: " );
		}

		/// <summary>
		/// Create a 'clean' _review_ state from an existing Data Library.
		/// State of ReviewInfo: all HP field are in an un-reviewed state.
		/// ReviewInfo { Date, FieldStatus, MachineName, ReviewerId }
		///  Date - DateTime.Min
		///  FieldStatus - all field status are Status.Unreviewed
		///  MachineName - null
		///  ReviewerId - null
		/// </summary>
		public void ResetReviewInfo()
		{
			if ( ReviewInfo == null )
				ReviewInfo = new ReviewInfo();

			ReviewInfo.Date = DateTime.MinValue;
			ReviewInfo.MachineName = null;
			ReviewInfo.ReviewerId = null;
			// The dictionary is replaced rather than cleared, so entries for HPFs that have since
			// been removed do not survive the reset.
			ReviewInfo.FieldStatus = new Dictionary<HPFInfo, ReviewInfo.Status>();

			// all HP fields are in a unreviewed state
			foreach ( HPFInfo hpInfo in HighPowerFields )
				ReviewInfo.FieldStatus[ hpInfo ] = ReviewInfo.Status.Unreviewed;
		}

		/// <summary>
		/// Serialize this object instance to the specified file name.
		/// </summary>
		/// <param name="path"></param>
		public void SerializeToFile( string path )
		{
			Serializer.SerializeToFile( path, this, "VectraMetadata" );
		}

		/// <summary>
		/// Create a VectraMetadata instance from the serialized data in the file with the specified name.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static VectraMetadata DeserializeFromFile( string path )
		{
			return Serializer.DeserializeFromFile<VectraMetadata>( path, "VectraMetadata" );
		}

		#region Implementation of IMangoSerializable

		/// <summary>
		/// Serialize this object.
		/// </summary>
		/// <param name="ser">The serializer.</param>
		public virtual void Serialize( Serializer ser )
		{
			const int serializeVersionNum = 4;
			// The version is written first because Deserialize reads it before anything else to
			// choose which fields follow. Fields must be written in the same order that the
			// matching case below reads them.
			ser.Serialize( serializeVersionNum, "SerializeVersion" );
			{
				ser.Serialize( ReviewInfo, "ReviewInfo" );
				// May write null when no auxiliary info was ever set. Deserialize reads that null
				// back through the setter.
				ser.Serialize( getAuxFileInfo(), "AuxiliaryFileInfo" );
				// NOTE this information lists all auxiliary files (e.g. reduced and thumbnails)
                ser.Serialize(InstrumentCalibration, "InstrumentCalibration");
                ser.Serialize( Components, "Components" );
                ser.Serialize( ComputerName, "ComputerName" );
                ser.Serialize( Domain, "Domain" );
                ser.Serialize( HighPowerFields, "HighPowerFields" );
                ser.Serialize( LowPowerField, "LowPowerField" );
                ser.Serialize( Organization, "Organization" );
                ser.Serialize( ProductName, "ProductName" );
                ser.Serialize( ProductVersion, "ProductVersion" );
                ser.Serialize( Slide, "Slide" );
                ser.Serialize( UserName, "UserName" );

			} // end of version 4
		}

		/// <summary>
		/// Deserialize this object.
		/// </summary>
		/// <param name="ser">The serializer.</param>
		public virtual void Deserialize( Serializer ser )
		{
			int version = ser.Deserialize<int>( "SerializeVersion" );
			switch ( version )
			{
				case 4:
					ReviewInfo = ser.Deserialize<ReviewInfo>( "ReviewInfo" );
					// Goes through the property setter because the backing field is private and
					// has no getter.
					AuxiliaryFileInfo = ser.Deserialize<AuxiliaryFileInfo>( "AuxiliaryFileInfo" );
					// NOTE this information lists all auxiliary files (e.g. reduced and thumbnails)
					goto case 3;
				case 3:
					InstrumentCalibration = ser.Deserialize<CalibrationInfo>( "InstrumentCalibration" );
					Components = ser.Deserialize<List<ComponentInfo>>( "Components" );
					ComputerName = ser.Deserialize<string>( "ComputerName" );
					Domain = ser.Deserialize<string>( "Domain" );
					HighPowerFields = ser.Deserialize<List<HPFInfo>>( "HighPowerFields" );
					LowPowerField = ser.Deserialize<LPFInfo>( "LowPowerField" );
					Organization = ser.Deserialize<string>( "Organization" );
					ProductName = ser.Deserialize<string>( "ProductName" );
					ProductVersion = ser.Deserialize<string>( "ProductVersion" );
					Slide = ser.Deserialize<SlideInfo>( "Slide" );
					UserName = ser.Deserialize<string>( "UserName" );
					break;

				// Versions 1 and 2 are named only to show they are known and no longer readable.
				// They throw just like an unknown number.
				case 1:
				case 2:
				default:
					throw new ArgumentOutOfRangeException( "SerializeVersion",
						string.Format( "unknown version number of: {0}", version ) );
			}
		}
		#endregion
	}}
