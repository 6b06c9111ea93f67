/*
 * Provides fixed scanner defaults and helpers for picking reference objectives, building
 * brightfield spectral rules, assigning display colours to fluorescence bands and choosing default
 * exposure times. The brightfield helpers look up a band by name in the scanner's brightfield
 * emission filter. When the band is missing they add it to that shared filter before building
 * SpectralSegmentRules, so later calls find it already present. Colour assignment reads
 * excited-filter IDs from FilterInfo, and bands without a default fall back to the protocol's own
 * display colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;

using Mango.Data;
using FenteRia;
using Cyvirel.ImageMath;

using Scanner.Data;
using static Scanner.Data.DataExtensionHelper;

using Lego.Acquisition;

namespace Lego.Data
{
    public partial class DataUtilities : DataUtilitiesBase
    {
        /// <summary>
        /// Fills the base-class fields with this scanner's fixed values and takes the application
        /// version from the generated version info.
        /// </summary>
        public DataUtilities()
        {
            m_productName = "PhenoImager HT";
            m_sensorOriginGrid = new Size(16, 8);
            m_nominalCoordObjectiveName = "20x";

            m_applicationVersion = GeneratedVersionInfo.Value.Version;
        }

        #region Fluorescence Filter Definitions

        private static Band DefaultFilterBand = null;
        public static TunableFilterBandwidth BrightfieldReferenceTunableFilterBandwidth = TunableFilterBandwidth.Narrow;

        /// <summary>
        /// These names are compared with the scanner's objective names by exact string equality in
        /// FindReferenceObjectives.
        /// </summary>
        public static string[] BrightfieldReferenceObjectivesNames = { "20x", "10x", "2x" };
        public static string[] FluorescentReferenceObjectivesNames = { "20x", "10x", "2x" };
        public static string[] PhenoCyclerReferenceObjectivesNames = { "10x" };
        public static string[] OverviewReferenceObjectivesNames = { "20x" };

        /// <summary>
        /// Returns the same name as the only entry of OverviewReferenceObjectivesNames.
        /// </summary>
        public static string OverviewObjective
        {
            get { return "20x"; }
        }

        #endregion Fluorescence Filter Definitions

        #region Utility Methods

        /// <summary>
        /// Wraps the C# remainder into [0, b) for positive b: Modulo(-3, 5) gives -3 % 5 = -3, then
        /// -3 + 5 = 2. A b of zero throws DivideByZeroException.
        /// </summary>
        public static int Modulo(int a, int b)
        {
            int result = a % b;
            //Make result positive if it is not
            if (result < 0)
            {
                result = result + b;
            }
            return result;
        }

        /// <summary>
        /// Returns the scanner's objectives whose Name appears in names, in the scanner's own
        /// order. An empty names array gives an empty list.
        /// </summary>
        private static IEnumerable<Objective> FindReferenceObjectives(string[] names, Dralaren.Acquisition.ISlideScanner scanner)
        {
            var allObjectives = scanner.ScopeInfo.Objectives.ToList();

            var result = new List<Objective>();

            foreach (var name in names)
            {
                result = allObjectives.Where(a => names.Contains(a.Name)).ToList();
            }

            return result;
        }

        public static IEnumerable<Objective> BrightfieldReferenceObjectives(Dralaren.Acquisition.ISlideScanner scanner)
        {
            return FindReferenceObjectives(BrightfieldReferenceObjectivesNames, scanner);
        }

        public static IEnumerable<Objective> FluorescentReferenceObjectives(Dralaren.Acquisition.ISlideScanner scanner)
        {
            return FindReferenceObjectives(FluorescentReferenceObjectivesNames, scanner);
        }

        public static IEnumerable<Objective> PhenoCyclerReferenceObjectives(Dralaren.Acquisition.ISlideScanner scanner)
        {
            return FindReferenceObjectives(PhenoCyclerReferenceObjectivesNames, scanner);
        }

        public static IEnumerable<Objective> OverviewOnlyReferenceObjectives(Dralaren.Acquisition.ISlideScanner scanner)
        {
            return FindReferenceObjectives(OverviewReferenceObjectivesNames, scanner);
        }

        /// <summary>
        /// Builds rules for the intensity band, adding it with the given wavelengths if absent. It
        /// then looks up the reference store's exposure for bfFilterBand and applies only the first
        /// returned value, so that array must not be empty.
        /// </summary>
        private static SpectralSegmentBasis ApplyExposureTime(ILegoSlideScanner scanner, string bfFilterBand, string bfIntensityFilterBand, float[] wavelengths) 
        {
            var bfBandRules = BFMsiRulesForColorImaging(scanner, bfIntensityFilterBand, wavelengths);
            var exposureTime = scanner.BrightfieldReferenceStore.GetCubeExposureTime(bfFilterBand, bfBandRules);
            return bfBandRules.ApplyExposureTime(exposureTime[0]);
        }

        /// <summary>
        /// Wide bandwidth looks up "Brightfield_3nm" and never adds it, so iBand stays -1 when that
        /// band is absent. Every other bandwidth uses the default band and appends it to the
        /// scanner's brightfield emission filter if it is missing.
        /// </summary>
        public static SpectralSegmentRules BFMsiRules(ILegoSlideScanner scanner, TunableFilterBandwidth bw)
        {
            FilterPair filter = scanner.ScopeInfo.BrightfieldFilter;

            int iBand = -1;
            if (bw == TunableFilterBandwidth.Wide)
            {
                iBand = GetBandIndexFromName(filter, "Brightfield_3nm");
            }
            else
            {
                Band defaultBand = GetDefaultFilterBand();
                iBand = GetBandIndexFromName(filter, defaultBand.Name);
                if (iBand < 0)
                {
                    filter.EmissionFilter.AddBand(defaultBand);
                    // The index is looked up again after AddBand so that it points at the band
                    // just appended.
                    iBand = GetBandIndexFromName(filter, defaultBand.Name);
                }
            }

            return new SpectralSegmentRules(new ExcitedFilterPair(filter, 0), iBand);
        }

        /// <summary>
        /// Returns true only if at least one band is the sample-AF excited filter and every band is
        /// either sample AF or an excited filter of FilterInfo.NarrowMultiBand. An empty sequence
        /// returns false.
        /// </summary>
        public static bool SupportMultispectral<T>(IEnumerable<T> bands) 
            where T : SpectralSegmentRules
        {
            string sampleAFId = FilterInfo.SAMPLE_AF_EX_FILTER_ID;
            string[] narrowIds = FilterInfo.NarrowMultiBand.SelectMany(x => x.AllExcitedFilters()).Select(x => x.IDString).ToArray();
            var bandIds = bands.Select(x => x.ExcitedBandIDString());
            return bandIds.Contains(sampleAFId) && bandIds.All(y => y == sampleAFId || narrowIds.Contains(y));
        }

        public static SpectralSegmentRules BFMsiRulesForColorImaging(ILegoSlideScanner scanner, string bandName, float[] wavelengths)
        {
            FilterPair filter = scanner.ScopeInfo.BrightfieldFilter;

            int iBand = GetBandIndexFromName(filter, bandName);
            // Once a band of this name exists, later calls reuse it and ignore their wavelengths
            // argument.
            if (iBand < 0)
            {
                filter.EmissionFilter.AddBand(new Band(540.0f, new WavelengthGroup(TunableFilterBandwidth.Narrow, wavelengths), AutoExposeType.Manual, bandName, false));
                iBand = GetBandIndexFromName(filter, bandName);
            }

            return new SpectralSegmentRules(new ExcitedFilterPair(filter, 0), iBand);
        }

        /// <summary>
        /// Builds a new dictionary on every read, keyed by the excited-filter ID strings from
        /// FilterInfo.
        /// </summary>
        public static Dictionary<string, Color> DefaultFilterColors
        {
            get
            {
                return new Dictionary<string, Color>
                {
                    { FilterInfo.OPAL480_620_780_AS_OPAL480_EX_FILTER_ID, Color.Cyan },
                    { FilterInfo.OPAL480_620_780_AS_OPAL780_EX_FILTER_ID, Color.Magenta },
                    { FilterInfo.OPAL480_620_780_AS_OPAL620_EX_FILTER_ID, ColorUtils.CustomOrange },
                    { FilterInfo.OPAL520_EX_FILTER_ID, Color.Lime },
                    { FilterInfo.DAPI_OPAL570_690_AS_OPAL570_EX_FILTER_ID, Color.Yellow },
                    { FilterInfo.DAPI_OPAL570_690_AS_DAPI_EX_FILTER_ID, Color.Blue },
                    { FilterInfo.DAPI_OPAL570_690_AS_OPAL690_EX_FILTER_ID, Color.Red },
                    { FilterInfo.SAMPLE_AF_EX_FILTER_ID, Color.Black },
                    { FilterInfo.FITC_CY5_AS_FITC_EX_FILTER_ID, Color.Lime },
                    { FilterInfo.FITC_CY5_AS_CY5_EX_FILTER_ID, Color.Red },
                    { FilterInfo.DAPI_ATTO550_AF750_AS_DAPI_EX_FILTER_ID, Color.Blue },
                    { FilterInfo.DAPI_ATTO550_AF750_AS_ATTO550_EX_FILTER_ID, Color.Yellow },
                    { FilterInfo.DAPI_ATTO550_AF750_AS_AF750_EX_FILTER_ID, Color.White }
                };
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for IDs without a default; call HasDefaultFilterColor first.
        /// </summary>
        public static Color GetDefaultFilterColor(string excitedFilterIDString)
        {
            return DefaultFilterColors[excitedFilterIDString];
        }

        public static bool HasDefaultFilterColor(string excitedFilterIDString)
        {
            return DefaultFilterColors.ContainsKey(excitedFilterIDString);
        }

        public static void SetDefaultFilterColors(Protocol p)
        {
            // Brightfield protocols keep their colours unchanged.
            if (p.ImagingMode == EImagingMode.im_Brightfield) return;

            // Iterates a copy of ScanBands, so the loop still works if UpdateFilterColor changes
            // that collection.
            foreach (var band in p.ScanBands.ToList())
            {
                if (DefaultFilterColors.ContainsKey(band.ExcitedBandIDString()))
                {
                    p.UpdateFilterColor(band.ExcitedBandIDString(), DefaultFilterColors[band.ExcitedBandIDString()]);
                }
                else
                {
                    p.UpdateFilterColor(band.ExcitedBandIDString(), Protocol.GetDisplayColor(band));
                }
            }
        }

        /// <summary>
        /// Returns -1 when no band matches, and callers test for this.
        /// </summary>
        private static int GetBandIndexFromName(FilterPair filter, string bandName)
        {
            return filter.EmissionFilter.Bands.FindIndex(a => NameHelpers.NamesMatch(a.Name, bandName));
        }

        /// <summary>
        /// Starts from the wide-scan default, which the sample-AF default overrides. The sample-AF
        /// check runs first, so it wins over the common-narrow check.
        /// </summary>
        public static float GetScanDefaultExposureTime(Objective objective, FilterPair filterPair)
        {
            float defaultExposure = Protocol.DEFAULT_WIDE_SCAN_EXPOSURE;

            if (ProtocolKitUtilities.IsSampleAFFilter(filterPair))
            {
                defaultExposure = Protocol.DEFAULT_SAMPLE_AF_EXPOSURE;
            }
            else if (ProtocolKitUtilities.IsCommonNarrowFilter(filterPair))
            {
                defaultExposure = Protocol.DEFAULT_NARROW_SCAN_EXPOSURE;
            }

            float objectiveApertureAdjust = GetApertureAdjust(objective);
            // Scales by the objective's aperture adjustment, caps at DEFAULTMAXEXPOSURE and rounds
            // to one decimal. For example, a scaled value of 12.34 below the cap returns 12.3.
            return (float)Math.Round(Math.Min(defaultExposure * objectiveApertureAdjust, Protocol.DEFAULTMAXEXPOSURE), 1);
        }
        #endregion Utility Methods

        /// <summary>
        /// Get Expected Surface Height
        /// </summary>
        /// <param name="flowCellType">flow cell type</param>
        /// <returns>expected R-value</returns>
        public static double GetExpectedSurfaceHeight(LegoCarrierStatus.FlowCellCarrierType flowCellType)
        {
            // Only the Single and Dual carrier types have a value, and any other type throws
            // ArgumentException.
            switch (flowCellType)
            {
                case LegoCarrierStatus.FlowCellCarrierType.Single:
                    Log.TraceDebug("Setting ExpectedSurfaceHeight to 400");
                    return 400;
                case LegoCarrierStatus.FlowCellCarrierType.Dual:
                    Log.TraceDebug("Setting ExpectedSurfaceHeight to 12.58");
                    return 12.58;
                default: throw new ArgumentException(string.Format("Unknown flow cell type {0}.", flowCellType));
            }
        }
    }
}
