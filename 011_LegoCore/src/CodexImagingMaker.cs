/*
 * Turns one task item and an experiment description into three pieces of work: one scan operation
 * per cycle, one registration post-processing task per cycle, and a final combine step. All of
 * them share the scanner, engine, array pool, sample mask, overview and sample chamber held by the
 * base class. Cycle 0 acts as the reference: its scan path becomes the baseline against which
 * every later cycle is registered. The last cycle gets a lighter final registration task. Building
 * post-processing rewrites the task item's ImagingCycleIndex as it goes, so the caller's item is
 * left pointing at the last cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lego.Acquisition;
using Scanner;
using Scanner.Data;

namespace Lego.Core
{
    /// <summary>
    /// Makes imaging runs and post-processing batches based on the given task information and experiment description.
    /// </summary>
    public class CodexImagingMaker : ImagingRunMaker
    {
        /// <summary>
        /// Adds no state of its own; every argument is stored by the base class and read back
        /// through its m_ fields.
        /// </summary>
        public CodexImagingMaker(ILegoSlideScanner scanner, Acapella.AcapellaEngine engine, FenteRia.ArrayPool<byte> pool,
            Mango.Data.MonoImageWithExtent<byte> sampleMask, SlideOverview slideOverview, Prinera.Fluidics.SampleChamber chamber)
            : base(scanner, engine, pool, sampleMask, slideOverview, chamber)
        {
        }

        /// <inheritdoc />
        public override IEnumerable<CodexScanOperation> CreateImagingRuns(TaskItem partialTaskItem,
            ExperimentDescription exp,
            bool isTma)
        {
            // Refuses to build runs when this maker's chamber is not the slot the task was placed
            // in, before any run is created.
            if (m_sampleChamber.Index != partialTaskItem.Location.Slot)
            {
                throw new ApplicationException(GuiText.e_sample_chamber_mismatch);
            }
            List<CodexScanOperation> imagingRuns = new List<CodexScanOperation>();
            // Computed once and passed unchanged to every cycle's scan operation.
            string description = exp.DescriptionWithScanConditions();

            for (int cycleIndex = 0; cycleIndex < exp.TotalCycleCount; ++cycleIndex)
            {
                // Each cycle's run is named after that cycle's well.
                string sequenceName = exp.Cycles[cycleIndex].WellName;
                imagingRuns.Add(new CodexScanOperation(m_scanner,
                    m_acapellaEngine,
                    partialTaskItem.SlideId,
                    partialTaskItem.StudyName,
                    partialTaskItem.SequenceNumber,
                    partialTaskItem.SampleDescription,
                    exp, m_focusChannel,
                    m_sampleMask,
                    m_overview,
                    cycleIndex,
                    description,
                    sequenceName,
                    m_arrayPool,
                    partialTaskItem.Location.Slot,
                    isTma,
                    LabelTextDecoder.BarcodeFormats.Code39));
            }

            // The list is built eagerly, so a count of TotalCycleCount runs is ready before any is
            // started.
            return imagingRuns;
        }

        /// <inheritdoc />
        public override IEnumerable<IPostProcessingTask> CreatePostProcessingCycles(TaskItem partialTaskItem,
            ExperimentDescription exp)
        {
            // Each channel key of the first marker-table row is mapped to the excited band the
            // scanner reports for it; later rows are not consulted.
            Dictionary<string, string> exposureChannels = exp.MarkerTable[0].Keys
                .ToDictionary(e => e, e => m_scanner.GetExcitedFilterPair(e).ExcitedBand);
            // The dictionary indexer throws if the DAPI reference channel is not among those keys.
            string dapiChannel = exposureChannels[Constants.c_dapi_reference];
            // Holds the bands of every non-DAPI channel, in key order, and is passed only to the
            // intermediate registration tasks.
            string[] markerBandPairs = exp.MarkerTable[0].Keys
                .Where(e => e != Constants.c_dapi_reference)
                .Select(e => exposureChannels[e])
                .ToArray();

            List<IPostProcessingTask> postProcessingTasks = new List<IPostProcessingTask>();

            // Progress is calculated as (NumCycles - 1 - CycleIndex)/(NumCycles - 1)
            float NumCyclesMinusOne = exp.TotalCycleCount - 1;
            // Filled on cycle 0 and reused as the reference for every later cycle.
            string baselinePath = string.Empty;
            for (int cycleIndex = 0; cycleIndex < exp.TotalCycleCount; ++cycleIndex)
            {
                // Set before the path getters below are called, so each cycle's paths are read
                // with its own index in place.
                partialTaskItem.ImagingCycleIndex = cycleIndex;

                // With one cycle only the no-op is produced; with two cycles, cycle 1 goes
                // straight to the final branch.
                if (cycleIndex == 0)
                {

                    // Create a no-op "post-processing" step for the base image here
                    postProcessingTasks.Add(new RegisterNoOpPostProcessingTask());

                    // Special case: baseline image is used as the reference in this round of processing
                    baselinePath = partialTaskItem.GetScanPath();
                }
                else if (cycleIndex < exp.TotalCycleCount - 1)
                {
                    // With 5 cycles the divisor is 4, so cycles 1, 2 and 3 get 0.75, 0.5 and 0.25.
                    float progress = (NumCyclesMinusOne - cycleIndex) / NumCyclesMinusOne;

                    string registeredPath = partialTaskItem.GetPostProcessingIntermediatePath(cycleIndex);
                    string unregisteredPath = partialTaskItem.GetScanPath();
                    postProcessingTasks.Add(new RegisterPostProcessingTask(baselinePath,
                        unregisteredPath,
                        registeredPath,
                        dapiChannel,
                        progress,
                        markerBandPairs));
                }
                else
                {
                    // Unlike the middle cycles, this task receives no progress value and no marker
                    // bands.
                    string registeredPath = partialTaskItem.GetPostProcessingIntermediatePath(cycleIndex);
                    string unregisteredPath = partialTaskItem.GetScanPath();

                    // Final cycle does not need to save an image out for input to subsequent cycles
                    postProcessingTasks.Add(new RegisterFinalBlankCycleTask(baselinePath, unregisteredPath, registeredPath, dapiChannel));
                }
            }

            return postProcessingTasks;
        }

        /// <inheritdoc />
        public override IPostProcessingTask CreateFinalPostProcessing(TaskItem partialTaskItem, ExperimentDescription expDescription, SaturationProtectionType saturationProtectionType)
        {
            // Delegates entirely to the base class's combine step.
            return MakeCombineStep(partialTaskItem, expDescription, saturationProtectionType);
        }


    }
}
