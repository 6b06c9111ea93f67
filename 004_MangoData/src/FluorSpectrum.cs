using FenteRia;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// Calculated or measured spectral response to excitation of a fluorophore or
    /// persistent marker.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class FluorSpectrum
    {
        private string fluor;
        private string marker;
        private double[] spectrum;

        /// <summary>
        /// Name of the fluor, observed by camera as a result of internal reflection.
        /// </summary>
        public string Fluor { get => fluor; set => fluor = value; }
        /// <summary>
        /// Name of the external marker responding to excitation light.
        /// </summary>
        public string Marker { get => marker; set => marker = value; }
        /// <summary>
        /// The spectrum, with index i responding to wavelength MinWavelength + i *
        /// WavelengthStep.
        /// </summary>
        public double[] Spectrum { get => spectrum; set => spectrum = value; }

        /// <summary>
        /// Describes what is responding: fluor only, marker only, or
        /// marker-and-fluor.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                // Whitespace-only markers count as absent, so the result is just Fluor, which may
                // itself be null.
                if (!string.IsNullOrWhiteSpace(Marker))
                    return string.Format("{0} ({1})", Marker, Fluor);
                return Fluor;
            }
        }

        /// <summary>
        /// Approximate resource size that this spectrum uses (to cache), assuming
        /// references count as zero.
        /// </summary>
        [JsonIgnore]
        public double Size
        {
            // Counts one unit per name character plus eight bytes per spectrum element, so a
            // 4-character fluor with 100 points gives 804. Marker is not counted, and a null Fluor
            // or Spectrum throws here.
            get => Fluor.Length + Spectrum.Length * sizeof(double);
        }
    }
}
