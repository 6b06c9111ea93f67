/*
 * Exposes instrument settings as static properties, each reading a key through ConfigUtils.Get
 * with a built-in default for when the store holds no value. Some properties also write back
 * through ConfigUtils.Set under the same key. The static constructor fills product-specific
 * constants declared on ConfigHelperBase; it runs when ConfigHelper's own members are first used,
 * so those base values are set only after that. Every getter calls into ConfigUtils on each access
 * rather than caching a value in this class.
 */
using System;
using System.IO;
using FenteRia;
using static Dralaren.Acquisition.Instrument;
using Scanner.Data;

namespace Lego.Data
{
  public class ConfigHelper : ConfigHelperBase
  {
    /// <summary>
    /// Stores the folder, store and protocol-extension names in base-class statics, together with
    /// two fluorescence numbers: a 3.0 prescan exposure cap and a 0.5 overview exposure factor.
    /// </summary>
    static ConfigHelper()
    {
      PRODUCT_FOLDER_NAME = TextLookup.GetKeyString(-824909951);
      STORES_NAME = TextLookup.GetKeyString(-824909938);
      PROTOCOL_EXTENSION = TextLookup.GetKeyString(-824909889);
      MAX_PRESCAN_FL_EXP = 3.0f;
      FL_OVERVIEW_EXPOSURE_FACTOR = 0.5f;
    }

    /// <summary>Objectives, protocol/study name and time-stamp format (ISO 8601 with milliseconds)
    /// of the service page's test scans.</summary>
    public const string OBJECTIVE_10x = DataUtilitiesBase.ObjectiveName10x;
    public const string OBJECTIVE_20x = DataUtilitiesBase.ObjectiveName20x;
    public const string PROTOCOL_NAME = "TestFeatures";
    public const string ISO8601MS = "yyyy-MM-dd HH:mm:ss.fff";

    #region Connection info

    /// <summary>
    /// Builds a new ConnectionInformation on every read from the product name and fixed arguments,
    /// so no two callers share one instance.
    /// </summary>
    public static ConnectionInformation ConnectionInfo
    {
      get { return new ConnectionInformation(DataUtilitiesBase.ProductName, new int[] { 13, 255 }, new Range<int>[] { new Range<int>(0, 99999) }, 117); }
    }

    #endregion

    #region Macro Config

