/*
 * Loads an experiment description from a JSON file and exposes it as read-only views of its
 * channels, cycles and per-cycle tables. The constructor reads the whole file into RawText, checks
 * formatVersion, and maps both supported versions onto the XPDVersion2 shape; version 1 gets fixed
 * protein defaults. Wells flagged skipWell are dropped, and the remaining wells, in file order,
 * become Cycles, ExposureTable and MarkerTable, so index i in each refers to the same well. The
 * scan resolution comes from GetAcqResolution and can be changed later only for version 1 files.
 * The nested classes are either the JSON field layouts or the public views built from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mango;
using Mango.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Scanner.Data;

namespace Lego.Core
{
    // This object holds all of the data from an experiment description file (i.e. an *.xpd file)
    public class ExperimentDescription
    {
        public const string DAPI_CHANNEL_NAME = "DAPI";
        public const string AF488_CHANNEL_NAME = "AF488";
        public const string ATTO550_CHANNEL_NAME = "ATTO550";
        public const string CY5_CHANNEL_NAME = "CY5";
        public const string AF750_CHANNEL_NAME = "AF750";
        public const string DAPI_MARKER_NAME = "DAPI";

        public ExperimentDescription(string descriptionFilePath)
        {
            using (var fs = new FileStream(descriptionFilePath, FileMode.Open, FileAccess.Read))
            using (var sw = new StreamReader(fs)
            )
                RawText = sw.ReadToEnd();
            // The text is parsed into a JObject first so formatVersion can be read before choosing
            // how to handle the rest of the file.
            var jo = JObject.Parse(RawText);
            var ver = jo["formatVersion"].ToObject<int>();
            XPDVersion2 xpd = null;
            switch (ver)
            {
                // Version 1 files are read with the version 2 shape, and the fields that version 1
                // lacks are filled in. Resolution 0.5 gives binning 2, which matches what
                // GetAcqResolution returns for version 1 in any case.
                case 1:
                    xpd = jo.ToObject<XPDVersion2>();
                    xpd.formatType = "protein";
                    xpd.resolution = 0.5;
                    xpd.sampleFindingType = "new";
                    XpdFormat = null;
                    break;
                case 2:
                    xpd = jo.ToObject<XPDVersion2>();
                    XpdFormat = xpd.formatType;
                    break;
                default:
                    throw new ArgumentException($"unknown xpd format '{ver}'");
            }

            XpdVersion = ver;
            Name = xpd.name;
            TissueType = xpd.tissueType;
            ScanResolution = GetAcqResolution(xpd.formatVersion, xpd.resolution);
            Path = descriptionFilePath;
            Channels = xpd.channels.Select(e => new ChannelDescription(e.name, e.defaultExposure)).ToArray();

            // This lazy query is enumerated three times below, so every table is built from the
            // same non-skipped wells in the same order.
            var activeWells = xpd.wells.Where(e => !e.skipWell);
            ActiveWells = activeWells.ToList();
            Cycles = activeWells.Select(e => new CycleDescription(e.wellName, e.items.Select(x => new Marker(x.id, x.dye, x.markerName, x.clone, x.inventoryItemType, x.barcode, x.reporter, x.channel, x.tissueType,
                x.panel)))).ToArray();
            // ToDictionary throws if a well lists two items on the same channel, and the same
            // holds for MarkerTable. Each integer exposure is cast to float.
            ExposureTable = activeWells.Select(e => e.items.ToDictionary(x => x.channel, x => (float)x.exposure)).ToList();
            MarkerTable = Cycles.Select(e => e.Markers.ToDictionary(x => x.ChannelName, x => x)).ToList();
        }

        public string RawText { get; private set; }

        public string Name { get; private set; }

        public string TissueType { get; private set; }

        public ChannelDescription[] Channels { get; private set; }

        public CycleDescription[] Cycles { get; protected set; }

        /// <summary>
        /// Each call builds a new list from Cycles.
        /// </summary>
        public int TotalCycleCount => WellLocations.Count;

        // list of wells at each metacycle
        public List<string> WellLocations => Cycles.Select(e => e.WellName).ToList();

        public int XpdVersion { get; private set; }

        // The formatType of a v2 XPD; null for v1 XPDs.
        public string XpdFormat { get; private set; }

        // Returns ExperimentType.RNA12 with RNA XPDs.
        // Returns ExperimentType.Protein with protein XPDs.
        public ExperimentType XpdType
        {
            // A version 2 file whose formatType is neither "removable" nor "protein" gets past the
            // constructor but throws here. Only version 1 maps to a null XpdFormat.
            get
            {
                if (XpdVersion == 2 && XpdFormat == "removable") return ExperimentType.RNA12;
                if (XpdVersion == 1 || (XpdVersion == 2 && XpdFormat == "protein"))
                    return ExperimentType.Protein;
                throw new ArgumentOutOfRangeException("Unknown experimentation type");
            }
        }

        /// <summary>
        ///     The scan resolution. This contains information only about magnification and binning.
        /// </summary>
        public AcqResolution ScanResolution { get; private set; }

        internal AcqResolution ScanResolutionForTest
        {
            set => ScanResolution = value;
        }

        public int Binning => ScanResolution.Binning;

        public string Path { get; private set; }

        public List<Dictionary<string, Marker>> MarkerTable { get; protected set; }

        public List<Dictionary<string, float>> ExposureTable { get; protected set; }

        protected List<WellDescriptionVersion1> ActiveWells { get; private set; }

        /// <summary>
        /// RawText is deserialized again as XPDVersion1, so the version 2 fields resolution,
        /// sampleFindingType and formatType are left out of the output. The output holds the
        /// current binning next to the description.
        /// </summary>
        public string DescriptionWithScanConditions()
        {
            var xpd = JsonConvert.DeserializeObject<XPDVersion1>(RawText);
            return JsonConvert.SerializeObject(new XPDWithScanVersion1(xpd, ScanResolution.Binning));
        }

        /// <summary>
        /// Same as the overload above, but the caller passes the binning, for example to describe a
        /// scan at a binning other than the current one.
        /// </summary>
        public string DescriptionWithScanConditions(int binning)
        {
            var xpd = JsonConvert.DeserializeObject<XPDVersion1>(RawText);
            return JsonConvert.SerializeObject(new XPDWithScanVersion1(xpd, binning));
        }

        /// <summary>
        /// A resolution equal to the current one returns before the version check, so a version 2
        /// file accepts a no-op call instead of throwing.
        /// </summary>
        public void SetResolution(AcqResolution res)
        {
            if (ScanResolution.ValueEquals(res))
                return;

            if (XpdVersion != 1)
                throw new InvalidOperationException("Cannot adjust resolution for V2 XPD format");
            ScanResolution = res;
        }

        internal void SetScanParametersForTest(AcqResolution resolutionInMicrons)
            => ScanResolution = resolutionInMicrons;

        /// <summary>
        /// Unlike the AcqResolution overload, this one has no early return for an unchanged value,
        /// so version 2 files always throw here. For version 1, GetAcqResolution still rejects
        /// values other than 0.5 or 0.25 and always gives binning 2.
        /// </summary>
        public void SetResolution(double resolution)
        {
            if (XpdVersion != 1)
                throw new InvalidOperationException("Cannot adjust resolution for V2 XPD format");
            ScanResolution = GetAcqResolution(XpdVersion, resolution);
        }

        /// <summary>
        /// Only 0.5 and 0.25 are accepted, for every version. Every result uses the same objective,
        /// so binning is the only thing that varies.
        /// </summary>
        private AcqResolution GetAcqResolution(int xpdVersion, double resolution)
        {
            if (resolution != 0.5 && resolution != 0.25)
                throw new ArgumentException($"XPD resolution ({resolution}) is invalid");

            var objective = new Objective("10x zoom", 20);

            switch (xpdVersion)
            {
                case 1:
                    return new AcqResolution(objective, binning: 2);
                // For version 2, 0.5 gives binning 2 and 0.25 gives binning 1.
                case 2:
                    return new AcqResolution(objective,
                        binning: (byte)(resolution == 0.5 ? 2 : 1));
                default:
                    throw new ArgumentException($"XPD version ({xpdVersion}) is invalid");
            }
        }

        // This represents a spot on the chip, not a marker on a tissue section.
        // For individual markers, see ExperimentDescription.Marker.
        public class CycleDescription
        {
            public CycleDescription(string well, IEnumerable<Marker> markers)
            {
                WellName = well;
                Markers = markers.ToArray();
            }

            public string WellName { get; private set; }

            public Marker[] Markers { get; private set; }

            /// <summary>
            /// A single blank marker makes the whole cycle Blank. Empty markers do not change the
            /// cycle type.
            /// </summary>
            public CycleType Type =>
                Markers.Any(e => e.MarkerType == MarkerType.Blank)
                    ? CycleType.Blank
                    : CycleType.Normal;
        }

        public class Marker
        {
            public Marker(Guid id, string dye, string biomarker, string clone, string inventoryItemType, string barcode,
                string reporter, string channelName, string tissueType, string panel)
            {
                Dye = dye;
                Biomarker = biomarker;
                Clone = clone;
                ID = id;
                InventoryItemType = inventoryItemType;
                Barcode = barcode;
                Reporter = reporter;
                ChannelName = channelName;
                TissueType = tissueType;
                Panel = panel;
            }

            public Guid ID { get; }

            public string InventoryItemType { get; }

            public string Biomarker { get; }

            public string Barcode { get; }

            public string Reporter { get; }

            public string Dye { get; }

            public string Clone { get; }

            public string ChannelName { get; }

            public string TissueType { get; }

            public string Panel { get; }

            /// <summary>
            /// The marker type comes only from comparing ID with the two reserved IDs in
            /// XPDVersion1. Every other ID counts as Normal.
            /// </summary>
            public MarkerType MarkerType
            {
                get
                {
                    if (ID == XPDVersion1.BlankCycleId) return MarkerType.Blank;

                    if (ID == XPDVersion1.EmptyCycleId) return MarkerType.Empty;

                    return MarkerType.Normal;
                }
            }
        }

        public class ChannelDescription
        {
            public ChannelDescription(string name, float defaultExposureMs)
            {
                Name = name;
                DefaultExposure = defaultExposureMs;
            }

            public string Name { get; }

            public float DefaultExposure { get; }
        }

        /// <summary>
        /// These are the JSON field names of a version 1 file. Newtonsoft matches them by name when
        /// reading and writing.
        /// </summary>
        public class XPDVersion1
        {
            public string name;
            public int formatVersion;
            public string tissueType;
            public ChannelDescriptionVersion1[] channels;
            public WellDescriptionVersion1[] wells;
            public ReporterItemVersion1[] unusedItems;

            public static Guid EmptyCycleId { get; } = Guid.Empty;
            public static Guid BlankCycleId { get; } = new Guid("11111111-1111-1111-1111-111111111113");
        }

        /// <summary>
        /// The object DescriptionWithScanConditions writes out, which wraps the version 1
        /// description together with a binning value.
        /// </summary>
        public class XPDWithScanVersion1
        {
            public int binning;
            public XPDVersion1 experimentDescription;

            public XPDWithScanVersion1(XPDVersion1 xpd, int bin)
            {
                experimentDescription = xpd;
                binning = bin;
            }
        }

        public class ChannelDescriptionVersion1
        {
            public string name;
            /// <summary>
            /// The integer is widened to float when the constructor builds a ChannelDescription.
            /// </summary>
            public int defaultExposure;
        }

        public class ReporterItemVersion1
        {
            public Guid id;
            public string inventoryItemType;
            public string markerName;
            public string barcode;
            public string reporter;
            public string clone;
            public string channel;
            public string dye;
            public int exposure;
            public string tissueType;
            public string panel;
        }

        public class WellDescriptionVersion1
        {
            public string wellName;
            public ReporterItemVersion1[] items;
            public bool skipWell;

            /// <summary>
            /// Newtonsoft.Json calls a method named ShouldSerialize followed by the member name to
            /// decide whether to write that member.
            /// </summary>
            public bool ShouldSerializeskipWell()
            {
                // don't serialize if false
                return skipWell;
            }
        }

        /// <summary>
        /// The constructor uses this shape for both versions. resolution goes to GetAcqResolution,
        /// and formatType decides XpdType for version 2.
        /// </summary>
        public class XPDVersion2 : XPDVersion1
        {
            public double resolution;
            public string sampleFindingType;
            public string formatType;
        }
    }
}
