using System;
using System.IO;
using Cyvirel.ImageMath;
using FenteRia;
using System.Drawing;
using Mango.Serialization;

namespace Mango.Data
{
	/// <summary>
	///  Tiff specific information about the tiff file.
	/// </summary>
	[MangoSerializationAttribute(SerializeAs="Mango.Data.ImageInfo")]
	public partial class ImageInfo : IImageInfo, IMangoSerializable
	{
		private const int CurrentVersion = 2;

		#region Constructors

		/// <summary>
		/// Initializes an ImageInfoFor a tiff file(image) that has already been loaded.
		/// </summary>
		/// <param name="imSize">The size of the image in pixels</param>
		/// <param name="numChannels">The number of channels in the tiff image</param>
		/// <param name="postSampling">The resample settings used in creating this image, from the original image</param>
		/// <param name="path">The full path of the tiff file</param>
		/// <param name="name">The friendly name of the file/series/slab/image/baseimage</param>
		/// <param name="isOD">True if the image is in units of Optical Density, false otherwise</param>
		/// <param name="mode">Imaging mode for this image</param>
		/// <param name="elementType">The data type of individual pixels (as a .Net Type) in the tiff image</param>
		/// <param name="cameraSettings">Camera and scanner settings used to acquire the image</param>
		/// <param name="nativeUnits">Units of the pixel values in the file, without any scaling applied</param>
		/// <param name="scalingInfo">Conversion table from native pixel units to other pixel units</param>
		/// <param name="instrumentConfiguration">Configuration of the instrument used to acquire the image</param>
		/// <param name="acquiredTime">time stamp indicating when the tiff was acquired.</param>
		/// <param name="imageId">The ID used by the instrument's database</param>
		/// <param name="sampleLocation">The location of the spot on the sample</param>
		public ImageInfo(System.Drawing.Size imSize, uint numChannels, ResampleSettings postSampling, 
			string path, string name, bool isOD, EImagingMode mode, Type elementType, CameraSettings cameraSettings,
			EPixelUnitType nativeUnits, UnitConversionTable scalingInfo, InstrumentConfiguration instrumentConfiguration,
			DateTime acquiredTime, Guid imageId, PointD_3D? sampleLocation)
		{
			ImageSize = imSize;
			NumChannels = numChannels;
			PostSampling = postSampling;
			Path = path;
			Name = name;
			OD = isOD;
			ImagingMode = mode;
			ElementType = elementType;
			// Throws ArgumentException for any element type other than byte, Int16, UInt16 or
			// float.
			SizeOfElement = getSizeFromType(elementType);
			CameraSettings = cameraSettings;
			NativePixelUnits = nativeUnits;
			ScalingInfoTable = scalingInfo;
			InstrumentConfiguration = instrumentConfiguration;
			AcquiredTime = acquiredTime;
			ImageID = imageId;
			SampleLocation = sampleLocation;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="from">An object that fulfills the IImageInfo interface</param>
		public ImageInfo(IImageInfo from)
		{
			ImageSize = from.ImageSize;
			NumChannels = from.NumChannels;
			PostSampling = from.PostSampling;
			Path = from.Path;
			Name = from.Name;
			OD = from.OD;
			ImagingMode = from.ImagingMode;
			ElementType = from.ElementType;
			// SizeOfElement is recomputed from the element type instead of copied from the source,
			// so it always matches ElementType.
			SizeOfElement = getSizeFromType(ElementType);
			CameraSettings = from.CameraSettings;
			NativePixelUnits = from.NativePixelUnits;
			ScalingInfoTable = from.ScalingInfoTable;
			InstrumentConfiguration = from.InstrumentConfiguration;
			AcquiredTime = from.AcquiredTime;
			ImageID = from.ImageID;
			SampleLocation = from.SampleLocation;
		}
		#endregion //Constructors

		#region IImageInfo Members
		/// <summary>
		/// Get the height component of the image size
		/// </summary>
		public uint Height
		{
			get { return (uint)ImageSize.Height; }
		}

		/// <summary>
		/// Get the width component of the image size
		/// </summary>
		public uint Width
		{
			get { return (uint)ImageSize.Width; }
		}

		/// <summary>
		/// Get the size of the image in pixels.
		/// </summary>
		public Size ImageSize { get; protected set; }
		
		/// <summary>
		/// Get the number of channels (samples) per pixel
		/// </summary>
		public uint NumChannels { get; protected set; }

		/// <summary>
		/// Get the downsample factor with which this image was derived from its true source
		/// </summary>
		public ResampleSettings PostSampling { get;  protected set; }

		/// <summary>
		/// Get the count of pixels in the image
		/// </summary>
		public long PixelCount
		{
			get { return (long) (Height*Width); }
		}

		/// <summary>
		/// Get the time the image was acquired at
		/// </summary>
		public DateTime AcquiredTime { get; protected set; }

		/// <summary>
		/// Get the name of the file
		/// </summary>
		public string Name { get; protected set; }

		/// <summary>
		/// Get the path to the file on disk
		/// </summary>
		public string Path { get; protected set; }

		/// <summary>
		/// Return the filename portion of the path
		/// </summary>
		public string Filename
		{
			// Returns the last path segment, such as "a.tif" for "C:\\d\\a.tif".
			get { return System.IO.Path.GetFileName(Path); }
		}

		/// <summary>
		/// Gets the imaging application's ID for this image. May be Guid.Empty.
		/// </summary>
		public Guid ImageID { get; protected set; }

		/// <summary>
		/// Gets the location on the sample corresponding to this image
		/// </summary>
		public PointD_3D? SampleLocation { get; protected set; }

		/// <summary>
		/// Get a boolean indicating whether the data buffer contains optical density data
		/// </summary>
		public bool OD { get; protected set; }

		/// <summary>
		/// Gets the imaging mode
		/// </summary>
		public EImagingMode ImagingMode { get; protected set; }

		/// <summary>
		/// Gets the "native" pixel units stored in the file, without any scaling applied.
		/// </summary>
		public EPixelUnitType NativePixelUnits { get; protected set; }

		/// <summary>
		/// Gets the scaling table to map from native pixel units to other pixel units.
		/// </summary>
		public UnitConversionTable ScalingInfoTable { get; protected set; }

		/// <summary>
		/// Gets the data type of the elements (pixels or samples) stored in the data buffer
		/// </summary>
		public Type ElementType { get; protected set; }

		/// <summary>
		/// Get the size in bytes of data in the data buffer
		/// </summary>
		public int SizeOfElement { get; protected set; }

		/// <summary>
		/// Gets the camera settings
		/// </summary>
		public CameraSettings CameraSettings { get; protected set; }

		/// <summary>
		/// Gets the instrument configuration
		/// </summary>
		public InstrumentConfiguration InstrumentConfiguration { get; protected set; }

		/// <summary>
		/// Determine the number of pixels if them were resampled with the given settings
		/// </summary>
		/// <param name="resampling">The settings with which to resample "this" image</param>
		/// <returns>pixel count</returns>
		public long PixelCountWithPostSampling(ResampleSettings resampling)
		{
			// ShrinkFactor is compared as a linear ratio, so the area changes by its square. For
			// example, with a current ShrinkFactor of 2 and a requested one of 4, the ratio is 0.5
			// and the area factor is 0.25, so a 1000x1000 image (1,000,000 pixels) gives 250,000.
			double changeInArea = PostSampling.ShrinkFactor / resampling.ShrinkFactor;
			return (int)(this.PixelCount * changeInArea * changeInArea);
		}

		/// <summary>
		/// Create conversion info from "this" native type to the specified type.
		/// </summary>
		/// <param name="toType">A valid scaled pixel unit type, or null if not available.</param>
		/// <returns>If non-null, a Linear Scale Info object is available to scale pixels from native units to the given type</returns>
		public ILinearScaleInfo<double> ConversionToUnits(EPixelUnitType toType)
		{
			// Returns null when no scaling table is present, for example after loading version 1
			// data.
			return (ScalingInfoTable != null) ? ScalingInfoTable.ConversionToUnits(toType) : null;
		}
		#endregion //IImageInfo Members

		#region Private Members

		/// <summary>
		/// Maps the pixel element type to its size in bytes. Supported types are byte (1), Int16
		/// and UInt16 (2), and float (4). Any other type throws.
		/// </summary>
		private int getSizeFromType(Type elementType)
		{
			switch (Type.GetTypeCode(elementType))
			{
				case TypeCode.Byte:
					{
						return 1;
					}
				case TypeCode.Int16:
				case TypeCode.UInt16:
					{
						return 2;
					}
				default:
					{
						// float reaches this branch because its TypeCode is Single, which has no
						// case above.
						if (typeof(float) == elementType)
							return 4; //not type code float
						else
							break;
					}
			}
			throw new ArgumentException("Bad pixel data type.");
		}
		#endregion //Private Members

		#region IMangoSerializable Members

		/// <summary>
		/// Serialize this ImageInfo to the provided xml stream
		/// </summary>
		/// <param name="ser">The serializer with which to write the data</param>
		public virtual void Serialize(Mango.Serialization.Serializer ser)
		{
			// Bump CurrentVersion whenever fields are added here, and add a matching case in
			// Deserialize so older streams still load.
			ser.Serialize(CurrentVersion, "_version");
			ser.Serialize(SampleLocation, "SampleLocation");
			ser.Serialize(ImageID, "ImageID");
			ser.Serialize(AcquiredTime, "AcquiredTime");
			ser.Serialize(PostSampling, "PostSampling");
			// This writes only the type name. Deserialize must be able to resolve that name again
			// with Type.GetType.
			ser.Serialize(ElementType.FullName, "ElementType");
			ser.Serialize(ImageSize, "ImageSize");
			ser.Serialize(ImagingMode, "ImagingMode");
			ser.Serialize(Name, "Name");
			ser.Serialize(NumChannels, "NumChannels");
			ser.Serialize(OD, "OD");
			ser.Serialize(Path, "Path");
			ser.Serialize(SizeOfElement, "SizeOfElement");
			ser.Serialize(CameraSettings, "CameraSettings");
			ser.Serialize(NativePixelUnits, "NativePixelUnits");
			ser.Serialize(ScalingInfoTable, "ScalingInfoTable");
			ser.Serialize(InstrumentConfiguration, "InstrumentConfiguration");
		}

		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="ser">Serializer providing access to the data source</param>
		public virtual void Deserialize(Serializer ser)
		{
			int version = ser.Deserialize<int>("_version");
			switch (version)
			{
				// Versions 1 and 2 share this path. Fields added in later versions must be guarded
				// by version checks, as NativePixelUnits is below.
				case CurrentVersion:
				case 1:
					{
						SampleLocation = ser.Deserialize<PointD_3D?>("SampleLocation");
						ImageID = ser.Deserialize<Guid>("ImageID");
						AcquiredTime = ser.Deserialize<DateTime>("AcquiredTime");
						PostSampling = ser.Deserialize<ResampleSettings>("PostSampling");
						// ElementType is stored as the type's FullName and resolved with
						// Type.GetType. Type.GetType returns null for a name it cannot resolve.
						ElementType = Type.GetType(ser.Deserialize<String>("ElementType"));
						ImageSize = ser.Deserialize<Size>("ImageSize");
						ImagingMode = ser.Deserialize<EImagingMode>("ImagingMode");
						Name = ser.Deserialize<String>("Name");
						NumChannels = ser.Deserialize<uint>("NumChannels");
						OD = ser.Deserialize<Boolean>("OD");
						Path = ser.Deserialize<String>("Path");
						// SizeOfElement is taken from the stream as written, not recomputed from
						// ElementType as the constructors do.
						SizeOfElement = ser.Deserialize<Int32>("SizeOfElement");
						CameraSettings = ser.Deserialize<CameraSettings>("CameraSettings");

						// Version 1 data has no NativePixelUnits or ScalingInfoTable. Those
						// properties then keep their defaults, so ScalingInfoTable stays null and
						// ConversionToUnits returns null.
						if (version > 1)
						{
							NativePixelUnits = ser.Deserialize<EPixelUnitType>("NativePixelUnits");
							ScalingInfoTable = ser.Deserialize<UnitConversionTable>("ScalingInfoTable");
						}

						InstrumentConfiguration = ser.Deserialize<InstrumentConfiguration>("InstrumentConfiguration");
						break;
					}
				default:
					{
						// Any version other than 1 or CurrentVersion is rejected.
						throw SerializerUtilities.MakeBadVersionException(this, version, "CurrentVersion");
					}
			}
		}

		#endregion
	} //End Class ImageInfo

