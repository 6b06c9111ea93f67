using Prinera.Fluidics;


namespace CodexOperations
{
    /// <summary>
    /// This class directs what builders to call to build up a Codex Experiment.
    /// </summary>
    public class CodexDirector
    {
        public ICodexBuilder CodexBuilder { set { m_codexBuilder = value; } }
        private ICodexBuilder m_codexBuilder;


        /// <summary>
        /// Builds an experiment to perform hybridization
        /// </summary>
        /// <param name="plateWell"> If Non null we fetch the reporters from this well, otherwise from reservoir </param>
        /// <param name="firstCycle"> First cycle of experiment will have a larger volume. </param>
        public void BuildHybridization(Well plateWell, bool firstCycle)
        {
            m_codexBuilder.BuildNewsAndDetails("Hybridization", string.Empty, "Building Hybridization");
            // The DMSO bottle ID is passed as the backfill source for zeroing the pump.
            m_codexBuilder.BuildZeroPump((m_codexBuilder.FluidicsInstrument.DmsoBottle).ID);
            m_codexBuilder.BuildLinePrimer();
            m_codexBuilder.BuildDMSONinetyMaker();
            m_codexBuilder.BuildDMSOTwentyMaker();
            m_codexBuilder.BuildIncubator(180);
            m_codexBuilder.BuildPrimeSampleLineWith20DMSO();
            m_codexBuilder.BuildNewsAndDetails("Hybridization " + Plate96Utils.GetPlate96WellName(plateWell), string.Empty, string.Empty);
            m_codexBuilder.BuildReporterDeliverer(plateWell);
            m_codexBuilder.BuildWashSampleWith20DMSO(firstCycle);
            m_codexBuilder.BuildWashSampleWithBuffer();
            m_codexBuilder.BuildHybridizationRobotTime();
            m_codexBuilder.BuildNewsAndDetails(string.Empty, string.Empty, "Hybridization Built");
        }


        /// <summary>
        /// Builds an experiment to perform dehybridization
        /// </summary>
        /// <param name="plateWell"> If Non null reporters are dehybridized from this well, otherwise reservoir </param>
        /// <param name="firstCycle"> First cycle of experiment will not cause syphoning </param>
        public void BuildDeHybridization(Well plateWell, bool firstCycle)
        {
            m_codexBuilder.BuildNewsAndDetails("DeHybridization " + Plate96Utils.GetPlate96WellName(plateWell) , string.Empty, "Building DeHybridization");
            m_codexBuilder.BuildDehybridization();
            // Reservoirs are emptied on every cycle except the first, as the firstCycle parameter
            // describes.
            if (!firstCycle)
            {
                m_codexBuilder.BuildEmptyReservoirs(200, 1480);
            }
            m_codexBuilder.BuildPreventSyphoning();
            m_codexBuilder.BuildDeHybridizationRobotTime();
            m_codexBuilder.BuildNewsAndDetails(string.Empty, string.Empty, "DeHybridization Built");
        }

        /// <summary>
        /// Builds an experiment to perform washes, using both PBS and DIW
        /// </summary>
        public void BuildPostExperimentClean()
        {
            m_codexBuilder.BuildNewsAndDetails("PostExperimentClean", string.Empty, "Building PostExperimentClean");
            m_codexBuilder.BuildWashCannula();
            m_codexBuilder.BuildWashCarrier();
            m_codexBuilder.BuildNewsAndDetails(string.Empty, string.Empty, "Building PostExperimentClean Done");
        }

        /// <summary>
        /// Builds an experiment to perform clear tissue only pumping operations.
        /// </summary>
        public void BuildClearTissueStandalone()
        {
            // The reservoirs are emptied four times with 5000µl each both before and after
            // clearing; one count drives both loops.
            int totalRepeats = 4;
            for (int ind=0; ind < totalRepeats; ind++)
            {
                m_codexBuilder.BuildEmptyReservoirs(5000, 5000);
            }

            m_codexBuilder.BuildZeroPump((m_codexBuilder.FluidicsInstrument.DmsoBottle).ID);
            m_codexBuilder.BuildLinePrimer();
            m_codexBuilder.BuildDMSONinetyMaker();
            m_codexBuilder.BuildDMSOTwentyMaker();
            m_codexBuilder.BuildIncubator(180);
            m_codexBuilder.BuildPrimeSampleLineWith20DMSO();
            m_codexBuilder.BuildDehybridization();
            for (int finalRepeats = 0; finalRepeats < totalRepeats; finalRepeats++)
            {
                m_codexBuilder.BuildEmptyReservoirs(5000, 5000);
            }
            m_codexBuilder.BuildPreventSyphoning();
            m_codexBuilder.BuildClearTissueRobotTime();
        }

        /// <summary>
        /// Withdraw all liquid in tubings for final save => refound reservoir fluids for next instrument use.
        /// </summary>
        /// <param name="volumeUlRes1">DIW Volume in Reservoir</param>
        /// <param name="volumeUlRes2">DIW Volume in Reservoir</param>
        public void BuildFinalEmptyReservoir(int volumeUlRes1, int volumeUlRes2)
        {
            m_codexBuilder.BuildNewsAndDetails("Empty Reservoir", string.Empty, "Instrument wash (final step of experiment): withdrawing all reagent lines.");
            // Each reservoir is pumped for its stated volume plus 2500µl, so line contents beyond
            // the reservoir are withdrawn as well.
            int volMax = 2500;
            Well wellRes1 = m_codexBuilder.FluidicsInstrument.ReservoirLeftB1;
            int dispenseVolume = volumeUlRes1;
            int pumpVolume = dispenseVolume + volMax ;
            BuildEmptyReservoirForLongPumps(wellRes1, pumpVolume);
            Well wellRes2 = m_codexBuilder.FluidicsInstrument.ReservoirLeftB2;
            dispenseVolume = volumeUlRes2;
            pumpVolume = dispenseVolume + volMax;
            BuildEmptyReservoirForLongPumps(wellRes2, pumpVolume);
            m_codexBuilder.BuildNewsAndDetails(string.Empty, string.Empty, "Reservoir Empty Built");
        }
        private void BuildEmptyReservoirForLongPumps(Well well, int volume)
        {
            // Splits the volume into whole strokes and a remainder. For example, with a 5000µl
            // maximum, 7500µl gives one full stroke and a 2500µl stroke. Each full stroke is
            // hardcoded at 5000 and does not follow MAX_PUMP_VOLUME_UL.
            int pumpFullX = volume / Instrument.MAX_PUMP_VOLUME_UL;
            int lastPumpVolume = volume % Instrument.MAX_PUMP_VOLUME_UL;
            for (int i = 0; i < pumpFullX; i++)
            {
                m_codexBuilder.BuildEmptyReservoir(well, 5000);
            }
            int pumpVolume2 = lastPumpVolume;
            // Runs even when the remainder is 0, so an exact multiple still adds a zero-volume
            // empty task.
            m_codexBuilder.BuildEmptyReservoir(well, pumpVolume2);
        }
    }
}
