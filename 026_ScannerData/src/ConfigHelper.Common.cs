/*
 * Serves scanner settings as static properties that read from and write to ConfigUtils. Each
 * getter passes a key string and a default value to ConfigUtils.Get on every read, and each setter
 * writes through ConfigUtils.Set, so this class caches nothing. Folder and file paths are built at
 * read time from the machine-wide CommonApplicationData folder and the protected static name
 * fields, which start empty and can be assigned by a derived class. InitConfigImpl hands
 * ConfigUtils either ConfigPath or a custom path. Since ConfigPath is computed from
 * PRODUCT_FOLDER_NAME when it is read, that name has to be set first. A few getters do more than
 * one lookup: one parses a comma list, one builds a range from two keys, and one falls back to a
 * search of installed applications.
 */
using System;
using FenteRia;
using System.IO;

namespace Scanner.Data
{
    /// <summary>
    /// Every member is static and the class holds no instance state, so all callers and any derived
    /// class share the same name fields and the same ConfigUtils settings.
    /// </summary>
    public class ConfigHelperBase
    {
        /// <summary>
        /// Product name used as a folder segment in HardwareFolder, in ArchiveRoot's default and in
        /// ConfigFolder, and as the prefix of the ConfigPath file name; it is read each time one of
        /// those getters runs, so a later assignment changes only paths computed afterwards.
        /// </summary>
        protected static string PRODUCT_FOLDER_NAME = string.Empty;
        /// <summary>
        /// Used only by ReferencesAndStoresFolder, as the folder segment after the fixed first
        /// segment.
        /// </summary>
        protected static string STORES_NAME = string.Empty;
        /// <summary>
        /// Returned unchanged by ProtocolExtension; no config key overrides it.
        /// </summary>
        protected static string PROTOCOL_EXTENSION = string.Empty;

        /// <summary>
        /// Serves only as the default passed to ConfigUtils by MaxPrescanFLExpMs, and the getter
        /// reads it at call time, so reassigning it changes that default.
        /// </summary>
        protected static float MAX_PRESCAN_FL_EXP = 0;
        /// <summary>
        /// Default for FLOverviewExposureFactor: it is stored as a float, while the property
        /// returns a double.
        /// </summary>
        protected static float FL_OVERVIEW_EXPOSURE_FACTOR = 0f;

        public static string HardwareFolder
        {
            // Combines CommonApplicationData, two fixed segments and the product name, giving a
            // per-machine folder rather than a per-user one.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mango", "Installations", PRODUCT_FOLDER_NAME); }
        }

        public static string ArchiveRoot
        {
            // The default is formatted with the product name inserted before the last segment; for
            // a name of Abc it ends in \Abc\Study Archive. Whatever Get returns is trimmed of
            // surrounding whitespace, and this getter does not expand the %PUBLIC% token.
            get { return ConfigUtils.Get("ArchiveRoot", string.Format(@"%PUBLIC%\Documents\CyviRel\{0}\Study Archive", PRODUCT_FOLDER_NAME)).Trim(); }
            // The setter is internal, so only this assembly can change the root; it stores the
            // value untrimmed, and the getter trims it on the next read.
            internal set { ConfigUtils.Set("ArchiveRoot", value); }
        }

        public static string ConfigFolder
        {
            // Same base as HardwareFolder but without the Installations segment, so configuration
            // and hardware files sit in separate branches under the same first folder.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mango", PRODUCT_FOLDER_NAME); }
        }

        public static string ConfigPath
        {
            // The file name is the product name followed by Config.xml; for a name of Abc this
            // gives <CommonApplicationData>\...\Abc\AbcConfig.xml. InitConfigImpl uses this path
            // when it is given no custom path.
            get { return Path.Combine(ConfigFolder, PRODUCT_FOLDER_NAME + "Config.xml"); }
        }

        // Used in FL preview
        public static float MaxPrescanFLExpMs
        {
            get { return ConfigUtils.Get("MaxPrescanFLExpMs", MAX_PRESCAN_FL_EXP); }
        }

        // Used in FL overview
        public static double FLOverviewExposureFactor
        {
            // The default comes from a float field, while the property exposes a double.
            get { return ConfigUtils.Get("FLOverviewExposureFactor", FL_OVERVIEW_EXPOSURE_FACTOR); }
        }