	/// <summary>
	/// Class to hold some control settings for image loading
	/// </summary>
	public class ImageLoadSettings : IMangoSerializable
	{
		private const int CurrentVersion = 4;

		private bool m_resmpl = false;
		private ResampleSettings m_resamplefactor = ResampleSettings.Unity;

		private bool m_toOD = false;
		private SpectralLibraryElement m_whiteSpec = null;
	
		private bool m_doBaselineSubtract = false;
		private SpectralLibraryElement m_baseSpec = null;

		#region Constructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public ImageLoadSettings()
		{
		}

		#endregion //Constructor

		#region Public Properties

		/// <summary>
		/// Get or set whether resampling is used
		/// </summary>
		public bool ResamplingEnabled
		{
			get { return m_resmpl; }
			set { m_resmpl = value; }
		}

		/// <summary>
		/// Get or set the resampling factor used while loading the image
		/// </summary>
		public ResampleSettings ResampleSettings
		{
			get { return m_resamplefactor; }
			// Setting any factor other than 1 forces resampling on. Setting a factor of 1 never
			// turns it off.
			set { m_resamplefactor = value; if (m_resamplefactor.Factor != 1) ResamplingEnabled = true; }
		}
		
		/// <summary>
		/// Gets the resample factor used for OD conversion.  If resampling is not, enabled, then
		/// Unity is returned.
		/// </summary>
		public ResampleSettings WorkingResampleFactor
		{
			// A disabled resampling setting counts as Unity, whatever factor is stored.
			get { return ResamplingEnabled ? ResampleSettings : ResampleSettings.Unity; }
		}

