/*
 * Supplies an image cube and its metadata for a slide source. Subclasses build only the raw cube
 * and raw info. Cube and CubeInfo are derived from RawCube and RawCubeInfo: the cube goes through
 * load processing, and the info is either wrapped (multi-band or unmixed data) or rebuilt with
 * optional optical-density conversion. All four values are built on first read and cached. The
 * Settings setter drops the caches when the working settings change. CubeInfo and ResampleFactor
 * both dereference Settings, so it must be assigned before either is read. Only Source and
 * Settings are serialized, under version 1.
 */
using System;
using Norvevik.Data;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    public abstract class SlideCubeSource : ICubeSource, IMangoSerializable, IDisposable
    {
        /// <summary>
        /// These four caches are built lazily by their properties. They are reset together by the
        /// Settings setter, so a derived value never outlives the raw data it came from.
        /// </summary>
        private ICube m_cube;
        private ICubeInfo m_cubeInfo;
        private ICube m_rawCube;
        private ICubeInfo m_rawCubeInfo;
        private ImageLoadSettings m_settings;
        protected string m_source;
        private bool m_serializeSourceOnly;



        public abstract AbstractSpectralLibrary SpectralLibrary { get; }

        protected abstract ICube ConstructRawCube();

        protected abstract ICubeInfo ConstructRawCubeInfo();

        private ICube ConstructCube()
        {
            // Reading RawCube here means the first read of Cube also builds and caches the raw
            // cube if it is not yet present.
            return CubeSourceHelpers.ApplyLoadProcessing(this, RawCube);
        }

        public ICube Cube
        {
            get
            {
                if (m_cube == null)
                    m_cube = ConstructCube();

                return m_cube;
            }
        }

        private ICubeInfo ConstructCubeInfo()
        {
            ICubeInfo rawCubeInfo = RawCubeInfo;

            // Multi-band and unmixed data keep their own info type, wrapped with the resample
            // settings. The optical-density conversion below is never applied to them.
            if ((rawCubeInfo.ImageFormat == EImageFormat.cft_MultiBand) || (rawCubeInfo.ImageFormat == EImageFormat.cft_UnmixedData))
                return new MultiBandCubeInfo(rawCubeInfo, Settings.ResampleSettings, rawCubeInfo.ImageSize);

            // With ConvertToOD set, the units become optical density, elements become float, the
            // scaling table is rebuilt from the segments' exposure times, and the format becomes a
            // plain cube. For example, a raw cube of integer counts is described as a float OD
            // cube. Without conversion, the raw units, element type, table and format pass through
            // unchanged.
            bool convert = Settings.ConvertToOD;
            EPixelUnitType EPixelUnitType = convert ? EPixelUnitType.pu_OpticalDensity : rawCubeInfo.NativePixelUnits;
            Type elementType = convert ? typeof(float) : rawCubeInfo.ElementType;
            UnitConversionTable unitConversionTable = convert ?
                new UnitConversionTable(EPixelUnitType, rawCubeInfo.SpectralSegments.ExposureTimes().NullScalerFor<float>()) :
                rawCubeInfo.ScalingInfoTable;

            EImageFormat newFormat = convert ? EImageFormat.cft_Cube : rawCubeInfo.ImageFormat;

            return new CubeInfo(
                rawCubeInfo.ImageSize,
                rawCubeInfo.NumChannels,
                ResampleFactor,
                rawCubeInfo.Path,
                rawCubeInfo.Name,
                convert,
                false,
                newFormat,
                rawCubeInfo.ImagingMode,
                elementType,
                EPixelUnitType,
                unitConversionTable,
                rawCubeInfo.SpectralSegments,
                rawCubeInfo.CameraSettings,
                rawCubeInfo.InstrumentConfiguration,
                rawCubeInfo.AcquiredTime,
                rawCubeInfo.ImageID,
                rawCubeInfo.SampleLocation,
                rawCubeInfo.ParentSlideBarCodeText);
        }

        public ICubeInfo CubeInfo
        {
            get
            {
                if (m_cubeInfo == null)
                    m_cubeInfo = ConstructCubeInfo();

                return m_cubeInfo;
            }
        }

        public ICube RawCube
        {
            get
            {
                if (m_rawCube == null)
                    m_rawCube = ConstructRawCube();

                return m_rawCube;
            }
        }

        public ICubeInfo RawCubeInfo
        {
            get
            {
                if (m_rawCubeInfo == null)
                    m_rawCubeInfo = ConstructRawCubeInfo();

                return m_rawCubeInfo;
            }
        }

        public ResampleSettings ResampleFactor
        {
            get
            {
                return Settings.WorkingResampleFactor;
            }
        }

        public ImageLoadSettings Settings
        {
            get { return m_settings; }
            set
            {
                // The body runs only when the value actually changes. Assigning null while already
                // null does nothing, and so does assigning settings that are Equal to the current
                // ones.
                if (m_settings == null && value != null || m_settings != null && !m_settings.Equals(value))
                {
                    // WorkingEquals is evaluated on the old settings before the assignment. If
                    // only non-working fields differ, the new settings are stored but the cached
                    // cubes and infos are kept.
                    bool equal = m_settings != null && m_settings.WorkingEquals(value);

                    m_settings = value;

                    if (equal)
                        return;

                    // All four caches are cleared, so the next read of any cube property rebuilds
                    // it from the new settings.
                    m_cube = null;
                    m_cubeInfo = null;
                    m_rawCubeInfo = null;
                    m_rawCube = null;
                }
            }
        }

        public string Source
        {
            get
            {
                return m_source;
            }
        }

        public bool SerializeSourceOnly { protected get { return m_serializeSourceOnly; } set { m_serializeSourceOnly = value; } }


        public ECubeSourceType CubeSourceType
        {
            get
            {
                // Only the QPSlide file type maps to a cube source type. Any other type read from
                // the source path throws.
                var e = ImageFileStats.GetFileTypeForImage(m_source);
                switch (e)
                {
                    case FileTypes.FileType.QPSlide:
                        return ECubeSourceType.cs_QPSlideAnnotation;
                    default:
                        throw EnumUtils.UnrecognizedException(e, "Unrecognized cube source type");
                }
            }
        }



        public virtual ICubeSource CloneWithNewFilename(string fileName, ICubeSource cubeSource)
        {
            // The base implementation always throws. Subclasses that support cloning must override
            // it.
            throw new InvalidOperationException("CloneWithNewFilename() is not implemented");
        }




        public virtual void Serialize(Serializer ser)
        {
            // The version number is written first, so Deserialize can choose how to read the keys
            // that follow.
            ser.Serialize(1, "version");
            ser.Serialize(Source, "Source");
            ser.Serialize(Settings, "Settings");
        }

        public virtual void Deserialize(Serializer ser)
        {
            var version = ser.Deserialize<int>("version");

            switch (version)
            {
                case 1:
                    // The fields are assigned directly rather than through the Settings setter, so
                    // any caches already present are not cleared by deserialization.
                    m_source = ser.Deserialize<string>("Source");
                    m_settings = ser.Deserialize<ImageLoadSettings>("Settings");
                    break;
                default:
                    // Any version other than 1 is rejected.
                    throw new ArgumentOutOfRangeException("version", String.Format("Tried to deserialize SlideCubeSource with file version {0}", version));
            }
        }

        /// <summary>
        /// Releases nothing here; subclasses may override it to free their own resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
