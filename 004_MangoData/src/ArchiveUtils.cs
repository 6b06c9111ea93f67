/*
 * Holds the fixed numbers and tag names used when cubes are stored in archive files, plus three
 * small helpers. ReadCube and WriteCube each open one file through ArchiveReadCube or
 * ArchiveWriteCube, do a single read or write, and dispose that object before returning, so no
 * archive stays open between calls. FormatDate turns a DateTime into zero-padded, dash-separated
 * text. The class keeps no mutable state: apart from the helpers, every member is a compile-time
 * constant.
 */
using System;
using System.Drawing;
	namespace Mango.Data {
		static class ArchiveUtils {
			/// <summary>
			/// These numeric constants are const, so each use site gets the literal value at
			/// compile time. Changing one alters what gets compared or stored everywhere in this
			/// assembly after a rebuild.
			/// </summary>
			public const Int32 MagicNumber = 1985;
			public const Int32 CubeClassID = 65536;
			public const Int32 DataSetType = 0;
			public const Int32 HashStringLength = 64;
			/// <summary>
			/// Each tag string is a compile-time constant too. Editing a value changes the name
			/// used for that item, so archives that used the old name would no longer match it.
			/// </summary>
			public const String AcquireWithOneFilterOnlyTag = "AcquireWithOneFilterOnly";
			public const String AcquisitionModeSettingsMapTag = "AcquisitionModeSettingsMap";
			public const String AcquisitionModeTag = "AcquisitionMode";
			public const String AcquisitionSettingsTag = "AcquisitionSettings";
			public const String AcquisitionSettingsPerFilterTag = "AcquisitionSettingsPerFilter";
			public const String ActualMagTag = "ActualMag";
			public const String ArchiveHashTag = "ArchiveHash";
			public const String ArtifactTag = "Artifact";
			public const String AuxFlagsTag = "AuxFlags";
			public const String BandIndexTag = "BandIndex";
			public const String BandsTag = "Bands";
			public const String BinningTag = "Binning";
			public const String BlueTag = "Blue";
			public const String CameraGainTag = "CameraGain";
			public const String CameraOffsetTag = "CameraOffset";
			public const String CameraStateTag = "CameraState";
			public const String ClassIDTag = "ClassID";
			public const String ColorTag = "Color";
			public const String ConvertToNormalizeTransformTag = "ConvertToNormalizeTransform";
			public const String CurrentAcquisitionSettingsIndexTag = "CurrentAcquisitionSettingsIndex";
			public const String CustomWavelengthsAndExposuresTag = "CustomWavelengthsAndExposures";
			public const String DarkCurrentSettingsTag = "DarkCurrentSettings";
			public const String DarkCurrentTag = "DarkCurrent";
			public const String DataSetTag = "DataSet";
			public const String DataSetTypeTag = "DataSetType";
			public const String DataTag = "Data";
			public const String DateTag = "Date";
			public const String EqualSpacedFilterSettingsTag = "EqualSpacedFilterSettings";
			public const String EmissionFilterNameTag = "EmissionFilterName";
			public const String EmissionFilterTag = "EmissionFilter";
			public const String EndWavelengthTag = "EndWavelength";
			public const String EqualSpacedFilterSettingsNameTag = "EqualSpacedFilterSettingsName";
			public const String ExcitationFilterNameTag = "ExcitationFilterName";
			public const String ExcitationFilterTag = "ExcitationFilter";
			public const String ExcitedBandIndexTag = "ExcitedBandIndex";
			public const String ExcitedBandNamesTag = "ExcitedBandNames";
			public const String ExposureTag = "Exposure";
			public const String ExposureTimeTag = "ExposureTime";
			public const String ExposureTypeTag = "ExposureType";
			public const String FactoryDefinedTag = "FactoryDefined";
			public const String FactoryFilterTag = "FactoryFilter";
			public const String FilterBandwidthTag = "FilterBandwidth";
			public const String FilterConfigurationSelectionTag = "FilterConfigurationSelection";
			public const String FilterIDTag = "FilterID";
			public const String FilterPairTag = "FilterPair";
			public const String FilterSetNameTag = "FilterSetName";
			public const String FixedExposureTimeTag = "FixedExposureTime";
			public const String FixedFilterTag = "FixedFilter";
			public const String FramesToAverageTag = "FramesToAverage";
			public const String GainFactorTag = "GainFactor";
			public const String GreenTag = "Green";
			public const String GuidTag = "Guid";
			public const String HomeWavelengthTag = "HomeWavelength";
			public const String HomogeneousTag = "Homogeneous";
			public const String ImageGuidTag = "ImageGuid";
			public const String InstrumentTypeTag = "InstrumentType";
			public const String KeysTag = "Keys";
			public const String LampTypeTag = "LampType";
			public const String LightingPositionTag = "LightingPosition";
			public const String MagnitudesTag = "Magnitudes";
			public const String ManufacturerTag = "Manufacturer";
			public const String MaximaTag = "Maxima";
			public const String MeanTag = "Mean";
			public const String MillimetersPerPixelTag = "MillimetersPerPixel";
			public const String MinimaTag = "Minima";
			public const String NameTag = "Name";
			public const String NominalMagTag = "NominalMag";
			public const String NuanceFlagsTag = "NuanceFlags";
			/// <summary>
			/// The value here is "NumSamplesUsedToCalculate", not the shorter member name. The
			/// stored name is the value, so any text that must match it has to use the full string.
			/// </summary>
			public const String NumSamplesTag = "NumSamplesUsedToCalculate";
			public const String ObjectiveTag = "Objective";
			public const String OffsetTag = "Offset";
			public const String ParametersTag = "Parameters";
			public const String ParentSlideBarCodeTag = "ParentSlideBarCode";
			public const String PartNumberTag = "PartNumber";
			public const String PixelUnitTag = "PixelUnit";
			public const String PixelClockHzTag = "PixelClockHz";
			public const String PlatformStateTag = "PlatformState";
			public const String ProtocolTag = "Protocol";
			public const String ProxyParentFileNameTag = "ProxyParentFileName";
			public const String RedTag = "Red";
			public const String ReferenceCalibrationTableTag = "ReferenceCalibrationTable";
			public const String ResolutionBitsTag = "ResolutionBits";
			public const String ResponseTag = "Response";
			public const String SampleIDTag = "SampleID";
			public const String SampleLocationTag = "SampleLocation";
			public const String SelectedTag = "Selected";
			public const String SensorTypeTag = "SensorType";
			public const String ShapeTag = "Shape";
			public const String ShearCorrectionKeysTag = "ShearCorrectionKeys";
			public const String ShearCorrectionHeightValuesTag = "ShearCorrectionHeightValues";
			public const String ShearCorrectionWidthValuesTag = "ShearCorrectionWidthValues";
			public const String SourceFileNameTag = "SourceFileName";
			public const String SpectralBasisInfoTag = "SpectralBasisInfo";
			public const String SpectraTag = "Spectra";
			public const String SpectrumTag = "Spectrum";
			public const String StageHeightTag = "StageHeight";
			public const String StandardDeviationTag = "StandardDeviation";
			public const String StartWavelengthTag = "StartWavelength";
			public const String StepWavelengthTag = "StepWavelength";
			public const String ThumbnailTag = "Thumbnail";
			public const String TimeStampTag = "TimeStamp";
			public const String TunableFilterTypeTag = "TunableFilterType";
			public const String TypeIDTag = "TypeID";
			public const String UserCommentsTag = "UserComments";
			public const String UseCustomWavelengthsAndExposuresTag = "UseCustomWavelengthsAndExposures";
			public const String ValuesTag = "Values";
			public const String ValueTag = "Value";
			public const String WavelengthTag = "Wavelength";
			public const String WavelengthGroupTag = "WavelengthGroup";
			public const String WavelengthsTag = "Wavelengths";
			public const String WavelengthsAndExposuresTag = "WavelengthsAndExposures";
			public const String XTag = "X";
			public const String YTag = "Y";
		
			/// <summary>
			/// Builds the cube from the named file with CreateCube while the reader is still open.
			/// The using block then disposes the reader on return, and also when CreateCube throws,
			/// in which case the exception reaches the caller and no cube is returned.
			/// </summary>
			public static Cube ReadCube(String fileName) {
				using (var reader = new ArchiveReadCube(fileName)) {
					return reader.CreateCube();
				}
			}

			/// <summary>
			/// Hands both the cube and the bitmap to one ArchiveWriteCube for the given file. The
			/// using block disposes the writer once WriteCube finishes, and also when it throws, so
			/// the file handle is released on failure as well.
			/// </summary>
			public static void WriteCube(Cube cube, String fileName, Bitmap image) {
				using (var writer = new ArchiveWriteCube(fileName)) {
					writer.WriteCube(cube, image);
				}
			}

			/// <summary>
			/// Produces year-month-day-hour-minute-second-millisecond joined by dashes. For years 1
			/// to 9999 the result is always 23 characters long. Because each field is fixed width
			/// and the fields run from largest to smallest unit, sorting these strings as text puts
			/// them in time order. DateTime.Kind is not written, so local and UTC values with the
			/// same fields give the same text.
			/// </summary>
			public static String FormatDate(DateTime date) {
				// The "0000", "00" and "000" formats pad with leading zeros. For example, hour 9,
				// minute 5, second 3 and millisecond 7 become "-09-05-03-007" in the second Format
				// call, which is appended to the date part from the first.
				return String.Format("{0:0000}-{1:00}-{2:00}", date.Year, date.Month, date.Day) +
					String.Format("-{0:00}-{1:00}-{2:00}-{3:000}", date.Hour, date.Minute, date.Second, date.Millisecond);
			}

		}
	}
