/*
 * Builds the imaging and post-processing plan for a cartridge-mode experiment: one scan operation
 * per cycle, one registration task per cycle, and a final combine step. Scan operations are named
 * Startup1, then each normal cycle's well, then Startup2. Post-processing chains the cycles,
 * feeding each registration the previous cycle's output path. The first cycle gets a no-op and the
 * last a final blank-cycle task.
 */
using LibTIFF;
using Scanner.Data;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Lego.Core
{
    public class AcdRnaImagingMaker : ImagingRunMaker
    {
        public AcdRnaImagingMaker(Lego.Acquisition.ILegoSlideScanner scanner, Acapella.AcapellaEngine engine, FenteRia.ArrayPool<byte> pool,
            Mango.Data.MonoImageWithExtent<byte> sampleMask, Lego.Acquisition.SlideOverview slideOverview, Prinera.Fluidics.SampleChamber chamber)
            : base(scanner, engine, pool, sampleMask, slideOverview, chamber)
        {
        }

        public override IEnumerable<CodexScanOperation> CreateImagingRuns(TaskItem task, ExperimentDescription exp, bool isTma)
        {
            // The cast uses as, so a description of another type becomes null and fails at
            // acExp.Cycles.
            var acExp = exp as AcdRnaExperimentDescription;
            var imgCycles = acExp.Cycles.Where(e => e.Type == CycleType.Normal);
            // With normal wells A, B, C the list becomes Startup1, A, B, C, Startup2, so cycle 4
            // is named Startup2; a TotalCycleCount above the list length throws
            // ArgumentOutOfRangeException at names[cycle].
            var names = imgCycles.Select(e => e.WellName).ToList();
            names.Insert(0, "Startup1");
            names.Add("Startup2");

            var ops = new List<CodexScanOperation>();
            for (int cycle = 0; cycle < acExp.TotalCycleCount; ++cycle)
            {
                // The scan condition is recomputed on every iteration rather than once.
                var scanCondition = acExp.DescriptionWithScanConditions();
                var op = new CodexScanOperation(m_scanner, m_acapellaEngine
                        ,task.SlideId, task.StudyName, task.SequenceNumber, task.SampleDescription
                        ,acExp, m_focusChannel, m_sampleMask, m_overview
                        , cycle, scanCondition, names[cycle], m_arrayPool, task.Location.Slot, isTma
                        , LabelTextDecoder.BarcodeFormats.PDF417 );

                ops.Add(op);
            }

            return ops;
        }

        public override IEnumerable<IPostProcessingTask> CreatePostProcessingCycles(TaskItem task, ExperimentDescription exp)
        {
            //for now the ongoing code here only deals with one chamber
            int chamber = 0;
            //Create the channelMap based off the bands in the exp description
            var reporters =exp.MarkerTable[chamber].Keys.ToDictionary( e => e, e => { return m_scanner.GetExcitedFilterPair(e).ExcitedBand; });

            // Throws KeyNotFoundException when chamber 0's marker table has no StActive key; its
            // band goes to every registration task, while all other markers' bands become
            // registrationChannels.
            string previousOutputPath = reporters["StActive"];
            var registrationChannels = reporters.Where(e => e.Key != "StActive").Select(e => e.Value).ToArray();

            var postprocnames = new List<IPostProcessingTask>();

            var previousOutPath = String.Empty;
            // With TotalCycleCount 4, cycle 0 is a no-op, cycles 1 and 2 register, and cycle 3
            // gets the final blank-cycle task; a count of 1 yields only the no-op.
            for (int cycle = 0; cycle < exp.TotalCycleCount; ++cycle)
            {
                task.ImagingCycleIndex = cycle;   //this influcences GetScanPath hence GetPostProcessingIntermediatePath

                if (cycle == 0)
                {
                    postprocnames.Add(new RegisterNoOpPostProcessingTask());
                    // Cycle 0's raw scan path seeds the chain that later cycles register against.
                    previousOutPath = task.GetScanPath();
                }
                else if (cycle < exp.TotalCycleCount - 1)
                {
                    string outputPath = task.GetPostProcessingIntermediatePath(cycle);
                    string inputPath = task.GetScanPath();
                    postprocnames.Add(new RegisterPostProcessingTask(previousOutPath
                        , inputPath, outputPath, previousOutputPath, 0.5f, registrationChannels));
                    // Each registered output becomes the reference for the next cycle.
                    previousOutPath = outputPath;
                }
                else
                {
                    string outputPath = task.GetPostProcessingIntermediatePath(cycle);
                    string inputPath = task.GetScanPath();
                    postprocnames.Add(new RegisterFinalBlankCycleTask(previousOutPath
                        , inputPath, outputPath, previousOutputPath, null));
                }
            }

            return postprocnames;
        }

        public override IPostProcessingTask CreateFinalPostProcessing(TaskItem task, ExperimentDescription exp, SaturationProtectionType satProtectionType)
        {
            // Passes the same 0.5f value that the middle registration tasks receive.
            return MakeCombineStep(task, exp, satProtectionType, 0.5f);
        }

    }
}