        public static string ProtocolExtension
        {
            // Not backed by ConfigUtils: the value comes only from the protected field, so no
            // config key can change it.
            get { return PROTOCOL_EXTENSION; }
        }

        /// <summary>
        /// Folder containing the location of the Studies folder, passcode, samples, and other
        /// configuration stuff.
        /// </summary>
        public static string ReferencesAndStoresFolder
        {
            // Unlike the other folder getters, the two segments are joined by a literal backslash
            // in a format string and passed to Path.Combine as one argument; with STORES_NAME set
            // to Abc the result is <CommonApplicationData>\...\Abc.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), String.Format("Mango\\{0}", STORES_NAME)); }
        }

        public static string FilterStorePath
        {
            // The default is an empty string rather than a computed folder, unlike the path
            // getters above.
            get { return ConfigUtils.Get("FilterStorePath", string.Empty); }
        }

        #region General

        /// <summary>
        /// Both settings in this region have public setters, so any caller can write them through
        /// ConfigUtils.Set.
        /// </summary>
        public static double FilterTruckWideFOVOvershootPastSensorMm
        {
            get { return ConfigUtils.Get("FilterTruckWideFOVOvershootPastSensorMm", 0.8); }
            set { ConfigUtils.Set("FilterTruckWideFOVOvershootPastSensorMm", value); }
        }

        public static double FilterTruckWideFOVUndershootRelativeMm
        {
            // The default is negative (-1.1), while the overshoot default above is positive (0.8).
            get { return ConfigUtils.Get("FilterTruckWideFOVUndershootRelativeMm", -1.1); }
            set { ConfigUtils.Set("FilterTruckWideFOVUndershootRelativeMm", value); }
        }

        #endregion

        #region Cover Slip / Sample Tissue

        public static double HsoMeasurementUncertainty
        {
            get { return ConfigUtils.Get("HsoMeasurementUncertainty", 20); }
        }
        public static double HsoBorderMm
        {
            get { return ConfigUtils.Get("HsoBorderMm", 2.0); }
        }
        /// <summary>
        /// Several keys here differ from their property names: coverslip keys spell Coverslip with
        /// a lowercase s and drop Finder, so CoverSlipFinderContrastLimit reads
        /// CoverslipContrastLimit and CoverSlipFinderExpectDiameter reads CoverslipDiameter. Search
        /// config data by the key string, not the property name.
        /// </summary>
        public static double CoverSlipThickness
        {
            get { return ConfigUtils.Get("CoverslipThickness", 170); }
        }
        public static double CoverSlipFinderContrastLimit
        {
            get { return ConfigUtils.Get("CoverslipContrastLimit", 0.3); }
        }
        public static bool CoverSlipFinderSuppressMarker
        {
            get { return ConfigUtils.Get("CoverslipSuppressMarker", false); }
        }
        public static double CoverSlipFinderRotationLimit
        {
            get { return ConfigUtils.Get("CoverslipRotationLimit", 25.0); }
        }
        public static int CoverSlipFinderBinning
        {
            get { return ConfigUtils.Get("CoverslipBinning", 4); }
        }
        public static string CoverSlipShape
        {
            // Returned as a raw string with the default Circle; this getter does not check it
            // against any list of shapes.
            get { return ConfigUtils.Get("CoverslipShape", "Circle"); }
        }


        /// <summary>
        /// Read under its own key, with a default of 8 where CoverSlipFinderBinning defaults to 4.
        /// </summary>
        public static int CoverSlipFinderBinningRound
        {
            get { return ConfigUtils.Get("CoverslipBinningRound", 8); }
        }
        public static double CoverSlipFinderExpectDiameter
        {
            get { return ConfigUtils.Get("CoverslipDiameter", 16.0); }// expect coverslip to be greater than 16 mm
        }
        public static double EntireCoverSlipTrimByMm
        {
            // The key is EntireCoverslipTrim, without the ByMm suffix.
            get { return ConfigUtils.Get("EntireCoverslipTrim", 1.0); }
        }

        #endregion

        #region Sharpie

