/*
 * Holds the scanner's current scanning protocol and is the single place where a protocol is
 * created, loaded, edited or cleared. New or loaded protocols pass through SetProtocol.
 * SetProtocol validates them against the scanner, moves the dirty-change subscription onto the
 * accepted protocol and announces the change. Rejected ones only raise
 * ProtocolValidationFailedEvent. The filter, exposure, focus-band and saturation methods
 * dereference Protocol directly, so they require MakeProtocol or LoadProtocol to have installed
 * one first. GetFiltersAndColors, GetAvailableResolutions and GetAvailableOverviewFilters tolerate
 * having no protocol.
 */
using System;
using System.Drawing;
using System.Linq;
using FenteRia;
using Lego.Data;
using Lego.Hardware;
using Lego.Util;
using Mango.Data;
using Scanner.Data;
using static Scanner.Data.DataExtensionHelper;
using static Scanner.Data.Protocol;
using static Lego.Data.DataUtilities;
using SysPath = System.IO.Path;
using VLDataUtilities = Lego.Data.DataUtilities;

namespace Lego.Core
{
    public partial class ProtocolModel : IDisposable
    {
        #region Events

        /// <summary>
        /// Raised by SetProtocol with the validator's error text; when it fires, the current
        /// protocol is left unchanged.
        /// </summary>
        public event Action<string> ProtocolValidationFailedEvent;
        public event Action ProtocolChangedEvent;
        /// <summary>
        /// Relays the current protocol's own dirty notification; the subscription follows whichever
        /// protocol SetProtocol last accepted.
        /// </summary>
        public event Action ProtocolDirtyChangedEvent;

        #endregion

        #region Fields

        private readonly Acquisition.ILegoSlideScanner _scanner;
        private FluorescentFilterKits _fluorescentFilterKit;
        /// <summary>
        /// Changed through SetProtocol, which keeps the dirty-event handler attached to exactly
        /// this instance, and cleared by Dispose.
        /// </summary>
        private Protocol _protocol;

        #endregion

        #region Properties

        #region Public Properties

        public FluorescentFilterKits FilterKit
        {
            get => _fluorescentFilterKit;
            set => _fluorescentFilterKit = value;
        }

        public Protocol Protocol => _protocol;
        #endregion

        /// <summary>
        /// Reads the current protocol, so it needs one to be set.
        /// </summary>
        public bool UsesSaturationProtection => ProtocolHelpers.UseSaturationProtection(Protocol.ScanSaturationProtectionType);

        private Acquisition.ILegoSlideScanner Scanner => _scanner;

        #endregion

        public ProtocolModel(Acquisition.ILegoSlideScanner scanner)
        {
            _scanner = scanner;

            // Opal is the starting kit until MakeProtocol copies the kit from its options.
            FilterKit = FluorescentFilterKits.Opal;
        }

        /// <summary>
        /// Null still goes through ValidateProtocol, so the protocol is cleared only if validation
        /// reports no error for null; otherwise the failure event fires and the old protocol stays.
        /// </summary>
        public void ClearProtocol() => SetProtocol(null);

