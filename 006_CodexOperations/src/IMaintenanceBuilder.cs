using Mango.Serialization;
using Prinera.Fluidics;

namespace CodexOperations
{
    /// <summary>
    /// Builds the maintenance protocol on an existing instrument connection.
    /// </summary>
    public interface IMaintenanceBuilder
    {
        /// <summary>
        /// The instrument to use.  No separate connection will be established.
        /// </summary>
        IInstrument FluidicsInstrument { get; }

        /// <summary>
        /// Add fluidics tasks to accomplish an instrument wash and fill the pump system with 50:50 ethanol water.
        /// </summary>
        void BuildMaintenanceWash();
    }
}