    /// <summary>
    /// Trigger duration in microseconds, falling back to 15000 when the key has no value.
    /// </summary>
    public static int ImagingSensorTriggerMicroseconds
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824909910), 15000); }
    }

    /// <summary>
    /// Gets the full path to the Test folder.
    /// </summary>
    public static string TestPath
    {
      get
      {
        // Combines the application location with a relative folder name and normalises the result
        // with Path.GetFullPath, so the path is absolute and free of "." or ".." segments.
        return Path.GetFullPath(Path.Combine(AssemblyUtil.ApplicationLocation(), TextLookup.GetKeyString(-824909839)));
      }
    }

    /// <summary>
    /// Uses new to hide the base InitConfig while calling the same base implementation; an empty
    /// customPath is passed through unchanged for the base to interpret.
    /// </summary>
    public static new void InitConfig(string customPath = "")
    {
      ConfigHelperBase.InitConfigImpl(customPath);
    }

    /// <summary>
    /// Upper focus bound in micrometres, default 200.
    /// </summary>
    public static int NominalFocusMaxBoundUm
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824909854), 200); }
    }

    public static float HsoExposureMs
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910049), 1f); }
    }

    /// <summary>
    /// The HSO offset defaults to -1320 µm, and the setter writes to the same key the getter reads.
    /// </summary>
    public static float HsoOffsetMicrons
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910029), -1320.0f); }
      set { ConfigUtils.Set(TextLookup.GetKeyString(-824910029), value); }
    }

    /// <summary>
    /// The HSO defaults read here and below are a 560 µm minimum peak separation and a 0.2 minimum
    /// sharpness.
    /// </summary>
    public static double HsoMinPeakSeparationMicrons
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910038), 560.0); }
    }

    public static double HsoMinValidSharpness
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910004), 0.2); }
    }

    public static float BrightfieldMinimumExposure
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824909977), 0.05f); }
    }

    /// <summary>
    /// Slide positions on the software test carrier: brightfield defaults to 0 and fluorescence to
    /// 1.
    /// </summary>
    public static int SWTestCarrierBFSlide
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910712), 0); }
    }

    public static int SWTestCarrierFLSlide
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910685), 1); }
    }   

    /// <summary>
    /// Setup carrier slide indices default to 0, 0, 1, 2 and 3 in declaration order, so the
    /// brightfield and LWD grid slides share index 0 unless they are configured apart.
    /// </summary>
    public static int SetupCarrierBrightfieldSlide
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910626), 0); }
    }

    public static int SetupCarrierLWDGridSlide
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910623), 0); }
    }

    public static int SetupCarrierShadingSlide
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910848), 1); }
    }

    public static int SetupCarrierPlasticAndLabelSlide
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910785), 2); }
    }

    public static int SetupCarrierGridSlide
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910778), 3); }
    }

    /// <summary>
    /// Fiducial indices for coordinate alignment and for leveling default to 0 and 1.
    /// </summary>
    public static int StageCoordinateAlignmentFiducial
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910750), 0); }
    }

    public static int StageLevelingAlignmentFiducial
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910455), 1); }
    }

    /// <summary>
    /// Flow cell thickness, default 800 µm.
    /// </summary>
    public static double FlowCellThicknessMicrons
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910418), 800.0); }
    }

    /// <summary>
    /// Brightfield exposures per objective rise from 1.25 at 4x through 2.0 at 10x to 6.0 at 20x,
    /// and the 20x LWD objective is also 6.0.
    /// </summary>
    public static float BrightfieldExposure4x
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910387), 1.25f); }
    }

    public static float BrightfieldExposure10x
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910359), 2.0f); }
    }

    public static float BrightfieldExposure20x
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910586), 6.0f); }
    }

    public static float BrightfieldExposure20xLWD
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910557), 6.0f); }
    }

    /// <summary>
    /// The shading reference settings are read-write, with defaults of 20 ms exposure, 0 mm border
    /// inset and 0.376 mm open width.
    /// </summary>
    public static float ShadingReferenceScanExposureMs
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910525), 20.0f); }
      set { ConfigUtils.Set(TextLookup.GetKeyString(-824910525), value); }
    }

    public static float ShadingReferenceBorderInsetMm
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824910488), 0.0f); }
      set { ConfigUtils.Set(TextLookup.GetKeyString(-824910488), value); }
    }
    
    public static float ShadingReferenceOpenMm
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913268), 0.376f); }
      set { ConfigUtils.Set(TextLookup.GetKeyString(-824913268), value); }
    }

    /// <summary>
    /// The rotation tolerance defaults to 0.0003, and the blur below it to 1 pixel.
    /// </summary>
    public static double CameraRotationTolerance
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913239), 0.0003); }
    }

    public static int CameraRotationBlurPixels
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913209), 1); }
    }

    /// <summary>
    /// Stage leveling exposure, default 0.1, writable.
    /// </summary>
    public static float StageLevelingExposure
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913178), 0.1f); }
      set { ConfigUtils.Set(TextLookup.GetKeyString(-824913178), value); }
    }

    /// <summary>
    /// Z scan range per objective: wide field and 4x default to 500, and the 10x, 20x and 20x LWD
    /// objectives to 200.
    /// </summary>
    public static int ZRangeWFOV
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913406), 500); }
    }

    public static int ZRange4x
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913357), 500); }
    }

    public static int ZRange10x
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913374), 200); }
    }

    public static int ZRange20x
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913326), 200); }
    }

    public static int ZRange20xLWD
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913342), 200); }
    }

    /// <summary>
    /// Fine Z step, default 10.
    /// </summary>
    public static int ObjectiveMagFineStepZ
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913291), 10); }
    }

    /// <summary>
    /// XY offset tolerance for alignment, default 150.
    /// </summary>
    public static int AlignmentXYOffsetTolerance
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913007), 150); }
    }
    
    public static bool DevelopmentMode
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824912974), false); }
    }

    /// <summary>
    /// The two image plane values, 4850 for the 16-bit key and 2125 for the 8-bit key, are both
    /// writable.
    /// </summary>
    public static int ImagePlaneMB16Bits
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824912984), 4850); }
      set { ConfigUtils.Set(TextLookup.GetKeyString(-824912984), value); }
    }

    public static int ImagePlaneMB8Bits
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824912959), 2125); }
      set { ConfigUtils.Set(TextLookup.GetKeyString(-824912959), value); }
    }

    /// <summary>
    /// The three focus-finder switches, one each for CODEX, fluorescence and brightfield, default
    /// to false and are writable.
    /// </summary>
    public static bool UseAcapellaFocusFinderForCODEX
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824912903), false); }
      set { ConfigUtils.Set(TextLookup.GetKeyString(-824912903), value); }
    }

    public static bool UseAcapellaFocusFinderForFLSlides
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913122), false); }
      set { ConfigUtils.Set(TextLookup.GetKeyString(-824913122), value); }
    }

    public static bool UseAcapellaFocusFinderForBFSlides
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913114), false); }
      set { ConfigUtils.Set(TextLookup.GetKeyString(-824913114), value); }
    }

    /// <summary>
    /// The overview flow-cell tuning values have internal setters, so only code in this assembly
    /// can change them; the step defaults to a negative 50.
    /// </summary>
    public static int OverviewFlowCellStepMicrons
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913074), -50); }
      internal set { ConfigUtils.Set(TextLookup.GetKeyString(-824913074), value);  }
    }

    public static int OverviewFlowCellDilatePixels
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913776), 3); }
      internal set { ConfigUtils.Set(TextLookup.GetKeyString(-824913776), value); }
    }

    public static int OverviewFlowCellGaussianBlurPixels
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913741), 5); }
      internal set { ConfigUtils.Set(TextLookup.GetKeyString(-824913741), value); }
    }

    public static int OverviewFlowCellSecondaryBinFactor
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913700), 5); }
      internal set { ConfigUtils.Set(TextLookup.GetKeyString(-824913700), value); }
    }

    public static int OverviewFlowCellPostBinOpenPixels
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913691), 2); }
      internal set { ConfigUtils.Set(TextLookup.GetKeyString(-824913691), value); }
    }

    /// <summary>
    /// Vertical line removal is on by default, and the line threshold below defaults to 2000.
    /// </summary>
    public static bool OverviewFlowCellScanRemoveVerticalLines
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913907), true); }
      internal set { ConfigUtils.Set(TextLookup.GetKeyString(-824913907), value); }
    }

    public static int OverviewFlowCellLineThreshold
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913833), 2000); }
      internal set { ConfigUtils.Set(TextLookup.GetKeyString(-824913833), value); }
    }

    /// <summary>
    /// Writable flag, default false.
    /// </summary>
    public static bool IsScantrex
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913797), false); }
      set { ConfigUtils.Set(TextLookup.GetKeyString(-824913797), value); }
    }

    /// <summary>
    /// The marker quantile defaults to 0.9999 and the nuclear quantile below to 0.995.
    /// </summary>
    public static double PostProcessingMarkerQuantile
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913812), 0.9999); }
    }

    public static double PostProcessingNuclearQuantile
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913521), 0.995); }
    }

    /// <summary>
    /// The cast makes the default 240 a byte, matching the property's return type.
    /// </summary>
    public static byte PostProcessingMapTarget
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913453), (byte)240); }
    }

    /// <summary>
    /// Reads the lower and upper bounds from two separate keys on every access, defaulting to -18.0
    /// and -4.5, and returns a new Range each time.
    /// </summary>
    public static Range<double> PumpLinePressureRange
    {
      get { return new Range<double>(ConfigUtils.Get(TextLookup.GetKeyString(-824913423),-18.0), ConfigUtils.Get(TextLookup.GetKeyString(-824913429),-4.5)); }
    }

    /// <summary>
    /// Same two-key pattern as the pump line, with defaults -5.5 and -0.3.
    /// </summary>
    public static Range<double> ReturnLinePressureRange
    {
      get { return new Range<double>(ConfigUtils.Get(TextLookup.GetKeyString(-824913659), -5.5), ConfigUtils.Get(TextLookup.GetKeyString(-824913631), -0.3)); }
    }

    /// <summary>
    /// Vacuum wait in seconds, default 20.
    /// </summary>
    public static int VacuumWaitTimeSec
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913571), 20); }
    }

    /// <summary>
    /// Scale uncertainty factor, default 0.25.
    /// </summary>
    public static double ScaleUncertaintyFactor
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824913547), 0.25); }
    }
    
    #endregion

    /// <summary>
    /// Writable toggle, default false.
    /// </summary>
    public static bool ShowTestFeatures
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824912238), false); }
      set { ConfigUtils.Set(TextLookup.GetKeyString(-824912238), value); }
    }

    /// <summary>
    /// The XY and Z validation tolerances both default to 1000.
    /// </summary>
    public static int ValidateH12XYTolerance
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824912247), 1000); }
    }

    public static int ValidateH12ZTolerance
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824912247), 1000); }
    }

    /// <summary>
    /// Read-only flag here, default false.
    /// </summary>
    public static bool EnableRNA12
    {
      get { return ConfigUtils.Get(TextLookup.GetKeyString(-824912218), false); }
    }
  }
}
