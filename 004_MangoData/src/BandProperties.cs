using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Mango.Serialization;

namespace Mango.Data {

    /// <summary>
    /// A collection of string properties that describe all of the bands.
    /// BandNames        - C01_488nm, C01_555nm, C01_647nm, etc
    /// BiomarkerNames   - Task1 stain wavelength encoded in index,  NULL when not
    /// ImagingCycles    - index based grouping number of imaging cycles, start with 1
    /// IsAFSubtracted   - Any sort of Autofluorescence subtraction applied
    /// ColorTable       - band color keys paired to a color
    /// ScaleFactors     - index based values
    /// </summary>
    public partial class BandProperties : IMangoSerializable {
        /// <summary>
        /// This is a lazy cache of BandColorKeys, filled on first access.
        /// </summary>
        private string[] bandColorKeys;

        public BandProperties(IEnumerable<string> bandNames, IEnumerable<string> biomarkerNames, Dictionary<string, Color> colorTable, IEnumerable<int> imagingCycles, IEnumerable<bool> isAfSubtracted, IEnumerable<double> scaleFactors)
        {
            // The inputs are copied into arrays and a new dictionary, so later changes to the
            // caller's collections do not affect this instance.
            BandNames = bandNames.ToArray();
            BiomarkerNames = biomarkerNames.ToArray();
            ColorTable = new Dictionary<string, Color>(colorTable);
            IsAFSubtracted = isAfSubtracted.ToArray();
            ImagingCycles = imagingCycles.ToArray();
            ScaleFactors = scaleFactors.ToArray();

            // All index-based lists must line up one-to-one with BandNames. The colour table must
            // also hold exactly one entry per band, so extra or duplicate-derived keys fail here.
            if (BandNames.Count != BiomarkerNames.Count || BandNames.Count != ColorTable.Keys.Count  || BandNames.Count != ImagingCycles.Count || BandNames.Count != IsAFSubtracted.Count || BandNames.Count != ScaleFactors.Count)
            {
                throw new ArgumentException("All input collections must have the same Count");
            }

            // BandColorKeys requires all colors to be in the ColorTable
            var allColorKeys = BandColorKeys.Any(bck => !ColorTable.ContainsKey(bck));
            if (allColorKeys)
            {
                throw new ArgumentException("BandColorKeys must be found contained within ColorTable Keys");
            }
        }

        /// <summary>
        /// A collection of strings such as C01_488nm, C01_555nm, C01_647nm, etc. 
        /// </summary>
        public IReadOnlyList<string> BandNames { get; private set; }

        void setBandNames(IReadOnlyList<string> x) => BandNames = x;

        /// <summary>
        /// Null when not a biomarker
        /// </summary>
        public IReadOnlyList<string> BiomarkerNames { get; private set; }

        void setBiomarkerNames(IReadOnlyList<string> x) => BiomarkerNames = x;

        /// <summary>
        /// If Af subtracted then true
        /// </summary>
        public IReadOnlyList<bool> IsAFSubtracted { get; private set; }

        void setIsAFSubtracted(IReadOnlyList<bool> x) => IsAFSubtracted = x;

        /// <summary>
        /// 1 or more
        /// </summary>
        public IReadOnlyList<int> ImagingCycles { get; private set; }

        void setImagingCycles(IReadOnlyList<int> x) => ImagingCycles = x;

        /// <summary>
        /// Scale factor applied post AF subtraction
        /// </summary>
        public IReadOnlyList<double> ScaleFactors { get; private set; }

        void setScaleFactors(IReadOnlyList<double> x) => ScaleFactors = x;

        /// <summary>
        /// Color keys based on the BandNames and BiomarkerNames.  Used for color look ups.
        /// </summary>
        public IReadOnlyList<string> BandColorKeys 
        {
            get
            {
                // The cache is never cleared, so keys are computed from BandNames and
                // BiomarkerNames as they were at first access.
                if (bandColorKeys == null)
                {
                    bandColorKeys = MakeColorTableKeys(BandNames, BiomarkerNames);
                }

                return bandColorKeys;
            }
        }

        public Dictionary<string, Color> ColorTable { get; private set; }

        void setColorTable(Dictionary<string, Color> x) => ColorTable = x;


        /// <summary>
        /// Compile the unique bandName_biomarker pair collection used for more configuration independent color tables
        /// </summary>
        /// <param name="bands"></param>
        /// <param name="biomarkerNames"></param>
        /// <returns></returns>
        public static string[] MakeColorTableKeys(IEnumerable<string> bands, IEnumerable<string> biomarkerNames)
        {
            // Zip stops at the shorter sequence. In the constructor both lengths are already
            // equal, so every band gets a key.
            return bands.Zip(biomarkerNames, (bandName, biomarkerName) =>
            {
                // A null or empty biomarker means the band is not a biomarker, and the key is just
                // the band name. Example: "C01_488nm" with "CD3" gives "CD3_C01_488nm", and with
                // null gives "C01_488nm".
                if (String.IsNullOrEmpty(biomarkerName))
                {
                    return bandName;
                }
                return String.Format("{0}_{1}", biomarkerName, bandName);
            }).ToArray();
        }

        #region IMangoSerializable Implementation

        public void Serialize(Serializer ser) {
            // Only version 1 exists. Add a new case in Deserialize before changing the field list.
            ser.Serialize(1, VersionTag);

            ser.Serialize(BandNames, BandNamesTag);
            ser.Serialize(BiomarkerNames, BiomarkerNamesTag);
            ser.Serialize(ColorTable, ColorTableTag);
            ser.Serialize(ImagingCycles, ImagingCyclesTag);
            ser.Serialize(IsAFSubtracted, IsAfSubtractedTag);
            ser.Serialize(ScaleFactors, ScaleFactorsTag);
        }

        public void Deserialize(Serializer ser) {
            var version = ser.Deserialize<int>(VersionTag);
            switch (version) {
                case 1: {
                        // Deserialize sets the lists directly and does not repeat the
                        // constructor's length and colour-key checks.
                        setBandNames(ser.Deserialize<string[]>(BandNamesTag));
                        setBiomarkerNames(ser.Deserialize<string[]>(BiomarkerNamesTag));
                        setColorTable(ser.Deserialize<Dictionary<string, Color>>(ColorTableTag));
                        setImagingCycles(ser.Deserialize<int[]>(ImagingCyclesTag));
                        setIsAFSubtracted(ser.Deserialize<bool[]>(IsAfSubtractedTag));
                        setScaleFactors(ser.Deserialize<double[]>(ScaleFactorsTag));
                    }
                    return;
                default:
                    throw SerializerUtilities.MakeBadVersionException(this, version, "BandProperties.Deserialize");
            }
        }


        #endregion
    }
}
