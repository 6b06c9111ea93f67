/*
 * Stores fitted fluor spectra against named spectral bands and converts them to and from camelCase
 * JSON. Spectra are built from a spectral library through FromLibrary and FromElement, or read
 * from disk through Load, which hands the text to FromJSON for validation. ConformTo uses
 * MissingChannels to check a requested band list. It then reorders and trims each spectrum to
 * match that list and reports dropped or reordered bands in a description. SpectralMatrix exposes
 * the same data as a band-by-fluor array.
 */
using FenteRia;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mango.Data
{
    /// <summary>
    /// Holds fitted fluor spectra for a slide. Note that the standardization of motif names is not final.
    /// If motifs are uncategorized, they are given their stain names.
    /// If motifs are known autofluors, they are recategorized as WholeSlideUnmixRules.AF
    /// If motifs have categories, we humbly try to use the categories.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class MotifSpectra
    {
        public FluorSpectrum[] Spectra { get; set; }

        [JsonProperty(PropertyName = "bands")]
        public string[] BandNames { get; set; }

        /// <summary>
        /// Follows the order of Spectra, so index k names column k of SpectralMatrix.
        /// </summary>
        [JsonIgnore] public string[] FluorNames => this.Spectra.Select((FluorSpectrum a) => a.Fluor).ToArray();

        [JsonIgnore]
        public double[,] SpectralMatrix
        {
            get
            {
                // Rows are bands and columns are fluors. With 3 bands and 2 spectra the matrix is
                // 3 x 2, and each spectrum fills one column.
                double[,] spectralMatrix = new double[this.BandNames.Length, this.Spectra.Length];
                for (int i = 0; i < Spectra.Length; i++)
                {
                    double[] values = Spectra[i].Spectrum;
                    for (int j = 0; j < values.Length; j++)
                    {
                        spectralMatrix[j, i] = values[j];
                    }
                }

                return spectralMatrix;
            }
        }

        [JsonIgnore]
        public double Size
        {
            // Adds the character counts of all band names to the summed sizes of the spectra.
            get { return Spectra.Sum(x => x.Size) + BandNames.Sum(v => v.Length); }
        }


        public IReadOnlyList<string> MissingChannels(IEnumerable<string> channels)
        {
            // A channel is reported when it is absent from the fluor names or from the band names,
            // so ConformTo needs each requested band to exist as both. Distinct drops duplicate
            // reports.
            var missedFluors = channels.Except(FluorNames);
            var missedBands = channels.Except(BandNames);
            return missedFluors.Concat(missedBands).Distinct().ToList();
        }


        public IReadOnlyList<string> MissingChannels(IEnumerable<PelbeTor.PelbeTorInfo> bands)
        {
            return MissingChannels(bands.Select(b => b.Name));
        }

        public IReadOnlyList<string> MissingChannels<T>(IEnumerable<T> rules) where T : SpectralSegmentRules
        {
            // Rules are checked by the excited band of their filter pair.
            return MissingChannels(rules.Select(r => r.ExcitedFilterPair.ExcitedBand));
        }

        /// <summary>
        /// Fit to a specific number of bands.  Often for export to legacy sessions format.
        /// </summary>
        /// <param name="bandsInOrder"></param>
        public MotifSpectra ConformTo(IEnumerable<string> bandsInOrder, out string description)
        {
            var missing = MissingChannels(bandsInOrder);
            if (missing.Any())
            {
                string x = FenteRia.StringUtil.ConcatenateEnglish(missing, true);
                throw new ArgumentException("Imaging session is missing needed unmixing data: names or motifs for " + x + ".");
            }


            var me = new MotifSpectra();
            // Maps each requested band to its position in the current BandNames, and the
            // MissingChannels check above has already confirmed that each one exists. With bands
            // A, B, C and a request of C, A, the list is 2, 0.
            var i = bandsInOrder.Select((string a) => FenteRia.ArrayUtil.FindIndex(this.BandNames, (string b) => a == b)).ToList();
            me.BandNames = bandsInOrder.ToArray();
            List<FluorSpectrum> outputList = new List<FluorSpectrum>();

            // Keeps only spectra whose fluor name is among the requested bands, and rebuilds each
            // one by picking values at the mapped positions. With the mapping 2, 0, a spectrum of
            // 5, 6, 7 becomes 7, 5.
            foreach (FluorSpectrum item in Spectra.Where((FluorSpectrum a) => bandsInOrder.Contains(a.Fluor)))
            {
                FluorSpectrum y = new FluorSpectrum()
                {
                    Fluor = item.Fluor,
                    Marker = item.Marker,
                    Spectrum = i.Select((int a) => item.Spectrum[a]).ToArray()
                };
                outputList.Add(y);
            }

            me.Spectra = outputList.ToArray();
            description = string.Empty;

            // In the example above, B is reported as dropped.
            var extraneousBands = this.BandNames.Except(bandsInOrder);
            if (extraneousBands.Any())
            {
                description = "This conformed set has dropped these bands: "
                    + FenteRia.StringUtil.ConcatenateEnglish(extraneousBands, andSeparator: true) + ".";
            }
            // A reordering is detected when the mapped positions are not ascending. The list 2, 0
            // sorts to 0, 2, so the request C, A also adds the reorder note.
            if (!i.OrderBy(v => v).SequenceEqual(i))
            {
                string reorder = "This conformed set has reordering the bands: " +
                    FenteRia.StringUtil.ConcatenateEnglish(bandsInOrder, andSeparator: true) + ".";
                if (string.IsNullOrEmpty(description))
                {
                    description = reorder;
                }
                else
                {
                    description += "  " + reorder;
                }
            }

            return me;
        }

        public static MotifSpectra FromLibrary(AbstractSpectralLibrary library)
        {
            // The first element's stain supplies the bases that name the bands for every element.
            SpectralSegmentBasis[] bases = library.Elements[0].Stain.SpectralBases;
            if (!WholeSlideUnmixRules.CanUnmix(bases))
            {
                throw new ArgumentException("Spectral data has one or more missing bases.");
            }

            var me = new MotifSpectra();
            me.BandNames = bases.Select(b => b.PublicName).ToArray();
            me.Spectra = library.Elements.Select(MotifSpectra.FromElement).ToArray();

            return me;
        }

        public static MotifSpectra Load(string path)
        {
            // A missing file is reported as FileNotFoundException before the try block, so it is
            // not rewrapped by the catch.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File does not exist: " + path + ".");
            }

            try
            {
                using (var file = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    using (var reader = new StreamReader(file))
                    {
                        return MotifSpectra.FromJSON(reader.ReadToEnd());
                    }
                }
            }
            catch (Exception e)
            {
                // Any read, parse or validation failure, including the ArgumentException from
                // FromJSON, surfaces as a FileLoadException that carries the inner message.
                throw new FileLoadException("File " + path + $" could not be loaded [{e.Message}].");
            }
        }

        private static FluorSpectrum FromElement(SpectralLibraryElement e)
        {
            // An empty category falls back to the stain name, and the autofluorescence category is
            // renamed to WholeSlideUnmixRules.AF.
            var category = String.IsNullOrEmpty(e.Stain.Category) ? e.Stain.Name : e.Stain.Category;
            if (category.Equals("Autofluorescence"))
            {
                category = WholeSlideUnmixRules.AF;
            }
            else if (category.Equals("Autofluorescence"))
            {
                category = WholeSlideUnmixRules.AF;
            }

            // Spectrum values are taken in normalized counts.
            var spectrum = e.Signal(EPixelUnitType.pu_NormalizedCounts);
            var marker = e.Marker;

            return new FluorSpectrum()
            {
                Fluor = category,
                Marker = marker,
                Spectrum = spectrum
            };
        }

        // -------  serialize: to JSON ---------

        public string ToJSON()
        {
            // Produces indented output. The camelCase names come from the class attribute,
            // BandNames is written as bands, and the JsonIgnore properties are left out.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public static MotifSpectra FromJSON(string json)
        {
            MotifSpectra retval = JsonConvert.DeserializeObject<MotifSpectra>(json);

            // Each fluor name must also appear as a band name, which is the same rule
            // MissingChannels applies.
            if (retval.FluorNames.Any(a => !retval.BandNames.Contains(a)))
            {
                throw new ArgumentException("File has inconsistent band and motif names.");
            }

            // Each spectrum must carry one value per band, which SpectralMatrix relies on when it
            // fills its rows.
            if (retval.Spectra.Any(a => (a.Spectrum.Length != retval.BandNames.Length)))
            {
                throw new ArgumentException("File has inconsistent band lengths.");
            }

            return retval;
        }
    }
}
