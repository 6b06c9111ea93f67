/*
 * Stores calibration responses for fluorescence reference artifacts, keyed by an excited-filter ID
 * string, and keeps metadata about a reference extract. ReferenceCalibrationTable is built either
 * from a string-keyed dictionary or from filter pairs and their extracts. Lookups go through
 * HasFilterEntry and the indexer, which hands out deep copies. Value equality and serialization
 * both walk the same private dictionary, and each nested ArtifactResponse has its own versioned
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mango.Serialization;
using FenteRia;

namespace Mango.Data
{
    public partial class ReferenceCalibrationTable : IMangoSerializable, IValueEqualityComparable<ReferenceCalibrationTable>
    {
        /// <summary>
        /// This is the only store used by lookups, comparison and serialization. Each constructor
        /// and Deserialize replace it wholesale.
        /// </summary>
        private Dictionary<string, ArtifactResponse> filterTable = null;

        // filterTable is the collapsed dictionary mapping every single excited filter set to a single response
        // excitedFilters is the supported set of excited filters for the fluorescence system
        internal ReferenceCalibrationTable(Dictionary<string, ArtifactResponse> filterTable, SpectralSegmentBasis[] excitedFilters)
        {
            // Copies the entries into a new dictionary, so later changes to the caller's
            // dictionary do not reach this table. The ArtifactResponse objects themselves are
            // shared, not copied.
            this.filterTable = new Dictionary<string, ArtifactResponse>();
            foreach (KeyValuePair<string, ArtifactResponse> item in filterTable)
            {
                this.filterTable[item.Key] = item.Value;
            }
            // With a null excitedFilters the copied keys stay as given. Otherwise the table is
            // replaced by what SpectralHelpers.MapToExcitedFilterID returns for it.
            if (excitedFilters != null)
                this.filterTable = SpectralHelpers.MapToExcitedFilterID(this.filterTable, excitedFilters);
        }

        public ReferenceCalibrationTable(Dictionary<ExcitedFilterPair, FluorescenceReferenceExtract> filterExtractTable, ReferenceArtifactType artifactType)
        {
            this.filterTable = new Dictionary<string, ArtifactResponse>();
            // Each filter pair becomes one entry keyed by its IDString, and every entry gets the
            // same artifactType. If two pairs share an IDString, the pair enumerated later
            // overwrites the earlier one.
            foreach (ExcitedFilterPair filterPair in filterExtractTable.Keys)
            {
                var entry = filterExtractTable[filterPair];
                this.filterTable[filterPair.IDString] = new ArtifactResponse
                {
                    Response = entry.NormalizedResponse,
                    Date = entry.AcquiredTime,
                    Artifact = artifactType
                };
            }
        }

        public ArtifactResponse this[string bandIdString]
        {
            get
            {
                // Throws KeyNotFoundException for an unknown ID, which HasFilterEntry can rule out
                // beforehand. The deep copy stops callers from changing the stored response.
                return this.filterTable[bandIdString].DeepCopy();
            }
        }

        public bool HasFilterEntry(string excitedFilterIDString)
        {
            return this.filterTable.ContainsKey(excitedFilterIDString);
        }

        public ReferenceCalibrationTable DeepCopy()
        {
            return (ReferenceCalibrationTable)Serializer.DeepCopyOf(this);
        }

        public bool ValueEquals(ReferenceCalibrationTable arg)
        {
            // Equal key counts plus every key of this table being in arg means the key sets are
            // identical. Only then are the responses compared key by key.
            if (this.filterTable.Keys.Count == arg.filterTable.Keys.Count)
            {
                if (this.filterTable.Keys.All(key => arg.filterTable.Keys.Contains(key)))
                {
                    // Goes through the indexer, so each comparison works on deep copies.
                    return this.filterTable.Keys.All(key => this[key].ValueEquals(arg[key]));
                }
            }
            return false;
        }

        #region SERIALIZATION
        public void Serialize(Serializer ser)
        {
            // The version is written before the table, so Deserialize can read it first and choose
            // the matching layout.
            ser.Serialize(1, "Version");
            ser.Serialize(this.filterTable, "Table");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            switch(version)
            {
                case 1:
                    this.filterTable = ser.Deserialize<Dictionary<string, ArtifactResponse>>("Table");
                    break;
                default:
                    // Any version other than 1 throws before filterTable is assigned, so the
                    // current table is left unchanged.
                    throw SerializerUtilities.MakeBadVersionException(this, version, "Cyvirel.Biology.FluorescenceSpectralArtifactTable.FluorescenceReferenceArtifact"); ;
            }
        }
        #endregion

        #region fields
        public class ArtifactResponse : IMangoSerializable, IValueEqualityComparable<ArtifactResponse>
        {
            public double Response;
            public ReferenceArtifactType Artifact;
            public DateTime Date;

            public ArtifactResponse DeepCopy()
            {
                return (ArtifactResponse)Serializer.DeepCopyOf(this);
            }

            public bool ValueEquals(ArtifactResponse other)
            {
                // Response uses exact double equality. Date equality compares ticks only and
                // ignores DateTimeKind.
                if (Response != other.Response)
                    return false;
                if (Artifact != other.Artifact)
                    return false;
                return Date == other.Date;
            }

            public void Serialize(Serializer ser)
            {
                // Writes the version first, then the three fields. Deserialize reads them back in
                // the same order.
                ser.Serialize(1, "Version");
                ser.Serialize(Response, "Response");
                ser.Serialize(Artifact, "Artifact");
                ser.Serialize(Date, "Date");
            }

            public void Deserialize(Serializer ser)
            {
                int version = ser.Deserialize<int>("Version");
                switch (version)
                {
                    case 1:
                        Response = ser.Deserialize<double>("Response");
                        Artifact = ser.Deserialize<ReferenceArtifactType>("Artifact");
                        Date = ser.Deserialize<DateTime>("Date");
                        break;
                    default:
                        throw SerializerUtilities.MakeBadVersionException(this, version, "ArtifactRespnse"); ;
                }
            }
        }

        public enum ReferenceArtifactType
        {
            /// <summary>
            /// Zero is the default value of an unset Artifact field, so a new ArtifactResponse
            /// reads as Unknown.
            /// </summary>
            Unknown = 0,
            BluePlastic = 1,
            YellowPlastic = 2,
            ISSReferenceSlideAbsolute = 3
        }
        #endregion

    }

    public class ReferenceMetadata
    {
        private float centralSignalLevel;
        private float exposureMs;
        private DateTime calibrationDate;
        private string description;

        /// <summary>
        /// Takes a one-time snapshot of four values from the extract. Later reassignments on the
        /// extract do not show up here.
        /// </summary>
        public ReferenceMetadata(FluorescenceReferenceExtract extract)
        {
            this.centralSignalLevel = extract.CentralSignalLevel;
            this.exposureMs = extract.ExposureMs;
            this.calibrationDate = extract.AcquiredTime;
            this.description = extract.Description;
        }

        public float CentralSignalLevel { get { return (this.centralSignalLevel); } private set { this.centralSignalLevel = value; } }
        public float ExposureMs { get { return (this.exposureMs); } private set { this.exposureMs = value; } }
        public DateTime CalibrationDate { get { return (this.calibrationDate); } private set { this.calibrationDate = value; } }
        public string Description { get { return (this.description); } private set { this.description = value; } }
    }
}
