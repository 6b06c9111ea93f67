using Prinera.Fluidics;
using Mango.Data;

namespace CodexOperations
{
    /// <summary>
    /// Builds the protein protocol steps on an existing instrument connection.
    /// </summary>
    public interface IProteinBuilder
    {
        /// <summary>
        /// The instrument to use.  No separate connection will be established.
        /// </summary>
        IInstrument FluidicsInstrument { get; }

        /// <summary>
        /// Add fluidics task to zero the pump.
        /// </summary>
        void BuildPrimeBottleAndCannulaLines(string backfillBottleName);

        /// <summary>
        /// firstCycle lets the first cycle send CAB1 differently from the later cycles.
        /// </summary>
        void BuildSendCAB1ToReservoir1(bool firstCycle);

        /// <summary>
        /// Primes the sample line with CAB1.
        /// </summary>
        void BuildPrimeSampleLineWithCAB1();

        /// <summary>
        /// Puddle mix reporters in robot, withdraw from that well, and push it out over the sample on stage.
        /// </summary>
        /// <param name="plateWell">The well to hold the 200ul of reporter mixes.</param>
        void BuildDeliverReporter(Well plateWell);

        /// <summary>
        /// Washes the sample with CAB1.
        /// </summary>
        void BuildWashSampleWithCAB1();

        /// <summary>
        /// Washes the sample with PC buffer.
        /// </summary>
        void BuildWashSampleWithPCBuffer();

        /// <summary>
        /// Dehybridization incl pre-emptions to wash the system.
        /// </summary>
        void BuildDyeDehybridization();

        /// <summary>
        /// Work around for hard to characterize and documentable  qualities 
        /// of the CAVRO pumps where the end of the suck is slower than the depression (and so syphoning occurs).
        /// </summary>
        void BuildPreventSiphoning();

        /// <summary>
        /// Robot time for hybridization.
        /// </summary>
        void BuildHybridizationRobotTime();

        /// <summary>
        /// Robot time for dehybridization.
        /// </summary>
        void BuildDeHybridizationRobotTime();

        /// <summary>
        /// Create a fluidics steps to empty the Reservoir.
        /// </summary>
        void BuildEmptyReservoir(Well reservoirWell, int volumeUl = 5000);

        /// <summary>
        /// Build operation for News and Details
        /// </summary>
        void BuildNewsAndDetails(string newsMsg = "", string detailsMsg = "", string operationMsg = "");

        /// <summary>
        /// In-line cannula wash.
        /// </summary>
        void BuildWashCannula();

        /// <summary>
        /// Wash the gantry tray.
        /// </summary>
        void BuildWashCarrier();
    }
}
