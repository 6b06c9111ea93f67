using System;
using System.Collections.Generic;
using System.Linq;
using Prinera.Fluidics;
using CodexOperations;

namespace Lego.Core
{
    /// <summary>
    /// Fluidics product of a mock experiment. Supplies everything needed to run an experiment on the Scantrex.
    /// Tasks are very versatile (TakeOutSlide, LogMessage, WashChamber, Dispense, Delay).
    /// 
    /// Used for cycles, staining, wash and other fluidics related steps, but not entire experiments (imaging focused).
    /// The LEGO instrument has its own workflow for this class.
    /// </summary>
    public class FluidicsOnlyExperiment
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="reportersOnCycles"></param>
        /// <param name="reportersOffCycles"></param>
        /// <param name="finalFluidics"></param>
        public FluidicsOnlyExperiment(IEnumerable<CodexExperiment> reportersOnCycles,
                                      IEnumerable<CodexExperiment> reportersOffCycles,
                                      CodexExperiment               finalFluidics)
        {
            //Just make sure the 'on' and 'off' have equal counts. They should be equal.
            if (reportersOnCycles.Count() != reportersOffCycles.Count())
            {
                // Each on cycle pairs with an off cycle, so unequal counts are rejected before any
                // tasks are built. Count() enumerates both sequences here, and again when tasks
                // are built.
                throw new ArgumentException("reportersOnCycles and reportersOffCycles must have equal count");
            }

            ReportersOnCycles = reportersOnCycles;
            ReportersOffCycles = reportersOffCycles;
            FinalFluidics = finalFluidics;

            // Tasks are built once from the sequences as they are now; later changes to a lazily
            // evaluated source are not reflected in the task list.
            BuildTasks();
        }

        /// <summary>
        /// All tasks associated with this experiment
        /// </summary>
        public IEnumerable<CodexExperiment> ReportersOnCycles { get; }

        /// <summary>
        /// All tasks associated with this experiment
        /// </summary>
        public IEnumerable<CodexExperiment> ReportersOffCycles { get; }

        /// <summary>
        /// All tasks associated with the final fluidics, removing the fluorescent reporters
        /// </summary>
        public CodexExperiment FinalFluidics { get; }

        /// <summary>
        /// Helper
        /// Does not actually work at the moment.
        /// For now, must get ml volumes from the ejector wizard.
        /// </summary>
        /// <returns></returns>
        public double GetMlNeeded(Bottle bottle) => m_fluidicsTasks.Sum(e => e.MicroLitersToDraw(bottle)) / 1000D;

        /// <summary>
        /// @VisibleForTesting
        /// </summary>
        public double GetWasteMlProduced() => m_fluidicsTasks.Sum(e => e.MicroLitersWasteProduced()) / 1000D;

        //Order matters here!
        private void BuildTasks()
        {
            // All on cycles are queued before any off cycle, and the final fluidics come last; the
            // volume and waste sums do not depend on this order, but the task list does.
            ReportersOnCycles.ToList().ForEach(e => m_fluidicsTasks.AddRange(e.GetTasks()));
            ReportersOffCycles.ToList().ForEach(e => m_fluidicsTasks.AddRange(e.GetTasks()));
            // FinalFluidics must not be null, or building the tasks throws.
            m_fluidicsTasks.AddRange(FinalFluidics.GetTasks());
        }

        /// <summary>
        /// Filled only by BuildTasks during construction, so the totals below reflect the cycles
        /// passed to the constructor.
        /// </summary>
        private readonly List<IFluidicsTask> m_fluidicsTasks = new List<IFluidicsTask>();
    }
}
