namespace Prinera.Fluidics
{
    /// <summary>
    /// Catalogue of the instrument's logged events, by severity, subsystem and device.
    /// ToEventString gives the text that starts the log message.
    /// </summary>
    public static class Event
    {
        public static class Error
        {
            public static class Instrument
            {
                public enum Fluidics
                {
                    MoveFailed,
                    GetLeakSensorOk,
                    GetLeakSensorFailed,
                }
            }
        }
    }

    public static class EventExtensions
    {
        public static string ToEventString(this Event.Error.Instrument.Fluidics e)
        {
            switch (e)
            {
                case Event.Error.Instrument.Fluidics.MoveFailed:
                    return "Fluidics robot move failed";
                case Event.Error.Instrument.Fluidics.GetLeakSensorOk:
                    return "Fluidics leak sensor reading:";
                case Event.Error.Instrument.Fluidics.GetLeakSensorFailed:
                    return "Fluidics leak sensor could not be read";
                default:
                    return "Fluidics event " + (int)e;
            }
        }
    }
}
