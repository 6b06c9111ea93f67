using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
    {
    /// <summary>An immutable implementation of ICubeInfo.</summary>
    /// <remarks>Immutable in this case means that ever member is read only.  Mutator methods are not available.  Additionally, the
    /// type of the members are immutably collections(KeyValuePair collections, arrays, and UnitConversionTable.)  But these are
    /// safe because there are no methods to change them.</remarks>
    [MangoSerialization( SerializeAs = "Mango.Data.CubeInfo" )]
    public partial class CubeInfo : ImageInfo, ICubeInfo, FenteRia.IDeepCopyable<ICubeInfo>
        {
        #region members

        bool _missingMetaData;
        IEnumerable<SpectralSegmentBasis> _spectralSegments;

        /// <summary>Build from specific values.</summary>
        public CubeInfo( Size imSize, UInt32 numChannels, ResampleSettings postSampling, string path,
                         string name, bool isOD, bool im3FromTiff, EImageFormat format, EImagingMode mode, Type elementType,
                         EPixelUnitType nativePixelUnits,
                         UnitConversionTable scalingInfo, IEnumerable<SpectralSegmentBasis> spectralSegments,
                         CameraSettings cameraSettings, InstrumentConfiguration instrumentConfiguration,
                         System.DateTime acquiredTime, Guid imageId, PointD_3D? sampleLocation,
                         string parentSlideBarCodeText = null )
            : base(imSize, numChannels, postSampling, path, name, isOD, mode,
                   elementType, cameraSettings, nativePixelUnits, scalingInfo, instrumentConfiguration, acquiredTime,
                   imageId, sampleLocation)
            {
            // A cube built from a TIFF without full metadata is flagged as missing metadata. The
            // flag is taken from the im3FromTiff argument.
            _missingMetaData = im3FromTiff;
            // The segments are copied into an array, so a lazy or mutable sequence passed in is
            // not read again later.
            SpectralSegmentBasis[] segments = spectralSegments == null ? null : spectralSegments.ToArray();

            _spectralSegments = segments;
            ImageFormat = format;
            // Blank or whitespace-only barcode text is normalized to an empty string, so this
            // property is never null after this constructor runs.
            this.ParentSlideBarCodeText = string.IsNullOrWhiteSpace(parentSlideBarCodeText) 
              ? string.Empty : parentSlideBarCodeText;
            }

        /// <summary>Copy constructor.</summary>
        // parentalSlideBarCodeText added for V10
        // WedgeCorretion (type Dictionary<string, SizeD>) added for V9
        public CubeInfo( ICubeInfo info )
            : this(
                info.ImageSize, info.NumChannels, info.PostSampling, info.Path, info.Name, info.OD,
                info.MissingMetaData,info.ImageFormat, info.ImagingMode, info.ElementType,
                info.NativePixelUnits, info.ScalingInfoTable, info.SpectralSegments, info.CameraSettings, info.InstrumentConfiguration,
                info.AcquiredTime, info.ImageID, info.SampleLocation, info.ParentSlideBarCodeText)
            {
            // WedgeCorrection is not a constructor parameter, so it has to be copied separately
            // here. The dictionary reference is shared with the source, not cloned.
            WedgeCorrection = info.WedgeCorrection;
            }

        public CubeInfo( ICube cube )
            : this(cube.Info)
            {
                // When data is present, the element type and its size are taken from the actual
                // array rather than from the copied info. A cube with null Data keeps the copied
                // values.
                if (cube.Data != null)
                {
                    ElementType = cube.Data.GetType().GetElementType();
                    switch (System.Type.GetTypeCode(ElementType))
                    {
                        case TypeCode.UInt16:
                            SizeOfElement = 2; break;
                        case TypeCode.Int16:
                            SizeOfElement = 2; break;
                        case TypeCode.Byte:
                            SizeOfElement = 1; break;
                        case TypeCode.Single:
                            SizeOfElement = 4; break;
                        default:
                            throw new ArgumentOutOfRangeException("Shouldn't be here.");
                    }
                }
            }

        /// <summary>Build from an ICube, but resample to desired settings.</summary>
        /// <remarks>Will throw an exception if the ICube has already been resampled.</remarks>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if cube is already resampled.</exception>
        public CubeInfo( ICube cube, ResampleSettings postSampling, Size newSize )
            : this(cube)
            {
            // A resample is allowed only from a factor of 1. The check runs after the base copy,
            // so a rejected call has already done that work.
            if (cube.Info.PostSampling.Factor != 1)
                throw new ArgumentOutOfRangeException("Cannot resample a resampled cube.");

            this.PostSampling = postSampling;
            this.ImageSize = newSize;
            }

        /// <remarks>Renames a CubeInfo while keeping all other details the same.  The new name is the filename without
        /// its extension.  Used to facilitate loading top level folders in Workspace into an Archive.</remarks>
        public CubeInfo( ICubeInfo info, string newLocation )
            : this(info)
            {
            Path = newLocation;
            // The name follows the new path: "C:\x\slide.im3" becomes "slide".
            Name = System.IO.Path.GetFileNameWithoutExtension(newLocation);
            }
        #endregion


        #region accessors

        /// <summary>Used to indicate if wavelengths cannot be described in MetaData, but the Data dimensions are trusted to be correct.</summary>
        /// <remarks>This occurs when reading a .tif which does not have full meta data in an archive.  When trying to read a .tif directly,
        /// deficient meta data results in a MissingMetaDataException.  However in an archive, the cube thumbnail must be read from the
        /// .tif file, which may fail, but otherwise should not prevent the cube from being included in an archive.</remarks>
        public bool MissingMetaData { get { return _missingMetaData; } }

        /// <summary>Describes the relative relation of the data elements to spectral range.</summary>
        public IEnumerable<SpectralSegmentBasis> SpectralSegments { get { return _spectralSegments; } }

        /// <summary>Droplet correction matrix.</summary>
        /// <remarks>Not always present, so this may be null.</remarks>
        public Dictionary<string, SizeD> WedgeCorrection { get; set; }

        /// <summary>
        /// Original barcode text from scanned slide
        /// </summary>
        public string ParentSlideBarCodeText { get; private set; }

        /// <summary>The file type from which this from which this cube was loaded.</summary>
        public EImageFormat ImageFormat { get; private set; }

        #endregion


        #region public methods (requirements)

        public virtual ICubeInfo DeepCopy(  )
            {
            return Serializer.DeepCopyOf(this) as ICubeInfo;
            }

        #endregion

        #region serialization

        /// <summary>Method of IMangoSerializable (used for binary archive).</summary>
        /// <param name="ser">Serialization interpreter</param>
        public override void Serialize(Serializer ser)
        {
            // Version 10 layout: the base fields, then barcode text, wedge correction, image
            // format, the missing-metadata flag, and segments. Deserialize reads them in exactly
            // this order.
            ser.Serialize(10, "version");
            base.Serialize(ser);
            ser.Serialize(ParentSlideBarCodeText, "ParentSlideBarCodeText");
            ser.Serialize(WedgeCorrection, "WedgeCorrection");
            ser.Serialize(ImageFormat, "ImageFormatCode");
            ser.Serialize(_missingMetaData, "MissingMetaData");
            ser.Serialize(_spectralSegments == null ? null : _spectralSegments.ToArray(), "SpectralSegments");
        }

        /// <summary>Method of IMangoSerializable (used for binary archive).</summary>
        /// <param name="ser">Serialization interpreter</param>
        public override void Deserialize( Serializer ser )
            {
                int version = ser.Deserialize<int>("version");
                // Only versions 7 and later begin with the base class block. Older versions store
                // everything inline and are parsed field by field in deserializeOldVersion.
                if (version > 6)
                    base.Deserialize(ser);

                switch (version)
                {
                    default:
                        throw SerializerUtilities.MakeBadVersionException(this, version, "Cube");
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                        deserializeOldVersion(ser, version); break;

                    case 7:
                    case 8:
                    case 9:
                    case 10:

                        // Versions 9 and up carry wedge correction, and only version 10 adds
                        // barcode text. For version 9, ParentSlideBarCodeText is set to empty
                        // instead of being read.
                        if (version >= 9)
                        {
                            ParentSlideBarCodeText = version >= 10 ? ser.Deserialize<string>("ParentSlideBarCodeText") : String.Empty;

                            WedgeCorrection = ser.Deserialize<Dictionary<string, SizeD>>("WedgeCorrection");
                        }

                        ImageFormat = ser.Deserialize<EImageFormat>("ImageFormatCode");
                        // Version 7 also stored native units and a scaling table at this level.
                        // Both are read and discarded so that the stream stays aligned; the base
                        // values are kept.
                        if (version == 7)
                            ser.Deserialize<EPixelUnitType>("NativePixelUnits");

                        _missingMetaData = ser.Deserialize<bool>("MissingMetaData");
                        _spectralSegments = ser.Deserialize<SpectralSegmentBasis[]>("SpectralSegments");

                        if (version == 7)
                            ser.Deserialize<UnitConversionTable>("ScalingInfoTable");
                        break;
                }
            }

        #endregion
        private void deserializeOldVersion( Serializer ser, int versionLoaded )
            {
            // The versions 1 through 6 read their fields in the order they were written. The
            // branches below depend on the exact version, so the order of reads must not change.
            if ( versionLoaded < 1 || versionLoaded > 6 )
                throw new ArgumentOutOfRangeException("version", String.Format("Unsupported version {0}.", versionLoaded));

            if ( versionLoaded == 6 )
                {
                SampleLocation = ser.Deserialize<PointD_3D?>("SampleLocation");
                ImageID = ser.Deserialize<Guid>("ImageID");
                }

            if ( versionLoaded >= 3 )
                {
                this.AcquiredTime = ser.Deserialize<DateTime>("AcquiredTime");
                }

            int factor = 1;
            SampleType type = SampleType.Aggregate;
            if ( versionLoaded > 4 )
                PostSampling = ser.Deserialize<ResampleSettings>("PostSampling");
            else
                {
                if ( versionLoaded == 4 )
                    {
                    // Version 4 stored the resample factor as a double. A value below 1 means
                    // subsampling, so 0.25 becomes a subsample factor of 4, while 2.0 becomes an
                    // aggregate factor of 2.
                    var f = ser.Deserialize<double>("PostSampleScaleFactor");
                    if ( f < 1 )
                        type = SampleType.Subsample;
                    factor = type == SampleType.Subsample ? ( int ) ( 1 / f ) : ( int ) f;
                    }
                else
                    factor = ser.Deserialize<int>("PostSampleScaleFactor");

                PostSampling = new ResampleSettings(factor, type);
                }

            // The element type was stored by name. A name that cannot be resolved leaves
            // ElementType null.
            ElementType = Type.GetType(ser.Deserialize<string>("ElementType"));

            uint width = 0;
            uint height = 0;

            // Version 1 stored width and height as separate fields, with the height read near the
            // end. ImageSize is assembled only once both values are known.
            if ( versionLoaded == 1 )
                width = ser.Deserialize<uint>("ImageWidth");
            else
                ImageSize = ser.Deserialize<Size>("ImageSize");
            ImageFormat = ser.Deserialize<EImageFormat>("ImageFormatCode");
            ImagingMode = ser.Deserialize<EImagingMode>("ImagingMode");
            Name = ser.Deserialize<string>("Name");
            NumChannels = ser.Deserialize<uint>("Layers");
            OD = ser.Deserialize<bool>("IsOD");
            Path = ser.Deserialize<string>("Path");

            NativePixelUnits = ser.Deserialize<EPixelUnitType>("NativePixelUnits");

            SizeOfElement = ser.Deserialize<Int32>("ElementSize");

            if ( versionLoaded == 1 )
                {
                float[] sp = ser.Deserialize<float[]>("SpectralSensitivities");
                height = ser.Deserialize<uint>("ImageHeight");
                // The Size is built as (width, height) from the two stored fields.
                ImageSize = new Size(( int ) width, ( int ) height);
                CameraSettings = null;
                InstrumentConfiguration = null;
                _missingMetaData = false;
                // Version 1 had only spectral sensitivities, so a single segment is inferred from
                // them. The camera settings, instrument configuration, and scaling table are left
                // null or empty.
                _spectralSegments = new SpectralSegmentBasis[]{SpectralHelpers.SegmentBasisFromPartialInformation(sp, null)};
                ScalingInfoTable = new UnitConversionTable();
                }
            else
                {
                _missingMetaData = ser.Deserialize<bool>("MissingMetaData");
                _spectralSegments = ser.Deserialize<SpectralSegmentBasis[]>("SpectralSegments");

                CameraSettings = ser.Deserialize<CameraSettings>("CameraSettings");
                InstrumentConfiguration = ser.Deserialize<InstrumentConfiguration>("InstrumentConfiguration");
                ScalingInfoTable = ser.Deserialize<UnitConversionTable>("ScalingInfoTable");
                }
            }
        }
    }
