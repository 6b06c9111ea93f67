using System.Linq;

namespace Mango.Data.Synthetic
{
    /// <summary>
    /// A filter cube.
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// Filter's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Excitation part number to be used on Olympus Viewer VS120.
        /// </summary>
        public string ExcitationPartNo { get; private set; }

        /// <summary>
        /// Emission part number to be used on Olympus Viewer VS120.
        /// </summary>
        public string EmissionPartNo { get; private set; }

        /// <summary>
        /// Signal of the excitation filter.
        /// </summary>
        public Signal Excitation { get; private set; }

        /// <summary>
        /// Signal of the dichroic filter.
        /// </summary>
        public Signal Dichroic { get; private set; }

        /// <summary>
        /// Signal of the emission filter.
        /// </summary>
        public Signal Emission { get; private set; }

        /// <summary>
        /// Loads the signal data from the provided csv path.
        /// </summary>
        /// <param name="path"></param>
        public static Filter FromCsv(string path)
        {
            // The file must contain the Ex and Em attributes and the Excitation, Dichroic and
            // Emission signals. If any key is missing, the dictionary lookup throws.
            var read = SignalReader.Read(path, "Filter");
            Filter filter = new Filter();
            filter.Name = read.Name;
            // These part numbers are kept only as text. The loader does not check them.
            filter.ExcitationPartNo = read.Attributes["Ex"];
            filter.EmissionPartNo = read.Attributes["Em"];
            filter.Excitation = read.Signals["Excitation"];
            filter.Dichroic = read.Signals["Dichroic"];
            filter.Emission = read.Signals["Emission"];
            return filter;
        }

        public override string ToString()
        {
            // The text is the type name followed by the filter name, which is empty-looking when
            // Name is null.
            return base.ToString() + ": " + this.Name;
        }
    }
}