        public void MakeProtocol(NewProtocolDto newProtocolOptions)
        {
            bool isFluorescence = newProtocolOptions.ImagingMode == EImagingMode.im_Fluorescence;

            FilterKit = newProtocolOptions.FilterKit;
            AcqResolution overviewAcqResolution = isFluorescence
                ? LegoResolutionHelper.GetDefaultFLScanResolution(Scanner)
                : LegoResolutionHelper.GetDefaultBFScanResolution(Scanner);
            var protocol = new Protocol(newProtocolOptions.ProtocolName, newProtocolOptions.ImagingMode, overviewAcqResolution, null);
            // Kits not listed here leave OpalKitType at whatever the Protocol constructor set.
            switch (newProtocolOptions.FilterKit)
            {
                case FluorescentFilterKits.Opal:
                    protocol.OpalKitType = OpalKitType.OPAL;
                    break;
                case FluorescentFilterKits.FF:
                    protocol.OpalKitType = OpalKitType.FF;
                    break;
                case FluorescentFilterKits.FFPE:
                    protocol.OpalKitType = OpalKitType.FFPE;
                    break;
            }

            protocol.Name = string.Empty;
            protocol.Name = newProtocolOptions.ProtocolName;

            if (isFluorescence)
            {
                // Scan bands depend on the kit type chosen above. The scan focus band, the
                // overview band and the MSI focus band are all set to the SemrockDAPI5060C band,
                // so First throws InvalidOperationException if either band set lacks it.
                SpectralSegmentBasis[] scanBands = MakeScanBands(protocol.OpalKitType);
                SpectralSegmentBasis[] msiBands = GetAvailableMSIBands();
                protocol.ScanBands = scanBands;
                protocol.BarcodeFormats = global::Scanner.Data.LabelTextDecoder.BarcodeFormats.TwoDFormats;
                protocol.CompressionType = LibTIFF.CompressionType.LZW;
                protocol.ScanFocusBand = ExcitedBandIDString(scanBands.First(e => e.PublicName == FilterFileMakerHelper.SemrockDAPI5060C.DisplayName));
                protocol.ScanSaturationProtectionType = ProtocolHelpers.DEFAULT_PIF_SAT_PROT_TYPE;

                protocol.OverviewBand = ExcitedBandIDString(scanBands.First(e => e.PublicName == FilterFileMakerHelper.SemrockDAPI5060C.DisplayName));
                protocol.MsiBands = msiBands;
                protocol.MsiFocusBand = ExcitedBandIDString(msiBands.First(e => e.PublicName == FilterFileMakerHelper.SemrockDAPI5060C.DisplayName));

                // Assign scan colors for filters
                SetDefaultFilterColors(protocol);

            }
            else
            {
                // Brightfield uses one band built for the overview resolution's objective with the
                // unit colour filter set. It has no MSI bands and no saturation protection.
                protocol.ScanBands = new SpectralSegmentBasis[]
                {
                    GetBasis(Scanner, overviewAcqResolution.ObjectiveName, BFCompensation.ColorFilterSet.Unit)
                };

                protocol.MsiBands = new SpectralSegmentBasis[0];
                protocol.ScanFocusBand = FilterFileMakerHelper.Bandpass5054.DisplayName;
                protocol.ScanSaturationProtectionType = SaturationProtectionType.NONE;
            }
            // The study folder recorded is ArchiveRoot combined with the selected study and the
            // trimmed name; study "S1" with name " P1 " gives ArchiveRoot\S1\P1.
            SetProtocol(protocol);

            ProtocolUtil.UpdateLastStudyFolder(SysPath.Combine(ConfigHelperBase.ArchiveRoot, newProtocolOptions.SelectedStudy, newProtocolOptions.ProtocolName.Trim()), Protocol);
        }

        public bool LoadProtocol(string filename)
        {
            // An unreadable file that yields null becomes an ArgumentException with no message;
            // exceptions thrown by Load itself pass straight to the caller.
            Protocol protocol = Protocol.Load(filename);
            if (protocol == null)
            {
                throw new ArgumentException();
            }
            // SetProtocol can reject the protocol without throwing, leaving the previous protocol
            // current; the check below sees whether the loaded protocol became current.
            SetProtocol(protocol);

            // A previously loaded protocol stays set after a rejection, so success requires the
            // loaded protocol itself to be current.
            bool valid = ReferenceEquals(Protocol, protocol);
            if (valid)
            {
                ProtocolUtil.UpdateLastStudyFolder(filename, Protocol);
                FenteRia.Log.TraceInformation("Loaded protocol ("+ filename + ")");
            }
            else
            {
                FenteRia.Log.TraceInformation("Failed to load protocol (" + filename + ")");
            }
            return valid;
        }

