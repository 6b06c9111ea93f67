using Lego.Acquisition;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using System.Collections.Generic;
using System.Linq;
using static Lego.Core.ProtocolHelpers;
using ExcitedFilterPair = Mango.Data.ExcitedFilterPair;
using Lego.Data;

namespace Lego.Core
{
    public static class ProtocolHelpers
    {
        #region Saturation Protection Member Declaration

        /// <summary>
        /// Represents the available Extended Range data format types.
        /// </summary>
        public enum DataFormatTypes { Standard, Extended }

        /// <summary>
        /// These are mutable static fields, so any assignment changes the default for every later
        /// caller.
        /// </summary>
        public static SaturationProtectionType DEFAULT_PIF_SAT_PROT_TYPE = SaturationProtectionType.Off;
        public static SaturationProtectionType DEFAULT_PCF_SAT_PROT_TYPE = SaturationProtectionType.LiveReferenceScaling;
        #endregion

        /// <summary>
        /// Validates the scanner's capabilities against a given protocol to determine if the protocol can be fulfilled.
        /// Return empty string if fulfilled, a non-empty error message otherwise.
        /// </summary>
        public static string ValidateProtocol(this ILegoSlideScanner scanner, Protocol proto)
        {
            // A null protocol is reported as fulfilled, not as an error.
            if (proto == null)
            {
                return string.Empty;
            }

            // Make sure Scanner supports the selected objective
            if (!DataUtilitiesBase.DoesObjectiveExist(scanner, proto.ScanObjective))
            {
                return string.Format("The Scanner does not support the required objective: {0}", proto.ScanObjective);
            }

            // The Narrow-bandwidth brightfield rules are used for both the scan-objective and
            // overview-objective checks below.
            SpectralSegmentRules bfImagingWaveband = DataUtilities.BFMsiRules(scanner, Mango.Data.TunableFilterBandwidth.Narrow);

            List<string> missingExcitedFilterReferences = new List<string>();
            bool missingBFReference = false;

            if (proto.ImagingMode == EImagingMode.im_Fluorescence)
            {
                // Determine if a reference is present for each excited band for both the overview and scan objectives
                ExcitedFilterPair overviewBand = scanner.GetExcitedFilterByID(proto.OverviewBand);

                if (!scanner.FluorescenceReferenceStore.ContainsReferenceFor(
                        scanner.ScopeInfo.GetObjectiveByName(DataUtilities.OverviewObjective), overviewBand, false))
                {
                    // The overview band is checked against the overview objective, not the scan
                    // objective.
                    missingExcitedFilterReferences.Add(overviewBand.ExcitedBand);
                }

                // Each excited band is listed once even if several scan segments share it and all
                // lack a reference.
                foreach (SpectralSegmentBasis segment in proto.ScanBands)
                {
                    if (!scanner.FluorescenceReferenceStore.ContainsReferenceFor(
                            scanner.ScopeInfo.GetObjectiveByName(proto.ScanObjective), segment.ExcitedFilterPair, false) &&
                        !missingExcitedFilterReferences.Contains(segment.ExcitedFilterPair.ExcitedBand))
                    {
                        missingExcitedFilterReferences.Add(segment.ExcitedFilterPair.ExcitedBand);
                    }
                }
            }
            else
            {
                if (!scanner.BrightfieldReferenceStore.HasSpectralReference(
                    scanner.ScopeInfo.GetObjectiveByName(proto.ScanObjective),
                    bfImagingWaveband))
                {
                    missingBFReference = true;
                }
            }

            // Determine if an IF reference is present for both objectives
            bool missingIFReference = !scanner.BrightfieldReferenceStore.HasLabelReference();

            if (missingIFReference ||
                !scanner.BrightfieldReferenceStore.HasSpectralReference(
                    scanner.ScopeInfo.GetObjectiveByName(DataUtilities.OverviewObjective),
                    bfImagingWaveband))
            {
                missingBFReference = true;
            }

            if (missingExcitedFilterReferences.Any() || missingBFReference)
            {
                // With only a brightfield gap the message starts with ". Missing"; with only
                // filter gaps it reads "Excited Filter(s):A,B. Missing Reference".
                string filterList = missingExcitedFilterReferences.Any() ?
                    "Excited Filter(s):" + string.Join(",", missingExcitedFilterReferences) : string.Empty;
                string bfText = missingBFReference ? "Brightfield " : string.Empty;

                if (missingExcitedFilterReferences.Any() || missingBFReference)
                {
                    return filterList + ". Missing " + bfText + "Reference";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns a dictionary of supported Saturation Protection Types, keyed by type.
        /// </summary>
        public static Dictionary<SaturationProtectionType, string> SaturationTypes
            => new Dictionary<SaturationProtectionType, string>
            {
                {SaturationProtectionType.RelativeReferenceScaling, AppResources.UseRelRefIntensityScaling},
                {SaturationProtectionType.Off, AppResources.DoNotUseRefIntensityScaling},
                {SaturationProtectionType.LiveReferenceScaling, "Use Live Reference Intensity Scaling"},
                {SaturationProtectionType.LiveReferenceScalingFixedExposure, "Use Live Reference Intesity Scaling (Fixed Exposure)"}
            };

        /// <summary>
        /// Represents the text to display for a protocol with the "Extended Range" Data format type.
        /// </summary>
        public static string ExtendedRangeDisplayText => AppResources.DataFormatExtendedRangeDescriptionInUI;

        /// <summary>
        /// Represents the text to display for a protocol with the "Standard" Data format type.
        /// </summary>
        public static string StandardDisplayText => AppResources.DataFormatStandardDescriptionInUI;

        /// <summary>
        /// Every type has an entry; only fixed exposure carries a non-empty warning, so callers can
        /// index by any type without a missing-key check.
        /// </summary>
        public static Dictionary<SaturationProtectionType, string> GetSaturationWarnings()
        {
            return new Dictionary<SaturationProtectionType, string>
            {
                {SaturationProtectionType.Off, string.Empty},
                {SaturationProtectionType.RelativeReferenceScaling, string.Empty},
                {SaturationProtectionType.LiveReferenceScaling, string.Empty},
                {SaturationProtectionType.LiveReferenceScalingFixedExposure, AppResources.SatProtectExposeFixedWarningText}
            };
        }

        /// <summary>
        /// Determine whether scaling should be used based on the saturation protection type.
        /// </summary>
        /// <param name="satProtectType">The saturation protection type.</param>
        /// <returns>true if the protection type is of the "ReferenceIntensityScaling" type; otherwise, false.</returns>
        public static bool UseSaturationProtection(SaturationProtectionType satProtectType)
        {
            // Off and LiveReferenceScalingFixedExposure both return false, which makes
            // AddSaturationProtection emit "-e" for them.
            if ((satProtectType == SaturationProtectionType.LiveReferenceScaling) || (satProtectType == SaturationProtectionType.RelativeReferenceScaling))
            {
                return true;
            }
            return false;
        }
    }
}
