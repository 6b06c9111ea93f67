/*
 * Base for classes that turn an experiment description into scan operations and post-processing
 * tasks; subclasses supply the three factory methods and share the scanner, engine, pool, sample
 * mask, overview and chamber given to the constructor. MakeCombineStep builds one combine task for
 * the whole experiment. It sets ImagingCycleIndex on the caller's task item for each cycle, reads
 * the scan or intermediate path for that cycle, and records which excited bands to keep and how
 * much to subtract. It also replaces the item's Protocol and leaves its ImagingCycleIndex at -1.
 */
using Prinera.Fluidics;
using FenteRia;
using Mango.Data;
using Scanner.Data;
using Lego.Acquisition;
using Dralaren.Acquisition;
using Acapella;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Core
{
    public abstract class ImagingRunMaker
    {
        protected readonly ILegoSlideScanner m_scanner;
        protected readonly AcapellaEngine m_acapellaEngine;
        protected readonly ArrayPool<byte> m_arrayPool;
        protected MonoImageWithExtent<byte> m_sampleMask;
        protected SlideOverview m_overview;
        protected readonly SampleChamber m_sampleChamber;
        protected readonly string m_overviewChannel;
        protected readonly string m_focusChannel;

        public abstract IEnumerable<CodexScanOperation> CreateImagingRuns(TaskItem partialTaskItem, ExperimentDescription exp, bool isTma);
        public abstract IEnumerable<IPostProcessingTask> CreatePostProcessingCycles(TaskItem partialTaskItem, ExperimentDescription exp);
        public abstract IPostProcessingTask CreateFinalPostProcessing(TaskItem partialTaskItem, ExperimentDescription exp, SaturationProtectionType saturationProtectionType);

        protected ImagingRunMaker(ILegoSlideScanner scanner, AcapellaEngine engine, ArrayPool<byte> pool,
            MonoImageWithExtent<byte> sampleMask, SlideOverview slideOverview, SampleChamber chamber)
        {
            m_scanner = scanner;
            m_acapellaEngine = engine;
            m_arrayPool = pool;
            m_sampleMask = sampleMask;
            m_overview = slideOverview;
            m_sampleChamber = chamber;

            // Both the overview channel and the focus channel are fixed to DAPI, whatever the
            // scanner offers.
            m_overviewChannel = "DAPI";
            m_focusChannel = "DAPI";
        }

        /// <summary>
        /// Builds one combine task from all cycles. Cycle 0 provides only the DAPI focus channel.
        /// Each later normal cycle provides its normal-marker channels, and these are listed as
        /// biomarker names in the output.
        /// </summary>
        protected virtual IPostProcessingTask MakeCombineStep(TaskItem partialTaskItem, ExperimentDescription exp,
            SaturationProtectionType satProtectionType, float? forceSubtractAmount = null)
        {
            var orderedLogicalChannels = ChannelNameUtilities.ChannelsInAcquisitionOrder(m_scanner, exp.ExposureTable[0].Keys);
            // Held as a float so that i / cyclesMinusOne divides without truncation; with 5 cycles
            // it is 4, and cycle 2 gets 2 / 4 = 0.5. With one cycle it is 0, but cycle 0 never
            // divides.
            float cyclesMinusOne = exp.TotalCycleCount - 1;

            // Maps each logical channel in cycle 0's exposure table to the excited band of its
            // filter pair, which is the name the combine inputs use for channels.
            Dictionary<string, string> channelMap = orderedLogicalChannels.ToDictionary(str => str, str => m_scanner.GetExcitedFilterPair(str).ExcitedBand);
            // Throws KeyNotFoundException if the exposure table has no DAPI channel.
            string focusChannelExcitedBand = channelMap["DAPI"];
            var combineInputs = new List<CombinePostProcessingTask.InputDescription>();
            List<string> outputChannels = new List<string>();

            // Uses the objective named 40x with the experiment's binning for both resolutions of
            // the new protocol.
            AcqResolution res = new AcqResolution(m_scanner.ScopeInfo.GetObjectiveByName("40x"), exp.ScanResolution.Binning);
            partialTaskItem.Protocol = new Protocol(string.Empty, EImagingMode.im_Fluorescence, res, res);
            partialTaskItem.Protocol.ScanSaturationProtectionType = satProtectionType;
            partialTaskItem.ImagingCycleIndex = 0;
            string outputSubDir = TaskUtilities.GetPostProcessingIntermediatePath(partialTaskItem, exp.TotalCycleCount - 1);

            for (int i = 0; i < exp.TotalCycleCount; i++)
            {
                // The index is set on the shared item before each path lookup below, because those
                // lookups take only the item.
                partialTaskItem.ImagingCycleIndex = i;
                CombinePostProcessingTask.InputDescription input = new CombinePostProcessingTask.InputDescription();
                if (i == 0)
                {
                    // This is the big one, so start with source from the scan
                    string path = TaskUtilities.GetScanPath(partialTaskItem);
                    input.Path = path;
                    input.ChannelsToKeep = new string[] { focusChannelExcitedBand };
                    input.SubtractAmount = 0;
                    combineInputs.Add(input);

                    outputChannels.Add("DAPI"); // DAPI focus point is always 0th channel
                }
                else if (exp.Cycles[i].Type == CycleType.Normal)
                {
                    // Keeps acquisition order but drops DAPI and any channel whose marker in this
                    // cycle is not Normal; a cycle left with no channels adds no input.
                    List<string> channels = orderedLogicalChannels.Except(new string[] { "DAPI" })
                                                                  .Where(s => exp.MarkerTable[i][s].MarkerType == MarkerType.Normal)
                                                                  .ToList();
                    if (channels.Any())
                    {
                        input.Path = TaskUtilities.GetPostProcessingIntermediatePath(partialTaskItem, i);
                        input.ChannelsToKeep = channels.Select(s => (channelMap[s])).ToArray();
                        input.SubtractAmount = i / cyclesMinusOne;

                        // A forced amount replaces the i / (n - 1) ramp for every later cycle.
                        float subtractAmount = (forceSubtractAmount.HasValue) ? forceSubtractAmount.Value : i / cyclesMinusOne;
                        input.SubtractAmount = subtractAmount;

                        combineInputs.Add(input);
                        // Output names follow input order: DAPI first, then each kept cycle's
                        // biomarkers in channel order.
                        outputChannels.AddRange(channels.Select(s => exp.MarkerTable[i][s].Biomarker));
                    }
                }
            }

            // -1 is set before the results path lookup and is not restored, so the caller's item
            // keeps it.
            partialTaskItem.ImagingCycleIndex = -1;
            string imagePath = TaskUtilities.GetScanResultsPath(partialTaskItem);

            IPostProcessingTask combineStep = new CombinePostProcessingTask(combineInputs, outputSubDir, imagePath, outputChannels.ToArray(),
                8191, partialTaskItem.Protocol.ScanSaturationProtectionType, exp.TotalCycleCount, null);
            return combineStep;
        }
    }
}