        /// <summary>
        /// Three Sharpie settings have public setters; SharpieCloseByMM has none, and
        /// SharpieInteriorBoundedByCoverslip can only be set inside this assembly.
        /// </summary>
        public static int SharpieMinimumColorSignal
        {
            get { return ConfigUtils.Get("SharpieMinimumColorSignal", 50); }
            set { ConfigUtils.Set("SharpieMinimumColorSignal", value); }
        }

        public static double SharpieMinimumAreaMM2
        {
            get { return ConfigUtils.Get("SharpieMinimumAreaMM2", 10.0); }
            set { ConfigUtils.Set("SharpieMinimumAreaMM2", value); }
        }

        public static double SharpieCloseByMM
        {
            // Reads the key SharpieCloseByThreshold, not a key named after the property.
            get { return ConfigUtils.Get("SharpieCloseByThreshold", 0.4); }
        }

        public static double SharpieMinimumWidthMM
        {
            get { return ConfigUtils.Get("SharpieMinimumWidthMM", 0.025); }
            set { ConfigUtils.Set("SharpieMinimumWidthMM", value); }
        }

        public static bool SharpieInteriorBoundedByCoverslip
        {
            get { return ConfigUtils.Get("SharpieInteriorBoundedByCoverslip", true); }
            // Defaults to true; the internal setter keeps writes inside this assembly.
            internal set { ConfigUtils.Set("SharpieInteriorBoundedByCoverslip", value); }
        }

        #endregion

        public static string LastSelectedStudy
        {
            get { return ConfigUtils.Get("LastSelectedStudy", string.Empty); }
            // Public setter: any caller can store a study name, with no validation here.
            set { ConfigUtils.Set("LastSelectedStudy", value); }
        }

        // "Take Snap" base name of image (Typically "Dimension1" for SIF2, or "Proscan" for Scanner)
        public static string TakeSnapBaseFilename
        {
            get { return ConfigUtils.Get("TakeSnapBaseFilename", "Proscan"); }
            // Stores whatever string it is given; this class does no validation.
            set { ConfigUtils.Set("TakeSnapBaseFilename", value); }
        }

        #region Scanner Specific

        public static float LabelReferenceFilterHeight
        {
            get { return ConfigUtils.Get("LabelReferenceFilterHeight", 1.0F); }
        }
        public static float LabelReferenceFilterWidth
        {
            get { return ConfigUtils.Get("LabelReferenceFilterWidth", 4.0F); }
        }

        public static int CameraIdleMs
        {
            get { return ConfigUtils.Get("CameraIdleMs", 40); }
        }

        public static bool ConfirmIntegrityCheck
        {
            get { return ConfigUtils.Get("ConfirmIntegrityCheck", false); }
            set { ConfigUtils.Set("ConfirmIntegrityCheck", value); }
        }

        public static bool ConfigureLEDsFromTable
        {
            get { return ConfigUtils.Get("ConfigureLEDsFromTable", true); }
            set { ConfigUtils.Set("ConfigureLEDsFromTable", value); }
        }

        public static float BrightfieldLampFlashDurationMs
        {
            get { return ConfigUtils.Get("BrightfieldLampFlashDurationMs", 0.05F); }
        }

        /// <summary>
        /// Default 0.05 ms, the same as the flash duration above, but read from a separate key, so
        /// the two can be set independently.
        /// </summary>
        public static float BrightfieldLampPostPulseDelayMs
        {
            get { return ConfigUtils.Get("BrightfieldLampPostPulseDelayMs", 0.05F); }
        }

        public static float LabelAutoExposureLimitMs
        {
            get { return ConfigUtils.Get("LabelAutoExposureLimitMs", 100F); }
        }

        #endregion

        #region Focus

        // Fluorescence FocusVarianceThreshold is 0.005  : as seen in focus grid.
        public static double FocusVarianceThresholdFL
        {
            get { return ConfigUtils.Get("FocusVarianceThresholdFL", 0.005); }
        }

