/*
 * Assembles an ACD RNAscope run as an ordered list of fluidics tasks inside one CodexExperiment.
 * The instrument and sample chamber given to the constructor are shared by every task the Build
 * methods create. Each Build call appends its tasks after whatever was added before, so the order
 * of calls sets the run order. GetExperimentResult hands the accumulated experiment to the caller
 * and starts an empty one.
 */
using Prinera.Fluidics;
using System.Collections.Generic;
using System.Linq;

namespace CodexOperations
{
    /// <summary>
    /// Builds an experiment to deliver/incubate/pickup/process RNA with the ACD RNAscope Assay
    /// </summary>
    public class AcdRnaExperimentBuilder : IAcdRnaBuilder
    {
        /// <summary>
        /// Sample chamber passed to every task that moves fluid into the sample; Reset does not
        /// replace it.
        /// </summary>
        private SampleChamber m_sampleChamber;
        /// <summary>
        /// Experiment currently being filled; Reset replaces it, so a task added after
        /// GetExperimentResult goes into a new experiment.
        /// </summary>
        private CodexExperiment m_experiment;
        private IInstrument m_instrument;

        /// <summary>
        /// Constructor
        /// </summary>
        public AcdRnaExperimentBuilder(IInstrument instrument, SampleChamber sampleChamber)
        {
            // The instrument must be set before Reset, because Reset passes FluidicsInstrument to
            // the new CodexExperiment; in the reverse order the first experiment would be built
            // with a null instrument.
            SetInstrument(instrument);
            m_sampleChamber = sampleChamber;
            Reset();
        }

        /// <summary>
        /// Wrapper method for interacting with the underlying fluidics instrument
        /// </summary>
        public IInstrument FluidicsInstrument
        {
            get { return m_instrument; }
        }

        private void SetInstrument(IInstrument instrument)
        {
            m_instrument = instrument;
        }

        /// <summary>
        /// Resets this object, removes all added tasks
        /// </summary>
        public void Reset() { m_experiment = new CodexExperiment(FluidicsInstrument); }

        /// <summary>
        /// Gets the CodexExperiment with added tasks
        /// </summary>
        public CodexExperiment GetExperimentResult()
        {
            // Keeps the filled experiment, then Reset gives this builder a fresh one, so later
            // Build calls do not add to the returned object.
            CodexExperiment result = m_experiment;
            Reset();
            return result;
        }

        /// <summary>
        /// Zeroes the pump toward waste using the named backfill bottle, primes 3 * 1000 = 3000
        /// from the buffer bottle to the waste port, then fills ReservoirLeftB4 from buffer.
        /// </summary>
        public void BuildZeroPumpAndPrime(string backfillBottleName, bool firstCycle)
        {
            m_experiment.AddTask(new ZeroPumpToWasteTask(FluidicsInstrument, backfillBottleName));
            BufferWasher primer = new BufferWasher(FluidicsInstrument, "Prime with Buffer1",
                                                   "Prime with buffer from Buffer Bottle to Waste Port", 3 * 1000);
            m_experiment.AddTask(primer);

            // The fill depends on the cycle: a first cycle gives 4 * 1000 = 4000 here plus a
            // second transfer of 5000 below, 9000 in all; later cycles give a single transfer of
            // 250 + 3 * 1000 = 3250.
            var buffer = new TransferBufferToReservoir(FluidicsInstrument, "Title", "Desc",
                                                       FluidicsInstrument.ReservoirLeftB4,
                                                       firstCycle ? 4 * 1000 : 250 + 3 * 1000);
            m_experiment.AddTask(buffer);
            if (firstCycle)
            {
                buffer = new TransferBufferToReservoir(FluidicsInstrument, "Title", "Desc",
                                                       FluidicsInstrument.ReservoirLeftB4, 5 * 1000);
                m_experiment.AddTask(buffer);
            }
        }

        /// <summary>
        /// Appends one task that sends 4 * 1000 = 4000 of ACD to the waste port.
        /// </summary>
        public void BuildPrimeLineWithACD() { m_experiment.AddTask(new TransferACDToWastePort(FluidicsInstrument, "Primer1 - ACD", "Prime line with ACD", 4 * 1000)); }