		/// <summary>
		/// Get or set whether to convert from reflection/relective-transmittance into optical density.
		/// </summary>
		public bool ConvertToOD
		{
			get { return m_toOD; }
			set { m_toOD = value; }
		}
		
		/// <summary>
		/// Get or set the white spectrum to use when converting to Optical Density.
		/// You must correct the spectral response of this white spectrum.
		/// </summary>
		public SpectralLibraryElement WhiteSpectrum
		{
			get { return m_whiteSpec; }
			set { m_whiteSpec = value; }
		}

		/// <summary>
		/// Get the white spectrum to use when converting to optical density, either the one specified
		/// by the user, or the one captured by the camera.
		/// </summary>
		public SpectralLibraryElement WorkingWhiteSpectrum
		{
			// Null whenever ConvertToOD is false, even if a WhiteSpectrum is set.
			get { return ConvertToOD ? this.WhiteSpectrum : null; }
		}

		/// <summary>
		/// Get or set whether the spectrum of the capture registered on the camera as the background/baseline
		/// should be subtracted from the image during OD conversion
		/// </summary>
		public bool BaselineSubtract
		{
			get { return m_doBaselineSubtract; }
			set { m_doBaselineSubtract = value; }
		}

		/// <summary>
		/// Get or set the Baseline spectrum to subtract from the image during OD conversion.
		/// You must correct the spectral response of this background/baseline spectrum.
		/// </summary>
		public SpectralLibraryElement BaselineSpectrum
		{
			get { return m_baseSpec; }
			set { m_baseSpec = value; }
		}

