/*
 * Implements IProteinBuilder by turning each Build call into one or more concrete fluidics tasks,
 * appended in call order to a CodexExperiment the builder owns. The volumes, rates and task names
 * for each step are fixed here, while the instrument and sample chamber given to the constructor
 * are shared by every task. GetExperimentResult hands back the accumulated experiment and starts a
 * fresh empty one, so the same builder can assemble several experiments one after another. Reset
 * can also be called directly to discard the steps added so far.
 */
using System;
using Prinera.Fluidics;
using System.Collections.Generic;
using System.Linq;

namespace CodexOperations
{
    public class ProteinExperimentBuilder : IProteinBuilder
    {
        /// <summary>
        /// Holds the experiment under construction; Reset replaces it, and it is never null once
        /// the constructor has finished.
        /// </summary>
        private CodexExperiment _protExp;
        private SampleChamber _sampleChamber;

        private IInstrument _instrument;
        public IInstrument FluidicsInstrument => this._instrument;
        
        public ProteinExperimentBuilder(IInstrument instrument, SampleChamber sampleChamber)
        {
            // The instrument must be set before Reset, because Reset creates the experiment from
            // FluidicsInstrument; swapping the two lines would build it with a null instrument.
            this.SetInstrument(instrument);
            this._sampleChamber = sampleChamber;
            Reset();
        }
        private void SetInstrument(IInstrument instr)
        {
            this._instrument = instr;
        }
        public CodexExperiment GetExperimentResult()
        {
            // The reference is cached before Reset replaces the field, so the caller gets the
            // finished experiment and any later Build calls go into a new one.
            var protExpCached = this._protExp;
            this.Reset();
            return protExpCached;
        }
        public void Reset()
        {
            this._protExp = new CodexExperiment(this.FluidicsInstrument);
        }
        /// <summary>
        /// backfillBottleName receives the CAB2 bottle ID from ProteinDirector. Adds four tasks in
        /// a fixed order: zero the pump to waste, then prime the bottle line with buffer, the CAB2
        /// line and the CAB1 waste line, with 3000 each.
        /// </summary>
        public void BuildPrimeBottleAndCannulaLines(string backfillBottleName)
        {
       
            //Zero out the pump of CAB2 volume at the start of experiment
            this._protExp.AddTask(new ZeroPumpToWasteTask(this.FluidicsInstrument, backfillBottleName));

            //Prime the hybridization cannula line with waste from the beginning with buffer, our least valuable fluid
            this._protExp.AddTask(new BufferWasher(this.FluidicsInstrument,FluidicsTaskNames.PRIME_BOTTLE_LINE_NAME,
                FluidicsTaskNames.PRIME_BOTTLE_LINE_DESC, 3000));

            //Prime cannula line with CAB2
            this._protExp.AddTask(new TransferCAB2ToWastePort(this.FluidicsInstrument, FluidicsTaskNames.PRIME_CAB2_LINE_NAME,
                FluidicsTaskNames.PRIME_LINE_CAB2_DESC,3000));

            //Prime waste line with CAB1
            this._protExp.AddTask(new TransferCAB1ToWastePort(this.FluidicsInstrument, FluidicsTaskNames.PRIME_CAB1_LINE_NAME,
                FluidicsTaskNames.PRIME_LINE_CAB1_DESC,3000));
        }

        /// <summary>
        /// Always queues 3150 of CAB1 into the left reservoir; the first cycle queues a further
        /// 5000, so the first cycle sends 8150 in two tasks and later cycles send 3150 in one.
        /// </summary>
        public void BuildSendCAB1ToReservoir1(bool firstCycle)
        {
            this._protExp.AddTask(new TransferCAB1ToReservoir(this.FluidicsInstrument,
                FluidicsTaskNames.TRANSFER_CAB1_LEFT_RESERVOIR_NAME,
                FluidicsTaskNames.TRANSFER_CAB1_LEFT_RESERVOIR_DESC,
                this.FluidicsInstrument.ReservoirLeftB1,3150)
            );

            if (firstCycle)
                this._protExp.AddTask(new TransferCAB1ToReservoir(this.FluidicsInstrument,
                    FluidicsTaskNames.TRANSFER_CAB1_LEFT_RESERVOIR_NAME,
                    FluidicsTaskNames.TRANSFER_CAB1_LEFT_RESERVOIR_DESC,
                    this.FluidicsInstrument.ReservoirLeftB1, 5000)
                );
        }

        public void BuildPrimeSampleLineWithCAB1()
        {
            // Primes the sample line with 2500 of CAB1 through the sample chamber; the director
            // calls this before the reporter is delivered.
            this._protExp.AddTask(new TransferCAB1ToSample(this.FluidicsInstrument, FluidicsTaskNames.TRANSFER_CAB1_PRIME_NAME,
                FluidicsTaskNames.TRANSFER_CAB1_PRIME_DESC , 2500, this._sampleChamber)
            );
        }