        // Brightfield FocusVarianceThreshold is 0.002  : as seen in focus grid.
        public static double FocusVarianceThresholdBF
        {
            get { return ConfigUtils.Get("FocusVarianceThresholdBF", 0.002); }
        }
        public static double FocusLiftUpMargin
        {
            get { return ConfigUtils.Get("FocusLiftUpMargin", 100.0); }
        }
        public static double FocusSlideThicknessMargin
        {
            get { return ConfigUtils.Get("FocusSlideThicknessMargin", 150.0); }
        }
        public static double FocusCoverslipFlatnessTolerance
        {
            get { return ConfigUtils.Get("FocusCoverslipFlatnessTolerance", 20.0); }
        }
        public static double FocusCoverslipThicknessVariation
        {
            get { return ConfigUtils.Get("FocusCoverslipThicknessVariation", 20); }
        }
        public static double FocusWorstCaseTilt
        {
            // The default is computed as 0.2 / 45.6, about 0.00439, in double arithmetic.
            get { return ConfigUtils.Get("FocusWorstCaseTilt", 0.2 / 45.6 ); }
        }
        public static double FocusWorstCaseCurvature
        {
            // The default works out to 0.2 / 12.5 = 0.016.
            get { return ConfigUtils.Get("FocusWorstCaseCurvature", 0.2 / 12.5); }
        }
        public static double FocusTissueIrregularity
        {
            get { return ConfigUtils.Get("FocusTissueIrregularity", 15.0); }
        }
        /// <summary>
        /// Step defaults fall as magnification rises: 10.0 at 4x, 4.0 at 10x, 2.5 at 20x. The step
        /// keys cover 4x, 10x and 20x, while the grid spacing and Z tolerance keys below cover 10x,
        /// 20x and 40x.
        /// </summary>
        public static double FocusStep10x
        {
            get { return ConfigUtils.Get("FocusStep10x", 4.0); }
        }
        public static double FocusStep20x
        {
            get { return ConfigUtils.Get("FocusStep20x", 2.5); }
        }
        public static double FocusStep4x
        {
            get { return ConfigUtils.Get("FocusStep4x", 10.0); }
        }
        /// <summary>
        /// Grid spacing defaults are 4000.0 at 10x and 3000.0 at both 20x and 40x.
        /// </summary>
        public static double FocusGridSpacing10x
        {
            get { return ConfigUtils.Get("FocusGridSpacing10x", 4000.0); }
        }
        public static double FocusGridSpacing20x
        {
            get { return ConfigUtils.Get("FocusGridSpacing20x", 3000.0); }
        }
        public static double FocusGridSpacing40x
        {
            get { return ConfigUtils.Get("FocusGridSpacing40x", 3000.0); }
        }
        /// <summary>
        /// Z tolerance defaults are 3.0 at 10x and 2.0 at 20x and 40x.
        /// </summary>
        public static double FocusGridZTolerance10x
        {
            get { return ConfigUtils.Get("FocusGridZTolerance10x", 3.0); }
        }
        public static double FocusGridZTolerance20x
        {
            get { return ConfigUtils.Get("FocusGridZTolerance20x", 2.0); }
        }
        public static double FocusGridZTolerance40x
        {
            get { return ConfigUtils.Get("FocusGridZTolerance40x", 2.0); }
        }
        public static bool FocusGridUseCurvature
        {
            get { return ConfigUtils.Get("FocusGridUseCurvature", false); }
        }
        public static int FocusGridMaxAttemptedReadings
        {
            get { return ConfigUtils.Get("FocusGridMaxAttemptedReadings", 40); }
        }
        /// <summary>
        /// Drift update intervals in seconds, one key per objective: 60 for 20x and for 20x LWD,
        /// 120 for 10x, 300 for 4x.
        /// </summary>
        public static int FocusDriftUpdateIntervalSeconds20xObjective
        {
            get { return ConfigUtils.Get("FocusDriftUpdateIntervalSeconds20xObjective", 60); }
        }
        public static int FocusDriftUpdateIntervalSeconds20xLWDObjective
        {
            get { return ConfigUtils.Get("FocusDriftUpdateIntervalSeconds20xLWDObjective", 60); }
        }
        public static int FocusDriftUpdateIntervalSeconds10xObjective
        {
            get { return ConfigUtils.Get("FocusDriftUpdateIntervalSeconds10xObjective", 120); }
        }
        public static int FocusDriftUpdateIntervalSeconds4xObjective
        {
            get { return ConfigUtils.Get("FocusDriftUpdateIntervalSeconds4xObjective", 300); }
        }
        /// <summary>The name of the objective height sensing images with; the nominal objective unless set.</summary>
        public static string HsoObjectiveNumber
        {
            get { return ConfigUtils.Get("HsoObjectiveNumber", DataUtilitiesBase.NominalObjective); }
        }
        public static double FocusInfoEdgeInsetMm
        {
            get { return ConfigUtils.Get("FocusInfoEdgeInsetMm", 0.4); }
            set { ConfigUtils.Set("FocusInfoEdgeInsetMm", value); }
        }
        public static double FocusInfoInvalidReadingInsetMm
        {
            get { return ConfigUtils.Get("FocusInfoInvalidReadingInsetMm", 1.0); }
            set { ConfigUtils.Set("FocusInfoInvalidReadingInsetMm", value); }
        }
        /// <summary>
        /// Defaults to 3, against a default of 40 for FocusGridMaxAttemptedReadings; both are read
        /// independently, and nothing here relates one to the other.
        /// </summary>
        public static int MinSuccessfulFocusMapReadings
        {
            get { return ConfigUtils.Get("MinSuccessfulFocusMapReadings", 3); }
            set { ConfigUtils.Set("MinSuccessfulFocusMapReadings", value); }
        }
        public static double FocusSlideExtraDepthMicrons
        {
            // The default is the integer literal 40, returned as a double.
            get { return ConfigUtils.Get("FocusSlideExtraDepthMicrons", 40); }
            set { ConfigUtils.Set("FocusSlideExtraDepthMicrons", value); }
        }
        public static bool FavorFocusReadingsOverHso
        {
            get { return ConfigUtils.Get("FavorFocusReadingsOverHso", true); }
            set { ConfigUtils.Set("FavorFocusReadingsOverHso", value); }
        }
        public static bool DisableSlideRegistration
        {
            // Has no setter in this class, unlike most of the other focus settings above.
            get { return ConfigUtils.Get("DisableSlideRegistration", false); }
        }
        #endregion