		/// <summary>
		/// Gets the baseline spectrum to use when converting to Optical Density, either the one specified
		/// by the user or the one captured by the camera.
		/// </summary>
		public SpectralLibraryElement WorkingBaselineSpectrum
		{
			// Null whenever BaselineSubtract is false, even if a BaselineSpectrum is set.
			get { return (BaselineSubtract ? this.BaselineSpectrum : null); }
		}

		#endregion //Public Properties

		#region Comparison and Copying

		/// <summary>
		/// Determine whether the settings that are actually in effect match those of another instance
		/// </summary>
		/// <param name="rhs">The settings to compare with</param>
		/// <returns>True if the working resample factor and working spectra are equal</returns>
		public bool WorkingEquals(ImageLoadSettings rhs)
		{
			if (rhs == null)
				return false;
			// Compares only the settings in effect. Two instances that differ only in disabled
			// options, such as a stored factor with resampling off, are treated as equal here.
			return WorkingResampleFactor.Equals(rhs.WorkingResampleFactor)
				&& CollectionExtensions.ValueEqualsSafe<SpectralLibraryElement>(WorkingWhiteSpectrum, rhs.WorkingWhiteSpectrum)
				&& CollectionExtensions.ValueEqualsSafe<SpectralLibraryElement>(WorkingBaselineSpectrum, rhs.WorkingBaselineSpectrum);
		}

		/// <summary>
		/// Determine whether all settings equal those of another instance
		/// </summary>
		/// <param name="obj">The object to compare with</param>
		/// <returns>True if obj is an ImageLoadSettings with the same settings</returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			// Requires the exact type, so an instance of a derived class never equals an
			// ImageLoadSettings.
			if (typeof(ImageLoadSettings) != obj.GetType())
				return false;

			ImageLoadSettings other = obj as ImageLoadSettings;
			return ResamplingEnabled == other.ResamplingEnabled
				&& ResampleSettings.Equals(other.ResampleSettings)
				&& ConvertToOD == other.ConvertToOD
				&& object.Equals(WhiteSpectrum, other.WhiteSpectrum)
				&& BaselineSubtract == other.BaselineSubtract
				&& object.Equals(BaselineSpectrum, other.BaselineSpectrum);
		}

		/// <summary>
		/// Get a hash code for these settings
		/// </summary>
		public override int GetHashCode()
		{
			return ResamplingEnabled.GetHashCode() ^ ResampleSettings.GetHashCode();
		}

