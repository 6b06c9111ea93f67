using System.Linq;
using Prinera.Fluidics;
using Mango.Data;

namespace CodexOperations
{
    /// <summary>
    /// Builds the RNA protocol steps on an existing instrument connection.
    /// </summary>
    public interface IAcdRnaBuilder
    {
        /// <summary>
        /// The instrument to use.  No separate connection will be established.
        /// </summary>
        IInstrument FluidicsInstrument { get; }

        /// <summary>
        /// Add fluidics task to zero the pump.
        /// </summary>
        void BuildZeroPumpAndPrime(string backfillBottleName, bool firstCycle);

        /// <summary>
        /// Add fluidics tasks to get ready to pump hybe.
        /// </summary>
        void BuildPrimeLineWithACD();

        /// <summary>
        /// The volume of ACD is fixed by the method name, not by a parameter.
        /// </summary>
        void BuildPrimeSampleLineWith2500ulACD();

        /// <summary>
        /// Washes the sample with buffer.
        /// </summary>
        void BuildWashSampleWithBuffer();

        /// <summary>
        /// Primes the sample with 4x SSC.
        /// </summary>
        void BuildPrimeSampleWith4xSSC();

        /// <summary>
        /// Puddle mix reporters in robot, withdraw from that well, and push it out over the sample on stage.
        /// </summary>
        /// <param name="plateWell">The well to hold the 200ul of in-place staber</param>
        void BuildDeliveryOfDAPI(Well plateWell);

        /// <summary>
        /// Build tasks to put the Line set back in the proper position, and wash off any in-place stabilizer.
        /// </summary>
        void BuildPrimeLineWithCodexBuffer();

        /// <summary>
        /// Builds tasks to pick up and mix the in-place stabilizer.
        /// </summary>
        void BuildPickupReportersForCycle(Well well1, Well well2, Well well3);

        /// <summary>
        /// Builds tasks to deliver the in-place stabilizer and incubate the reporters
        /// </summary>
        void BuildDeliverAndIncubateReporter();

        /// <summary>
        /// flow a bit of buffer past the dispense valve to clean the fluidics lines of in-place stabilizer
        /// </summary>
        void BuildWashLineswith4xSSC();

        /// <summary>
        /// Builds tasks to remove the stabilizer and bring back the flow cell with buffer tasks.
        /// </summary>
        void BuildCleaving(Well cleavingWell);

        /// <summary>
        /// Builds tasks to wash away cleaving reagent.
        /// </summary>
        void BuildWashAwayCleaving();

        /// <summary>
        /// Adds robot time for the DAPI step.
        /// </summary>
        void BuildDapiRobotTime();

        /// <summary>
        /// Builds robot time for reporter picking and mixing wait included.
        /// </summary>
        void BuildReportersOnRobotTime();

        /// <summary>
        /// Builds robot time preparing and incubating reporters.
        /// </summary>
        void BuildReportersOffRobotTime();

        /// <summary>
        /// Build operation for News and Details
        /// </summary>
        void BuildNewsAndDetails(string newsMsg = "", string detailsMsg = "", string operationMsg = "");
    }
}
