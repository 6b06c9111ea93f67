/*
 * Builds the fluidics runs for the second instrument version, which uses a protein director and
 * builder bound to the given sample chamber. It has no chamber-index restriction. It follows the
 * same on, off, then final order as the first version, and its final emptying run is sized only
 * from reservoir 1.
 */
using Prinera.Fluidics;
using CodexOperations;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Core
{
  public class CodexV2FluidicsMaker : FluidicsOnlyMaker
  {
    ProteinDirector d = new ProteinDirector();
    ProteinExperimentBuilder builder;
    public CodexV2FluidicsMaker(
       IInstrument fluidicsInstrument,
       SampleChamber sampleChamber,
       ExperimentDescription expDescription) : base(fluidicsInstrument, sampleChamber, expDescription)
    {
      // Unlike the first version, this builder also receives the sample chamber.
      builder = new ProteinExperimentBuilder(m_fluidicsInstrument, m_sampleChamber);
      d.Builder = builder;
    }

    public override  FluidicsOnlyExperiment CreateExperiment()
    {
      var onRuns = MakeReportersOnRuns();
      var offRuns = MakeReportersOffRuns();
      CodexExperiment finalRun = MakeFinalFluidicsRun(onRuns, offRuns);

      return new FluidicsOnlyExperiment(onRuns, offRuns, finalRun);
    }
    protected override List<CodexExperiment> MakeReportersOnRuns()
    {
      List<CodexExperiment> allExps = new List<CodexExperiment>();
      for(int i = 0; i < m_expDescription.TotalCycleCount; i++)
      {
        var well = Plate96Utils.GetWellFromName(m_expDescription.Cycles[i].WellName);
        // As in the first version, the flag is true only for cycle 0.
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
        // Dehybridization is flagged on the last cycle instead of the first. With 4 cycles, only i
        // == 3 passes true.
        var isLastCycle = i == m_expDescription.TotalCycleCount - 1;
        d.BuildDehybridization(well, isLastCycle);
        // Each result is read straight after its build, before the director reuses the builder.
        allExps.Add(builder.GetExperimentResult());
      }
      return allExps;
    }

    protected override CodexExperiment MakeFinalFluidicsRun(List<CodexExperiment> onRuns, List<CodexExperiment> offRuns)
    {
      var allExps = new List<CodexExperiment>();
      allExps.AddRange(onRuns);
      allExps.AddRange(offRuns);
      // Only reservoir 1 is totalled, converted the same way: millilitres times 1000, truncated to
      // an int.
      int totalReservoir1Required = (int)(allExps.Sum((x) => x.GetReservoir1ContentsMl() ) * 1000);
      d.BuildFinalEmptyReservoir(totalReservoir1Required);

      return builder.GetExperimentResult();
    }
  }
}