        #region Alignment

        public static double AlignmentFocusHalfRange
        {
            get { return ConfigUtils.Get("AlignmentFocusHalfRange", 100.0); }
        }
        public static double AlignmentFocusStep
        {
            get { return ConfigUtils.Get("AlignmentFocusStep", 10.0); }
        }
        public static int AlignmentZOffsetTolerance
        {
            get { return ConfigUtils.Get("AlignmentZOffsetTolerance", 150); }
        }
        public static int AlignmentOffsetSearchRange
        {
            get { return ConfigUtils.Get("AlignmentOffsetSearchRange", 400); }
        }
        public static double AlignmentMagnificationTolerance
        {
            get { return ConfigUtils.Get("AlignmentMagnificationTolerance", 0.03); }
        }
        public static float[] WFOVFiducialExposureTimes
        {
            get
            {
                // The default is the text "12,10,6"; the string returned is split on commas, so
                // with the default Split gives "12", "10" and "6".
                var times = ConfigUtils.Get("WFOVFiducialExposureTimes", string.Format("{0},{1},{2}", 12, 10, 6)).Split(',');
                // Only the first three entries are parsed. Extra entries are ignored, fewer than
                // three throw IndexOutOfRangeException, and text float.Parse cannot read throws
                // FormatException. float.Parse uses the current culture and accepts surrounding
                // spaces, so "12, 10, 6" also yields {12, 10, 6}.
                return new float[] { float.Parse(times[0]), float.Parse(times[1]), float.Parse(times[2]) };
            }
        }
        public static float XYMagRotAgreementPixels
        {
            get { return ConfigUtils.Get("XYMagRotAgreementPixels", 1f); }
        }
        #endregion

        #region MultiSpectral

