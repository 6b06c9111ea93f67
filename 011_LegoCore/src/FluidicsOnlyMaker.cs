/*
 * Abstract base that keeps the fluidics instrument, sample chamber and experiment description for
 * subclasses, which build the reporters-on, reporters-off and final fluidics runs and return a
 * FluidicsOnlyExperiment from CreateExperiment.
 */
using System.Collections.Generic;
using Prinera.Fluidics;
using CodexOperations;

namespace Lego.Core
{
    /// <summary>
    /// This class is the base class for a fluidics only experiment
    /// </summary>
    public abstract class FluidicsOnlyMaker
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="fluidicsInstrument"></param>
        /// <param name="sampleChamber"></param>
        /// <param name="expDescription"></param>
        public FluidicsOnlyMaker(IInstrument fluidicsInstrument, SampleChamber sampleChamber, ExperimentDescription expDescription)
        {
            m_fluidicsInstrument = fluidicsInstrument;
            m_sampleChamber = sampleChamber;
            m_expDescription = expDescription;
        }
        protected readonly IInstrument m_fluidicsInstrument;
        protected readonly SampleChamber m_sampleChamber;
        protected readonly ExperimentDescription m_expDescription;
        public abstract FluidicsOnlyExperiment CreateExperiment();
        /// <summary>
        /// When the on and off lists are passed to FluidicsOnlyExperiment, their counts must match
        /// or its constructor throws ArgumentException.
        /// </summary>
        protected abstract List<CodexExperiment> MakeReportersOnRuns();
        protected abstract List<CodexExperiment> MakeReportersOffRuns();
        /// <summary>
        /// FluidicsOnlyExperiment queues this run's tasks after every on and off cycle task.
        /// </summary>
        protected abstract CodexExperiment             MakeFinalFluidicsRun(List<CodexExperiment> onRuns, List<CodexExperiment> offRuns);
    }
}
