namespace Prinera.Fluidics.Hardware
{
    internal partial class Peripherals
    {
        /// <summary>
        /// Board replies end with the same carriage return its commands end with.
        /// </summary>
        private const string NewLine = PeripheralCommands.EOL;

        /// <summary>
        /// The board has six digital outputs (0-5, the range SetOutput accepts); every one is
        /// driven High when Active and Low when Inactive.
        /// </summary>
        public Peripherals()
        {
            const int outputCount = 6;
            _levels = new OutputLevel[outputCount, 2];
            for (int channel = 0; channel < outputCount; channel++)
            {
                _levels[channel, (int)State.Inactive] = OutputLevel.Low;
                _levels[channel, (int)State.Active] = OutputLevel.High;
            }
        }
    }
}
