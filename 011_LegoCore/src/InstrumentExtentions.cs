using Prinera.Fluidics;
using System;

namespace Lego.Core
{
    /// <summary>
    /// Extends intrument functionality
    /// </summary>
    public static class InstrumentExtentions
    {
        /// <summary>
        /// checks if door is open and initializes menisco if it is closed
        /// </summary>
        /// <param name="instrument"></param>
        /// <exception cref="InvalidOperationException">Thrown if door is open</exception>
        public static void CheckDoorAndInitInstrument(this IInstrument instrument)
        {
            // Initialising with the door open is refused, so callers must handle this exception
            // before fluidics can run.
            if (instrument.DoorStatus == Instrument.DoorState.Open)
                throw new InvalidOperationException("The door is open. We need to initialize the fluidics system. Please close the door to continue.");

            // Initialize runs only when the instrument is not initialised yet, so repeated calls
            // do no extra work.
            if (!instrument.IsInitialized)
                instrument.Initialize();
        }
    }
}