       public void BuildDeliverReporter(Well plateWell)
        {

            // The sequence is: 220 from the plate well into the sample chamber, 200 from the left
            // reservoir at rate 200, a 500 withdrawal into the reservoir at 200, then the listed
            // dispenses and a final long dispense. Every reservoir dispense shares the
            // TRANSFER_REPORTER_SAMPLE name and description.
            this._protExp.AddTask(new TransferWellPlateToSample(this.FluidicsInstrument,
                FluidicsTaskNames.TRANSFER_REPORTER_PLATE_NAME,
                FluidicsTaskNames.TRANSFER_REPORTER_PLATE_DESC, plateWell, 220, this._sampleChamber)
            );

            string tskName = FluidicsTaskNames.TRANSFER_REPORTER_SAMPLE_NAME;
            string tskDesc = FluidicsTaskNames.TRANSFER_REPORTER_SAMPLE_DESC;
            
            this._protExp.AddTask(new TransferReservoirToSample(this.FluidicsInstrument, tskName, tskDesc,
                this.FluidicsInstrument.ReservoirLeftB1, 200, 200, 1,
                this._sampleChamber));

            this._protExp.AddTask(new ReservoirWithdrawer(this.FluidicsInstrument,
                FluidicsTaskNames.RESERVOIR_WITHDRAW_NAME,
                FluidicsTaskNames.RESERVOIR_WITHDRAW_DESC, 
                this.FluidicsInstrument.ReservoirLeftB1, 500, 200)
            );

            // Tuples are applied in list order as (volume, rate): 200 at 500, 1750 at 500, then
            // 100 at 100, each added as its own task.
            var dispenseSteps = new List<(int dispenseVolume, int dispenseRate)>
            {
                (200, 500),
                (1750, 500),
                (100, 100)
            };

            foreach (var step in dispenseSteps)
            {
                this._protExp.AddTask(new TransferReservoirToSample(this.FluidicsInstrument, tskName, tskDesc,
                    this.FluidicsInstrument.ReservoirLeftB1, step.dispenseVolume, step.dispenseRate,
                    1, this._sampleChamber));
            }
            
            //Long rate dispense
            this._protExp.AddTask(new TransferReservoirToSample(this.FluidicsInstrument, tskName, tskDesc,
                this.FluidicsInstrument.ReservoirLeftB1, 400, 100, 4,45000, this._sampleChamber));
        }

        /// <summary>
        /// Adds two tasks in order: a reservoir-to-sample step with volume 0 at rate 1250, then
        /// 5000 of CAB1 through the sample chamber.
        /// </summary>
        public void BuildWashSampleWithCAB1()
        {
            this._protExp.AddTask(new TransferReservoirToSample(this.FluidicsInstrument,
                FluidicsTaskNames.DRAW_RES_PRE_CAB1_NAME,
                FluidicsTaskNames.DRAW_RES_PRE_CAB1_DESC, 
                this.FluidicsInstrument.ReservoirLeftB1, 0, 1250, 1, this._sampleChamber));

            this._protExp.AddTask(new TransferCAB1ToSample(this.FluidicsInstrument,
                FluidicsTaskNames.TRANSFER_WASH_CAB1_NAME,
                FluidicsTaskNames.TRANSFER_WASH_CAB1_DESC, 5000, this._sampleChamber));           
        }

        public void BuildWashSampleWithPCBuffer()
        {
            this._protExp.AddTask(new TransferBufferToSample(this.FluidicsInstrument,
                FluidicsTaskNames.TRANSFER_WASH_BUFFER_NAME,
                FluidicsTaskNames.TRANSFER_WASH_BUFFER_DESC, 2500, this._sampleChamber));
        }

