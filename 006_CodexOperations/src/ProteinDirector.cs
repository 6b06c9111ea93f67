/*
 * Drives an IProteinBuilder through fixed step sequences for a protein experiment: hybridization
 * and dehybridization for each cycle, tissue clearing, post-run cleaning and final reservoir
 * emptying. The Builder must be assigned before any Build method runs, since every method calls
 * through it. Each sequence is bracketed by NewsAndDetails steps that post a news line at the
 * start and log an operation marker at both start and end. The director only orders the calls; the
 * builder decides which tasks each call adds and holds the resulting experiment.
 */
using Prinera.Fluidics;

namespace CodexOperations
{
    public class ProteinDirector
    {
        //Builds a full protein experiment from start to finish
        private IProteinBuilder _builder;
        /// <summary>
        /// Write-only; if no builder is assigned, every Build method throws a
        /// NullReferenceException on its first call.
        /// </summary>
        public IProteinBuilder Builder 
        {
            set => this._builder = value;
        }

        public void BuildHybridization(Prinera.Fluidics.Well plateWell, bool firstCycle)
        {
            this._builder.BuildNewsAndDetails("Hyridizing oligos from " + Plate96Utils.GetPlate96WellName(plateWell),
                operationMsg: "Hybridize oligos ------------------------------------");

            if (firstCycle) 
                //Do this at most 1 time. Flush out the volume in the cannula lines using CAB2 prior to doing any injection routines
                this._builder.BuildPrimeBottleAndCannulaLines(this._builder.FluidicsInstrument.Cab2Bottle.ID);

            // firstCycle is passed on here as well; in ProteinExperimentBuilder it adds a second
            // CAB1 transfer of 5000 into the left reservoir on top of the usual 3150.
            this._builder.BuildSendCAB1ToReservoir1(firstCycle);
            this._builder.BuildPrimeSampleLineWithCAB1();
            this._builder.BuildDeliverReporter(plateWell);
            this._builder.BuildWashSampleWithCAB1();
            this._builder.BuildWashSampleWithPCBuffer();
            this._builder.BuildHybridizationRobotTime();
            
            this._builder.BuildNewsAndDetails(operationMsg: "Hybridize oligos done ------------------------------------");
        }

        public void BuildDehybridization(Prinera.Fluidics.Well plateWell, bool lastCycle)
        {
            this._builder.BuildNewsAndDetails("Dehybridizing oligos from " + Plate96Utils.GetPlate96WellName(plateWell),
                operationMsg: "Dehybridize oligos ------------------------------------");
            this._builder.BuildDyeDehybridization();
            // Only the last cycle adds the buffer push named for preventing siphoning, after the
            // CAB2 dehybridization steps.
            if (lastCycle)
                this._builder.BuildPreventSiphoning();
            this._builder.BuildDeHybridizationRobotTime();
            
            this._builder.BuildNewsAndDetails(operationMsg: "Dehybridize done ------------------------------------");
        }

        public void BuildPostExperimentClean()
        {
            this._builder.BuildNewsAndDetails("Clean up after experiment", operationMsg: "Post experiment cleanup ------------------------------------");
            this._builder.BuildWashCannula();
            this._builder.BuildWashCarrier();
            this._builder.BuildNewsAndDetails(operationMsg: "Post experiment cleanup done ------------------------------------");
        }

        public void BuildClearTissueStandalone()
        {
            this._builder.BuildNewsAndDetails("Clearing tissue", operationMsg: "Clearing tissue ------------------------------------");
            // Unlike hybridization, this standalone path primes the lines with CAB2 every time it
            // is called.
            this._builder.BuildPrimeBottleAndCannulaLines(this._builder.FluidicsInstrument.Cab2Bottle.ID);
            this._builder.BuildDyeDehybridization();
            this._builder.BuildPreventSiphoning();
            this._builder.BuildNewsAndDetails(operationMsg: "Clearing tissue done ------------------------------------");;

        }

        public void BuildFinalEmptyReservoir(int volumeUlRes1)
        {
            this._builder.BuildNewsAndDetails("Emptying left reservoir", operationMsg: "Emptying left reservoir ------------------------------------");
            var res1 = this._builder.FluidicsInstrument.ReservoirLeftB1;
            // Adds a fixed 2500 µL margin to the requested volume; for example, 8000 becomes 10500
            // µL to withdraw.
            int volume  = volumeUlRes1 + 2500;
            this.EmptyReservoirPumpVolume(res1, volume);
            this._builder.BuildNewsAndDetails(operationMsg: "Emptying left reservoir done ------------------------------------");
            
        }

        /// <summary>
        /// Builds volume / MAX_PUMP_VOLUME_UL withdrawals of 5000 µL each, then one more for the
        /// remainder volume % MAX_PUMP_VOLUME_UL. When the remainder is 0, a zero-volume withdrawal
        /// is still added. ProteinExperimentBuilder throws if the well's name does not contain the
        /// reservoir identifier.
        /// </summary>
        private void EmptyReservoirPumpVolume(Well well, int volume)
        {
            //Need to do extra steps to withdraw a volume larger than the max volume in one move
            var sPumpWithdrawals = volume / Instrument.MAX_PUMP_VOLUME_UL;
            var volToEmpty = volume % Instrument.MAX_PUMP_VOLUME_UL;
            for (var i = 0; i < sPumpWithdrawals; i++)
            {
                 this._builder.BuildEmptyReservoir(well, 5000);
            }
            this._builder.BuildEmptyReservoir(well, volToEmpty);
        }

    }
}