        /// <summary>
        /// Rebuilds ScanBands in the order of the incoming list. For each excitation it prefers the
        /// band already in the protocol, so its current settings survive, over a fresh band built
        /// for the kit. An excitation found in neither set makes First throw. The return value
        /// compares the current OverviewBand by name with what GetFilterForValidScanBand gives for
        /// it: true when the names differ, false when they match.
        /// </summary>
        public bool SetFilters(System.Collections.Generic.List<(string Excitation, Color SelectedColor)> incomingFilters)
        {
            var filters = new System.Collections.Generic.List<SpectralSegmentBasis>();
            SpectralSegmentBasis[] scanBands = MakeScanBands(Protocol.OpalKitType);
            foreach ((string Excitation, Color SelectedColor) in incomingFilters)
            {
                var filter = Protocol.ScanBands.FirstOrDefault(e => IsSameBand(e, Excitation)) ?? scanBands.First(e => IsSameBand(e, Excitation));
                Protocol.UpdateFilterColor(filter.ExcitedFilterPair.IDString, SelectedColor);
                filters.Add(filter);
            }

            Protocol.ScanBands = filters;

            var unavail = Protocol.GetFilterForValidScanBand(Protocol.OverviewBand);

            return !NameHelpers.NamesMatch(Protocol.OverviewBand, unavail);
        }

