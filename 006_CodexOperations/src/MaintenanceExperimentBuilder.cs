using System;

using Prinera.Fluidics;

namespace CodexOperations
{
    /// <summary>
    /// Class containing methods to build the specific wash on hardware methods.
    /// </summary>    
    public class MaintenanceExperimentBuilder : IMaintenanceBuilder
    {
        CodexExperiment m_experiment;
        private IInstrument m_Instrument;

        /// <summary>
        /// Constructor of the builder
        /// </summary>
        /// <param name="instrument"></param>
        public MaintenanceExperimentBuilder(IInstrument instrument)
        {
            // The instrument must be set before Reset, which builds the empty experiment against
            // it.
            setInstrument(instrument);
            Reset();
        }

        /// <summary>
        /// Get used FluidicsInstrument
        /// </summary>
        public IInstrument FluidicsInstrument
        {
            get { return m_Instrument; }
        }

        private void setInstrument(IInstrument instrument)
        {
            m_Instrument = instrument;
        }

        public CodexExperiment GetExperimentResult()
        {
            CodexExperiment buildExperiment = m_experiment;
            // Each result is handed out once; the builder starts fresh for the next build.
            Reset();
            return buildExperiment;
        }

        /// <summary>
        /// Reset the experiment result
        /// </summary>
        public void Reset()
        {
            m_experiment = new CodexExperiment(FluidicsInstrument);
        }

        /// <summary>
        /// Calls the appropriate method region to assemble a wash CODEX experiment based on the layout version of the instrument.
        /// </summary>
        public void BuildMaintenanceWash()
        {
            // Each layout has its own plumbing, so the wash steps are chosen by layout; any other
            // layout throws.
            switch (FluidicsInstrument.LayoutVersion)
            {
                case 1:
                    m_experiment = BuildWashLayout1();
                    return;

                case 2:
                    m_experiment = BuildWashLayout2();
                    return;

                default:
                    throw new IndexOutOfRangeException("Vast unknown instrument type detected.  Exiting.");
            }
        }

        /// <summary>
        /// Build a wash based on LayoutVersion 1 coded plumbing.
        /// </summary>
        /// <returns></returns>
        private CodexExperiment BuildWashLayout1()
        {
            // Water goes first, then buffer, then DMSO, each in its own task.
            CodexExperiment exp = new CodexExperiment(FluidicsInstrument);

            // tasks may raise an eception if they are unable to acquire a lock
            exp.AddTask(new TransferWaterToWastePort(FluidicsInstrument, "Water wash", "Wash the sample chamber with water.", 5000, 1));
            exp.AddTask(new TransferWaterToSample(FluidicsInstrument, "Water to sample", "Wash the sample with water", 5000, 1, FluidicsInstrument.SampleChamber));
            exp.AddTask(new BufferWasher(FluidicsInstrument, "Buffer wash", "Wash with Buffer", 5000));
            exp.AddTask(new DMSOWasher(FluidicsInstrument, "Wash DMSO", "Wash with DMSO", 5000));
            return exp;
        }

        /// <summary>
        /// Build a wash based on LayoutVersion 2 coded plumbing.
        /// </summary>
        /// <returns></returns>
        private CodexExperiment BuildWashLayout2()
        {
            CodexExperiment exp = new CodexExperiment(FluidicsInstrument);

            // tasks may raise an eception if they are unable to acquire a lock
            exp.AddTask(new TransferWaterToWastePort(FluidicsInstrument, "Water wash", "Wash the sample chamber with water.", 5000, 1));
            exp.AddTask(new TransferWaterToSample(FluidicsInstrument, "Water to sample", "Wash the sample with water", 5000, 1, FluidicsInstrument.SampleChamber));
            // Layout 2 has a second sample chamber, so it gets its own water pass.
            exp.AddTask(new TransferWaterToSample(FluidicsInstrument, "Water to sample", "Wash the sample with water", 5000, 1, FluidicsInstrument.SampleChamber2));
            exp.AddTask(new BufferWasher(FluidicsInstrument, "Buffer wash", "Wash with Buffer", 5000));
            // Layout 2 washes the CAB1, CAB2 and ACD lines to waste in place of the DMSO line.
            exp.AddTask(new TransferCAB1ToWastePort(FluidicsInstrument, "Wash with WasReagent1", "Wash line with WasReagent1", 5000));
            exp.AddTask(new TransferCAB2ToWastePort(FluidicsInstrument, "Wash with WasReagent2", "Wash line with WasReagent2", 5000));
            exp.AddTask(new TransferACDToWastePort(FluidicsInstrument, "Wash with WasReagent3", "Wash line with WasReagent3", 5000));
            return exp;
        }
    }
}