        public static double MsiCoarseFocusStep
        {
            // The coarse step and the fine range below share a default of 20.0, and the fine step
            // defaults to 4.0.
            get { return ConfigUtils.Get("MsiCoarseFocusStep", 20.00); }
        }
        public static double MsiFineFocusRange
        {
            get { return ConfigUtils.Get("MsiFineFocusRange", 20.00); }
        }
        public static double MsiFineFocusStep
        {
            get { return ConfigUtils.Get("MsiFineFocusStep", 4.00); }
        }
        public static double MsiFocusExposureFactorFromScan
        {
            get { return ConfigUtils.Get("MsiFocusExposureFactorFromScan", 6.0); }
        }
        public static double MsiFocusExposureFactorFromMsi
        {
            get { return ConfigUtils.Get("MsiFocusExposureFactorFromMsi", 0.5); }
        }

        public static double BFOffsetForLctf20x
        {
            get { return ConfigUtils.Get("BFOffsetForLctf20x", 1.5); }
        }

        #endregion

        public static double SlideMaxTiltRadians
        {
            get { return ConfigUtils.Get("SlideMaxTiltRadians", 0.008); }
        }

        public static Range<double> SlideValidHeightRange
        {
            // Builds a new Range on every read from two separate keys, with defaults -600.0 and
            // 450.0; this getter does not check the two values against each other.
            get { return new Range<double>(ConfigUtils.Get("SlideValidHeightRangeMinimum", -600.0), ConfigUtils.Get("SlideValidHeightRangeMaximum", 450.0)); }
        }

        // Sample Finding

        // Minimum area of a sample in mm2 for sample finders.
        public static double SampleFindingMinAreaMM2
        {
            get { return ConfigUtils.Get("SampleFindingMinAreaMM2", 0.09); }
        }

        // The smallest subregion of interest on the slide as a ratio of the slide area of interest. 
        // Smaller is more specific.
        public static double SampleFindingSmallestIslandRatio
        {
            get { return ConfigUtils.Get("SampleFindingSmallestIslandRatio", 0.05); }
        }

        // The maximum distance in mm between two points on the same logical contour.
        public static double SampleFindingClosingDistanceMM
        {
            get { return ConfigUtils.Get("SampleFindingClosingDistanceMM", 0.5); }
        }

        // For 10x sample finder, areas of interest below this value are excluded
        public static double SampleFindingConfidenceThreshold
        {
            get { return ConfigUtils.Get("SampleFindingConfidenceThreshold", 0.45); }
        }

        // For 10x sample finder
        public static bool SampleFindingDiscardNarrowStrips
        {
            get { return ConfigUtils.Get("SampleFindingDiscardNarrowStrips", true); }
        }

        public static bool SampleFindingAutoDetectAlgorithm
        {
            get { return ConfigUtils.Get("SampleFindingAutoDetectAlgorithm", true); }
        }

        public static string SampleFindingAlgorithm
        {
            get { return ConfigUtils.Get("SampleFindingAlgorithm", "Legacy"); }
        }

        public static double SampleFinderAutoDetectOverlap
        {
            get { return ConfigUtils.Get("SampleFinderAutoDetectOverlap", 0.75); }
        }

        // Sample finding masks edge percentage to unconditionally reject
        public static int SampleMaskBorder
        {
            get { return ConfigUtils.Get("SampleMaskBorder", 25); }
        }

        // Find samples that do not have sufficient contrast between sample and slide background
        public static double SampleFinderGammaFL
        {
            get { return ConfigUtils.Get("SampleFinderGammaFL", 0.4); }
            // The setter is internal, as it is for the two edge-touching flags below.
            internal set { ConfigUtils.Set("SampleFinderGammaFL", value); }
        }

        // Restore old determination of when a sample region is out of bounds -- don't care when it goes outside of slide.
        public static bool SampleFindingPermitEdgeTouchingSlideRegions
        {
            get { return ConfigUtils.Get("SampleFindingPermitEdgeTouchingSlideRegions", false); }
            internal set { ConfigUtils.Set("SampleFindingPermitEdgeTouchingSlideRegions", value); }
        }

        // Restore old determination of when a sample region is out of bounds -- don't care when it goes outside of flow cell.
        public static bool SampleFindingPermitEdgeTouchingFlowCellRegions
        {
            get { return ConfigUtils.Get("SampleFindingPermitEdgeTouchingFlowCellRegions", false); }
            internal set { ConfigUtils.Set("SampleFindingPermitEdgeTouchingFlowCellRegions", value); }
        }

