using Prinera.Fluidics;
using System;
using System.Linq;

namespace CodexOperations
{ 
    /// <summary>
    /// Drives an IAcdRnaBuilder through the fixed step order of each stage of the RNA staining
    /// cycle; the builder must be set before any Build method is called.
    /// </summary>
    public class AcdRnaDirector
    {
        private IAcdRnaBuilder m_acdRnaBuilder;
        private IAcdRnaBuilder GetAcdRnaBuilder()
        {
            return m_acdRnaBuilder;
        }

        public IAcdRnaBuilder AcdRnaBuilder { set => m_acdRnaBuilder = value; }

        /* Priming Operations:
         * 
         * Step	Time 	    Action
         * 1	1 min	    Change over syringe tubing to codex buffer and deliver to the prime line, purge prime line.
         * 2	2 min 29 s	Initialize sample syringe in dapi and deliver codex buffer to sample chamber.
         */
        public void BuildPrimeLines(bool firstCycle)
        {
            // The pump is zeroed and primed from the buffer bottle before either prime line, so
            // both lines start filled with buffer.
            GetAcdRnaBuilder().BuildZeroPumpAndPrime(GetAcdRnaBuilder().FluidicsInstrument.BufferBottle.ID, firstCycle);

            GetAcdRnaBuilder().BuildPrimeLineWithACD();
            GetAcdRnaBuilder().BuildPrimeSampleLineWith2500ulACD();
        }


        /* DAPI Operations:
         * 
         * Step	Time 	    Action
         * 1	58 s	    Change over syringe to dapi reservoir well and deliver to the sample chamber.
         * 2	2 min 15 s	Incubate in the sample chamber.
         * 3	            Wash away dapi to waste
         */
        public void BuildDeliverDapi(Prinera.Fluidics.Well dapiWell)
        {
            // The status text names the source well, and the final call with empty strings clears
            // it once the stage's steps are queued.
            GetAcdRnaBuilder().BuildNewsAndDetails("Deliver dapi from " + Plate96Utils.GetPlate96WellName(dapiWell), string.Empty, "Delivering Dapi");
            GetAcdRnaBuilder().BuildDeliveryOfDAPI(dapiWell);
            // Robot time is added after delivery so the incubation follows the DAPI reaching the
            // sample chamber.
            GetAcdRnaBuilder().BuildDapiRobotTime();
            GetAcdRnaBuilder().BuildNewsAndDetails(string.Empty, string.Empty, string.Empty);
        }


        /* AC1 Wash Operations:
         * 
         * Step	Time 	    Action
         * 1	1 min	    Change over syringe to codex buffer, incubate in sample chamber, and wash away to waste.
         */
        public void BuildAC1Wash()
        {
            GetAcdRnaBuilder().BuildWashSampleWithBuffer();
        }


        /* SSC Prime Operations:
         * 
         * Step	Time 	    Action
         * 1	1 min	    Change over syringes to 4XSSC and prime lines
         */
        public void BuildSSCPrime()
        {
            GetAcdRnaBuilder().BuildPrimeSampleWith4xSSC();
        }


        /* Turn Reporters On Operations:
         * 
         * Step	Time 	    Action
         * 1	5 min 22 s  Prime line with codex buffer. Initialized sample syringe in drawer H1 and prime line with codex buffer
         * 2	2 min	    Change over sample syringe and pick up hybridized reporter from drawer F1
         * 3	2 min	    Change over sample syringe and pick up hybridized reporter from drawer G1
         * 4	2 min	    Incubate for 15 min
         * 5	8 min	    Wash away reporters to waste with 4xSSC
         * 6	7 min 22 s  Image while changing over sample syringe and pick up hybridized reporter from drawer H1
         * 7	10 min	    Wash away last reporter to waste with 4xSSC
         * 8	1 min 36 s  Sample buffer line
         */
        public void BuildReportersOn(Prinera.Fluidics.Well well1, Prinera.Fluidics.Well well2, Prinera.Fluidics.Well well3)
        {
            GetAcdRnaBuilder().BuildNewsAndDetails(
                "Deliver reporters to sample from "
                    + Plate96Utils.GetPlate96WellName(well1) + ", "
                    + Plate96Utils.GetPlate96WellName(well2) + ", "
                    + Plate96Utils.GetPlate96WellName(well3),
                string.Empty,
                "Delivering Reporters");

            // The line is primed with codex buffer before pickup so the reporters do not mix with
            // the previous fluid.
            GetAcdRnaBuilder().BuildPrimeLineWithCodexBuffer();
            // The three wells are picked up in argument order, and that order matches the drawer
            // sequence in the table above.
            GetAcdRnaBuilder().BuildPickupReportersForCycle(well1, well2, well3);
            GetAcdRnaBuilder().BuildDeliverAndIncubateReporter();
            GetAcdRnaBuilder().BuildReportersOnRobotTime();
            GetAcdRnaBuilder().BuildNewsAndDetails(string.Empty, string.Empty, string.Empty);
        }


        /* Turn Reporters Off Operations:
         * 
         * Step	Time 	    Action
         * 1	44 s	    Change over syringe to cleaving reporter well and pick up cleaving reporter
         * 2	            Wash away ssc
         * 3	9 s	        Deliver CR to sample and incubate in sample chamber
         * 4	            Wash away cleaving reporter to the waste port
         */
        public void BuildReportersOff(Prinera.Fluidics.Well cleavingWell)
        {
            GetAcdRnaBuilder().BuildNewsAndDetails("Deliver cleaving reporter from " + Plate96Utils.GetPlate96WellName(cleavingWell), string.Empty, "Delivering Cleaving Reporter");

            // 4xSSC is washed out first, since the cleaving reporter is delivered only after the
            // SSC has been cleared.
            GetAcdRnaBuilder().BuildWashLineswith4xSSC();
            GetAcdRnaBuilder().BuildCleaving(cleavingWell);
            // Cleaving reporter goes to the waste port before the robot time, so the next cycle
            // starts with a clean chamber.
            GetAcdRnaBuilder().BuildWashAwayCleaving();
            GetAcdRnaBuilder().BuildReportersOffRobotTime();
            GetAcdRnaBuilder().BuildNewsAndDetails(string.Empty, string.Empty, string.Empty);
        }
    }
}
