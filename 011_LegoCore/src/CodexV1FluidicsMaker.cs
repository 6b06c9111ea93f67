/*
 * Builds the fluidics runs for the first instrument version. A shared director writes each run
 * into a single builder, and the result is read back after every build call. CreateExperiment
 * makes the reporters-on runs, then the reporters-off runs, and finally an emptying run sized from
 * both lists.
 */
using Prinera.Fluidics;
using CodexOperations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Core
{
  public class CodexV1FluidicsMaker : FluidicsOnlyMaker
  {
    /// <summary>
    /// The director and the builder form a pair. Each Build call must be followed by
    /// GetExperimentResult before the next Build.
    /// </summary>
    CodexDirector d = new CodexDirector();
    CodexExperimentBuilder builder;
    public CodexV1FluidicsMaker(
        IInstrument fluidicsInstrument,
        SampleChamber sampleChamber,
        ExperimentDescription expDescription) : base(fluidicsInstrument, sampleChamber, expDescription)
    {
      // Any chamber whose Index is not 0 is rejected before a builder exists.
      if(sampleChamber.Index != 0)
      {
        throw new ApplicationException("Only slot 1 valid for v1");
      }
      builder = new CodexOperations.CodexExperimentBuilder(m_fluidicsInstrument);
      d.CodexBuilder = builder;
    }

    public override  FluidicsOnlyExperiment CreateExperiment()
    {
      var onRuns = MakeReportersOnRuns();
      var offRuns = MakeReportersOffRuns();
      // The final run needs both lists, so it must be built last.
      CodexExperiment finalRun = MakeFinalFluidicsRun(onRuns, offRuns);

      return new FluidicsOnlyExperiment(onRuns, offRuns, finalRun);
    }
    protected override List<CodexExperiment> MakeReportersOnRuns()
    {
      List<CodexExperiment> allExps = new List<CodexExperiment>();
      // Cycles is indexed from 0 to TotalCycleCount - 1, so it must hold at least that many
      // entries.
      for(int i = 0; i < m_expDescription.TotalCycleCount; i++)
      {
        var well = Plate96Utils.GetWellFromName(m_expDescription.Cycles[i].WellName);
        // The flag is true only for the first cycle.
        d.BuildHybridization(well, i == 0);
        allExps.Add(builder.GetExperimentResult());
      }
      return allExps;
    }

    protected override List<CodexExperiment> MakeReportersOffRuns()
    {
      List<CodexExperiment> allExps = new List<CodexExperiment>();
      for(int i = 0; i < m_expDescription.TotalCycleCount; i++)
      {
        var well = Plate96Utils.GetWellFromName(m_expDescription.Cycles[i].WellName);
        d.BuildDeHybridization(well, i == 0);
        allExps.Add(builder.GetExperimentResult());
      }
      return allExps;
    }

    protected override CodexExperiment MakeFinalFluidicsRun(List<CodexExperiment> onRuns, List<CodexExperiment> offRuns)
    {
      var allExps = new List<CodexExperiment>();
      allExps.AddRange(onRuns);
      allExps.AddRange(offRuns);
      // Sums reservoir contents in millilitres over all on and off runs, multiplies by 1000 and
      // truncates. For example, 2.5 + 1.2504 = 3.7504 becomes 3750.
      int totalReservoir1Required = (int)(allExps.Sum((x) => x.GetReservoir1ContentsMl()) * 1000);
      int totalReservoir2Required = (int)(allExps.Sum((x) => x.GetReservoir2ContentsMl()) * 1000);

      d.BuildFinalEmptyReservoir(totalReservoir1Required, totalReservoir2Required);

      return builder.GetExperimentResult();
    }
  }
}