        // Authentication token for token based secure gateway
        public static string EmailToken
        {
            // Defaults to an empty string when no token is stored.
            get { return ConfigUtils.Get("EmailToken", string.Empty); }
        }

        // Path to image analysis package
        public static string PhenochartPath
        {
            get
            {
                // Stays empty if neither the stored value nor the installed-application lookup
                // supplies a path.
                var path = string.Empty;
                var currentPath = ConfigUtils.Get("PhenochartPath", string.Empty);

                // Only a non-empty stored value is used; an empty string is treated the same as no
                // value and leads to the lookup.
                if (!string.IsNullOrEmpty(currentPath))
                {
                    path = currentPath;
                }
                else
                {
                    // Backward compatibility for installs that don't have new location of phenochart configured
                    var info = InstalledApplications.GetLatestVersion("Vectra");
                    // A null result from the lookup leaves the path empty. A path found this way
                    // is never written back, so every read with no stored value repeats the
                    // lookup.
                    if (info != null)
                    {
                        path = info.InstalledPath;

                    }
                }

                return path;
            }
            // The setter is internal, so only this assembly can store an explicit path.
            internal set { ConfigUtils.Set("PhenochartPath", value); }
        }

        // Use hardware dlls vs fake dlls
        public static bool UseFakeHardware
        {
            get { return ConfigUtils.Get("UseFakeHardware", false); }
            // Public setter, so any caller can switch this flag.
            set { ConfigUtils.Set("UseFakeHardware", value); }
        }

        // ********************************************
        // FL and Label Illumination
        public static float FluorescencePostPulseTriggerDelay
        {
            get { return ConfigUtils.Get("FluorescencePostPulseTriggerDelay", 0.25f); }
        }

        public static float LabelLEDPostPulseDelayMs
        {
            get { return ConfigUtils.Get("LabelLEDPostPulseDelayMs", 0.5f); }
        }

        public static float FluorescenceMinimumExposure
        {
            get { return ConfigUtils.Get("FluorescenceMinimumExposure", 0.05F); }
        }

        /// <summary>
        /// The default of 0.5 is ten times the fluorescence minimum of 0.05 above.
        /// </summary>
        public static float LabelMinimumExposure
        {
            get { return ConfigUtils.Get("LabelMinimumExposure", 0.5F); }
        }

        #region Other Hardware-related

        // LCTF Exercise
        public static int LCTFExerciseIntervalMinutes
        {
            // The default of 480 minutes is 8 hours.
            get { return ConfigUtils.Get("LCTFExerciseIntervalMinutes", 480); }
        }

        // ANTS Camera + FPGA
        public static int ImageSequenceRetryCount
        {
            get { return ConfigUtils.Get("ImageSequenceRetryCount", 20); }
            // Default 20; the setter is public.
            set { ConfigUtils.Set("ImageSequenceRetryCount", value); }
        }

        public static double XTriggerDelayMicroseconds
        {
            get { return ConfigUtils.Get("XTriggerDelayMicroseconds", 0.0); }
        }

        /// <summary>
        /// The FL and BF indices share a default of 10 but are read from separate keys.
        /// </summary>
        public static int FocusOutlierCheckIndexFL
        {
            get { return ConfigUtils.Get("FocusOutlierCheckIndexFL", 10); }
        }
        public static int FocusOutlierCheckIndexBF
        {
            get { return ConfigUtils.Get("FocusOutlierCheckIndexBF", 10); }
        }
        public static double FocusOutlierThresholdMicrons
        {
            get { return ConfigUtils.Get("FocusOutlierThresholdMicrons", 15.0); }
        }

        public static float LEDBrightness
        {
            get { return ConfigUtils.Get("LEDBrightness", 0.75f); }
        }
        #endregion

        /// <summary>
        /// Protected, so only this class and derived classes can call it.
        /// </summary>
        protected static void InitConfigImpl(string customPath = "")
        {
            // A null or empty customPath selects ConfigPath, which is computed at this moment from
            // PRODUCT_FOLDER_NAME, so that field must already hold its final value.
            ConfigUtils.ConfigFilePath = string.IsNullOrEmpty(customPath) ? ConfigPath : customPath;
        }
    }
}
