using FenteRia;

namespace Lego.Hardware
{
    /// <summary>
    /// The coupled and offline scanner's configuration: the instrument configuration entry, read
    /// from the same config key the slide scanners use.
    /// </summary>
    public static class CoupledOfflineSlideScanner
    {
        public static ConfigKey InstrumentConfigKey { get; } = new ConfigKey("Instrument");
    }

    /// <summary>
    /// A named entry of the application config (<see cref="ConfigUtils"/>).
    /// </summary>
    public class ConfigKey
    {
        public ConfigKey(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public T Get<T>(T defaultValue)
        {
            return ConfigUtils.Get(Name, defaultValue);
        }
    }
}
