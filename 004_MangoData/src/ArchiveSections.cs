namespace Mango.Data
{
    // The .im3 archive tables. ArchiveWriteCube names each section through Sections and
    // ArchiveReadCube looks the same sections up through LegacyFileFormatDescription, so each
    // reader name below is defined as the writer section it reads.

    /// <summary>Section names written by ArchiveWriteCube.</summary>
    internal static class Sections
    {
        internal const string ACQUIRED_DATE = "AcquiredDate";
        internal const string ACQUIRED_EXPOSURE_SECONDS = "AcquiredExposureSeconds";
        internal const string ACQUIRED_TIME = "AcquiredTime";
        internal const string ACQUISITION_MODE = "AcquisitionMode";
        internal const string ACQUISITION_SETTINGS = "AcquisitionSettings";
        internal const string ACQUISITION_TYPE = "AcquisitionType";
        internal const string ACTUAL_MAGNIFICATION = "ActualMagnification";
        internal const string ARTIFACT_THRESHOLDS = "ArtifactThresholds";
        internal const string ARTIFACT_THRESHOLDS_QC = "ArtifactThresholdsQc";
        internal const string AUTO_EXPOSE_TYPE = "AutoExposeType";
        internal const string BANDS = "Bands";
        internal const string BANDWIDTH = "Bandwidth";
        internal const string BAND_FACTORY_DEFINED = "BandFactoryDefined";
        internal const string BAND_INDEX = "BandIndex";
        internal const string BAND_NAME = "BandName";
        internal const string BINNING_X = "BinningX";
        internal const string BINNING_Y = "BinningY";
        internal const string BITS = "Bits";
        internal const string BIT_SHIFT = "BitShift";
        internal const string BLUE = "Blue";
        internal const string CAMERAS = "Cameras";
        internal const string CAMERA_GAIN = "CameraGain";
        internal const string CAMERA_SENSOR_TYPE = "CameraSensorType";
        internal const string CAMERA_SETTINGS = "CameraSettings";
        internal const string CAMERA_STATE = "CameraState";
        internal const string COLOR = "Color";
        internal const string CONFIG_SETTING_VALUE = "ConfigSettingValue";
        internal const string CONTENT_HASH = "ContentHash";
        internal const string CUBE_BUFFER = "CubeBuffer";
        internal const string CUBE_INFO = "CubeInfo";
        internal const string CUBE_INFO_PPIX = "CubeInfoPixelSize";
        internal const string CUBE_SIZE = "CubeSize";
        internal const string DARK_OFFSET = "DarkOffset";
        internal const string DESCRIPTION = "Description";
        internal const string DISTILLER_TYPE = "DistillerType";
        internal const string ELEMENT_TYPE = "ElementType";
        internal const string EMISSION_FILTER = "EmissionFilter";
        internal const string ENABLED = "Enabled";
        internal const string EXCITATION_BAND = "ExcitationBand";
        internal const string EXCITATION_BANDS = "ExcitationBands";
        internal const string EXCITATION_FILTER = "ExcitationFilter";
        internal const string EXCITED_BAND = "ExcitedBand";
        internal const string EXCITED_BAND_INDEX = "ExcitedBandIndex";
        internal const string EXCITED_FILTER_PAIR = "ExcitedFilterPair";
        internal const string EXPOSURES = "Exposures";
        internal const string EXPOSURE_MS = "ExposureMs";
        internal const string EXPOSURE_SECONDS = "ExposureSeconds";
        internal const string FACTORY_DEFINED = "FactoryDefined";
        internal const string FILTER_NAME = "FilterName";
        internal const string FIXED_FILTER = "FixedFilter";
        internal const string GAIN = "Gain";
        internal const string GAIN_MODE = "GainMode";
        internal const string GLOBAL_CAMERA_SETTINGS = "GlobalCameraSettings";
        internal const string GREEN = "Green";
        internal const string HEADER_VERSION = "HeaderVersion";
        internal const string HOME_WAVELENGTH = "HomeWavelength";
        internal const string IMAGE_ID = "ImageId";
        internal const string IMAGING_MODE = "ImagingMode";
        internal const string IMAGING_MODE_LEVEL = "ImagingModeLevel";
        internal const string IMAGING_MODE_NAME = "ImagingModeName";
        internal const string INSTRUMENT_TYPE = "InstrumentType";
        internal const string INTERLEAVED = "Interleaved";
        internal const string IS_CUSTOM = "IsCustom";
        internal const string LAMP_TYPE = "LampType";
        internal const string MANUFACTURER = "Manufacturer";
        internal const string MAX_DURATION = "MaxDuration";
        internal const string MICROSCOPE_OBJECTIVE_INFO = "MicroscopeObjectiveInfo";
        internal const string MODE_ID = "ModeId";
        internal const string MODE_SETTINGS = "ModeSettings";
        internal const string NAME = "Name";
        internal const string NATIVE_PIX_UNIT = "NativePixUnit";
        internal const string NOMINAL_MAGNIFICATION_STRING = "NominalMagnificationString";
        internal const string NUM_FRAMES = "NumFrames";
        internal const string OFFSET = "Offset";
        internal const string PARENT_SLIDE_BAR_CODE_TEXT = "ParentSlideBarCodeText";
        internal const string PART_NUMBER = "PartNumber";
        internal const string PLANES = "Planes";
        internal const string PLANE_BANDWIDTHS = "PlaneBandwidths";
        internal const string PLANE_COUNT = "PlaneCount";
        internal const string PLANE_EXPOSURES = "PlaneExposures";
        internal const string PLANE_INFO = "PlaneInfo";
        internal const string PLANE_METADATA = "PlaneMetadata";
        internal const string PROTOCOL = "Protocol";
        internal const string PROTOCOL_VERSION = "ProtocolVersion";
        internal const string RED = "Red";
        internal const string SAMPLE_LOCATION = "SampleLocation";
        internal const string SEGMENTS = "Segments";
        internal const string SERIAL_NUMBER = "ObjGUID";
        internal const string SLIDE_BAR_CODE_TEXT = "SlideBarCodeText";
        internal const string SOURCE_FILE_NAME = "SourceFileName";
        internal const string SOURCE_FILE_PATH = "SourceFilePath";
        internal const string SPECTRAL_RANGE = "SpectralRange";
        internal const string SPECTRAL_SEGMENTS = "SpectralSegments";
        internal const string SPEED = "Speed";
        internal const string STAGE_SETTINGS = "StageSettings";
        internal const string TEMPERATURE = "Temperature";
        internal const string THRESHOLD_VALUES = "ThresholdValues";
        internal const string THUMBNAIL = "Thumbnail";
        internal const string TRANSMISSION_MAX = "TransmissionMax";
        internal const string TRANSMISSION_MIN = "TransmissionMin";
        internal const string TUNABLE_FILTER_BANDWIDTH = "TunableFilterBandwidth";
        internal const string TUNABLE_FILTER_TYPE = "TunableFilterType";
        internal const string VERSION = "Version";
        internal const string VISIBLE = "Visible";
        internal const string WAVELENGTH = "Wavelength";
        internal const string WAVELENGTHS = "Wavelengths";
        internal const string WAVELENGTH_END = "WavelengthEnd";
        internal const string WAVELENGTH_GROUP = "WavelengthGroup";
        internal const string WAVELENGTH_START = "WavelengthStart";
        internal const string WAVELENGTH_STEP = "WavelengthStep";
        internal const string WEDGE_BANDS = "WedgeBands";
        internal const string WEDGE_BAND_WIDTHS = "WedgeBandWidths";
        internal const string WEDGE_TIME_SETTING = "WedgeTimeSetting";
    }

    /// <summary>Section names read by ArchiveReadCube (see ArchiveWriteCube for the layout).</summary>
    internal static class LegacyFileFormatDescription
    {
        internal const string ActualScopeMag = Sections.CUBE_INFO_PPIX;
        internal const string AutoExposureType = Sections.AUTO_EXPOSE_TYPE;
        internal const string BandCoefficients = Sections.ACQUIRED_EXPOSURE_SECONDS;
        internal const string BandSet = Sections.BANDS;
        internal const string BinWidth = Sections.DARK_OFFSET;
        internal const string Blue = Sections.BIT_SHIFT;
        internal const string CameraSetup = Sections.CAMERA_SETTINGS;
        internal const string ClusterWidth = Sections.TEMPERATURE;
        internal const string Comments = Sections.PARENT_SLIDE_BAR_CODE_TEXT;
        internal const string Date = Sections.ACQUIRED_TIME;
        internal const string DerivedData = Sections.BAND_FACTORY_DEFINED;
        internal const string EmissionBand = Sections.BAND_INDEX;
        internal const string EmissionFilter = Sections.EMISSION_FILTER;
        internal const string ExcitationBand = Sections.EXCITED_BAND_INDEX;
        internal const string ExcitationEmissionDichroicExists = Sections.FACTORY_DEFINED;
        internal const string ExcitationFilter = Sections.EXCITATION_FILTER;
        internal const string Excitations = Sections.PROTOCOL;
        internal const string ExcitedFilterPair = Sections.EXCITED_FILTER_PAIR;
        internal const string ExposureGainMode = Sections.GAIN;
        internal const string ExposureTime = Sections.NUM_FRAMES;
        internal const string FilterModel = Sections.MANUFACTURER;
        internal const string FilterSet = Sections.FIXED_FILTER;
        internal const string FluorescenceLampType = Sections.LAMP_TYPE;
        internal const string Green = Sections.CAMERA_GAIN;
        internal const string Header = Sections.CUBE_INFO;
        internal const string ImageSize = Sections.CUBE_SIZE;
        internal const string ImagingMode = Sections.ACQUISITION_MODE;
        internal const string ImagingModeSettings = Sections.ACQUISITION_SETTINGS;
        internal const string InstrumentGuid = Sections.IMAGE_ID;
        internal const string InstrumentName = Sections.NAME;
        internal const string InstrumentType = Sections.INSTRUMENT_TYPE;
        internal const string IntensityScaling = Sections.OFFSET;
        internal const string LightSource = Sections.WAVELENGTH_GROUP;
        internal const string LookUpTable = Sections.CAMERA_STATE;
        internal const string LookupValue = Sections.CONFIG_SETTING_VALUE;
        internal const string Magenta = Sections.GAIN_MODE;
        internal const string MonoWavelength = Sections.TUNABLE_FILTER_BANDWIDTH;
        internal const string Objective = Sections.MICROSCOPE_OBJECTIVE_INFO;
        internal const string ObjectiveMag = Sections.NOMINAL_MAGNIFICATION_STRING;
        internal const string OffsetX = Sections.BINNING_X;
        internal const string OffsetY = Sections.BINNING_Y;
        internal const string PixelUnit = Sections.NATIVE_PIX_UNIT;
        internal const string ROI = Sections.GLOBAL_CAMERA_SETTINGS;
        internal const string RangesLowerBound = Sections.TRANSMISSION_MIN;
        internal const string RangesUpperBound = Sections.TRANSMISSION_MAX;
        internal const string ReadoutMode = Sections.SPEED;
        internal const string Red = Sections.BITS;
        internal const string ReferenceCalibrationArtifact = Sections.DISTILLER_TYPE;
        internal const string ReferenceCalibrationDate = Sections.ACQUIRED_DATE;
        internal const string ReferenceCalibrationResponseIndex = Sections.EXCITATION_BAND;
        internal const string ReferenceCalibrationResponses = Sections.ARTIFACT_THRESHOLDS;
        internal const string ReferenceCalibrationValue = Sections.THRESHOLD_VALUES;
        internal const string SensorType = Sections.CAMERA_SENSOR_TYPE;
        internal const string SerialNumber = Sections.PART_NUMBER;
        internal const string Setup = Sections.CAMERAS;
        internal const string StageLocation = Sections.SAMPLE_LOCATION;
        internal const string Subimage = Sections.CUBE_BUFFER;
        internal const string Subimages = Sections.SPECTRAL_SEGMENTS;
        internal const string ThreadMag = Sections.ACTUAL_MAGNIFICATION;
        internal const string TunableFilterType = Sections.TUNABLE_FILTER_TYPE;
        internal const string User = Sections.NAME;
        internal const string Wavelength = Sections.HOME_WAVELENGTH;
        internal const string WavelengthGroups = Sections.EXCITATION_BANDS;
        internal const string Wavelengths = Sections.WAVELENGTHS;
        internal const string WedgeCalibrationName = Sections.WEDGE_BANDS;
        internal const string WedgeCalibrationXs = Sections.EXPOSURE_SECONDS;
        internal const string WedgeCalibrationYs = Sections.WEDGE_BAND_WIDTHS;
        /// <summary>Root entry holding the source file name; the writer does not write one.</summary>
        internal const string File = "File";
        /// <summary>A filter name read from old files and the name it is mapped to.</summary>
        internal const string MonsterBalloonPurpleReplacementName = "Monster Balloon Purple";
        internal const string MonsterBalloonPurpleName = "MonsterBalloonPurple";
    }

    /// <summary>Formats and fixed values used by ArchiveWriteCube.</summary>
    internal static class Constants
    {
        internal const string IMAGE_MODE_NAME = "ImagingModeName";
        internal const string IMAGE_MODE_LEVEL = "ImagingModeLevel";
        /// <summary>Nominal magnification text; the reader trims the trailing x.</summary>
        internal const string NOMNAL_MAG_FORMAT = "{0}x";
        /// <summary>Round-trip date format, read back by DateTime.Parse.</summary>
        internal const string DATE_TIME_ISO = "o";
        internal const string UNSUPPORTED_ELEMENT_TYPE_FORMAT = "Cube element type {0} cannot be written to an archive.";
        internal const string MISSING_DARK_OFFSET = "The cube has no dark offset (no dark-mean-subtract or normalized-counts scaling) and is not optical density.";
    }
}
