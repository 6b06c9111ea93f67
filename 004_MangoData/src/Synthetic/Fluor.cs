using System;
using System.Linq;

namespace Mango.Data.Synthetic
{
    /// <summary>
    /// A synthetic dye.
    /// </summary>
    public class Fluor
    {
        /// <summary>
        /// The fluor's unique guid.
        /// </summary>
        public Guid Guid { get; private set; }

        /// <summary>
        /// Fluor's name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Fluor's excitation spectrum.
        /// </summary>
        public Signal Excitation { get; private set; }

        /// <summary>
        /// Fluor's emission spectrum.
        /// </summary>
        public Signal Emission { get; private set; }

        /// <summary>
        /// Loads the signal data from csv.
        /// </summary>
        /// <param name="path"></param>
        public static Fluor FromCsv(string path)
        {
            // The file must contain a Guid attribute in a form that Guid can parse, otherwise a
            // FormatException is thrown.
            var read = SignalReader.Read(path, "Fluor");
            Fluor fluor = new Fluor();
            fluor.Name = read.Name;
            // The identity comes from the file, so two files with the same Guid give fluors that
            // share an identity.
            fluor.Guid = new Guid(read.Attributes["Guid"]);
            fluor.Excitation = read.Signals["Excitation"];
            fluor.Emission = read.Signals["Emission"];
            return fluor;
        }

        public override string ToString()
        {
            return base.ToString() + ": " + this.Name;
        }
    }
}
