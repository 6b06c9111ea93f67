/*
 * Assembles a full experiment plan by zipping the fluidics maker's per-cycle reporters-on and
 * reporters-off runs with one imaging scan and one post-processing task per cycle, then appending
 * a final fluidics run and one closing post-processing task. The constructor builds everything
 * once; the properties have private setters, so the plan is read-only to callers. The two totals
 * walk the per-cycle entries plus the final run: time adds every step, while waste adds only the
 * fluidics runs.
 */
using CodexOperations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Core
{
  public class CodexTaskFullExperiment
  {
    private IReadOnlyList<CodexTaskPerCycle> _CycleTasks;

    /// <summary>
    /// One entry per cycle, in the same order as the fluidics reporters-on runs.
    /// </summary>
    public IReadOnlyList<CodexTaskPerCycle> CycleTasks { get => _CycleTasks; private set => _CycleTasks = value; }

    private CodexExperiment _FinaleFluidicsRun;

    public CodexOperations.CodexExperiment FinalFluidicsRun { get => _FinaleFluidicsRun; private set => _FinaleFluidicsRun = value; }

    private IEnumerable<IPostProcessingTask> _FinalPostProcessingTasks;

    /// <summary>
    /// Holds exactly one task, the finishing task passed to the constructor.
    /// </summary>
    public IEnumerable<IPostProcessingTask> FinalPostProcessingTasks { get => _FinalPostProcessingTasks; private set => _FinalPostProcessingTasks = value; }
    
    private ExperimentDescription _ExperimentDescription;

    public ExperimentDescription ExperimentDescription { get => _ExperimentDescription; private set => _ExperimentDescription = value; }


    private string _ScanFolder;

    public string ScanFolder { get => _ScanFolder; private set => _ScanFolder = value; }

    public CodexTaskFullExperiment(
        FluidicsOnlyExperiment fluidics, 
        IEnumerable<CodexScanOperation> imaging,
        IEnumerable<IPostProcessingTask> postProcessing,
        IPostProcessingTask finishPostProcessing,
        ExperimentDescription experiment,
        string targetFolder)
    {
      // The per-cycle list is built first, so a length mismatch throws before any other property
      // is assigned.
      CycleTasks = ConstructFromAllTypes(fluidics, imaging, postProcessing);
      FinalFluidicsRun = fluidics.FinalFluidics;
      FinalPostProcessingTasks = new IPostProcessingTask[] { finishPostProcessing };
      ExperimentDescription = experiment;
      ScanFolder = targetFolder;
    }

    private static List<CodexTaskPerCycle> ConstructFromAllTypes(
        FluidicsOnlyExperiment fluidics, 
        IEnumerable<CodexScanOperation> imaging,
        IEnumerable<IPostProcessingTask> postProcessing)
    {
      // The four sequences are walked in lockstep with explicit enumerators, so position i of each
      // input lands in cycle i.
      var onRunsinParam = fluidics.ReportersOnCycles.GetEnumerator();
      var offRunsInParam = fluidics.ReportersOffCycles.GetEnumerator();
      var imagingInParam = imaging.GetEnumerator();
      var postProcInparam = postProcessing.GetEnumerator();
      List<CodexTaskPerCycle> tempResults = new List<CodexTaskPerCycle>();
      // The reporters-on runs set the cycle count; any item past that count in the other three
      // sequences is not read.
      while(onRunsinParam.MoveNext())
      {
        // If any other sequence runs out first, construction fails. For example, 3 on-runs with
        // only 2 scans throws on the third pass.
        if(false == offRunsInParam.MoveNext() || ! imagingInParam.MoveNext() || ! postProcInparam.MoveNext())
        {
          throw new ArgumentException("Input parameters lengths do not match");
        }
        // Each cycle's post-processing is wrapped in a one-element array, matching the shape of
        // FinalPostProcessingTasks.
        tempResults.Add(new CodexTaskPerCycle(onRunsinParam.Current, imagingInParam.Current, offRunsInParam.Current, new IPostProcessingTask[] { postProcInparam.Current }));
      }
      return tempResults;
    }

    public double GetEstimatedRunTimeSec()
    {
      double totalSeconds = 0;
      // Each of these lines adds one category into the same running total: per-cycle on-run steps,
      // scans, off-run steps and post-processing, then the final run's steps and the finishing
      // tasks. The result is a plain sum in seconds, with no overlap between steps.
      CycleTasks.Select(x => x.ReportersOn.GetTasks()).ToList().ForEach(x => x.ToList().ForEach(y => totalSeconds += y.EstimatedRunTimeSec));
      CycleTasks.Select(x => x.ImagingTask).ToList().ForEach(x => totalSeconds += x.EstimatedRunTimeSec);
      CycleTasks.Select(x => x.ReportersOff.GetTasks()).ToList().ForEach(x => x.ToList().ForEach(y => totalSeconds += y.EstimatedRunTimeSec));
      CycleTasks.Select(x => x.PostProcessingTasks).ToList().ForEach(x => x.ToList().ForEach(y => totalSeconds += y.EstimatedRunTimeSec));
      FinalFluidicsRun.GetTasks().ToList().ForEach(x => totalSeconds += x.EstimatedRunTimeSec);
      FinalPostProcessingTasks.ToList().ForEach(x => totalSeconds += x.EstimatedRunTimeSec);
      return totalSeconds;
    }

    public double GetTotalWasteMl()
    {
      double totalWaste = 0;
      foreach(var fPerCycle in CycleTasks)
      {
        // Only fluidics runs produce waste. Imaging and post-processing add nothing, and the final
        // fluidics run is added once after the loop.
        totalWaste += fPerCycle.ReportersOn.GetWasteMlProduced();
        totalWaste += fPerCycle.ReportersOff.GetWasteMlProduced();
      }
      totalWaste += FinalFluidicsRun.GetWasteMlProduced();
      return totalWaste;
    }

  }

  /// <summary>
  /// Groups one cycle's work in its run order: reporters on, imaging, reporters off, then
  /// post-processing. It only stores the values passed to its constructor.
  /// </summary>
  public class CodexTaskPerCycle
  {
    private CodexOperations.CodexExperiment _ReportersOn;

    public CodexOperations.CodexExperiment ReportersOn { get => _ReportersOn; private set => _ReportersOn = value; }

    private CodexScanOperation _ImagingTask;

    public CodexScanOperation ImagingTask { get => _ImagingTask; private set => _ImagingTask = value; }

    private CodexOperations.CodexExperiment _ReportersOff;

    public CodexOperations.CodexExperiment ReportersOff { get => _ReportersOff; private set => _ReportersOff = value; }


    private IEnumerable<IPostProcessingTask> _PostProcessingTasks;

    public IEnumerable<IPostProcessingTask> PostProcessingTasks { get => _PostProcessingTasks; private set => _PostProcessingTasks = value; }

    public CodexTaskPerCycle(
        CodexOperations.CodexExperiment reportersOn,
        CodexScanOperation imaging,
        CodexOperations.CodexExperiment reportersOff,
        IEnumerable<IPostProcessingTask> postProcessing)
    {
      ReportersOn = reportersOn;
      ImagingTask = imaging;
      ReportersOff = reportersOff;
      PostProcessingTasks = postProcessing;
    }
  }
}