		/// <summary>
		/// Make a deep copy of these settings
		/// </summary>
		public ImageLoadSettings DeepCopy()
		{
			// The copy is a serialize and deserialize round trip. A field left out of Serialize is
			// therefore lost in the copy.
			return (ImageLoadSettings)Serializer.DeepCopyOf(this);
		}

		#endregion //Comparison and Copying

		#region IMangoSerializable Members

		/// <summary>
		/// Serialize this ImageLoadSettings to the provided stream
		/// </summary>
		/// <param name="ser">The serializer with which to write the data</param>
		public virtual void Serialize(Mango.Serialization.Serializer ser)
		{
			// Key names and the version number must stay in step with the cases in Deserialize.
			ser.Serialize(CurrentVersion, "_version");
			ser.Serialize(ResampleSettings, "ResampleSettings");
			ser.Serialize(ResamplingEnabled, "ResamplingEnabled");
			ser.Serialize(BaselineSpectrum, "BaselineSpectrum");
			ser.Serialize(BaselineSubtract, "BaselineSubtract");
			ser.Serialize(ConvertToOD, "ConvertToOD");
			ser.Serialize(WhiteSpectrum, "WhiteSpectrum");
		}

		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="ser">Serializer providing access to the data source</param>
		public virtual void Deserialize(Serializer ser)
		{
			int version = ser.Deserialize<int>("_version");
			switch (version)
			{
				case CurrentVersion:
				case 3:
				case 2:
				case 1:
					{
						// Version 4 and later store a full ResampleSettings object. Version 3
						// stored a double "ResampleFactor", and versions 1 and 2 stored an int
						// "SubsampleFactor".
						if (version > 3)
						{
							// The fields are assigned directly rather than through the
							// ResampleSettings setter. The setter would turn ResamplingEnabled on
							// for any factor other than 1, and the stored flag is read separately
							// below.
							m_resamplefactor = ser.Deserialize<FenteRia.ResampleSettings>("ResampleSettings");
						}
						else
						{
							double factor = (version == 3) ? ser.Deserialize<double>("ResampleFactor") : ser.Deserialize<int>("SubsampleFactor");
							FenteRia.SampleType samplingMethod;
							if (factor < 1)
								samplingMethod = FenteRia.SampleType.Upsample;
							else
								samplingMethod = FenteRia.SampleType.Downsample;

							// The older formats stored one factor for both directions, so a value
							// below 1 means upsampling and is stored as its reciprocal. For
							// example, 0.25 becomes factor 4 Upsample and 2.0 becomes factor 2
							// Downsample. The int cast truncates, so 0.3 gives 3.33 and is stored
							// as 3.
							m_resamplefactor = new ResampleSettings((int)Math.Max(factor, 1 / factor), samplingMethod); 
						}
						// Before version 3 the resampling flag was stored under the key
						// "Subsampled".
						m_resmpl = (version < 3) ? ser.Deserialize<bool>("Subsampled") : ser.Deserialize<bool> ("ResamplingEnabled");
						
						// For version 1 this throws DeprecatedException, so a version 1 stream is
						// rejected only after its resampling values have been read.
						m_baseSpec = DeserializeSpectralLibraryElement(version, ser, "BaselineSpectrum");
						m_doBaselineSubtract = ser.Deserialize<bool>("BaselineSubtract");
						m_toOD = ser.Deserialize<bool>("ConvertToOD");
						m_whiteSpec = DeserializeSpectralLibraryElement(version, ser, "WhiteSpectrum");
						break;
					}
				default:
					{
						// Unknown versions, including any newer than CurrentVersion, are rejected
						// rather than partly read.
						throw new ArgumentOutOfRangeException("Invalid Version", string.Format("Version {0} is unknown.", version));
					}
			}
		}

		/// <summary>
		/// Helper method to read spectral library elements back in
		/// </summary>
		private SpectralLibraryElement DeserializeSpectralLibraryElement(int imageLoadSettingsVersion, Serializer ser, string name)
		{
			// Both spectrum reads go through this helper, so every spectrum load applies the same
			// cutoff. Version 1 data cannot be loaded at all.
			if (imageLoadSettingsVersion <= 1)
				throw new DeprecatedException(String.Format("This version ({0}) of ImageLoadSettings is so old that it is out of date. Unfortunately, this type of metadata can no longer be loaded.", imageLoadSettingsVersion));
			else
				return ser.Deserialize<SpectralLibraryElement>(name);
		}

		#endregion
	} //End Class ImageLoadSettings
} //End namespace
