using System.Linq;

namespace Mango.Data.Synthetic
{
    /// <summary>
    /// A simple lamp object.
    /// </summary>
    public class Lamp
    {
        /// <summary>
        /// Lamp's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Lamp's signal.
        /// </summary>
        public Signal Intensity { get; private set; }

        /// <summary>
        /// Loads the signal data from the provided csv path.
        /// </summary>
        /// <param name="path"></param>
        public static Lamp FromCsv(string path)
        {
            var read = SignalReader.Read(path, "Lamp");
            var intensity = read.Signals["Intensity"];
            // Both ends are inclusive, so every stored wavelength is rescaled in place.
            for (int i = intensity.StartWl; i <= intensity.EndWl; i++)
            {
                // Each value is multiplied by wavelength/550, so the value at 550 stays the same,
                // while 1.0 at 440 becomes 0.8 and 1.0 at 660 becomes 1.2.
                intensity[i] = (intensity[i] * i) / 550.0;
            }
            return new Lamp() { Name = read.Name, Intensity = intensity };
        }

        public override string ToString()
        {
            return base.ToString() + ": " + this.Name;
        }
    }
}
