/*
 * Assembles the fluidics runs for a cartridge-mode experiment on chamber 1. A director issues step
 * sequences into a shared experiment builder, and each GetExperimentResult call after a sequence
 * yields one CodexExperiment. CreateExperiment produces the reporters-on runs first: two startup
 * runs, the middle cycles, then a bare run. It then produces the reporters-off runs (one per
 * cleaving well, with a bare run at each end) and finally a bare final run. Each run is taken from
 * the builder right after its director calls, so the order of those calls decides what lands in
 * each run.
 */
using Prinera.Fluidics;
using CodexOperations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Lego.Core
{
    /// <summary>
    /// Creates the codex experiments for cartridge mode experiments.
    /// </summary>
    public class AcdRnaFluidicsMaker : FluidicsOnlyMaker
    {
        /// <summary>
        /// Shared accumulator: the director writes steps into it and GetExperimentResult reads them
        /// out as one experiment.
        /// </summary>
        private AcdRnaExperimentBuilder m_acdRnaExperimentBuilder;
        private AcdRnaExperimentDescription m_acdRnaExpDescription;
        /// <summary>
        /// Wired to the builder in the constructor; every Build* call in this class goes through
        /// it.
        /// </summary>
        private AcdRnaDirector m_acdRnaDirector = new AcdRnaDirector();

        public AcdRnaFluidicsMaker(IInstrument fluidicsInstrument, SampleChamber sampleChamber, ExperimentDescription expDescription)
            : base(fluidicsInstrument, sampleChamber, expDescription)
        {
            // Only chamber index 1 is accepted; any other index aborts construction before the
            // builder exists.
            if (sampleChamber.Index != 1)
            {
                throw new ApplicationException("Cannot create a cartridge mode Codex with a chamber that is not chamber 1.");
            }

            m_acdRnaExperimentBuilder = new AcdRnaExperimentBuilder(m_fluidicsInstrument, m_sampleChamber);
            m_acdRnaDirector.AcdRnaBuilder = m_acdRnaExperimentBuilder;
            // A description that is not an AcdRnaExperimentDescription throws InvalidCastException
            // here.
            m_acdRnaExpDescription = (AcdRnaExperimentDescription)m_expDescription;
        }

        /// <summary>
        /// Builds the cleaving pads experiment.
        /// </summary>
        /// <returns>The CodexExperiment.</returns>
        public CodexExperiment BuildCleavingExperiment(Well cleavingWell)
        {
            // Reuses the reporters-off sequence for a single caller-supplied well, outside the
            // CreateExperiment flow.
            m_acdRnaDirector.BuildReportersOff(cleavingWell);
            return m_acdRnaExperimentBuilder.GetExperimentResult();
        }

        public override FluidicsOnlyExperiment CreateExperiment()
        {
            List<CodexExperiment> onRuns = MakeReportersOnRuns();
            List<CodexExperiment> offRuns = MakeReportersOffRuns();
            // The final run is built last and, in this class, ignores both lists passed to it.
            CodexExperiment finalExperiment = MakeFinalFluidicsRun(onRuns, offRuns);
            return new FluidicsOnlyExperiment(onRuns, offRuns, finalExperiment);
        }

        protected override List<CodexExperiment> MakeReportersOnRuns()
        {
            List<CodexExperiment> runs;
            CodexExperiment startup1, startup2, codex;
            IEnumerable<CodexExperiment> codexCycles;

            // Run order is fixed: startup 1, startup 2, the middle cycles, then a bare run; for
            // TotalCycleCount 5 that gives 2 + 2 + 1 = 5 runs.
            startup1 = MakeStartup1();
            startup2 = MakeStartup2();
            codexCycles = MakeCodexCycles();
            codex = new CodexExperiment(m_fluidicsInstrument);
            runs = new List<CodexExperiment>();
            runs.Add(startup1);
            runs.Add(startup2);
            if (codexCycles.Any())
            {
                runs.AddRange(codexCycles);
            }
            // The trailing run is built straight from the instrument with no director calls.
            runs.Add(codex);
            return runs;
        }

        private CodexExperiment MakeStartup1()
        {
            // Startup 1 primes lines with true, cleaves the setup well, delivers DAPI, washes with
            // AC1 and ends with an SSC prime.
            m_acdRnaDirector.BuildPrimeLines(true);
            m_acdRnaDirector.BuildReportersOff(Plate96Utils.GetWellFromName(m_acdRnaExpDescription.SetupCleavingWell.WellName));
            m_acdRnaDirector.BuildDeliverDapi(Plate96Utils.GetWellFromName(m_acdRnaExpDescription.DapiWellName));
            m_acdRnaDirector.BuildAC1Wash();
            m_acdRnaDirector.BuildSSCPrime();
            return m_acdRnaExperimentBuilder.GetExperimentResult();
        }

        private CodexExperiment MakeStartup2()
        {
            List<string> reportersWells;

            reportersWells = m_acdRnaExpDescription.FirstCycleReportWell;
            // Exactly three reporter wells are required because BuildReportersOn takes three
            // wells; two or four throw ArgumentException.
            if (reportersWells.Count != 3)
            {
                throw new System.ArgumentException("There must be three reporters.");
            }
            m_acdRnaDirector.BuildReportersOn(Plate96Utils.GetWellFromName(reportersWells[0]),
                                            Plate96Utils.GetWellFromName(reportersWells[1]),
                                            Plate96Utils.GetWellFromName(reportersWells[2]));
            m_acdRnaDirector.BuildSSCPrime();
            return m_acdRnaExperimentBuilder.GetExperimentResult();
        }

        private IEnumerable<CodexExperiment> MakeCodexCycles()
        {
            // The loop runs i from 2 to TotalCycleCount - 2; with TotalCycleCount 3 or less it
            // adds nothing, and with 6 it adds runs for i = 2, 3 and 4.
            List<CodexExperiment> cycles = new List<CodexExperiment>();
            List<string> reporterWells;

            //codex cycles for cycles 3 through the second to last
            for (int i = 2; i < m_acdRnaExpDescription.TotalCycleCount - 1; i++)
            {
                // Each cycle primes with false, delivers DAPI and primes SSC before its reporters
                // go on.
                m_acdRnaDirector.BuildPrimeLines(false);
                m_acdRnaDirector.BuildDeliverDapi(Plate96Utils.GetWellFromName(m_acdRnaExpDescription.DapiWellName));
                m_acdRnaDirector.BuildSSCPrime();

                // ReportersWells is indexed by cycle number, so it must hold an entry at every i
                // the loop reaches.
                reporterWells = m_acdRnaExpDescription.ReportersWells[i];
                if (reporterWells.Count != 3)
                {
                    throw new System.ArgumentException("There must be three reporters.");
                }
                m_acdRnaDirector.BuildReportersOn(Plate96Utils.GetWellFromName(reporterWells[0]),
                                                    Plate96Utils.GetWellFromName(reporterWells[1]),
                                                    Plate96Utils.GetWellFromName(reporterWells[2]));
                m_acdRnaDirector.BuildSSCPrime();

                // One experiment per cycle, taken after that cycle's closing SSC prime.
                cycles.Add(m_acdRnaExperimentBuilder.GetExperimentResult());
            }
            return cycles;
        }

        protected override List<CodexExperiment> MakeReportersOffRuns()
        {
            List<CodexExperiment> offRuns = new List<CodexExperiment>();

            // One reporters-off run per cleaving well, in list order; for three wells the list
            // ends with 3 + 2 = 5 runs once the bare runs are added.
            for (int i = 0; i < m_acdRnaExpDescription.CleavingWells.Count; ++i)
            {
                ExperimentDescription.CycleDescription cycleDesc = m_acdRnaExpDescription.CleavingWells[i];
                m_acdRnaDirector.BuildReportersOff(Plate96Utils.GetWellFromName(cycleDesc.WellName));
                offRuns.Add(m_acdRnaExperimentBuilder.GetExperimentResult());
            }

            //add a blank experiment to create an initial cycle with no cleaving
            offRuns.Insert(0, new CodexExperiment(m_fluidicsInstrument));

            //add a dummy cycle at the end to trigger postprocessing
            //for the last cycle
            offRuns.Add(new CodexExperiment(m_fluidicsInstrument));

            return offRuns;
        }

        /// <summary>
        /// Both lists are ignored; the result is always a new experiment made straight from the
        /// instrument.
        /// </summary>
        protected override CodexExperiment MakeFinalFluidicsRun(List<CodexExperiment> onRuns, List<CodexExperiment> offRuns)
        {
            //We can set the final fluidics run to do anything we want
            //for a normal codex experiment the last run is empty and at the
            //end of it the instrument parks
            return new CodexExperiment(m_fluidicsInstrument);
        }
    }
}
