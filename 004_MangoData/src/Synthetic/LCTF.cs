using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data.Synthetic
{
    /// <summary>
    /// An LCTF
    /// </summary>
    public class LCTF
    {
        /// <summary>
        /// LCTF's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Maps each band key to its transmission signal. Every key in the file must be an integer.
        /// </summary>
        public Dictionary<int,Signal> Bands { get; private set; }

        /// <summary>
        /// Loads the signal data from the provided csv path.
        /// </summary>
        /// <param name="path"></param>
        public static LCTF FromCsv(string path)
        {
            var read = SignalReader.Read(path, "LCTF");
            LCTF reader = new LCTF() { Name = read.Name, Bands = new Dictionary<int, Signal>() };
            foreach (string key in read.Signals.Keys)
            {
                // Int32.Parse throws on a non-integer signal name. Keys that parse to the same
                // number overwrite one another, and the last one wins.
                reader.Bands[Int32.Parse(key)] = read.Signals[key];
            }
            return reader;
        }

        public override string ToString()
        {
            return base.ToString() + ": " + this.Name;
        }
    }
}
