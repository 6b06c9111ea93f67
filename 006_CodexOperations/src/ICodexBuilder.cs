using System.Linq;
using Prinera.Fluidics;
using Mango.Data;

namespace CodexOperations
{
    /// <summary>
    /// Add fluidics operations to a scan protocol.
    /// </summary>
    /// <remarks>
    /// Corresponds to Protocols.CodexBuilder.
    /// </remarks>
    public interface ICodexBuilder
    {
        /// <summary>
        /// The instrument to use.  No separate connection will be established.
        /// </summary>
        IInstrument FluidicsInstrument { get; }

        /// <summary>
        /// Add fluidics task to zero the pump.
        /// </summary>
        void BuildZeroPump(string backfillBottleName);

        /// <summary>
        /// Add fluidics tasks to flush the lines using buffer and fill both sample arms up to the 0 mark.
        /// </summary>
        void BuildLinePrimer();

        /// <summary>
        /// Adds the steps for the ninety DMSO mix.
        /// </summary>
        void BuildDMSONinetyMaker();

        /// <summary>
        /// Adds the steps for the twenty DMSO mix.
        /// </summary>
        void BuildDMSOTwentyMaker();

        /// <summary>
        /// Adds an incubation step of waitSeconds seconds.
        /// </summary>
        void BuildIncubator(int waitSeconds);

        /// <summary>
        /// Primes the sample line with the twenty DMSO mix.
        /// </summary>
        void BuildPrimeSampleLineWith20DMSO();

        /// <summary>
        /// Puddle mix reporters in robot, withdraw from that well, and push it out over the sample on stage.
        /// </summary>
        /// <param name="plateWell">The well to hold the 200ul of reporter mixes.</param>
        void BuildReporterDeliverer(Well plateWell);

        /// <summary>
        /// firstCycle lets the first cycle build different steps from the later ones.
        /// </summary>
        void BuildWashSampleWith20DMSO(bool firstCycle);

        /// <summary>
        /// Flush the lines using buffer.
        /// </summary>
        void BuildWashSampleWithBuffer();

        /// <summary>
        /// Dehybridization incl pre-emptions to wash the system.
        /// </summary>
        void BuildDehybridization();

        /// <summary>
        /// Create the fluidics steps to empty both Reservoirs.
        /// </summary>
        void BuildEmptyReservoirs(int volumeUlRes1 = 5000, int volumeUlRes2 = 5000);

        /// <summary>
        /// Work around for hard to characterize and documentable  qualities 
        /// of the CAVRO pumps where the end of the suck is slower than the depression (and so syphoning occurs).
        /// </summary>
        void BuildPreventSyphoning();

        /// <summary>
        /// Robot time for a one pot tissue clear.
        /// </summary>
        void BuildClearTissueRobotTime();

        /// <summary>
        /// Robot time for hybridization.
        /// </summary>
        void BuildHybridizationRobotTime();

        /// <summary>
        /// Robot time for dehybridization.
        /// </summary>
        void BuildDeHybridizationRobotTime();

        /// <summary>
        /// Method used to clean the line set at the end or beginning or anytime to wash salts and buffers and have an empty line set.
        /// </summary>
        void BuildWashCannula();

        /// <summary>
        /// Adds the steps that wash the carrier.
        /// </summary>
        void BuildWashCarrier();

        /// <summary>
        /// Create a fluidics steps to empty the Reservoir.
        /// </summary>
        void BuildEmptyReservoir(Well reservoirWell, int volumeUl = 5000);

        /// <summary>
        /// Build operation for News and Details
        /// </summary>
        void BuildNewsAndDetails(string newsMsg = "", string detailsMsg = "", string operationMsg = "");
    }

}