        /// <summary>
        /// After a filter change, if the focus band's ID is no longer among the scan bands, the
        /// first band becomes the focus band and true is returned; an empty ScanBands makes First
        /// throw.
        /// </summary>
        public bool FocusBandRemoved()
        {
            if (!Protocol.ScanBands.Any(e => e.ExcitedFilterPair.IDString == Protocol.ScanFocusBand))
            {
                SpectralSegmentBasis first = Protocol.ScanBands.First();
                Protocol.ScanFocusBand = first.ExcitedFilterPair.IDString;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Empty for no protocol or a brightfield protocol; otherwise one entry per scan band in
        /// ScanBands order, paired with the colour stored under that band's ID.
        /// </summary>
        public System.Collections.Generic.List<(SpectralSegmentBasis basis, Color opal)> GetFiltersAndColors()
        {
            var result = new System.Collections.Generic.List<(SpectralSegmentBasis basis, Color opal)>();
            if (Protocol?.ImagingMode == EImagingMode.im_Fluorescence)
            {
                foreach (SpectralSegmentBasis basis in Protocol.ScanBands)
                {
                    result.Add((basis, Protocol.GetFilterColor(basis.ExcitedFilterPair.IDString)));
                }
            }

            return result;
        }

        /// <summary>
        /// Works on deep copies so the protocol's bands are untouched until the end, and ScanBands
        /// is reassigned only when some exposure value actually differs. Each key must match an
        /// existing band's ExcitedBand exactly, since FirstOrDefault returns null for an unknown
        /// key.
        /// </summary>
        public void SetExposures(System.Collections.Generic.Dictionary<string, float> expDict)
        {
            var filters = new System.Collections.Generic.List<SpectralSegmentBasis>();
            foreach (SpectralSegmentBasis basis in Protocol.ScanBands)
            {
                filters.Add(basis.DeepCopy());
            }

            foreach (string excitation in expDict.Keys)
            {
                filters.FirstOrDefault(e => IsSameBand(e, excitation)).SetExposure(expDict[excitation]);
            }

            if (!filters.ValueEqualsSafe(Protocol.ScanBands.ToList()))
            {
                Protocol.ScanBands = filters;
            }
        }

        /// <summary>
        /// Empty when there is no protocol. In fluorescence, 10x resolutions are dropped.
        /// Binned-by-2 entries show the effective magnification, so Magnification 20 with Binning 2
        /// is labelled "DisplayName (x40)".
        /// </summary>
        public System.Collections.Generic.List<FenteRia.DisplayPair> GetAvailableResolutions()
        {
            var availResList = new System.Collections.Generic.List<FenteRia.DisplayPair>();
            if (null == Protocol)
            {
                return availResList;
            }

            if (Protocol.ImagingMode == EImagingMode.im_Brightfield)
            {
                foreach (AcqResolution res in LegoResolutionHelper.GetAvailableBFAcqResolutions(Scanner))
                {
                    availResList.Add(new FenteRia.DisplayPair(res, res.DisplayName));
                }
            }
            else // (Protocol.ImagingMode == EImagingMode.im_Fluorescence)
            {
                foreach (AcqResolution res in LegoResolutionHelper.GetAvailableFLAcqResolutions(Scanner)
                    .Where(e => e.Magnification != 10))
                {
                    availResList.Add(new FenteRia.DisplayPair(res,
                        res.Binning == 2 ? $"{res.DisplayName} (x{res.Magnification * res.Binning})" : res.DisplayName));
                }
            }
            return availResList;
        }

        /// <summary>
        /// Returns null, not an empty list, when no protocol is set. Otherwise it lists the scan
        /// bands by ascending maximum excitation wavelength, leaving out the SemrockCALI0374 band.
        /// </summary>
        public System.Collections.Generic.List<ExcitedFilterPair> GetAvailableOverviewFilters()
        {
            return Protocol?.ScanBands.Select(e => e).OrderBy(e => e.ExcitedFilterPair.ExcitedWavelengthRange.Max)
                .Where(e => e.ExcitedFilterPair.ExcitedBand != FilterFileMakerHelper.SemrockCALI0374.DisplayName)
                .Select(e => e.ExcitedFilterPair).ToList();
        }

        /// <summary>
        /// Picks the band whose ID equals ScanFocusBand, falling back to the first scan band; an
        /// empty ScanBands throws.
        /// </summary>
        public ExcitedFilterPair GetFocusBand()
        {
            return Protocol.ScanBands.Any(IsSameFocusBand)
                ? Protocol.ScanBands.First(IsScanFocusBand).ExcitedFilterPair
                : Protocol.ScanBands.First().ExcitedFilterPair;
        }

        /// <summary>
        /// Asks the scanner on every call, so the answer reflects the carrier on the stage right
        /// now.
        /// </summary>
        public bool IsFourSlideCarrierOnStage()
        {
            return Scanner.GetCarrierType() == LegoCarrierStatus.LegoCarrierType.ClipAdapter_Four_Slide;
        }

        public void SetSaturationProtection(SaturationProtectionType satProtType)
        {
            Protocol.ScanSaturationProtectionType = satProtType;
        }

        private void CurrentProtocol_ProtocolDirtyChangedEvent() => ProtocolDirtyChangedEvent?.Invoke();

        /// <summary>
        /// Validation comes first so a rejected protocol never replaces the current one. The old
        /// protocol is unsubscribed before the swap so its later dirty changes stop being relayed.
        /// ProtocolChangedEvent fires last so handlers already see the new Protocol.
        /// </summary>
        private void SetProtocol(Protocol protocol)
        {
            string error = ProtocolHelpers.ValidateProtocol(Scanner, protocol);

            if (!string.IsNullOrEmpty(error))
            {
                ProtocolValidationFailedEvent?.Invoke(error);
                return;
            }

            if (_protocol != null)
            {
                _protocol.ProtocolDirtyChangedEvent -= CurrentProtocol_ProtocolDirtyChangedEvent;
            }

            _protocol = protocol;

            if (_protocol != null)
            {
                _protocol.ProtocolDirtyChangedEvent += CurrentProtocol_ProtocolDirtyChangedEvent;
            }

            ProtocolChangedEvent?.Invoke();

        }

        /// <summary>
        /// Exact, case-sensitive comparison of the excitation band name; SetFilters and
        /// SetExposures use it to match incoming names to bands.
        /// </summary>
        private bool IsSameBand(SpectralSegmentBasis e, string s) => e.ExcitedFilterPair.ExcitedBand == s;

        /// <summary>
        /// Detaches and drops the protocol directly, without validation and without raising
        /// ProtocolChangedEvent.
        /// </summary>
        public void Dispose()
        {
            if (_protocol != null)
            {
                _protocol.ProtocolDirtyChangedEvent -= CurrentProtocol_ProtocolDirtyChangedEvent;
                _protocol = null;
            }
        }

        /// <summary>
        /// Matches on the band's full ID string rather than its excitation name; IsScanFocusBand
        /// below applies the same test.
        /// </summary>
        private bool IsSameFocusBand(SpectralSegmentBasis e) => e.ExcitedFilterPair.IDString == Protocol.ScanFocusBand;

        private bool IsScanFocusBand(SpectralSegmentBasis e) => e.ExcitedFilterPair.IDString == Protocol.ScanFocusBand;
    }
}