        public void BuildDyeDehybridization()
        {
            // Runs the cycle twice and adds five tasks on each pass: CAB2 into the sample, an
            // incubation of 60, a 1500 buffer wash, then CAB1 of 520 and of 1000. With the closing
            // CAB1 waste-port step, this method adds 11 tasks in all.
            for (var i = 0; i < 2; i++)
            {
                 this._protExp.AddTask(new TransferCAB2ToSample(this.FluidicsInstrument,
                FluidicsTaskNames.TRANSFER_CAB2_NAME,
                FluidicsTaskNames.TRANSFER_CAB2_DESC, 
                    1520, 520, 200, 6, 30, this._sampleChamber));

                this._protExp.AddTask(new Incubate(this.FluidicsInstrument, 60));    

                this._protExp.AddTask(new TransferBufferToSample(this.FluidicsInstrument,
                            FluidicsTaskNames.TRANSFER_DYE_WASH_NAME,
                            FluidicsTaskNames.TRANSFER_DYE_WASH_DESC,
                            1500, this._sampleChamber)
                );

                //Wiggle command
                this._protExp.AddTask(new TransferCAB1ToSample(this.FluidicsInstrument,
                    FluidicsTaskNames.TRANSFER_DEHYBE_WITHDRAW_NAME,
                    FluidicsTaskNames.TRANSFER_DEHYBE_WITHDRAW_DESC,
                    520, this._sampleChamber));
                
                this._protExp.AddTask(new TransferCAB1ToSample(this.FluidicsInstrument,
                    FluidicsTaskNames.TRANSFER_DEHYBE_WITHDRAW_NAME,
                    FluidicsTaskNames.TRANSFER_DEHYBE_WITHDRAW_DESC,
                    1000, this._sampleChamber));
            }

            // After both passes, 1000 of CAB1 is sent to the waste port under the prime-line name
            // and description.
            this._protExp.AddTask(new TransferCAB1ToWastePort(this.FluidicsInstrument,
                FluidicsTaskNames.PRIME_CAB1_LINE_NAME,
                FluidicsTaskNames.PRIME_LINE_CAB1_DESC,
                1000));
        }

        public void BuildPreventSiphoning()
        {
            // Uses the same buffer task type and names as the dye wash inside
            // BuildDyeDehybridization, but with 1000 instead of 1500.
            this._protExp.AddTask(new TransferBufferToSample(this.FluidicsInstrument,
                FluidicsTaskNames.TRANSFER_DYE_WASH_NAME,
                FluidicsTaskNames.TRANSFER_DYE_WASH_DESC, 1000, this._sampleChamber));
        }

        public void BuildEmptyReservoir(Well reservoirWell,int volumeUl = 5000)
        {
            // The check runs before anything is added, so a well that is not a reservoir throws
            // ArgumentException and leaves the experiment unchanged. The match is a substring test
            // on Name, not on DisplayName.
            if (!reservoirWell.Name.Contains(FluidicsTaskNames.RESERVOIR_IDENTIFIER))
                throw new ArgumentException("Well must be a reservoir", nameof(reservoirWell));

            // The task name is FINAL_WITHDRAW_NAME followed by the display name; the description
            // format receives the volume, the microliter unit string and the display name, in that
            // order.
            var withdrawTask = new ReservoirWithdrawer(this.FluidicsInstrument,
                FluidicsTaskNames.FINAL_WITHDRAW_NAME + reservoirWell.DisplayName,
                String.Format(FluidicsTaskNames.FINAL_WITHDRAW_DESC_FMT,volumeUl, CavroPumpUtils.MicroliterString, 
                reservoirWell.DisplayName), reservoirWell,
                volumeUl);

            this._protExp.AddTask(withdrawTask);
        }

        public void BuildNewsAndDetails(string newsMsg = "", string detailsMsg = "", string operationMsg = "")
        {
            // Each call adds a separate marker task, even when all three messages are empty.
            this._protExp.AddTask(new NewsAndDetailsTask(this.FluidicsInstrument, newsMsg, detailsMsg, operationMsg));
        }

        public void BuildHybridizationRobotTime()
        {
            //Used ONLY for CODEX. Estimates the time it will take for the robot arm to crop around the slides, image and return to the sample chamber for the start of the next hyb
            this._protExp.AddTask(new RobotHybTime(this.FluidicsInstrument));
        }

        public void BuildDeHybridizationRobotTime()
        {
            //Used ONLY for CODEX. Estimates the time it will take for the robot arm to move to the waste stack location
            this._protExp.AddTask(new RobotDehybTime(this.FluidicsInstrument));
        }

        /// <summary>
        /// Adds one water-to-waste-port task with the values 5000 and 3; in the director's cleanup
        /// it runs before BuildWashCarrier.
        /// </summary>
        public void BuildWashCannula()
        {
            //Wash between Experiments (Protein and Analysis executions) to get the cannula line clean
            this._protExp.AddTask(new TransferWaterToWastePort(this.FluidicsInstrument,
                FluidicsTaskNames.CANNULA_WASH_NAME,
                FluidicsTaskNames.CANNULA_WASH_DESC, 
                5000, 3));
        }

        /// <summary>
        /// Uses the same values as BuildWashCannula, but sends the water through the sample chamber
        /// instead of the waste port.
        /// </summary>
        public void BuildWashCarrier()
        {
            //Wash between Experiments (Protein and Analysis executions) to get the cannula line clean
            this._protExp.AddTask(new TransferWaterToSample(this.FluidicsInstrument,
                FluidicsTaskNames.CARRIER_WASH_NAME,
                FluidicsTaskNames.CARRIER_WASH_DESC,
                5000, 3,
                this._sampleChamber));
        }
    }
}