        /// <summary>
        /// Appends one ACD-to-sample transfer of 2500; the description is built from the same
        /// volumeUl, so text and volume stay in step.
        /// </summary>
        public void BuildPrimeSampleLineWith2500ulACD(){
            int volumeUl = 2500;
            m_experiment.AddTask(new TransferACDToSample(FluidicsInstrument, "Prime Sample Line with ACD",
                                               $"Move {volumeUl}{CavroPumpUtils.MicroliterString} of ACD into the sample line", volumeUl, m_sampleChamber));
        }

        /// <summary>
        /// Draws 50 from the given plate well without dispensing, then runs three transfers from
        /// ReservoirRightB1 to the sample and ends with a staged dispense from the same reservoir.
        /// </summary>
        public void BuildDeliveryOfDAPI(Well plateWell)
        {
            Well reservoir = FluidicsInstrument.ReservoirRightB1;
            m_experiment.AddTask(new WellDrawOnlyNoDispense(FluidicsInstrument, "Mix DAPI (incl withdrawing 50ul)", "Draw 50 DAPI from WellPlate", plateWell, 50));
            var t1 = "Mix DAPI (incl withdrawing)";
            // These description texts are built from their own literal sums, not from the volume
            // arguments next to them, so changing a volume argument leaves the text as it was
            // unless it is edited too.
            string desc = $"Move {450 + 25}{CavroPumpUtils.MicroliterString} from 4x SSC to reservoir";
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, t1, desc, reservoir, 450, 500, 1, m_sampleChamber));
            desc = $"Move {450 + 25 + 50}{CavroPumpUtils.MicroliterString} from 4x SSC to reservoir";
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, t1, desc, reservoir, 550, 550, 1, m_sampleChamber));
            desc = $"Move {400 + 50}{CavroPumpUtils.MicroliterString} from 4x SSC to reservoir";
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, t1, desc, reservoir, 500, 500, 1, m_sampleChamber));
            // The first items, 200 + 200 = 400, equal the 400 passed to the task below; the second
            // items are 60000 and 0.
            var vols = new List<(int,int)>();
            vols.Add((200,60000));
            vols.Add((200, 0));
            desc = $"Move {100+450+50}{CavroPumpUtils.MicroliterString}, Mix, and fill back {450}{CavroPumpUtils.MicroliterString}";
            m_experiment.AddTask(new TransferResToSampleVaryDispense(FluidicsInstrument, t1, desc, reservoir, 400, vols, m_sampleChamber));
        }

        /// <summary>
        /// Appends one transfer from ReservoirLeftB4 into the sample, passing the same 5000 for
        /// both volume arguments and for the description.
        /// </summary>
        public void BuildWashSampleWithBuffer()
        {
            int volumeUl = 5000;
            Well reservoir = FluidicsInstrument.ReservoirLeftB4;
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, "Wash cycle sample with Buffer",
                       $"Move {volumeUl}{CavroPumpUtils.MicroliterString} of buffer into sample", reservoir, volumeUl, volumeUl, 1, m_sampleChamber));
        }

        /// <summary>
        /// Appends one 5000 transfer from ReservoirRightB1 into the sample; title and text take
        /// that reservoir's DisplayName.
        /// </summary>
        public void BuildPrimeSampleWith4xSSC()
        {
            Well reservoir = FluidicsInstrument.ReservoirRightB1;
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, $"Prime Sample with {reservoir.DisplayName}", $"Move {5000}{CavroPumpUtils.MicroliterString} from {reservoir.DisplayName}",reservoir, 5000, 5000, 1, m_sampleChamber));
        }

        /// <summary>
        /// Two steps on ReservoirLeftB4: a withdraw of 1000 to the waste port, then a 1000 transfer
        /// to the sample.
        /// </summary>
        public void BuildPrimeLineWithCodexBuffer()
        {
            Well reservoir = FluidicsInstrument.ReservoirLeftB4;
            m_experiment.AddTask(new ReservoirWithdrawer(FluidicsInstrument, "Prime Line with Buffer", $"Mix {reservoir.DisplayName} reservoir and draw to Waste Port", reservoir, 1000, 1000));
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, "Prime Line with Buffer", $"Move 1000µl from {reservoir.DisplayName}", reservoir, 1000, 1000, 1, m_sampleChamber));
        }

        /// <summary>
        /// Each of the three wells gives 200; the first two are moved to the sample, while well3 is
        /// only drawn through WellDrawOnlyNoDispense, so this method adds no dispense for it.
        /// </summary>
        public void BuildPickupReportersForCycle(Well well1, Well well2, Well well3)
        {
            m_experiment.AddTask(new TransferWellPlateToSample(FluidicsInstrument, "Pickup Well " + well1.DisplayName,
             $"Move {200}{CavroPumpUtils.MicroliterString} from Well {well1.DisplayName} to Sample", well1, 200, m_sampleChamber));
            m_experiment.AddTask(new TransferWellPlateToSample(FluidicsInstrument, "Pickup Well " + well2.DisplayName,
             $"Move {200}{CavroPumpUtils.MicroliterString} from Well {well2.DisplayName} to Sample", well2, 200, m_sampleChamber));
            m_experiment.AddTask(new WellDrawOnlyNoDispense(FluidicsInstrument, "Pickup Well " + well3.DisplayName,
             $"Move {200}{CavroPumpUtils.MicroliterString} from Well {well3.DisplayName}", well3, 200));
        }

        public void BuildDeliverAndIncubateReporter()
        {
            // The reservoir to use
            Well well = FluidicsInstrument.ReservoirLeftB4;
            // Two transfers from ReservoirLeftB4 to the sample come before the staged delivery:
            // the first passes 300 and 500, the second 400 and 400.
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, $"Prime Sample with {well.DisplayName}", $"Move {300}{CavroPumpUtils.MicroliterString} from {well.DisplayName}",
                                   well, 300, 500, 1, m_sampleChamber));
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, $"Prime Sample with {well.DisplayName}", $"Move {400}{CavroPumpUtils.MicroliterString} from {well.DisplayName}",
                                                     well, 400, 400, 1, m_sampleChamber));

            // Deliver and mix reporters
            var volMixFill = new List<(int, int)>();
            // Three stages whose first items total 150 + 200 + 200 = 550, the same 550 passed to
            // the task below; each second item is 15 * 60 * 1000 = 900000.
            volMixFill.Add((150, 15 * 60 * 1000));
            volMixFill.Add((200, 15 * 60 * 1000));
            volMixFill.Add((200, 15 * 60 * 1000));
            m_experiment.AddTask(new TransferResToSampleVaryDispense(FluidicsInstrument, $"Prime Sample with {well.DisplayName}",
                                                           $"Move {300 + 150}{CavroPumpUtils.MicroliterString} from {well.DisplayName}, Mix, and fill back {450}{CavroPumpUtils.MicroliterString}",
                                                           well, 550, volMixFill, m_sampleChamber));
            // Incubate using buffer in ACD
            m_experiment.AddTask(new TransferACDToSample(FluidicsInstrument, "Fill Sample chamber",
                       $"Move {5000}{CavroPumpUtils.MicroliterString} from ACD {FluidicsInstrument.ACDBufferBottle.DisplayName}", 5000, m_sampleChamber));
        }

        /// <summary>
        /// Two transfers from ReservoirRightB1 to the sample, 2000 then 3000, 5000 in all.
        /// </summary>
        public void BuildWashLineswith4xSSC()
        {
            Well reservoir = FluidicsInstrument.ReservoirRightB1;
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, $"Prime Sample Chamber with {reservoir.DisplayName}", $"Move {2000}{CavroPumpUtils.MicroliterString} from {reservoir.DisplayName}",
                                   reservoir, 2000, 2000, 1, m_sampleChamber));
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, $"Prime Sample Chamber with {reservoir.DisplayName}", $"Move {3000}{CavroPumpUtils.MicroliterString} from {reservoir.DisplayName}",
                                                     reservoir, 3000, 3000, 1, m_sampleChamber));
        }

        /// <summary>
        /// Same sequence and volumes as BuildDeliveryOfDAPI, but on the given cleaving well: draw
        /// 50 without dispensing, three transfers from ReservoirRightB1, then a staged dispense.
        /// </summary>
        public void BuildCleaving(Well cleavingWell)
        {
            Well well = FluidicsInstrument.ReservoirRightB1;
            m_experiment.AddTask(new WellDrawOnlyNoDispense(FluidicsInstrument, "Cleaving Task " + cleavingWell.DisplayName, $"Withdraw {50}{CavroPumpUtils.MicroliterString}", cleavingWell, 50));
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, $"Prime Sample with {well.DisplayName}", $"Move {300 + 150}{CavroPumpUtils.MicroliterString} from {well.DisplayName}",
                                                      well, 450, 500, 1, m_sampleChamber));
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, $"Prime Sample with {well.DisplayName}", $"Move {401 + 150}{CavroPumpUtils.MicroliterString} from {well.DisplayName}",
                                                      well, 550, 550, 1, m_sampleChamber));
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, $"Prime Sample with {well.DisplayName}", $"Move {350 + 150}{CavroPumpUtils.MicroliterString} from {well.DisplayName}",
                                                      well, 500, 500, 1, m_sampleChamber));
            // The first items again total 200 + 200 = 400, matching the 400 argument; unlike the
            // DAPI delivery, the first second item is 900000 instead of 60000.
            var volMixFill = new List<(int, int)>();
            volMixFill.Add((200, 15 * 60 * 1000));
            volMixFill.Add((200, 0));
            m_experiment.AddTask(new TransferResToSampleVaryDispense(FluidicsInstrument, $"Prime Sample with {well.DisplayName}",
                                                           $"Move {350 + 150 + 50}{CavroPumpUtils.MicroliterString}, Mix, and fill back {450}{CavroPumpUtils.MicroliterString}",
                                                           well, 400, volMixFill, m_sampleChamber));
        }

        /// <summary>
        /// Three steps: 2000 from the buffer bottle to the waste port, 2000 of buffer into the
        /// sample, then 1000 from ReservoirRightB1, which the local named well holds, into the
        /// sample.
        /// </summary>
        public void BuildWashAwayCleaving()
        {
            Well well = FluidicsInstrument.ReservoirRightB1;
            m_experiment.AddTask(new BufferWasher(FluidicsInstrument, "Prime line with buffer", "Prime with 1000ul of buffer to ACD line since it uses the same line as the wash", 2 * 1000));
            m_experiment.AddTask(new TransferBufferToSample(FluidicsInstrument, "Wash cycle sample with Buffer", $"Move {1000} of buffer into sample", 2000, m_sampleChamber));
            m_experiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, $"Prime Sample with {well.DisplayName}", $"Move {1000}{CavroPumpUtils.MicroliterString} from reservoir",
                                                     well, 1000, 1000, 1, m_sampleChamber));
        }

        /// <summary>
        /// Each of these three methods appends a single task that takes only the instrument.
        /// </summary>
        public void BuildDapiRobotTime() { m_experiment.AddTask(new RobotDapiTime(FluidicsInstrument)); }

        public void BuildReportersOnRobotTime() { m_experiment.AddTask(new RobotReportersOnTime(FluidicsInstrument)); }

        public void BuildReportersOffRobotTime() { m_experiment.AddTask(new RobotReportersOffTime(FluidicsInstrument)); }

        /// <summary>
        /// Build news about the current task and detailed operational task (shown only in Developer logging level)
        /// </summary>
        /// <param name="newsMsg">News message associated with task</param>
        /// <param name="detailsMsg">Details message associated with task</param>
        /// <param name="operationMsg">Detailed news operation</param>
        public void BuildNewsAndDetails(string newsMsg = "", string detailsMsg = "", string operationMsg = " ")
        {
            // The message task joins the same ordered list as the fluidic steps, so where it
            // appears follows the call order; operationMsg defaults to a single space, the other
            // two messages to empty strings.
            m_experiment.AddTask(new NewsAndDetailsTask(FluidicsInstrument, newsMsg, detailsMsg, operationMsg));
        }
    }
}
