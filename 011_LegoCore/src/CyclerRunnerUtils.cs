/*
 * Helpers shared by cycling runs. They turn run-time estimates into completion messages, move the
 * instrument home, and run fluidics experiments task by task. Each task has its news and detail
 * callbacks attached only while it runs. Status updates and user prompts are published through the
 * default WeakReferenceMessenger. The experiment-list overload sums each experiment's estimate in
 * seconds and passes the total to the message builder. The overloads without a cancellation token
 * create a token source that is never cancelled.
 */
using Prinera.Fluidics;
using CodexOperations;
using FenteRia;
using Lego.Util;
using Mango.Data;
using CommunityToolkit.Mvvm.Messaging;
using Dralaren.Acquisition;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Lego.Core
{
  public static class CyclerRunnerUtils
  {
    public static string MakeEstimatedTimeMessage(
      string prefix,
      DateTime startTime,
      IList<CodexExperiment> experimentList)
    {
      CodexExperiment experiment = null;
      int totalRunTime = 0;
      // Null entries are skipped. For example, estimates of 600 and 1200 seconds give 1800, which
      // is reported as a non-initial estimate.
      foreach (var exp in experimentList)
      {
        experiment = exp;
        if (experiment == null)
        {
          continue;
        }

        totalRunTime += experiment.GetEstimatedRunTimeSec();
      }

      return MakeEstimatedTimeMessage(prefix, startTime, totalRunTime, false);
    }

    public static string MakeEstimatedTimeMessage(
      string prefix,
      DateTime startTime,
      int estimatedTimeInSec,
      bool initialEstimate)
    {
      // A start of 10:00 plus 5400 seconds gives 11:30, printed in the current culture's
      // short-time format. dayEstimate is placed directly before "at", and no space is added
      // between them here.
      DateTime completionTime = startTime.AddSeconds(estimatedTimeInSec);
      string dayEstimate = Util.TimeEstimator.GetDayEstimate(startTime, completionTime);
      string message = prefix + " should complete " +
        dayEstimate + "at " + string.Format("{0:t}", completionTime) + ".";

      if (initialEstimate)
      {
        message += Environment.NewLine + "The estimated time may vary significantly " +
          "depending on how complicated the many images are.";
      }

      return message;
    }

    public static string MakeCompletedTimeMessage(string prefix, DateTime endTime)
    {
      return $"{prefix} completed at {endTime:t}.";
    }

    public static void MoveHomeAndUnlatchDoor(IInstrument instrument)
    {
      // The instrument is moved home before LatchDoor(false) is called.
      instrument.MoveToHome();
      instrument.LatchDoor(false);
    }

    public static void RunFluidicsExperiment(CodexExperiment fluidics)
    {
      RunFluidicsExperiment(fluidics, null, null);
    }

    public static void RunFluidicsExperiment(CodexExperiment fluidics, Action<string> newsCallback, Action<string> detailsCallback)
    {
      // Run all tasks in experiment
      foreach (var task in fluidics.GetTasks())
      {
        RunTask(task, newsCallback, detailsCallback);
      }
    }

    public static void RunTask(IFluidicsTask task, Action<string> newsCallback, Action<string> detailsCallback)
    {
      // This source is never cancelled, so the task runs until it completes or fails. The source
      // is disposed once Process returns or throws.
      using (CancellationTokenSource ctSource = new CancellationTokenSource())
      {
        RunTask(task, ctSource.Token, newsCallback, detailsCallback);
      }
    }

    public static void RunFluidicsExperiment(
    CodexExperiment fluidics, CancellationToken cancelToken, Action<string> newsCallback, Action<string> detailsCallback)
    {
      // Run all tasks in experiment
      foreach (var task in fluidics.GetTasks())
      {
        RunTask(task, cancelToken, newsCallback, detailsCallback);
      }
    }

    public static void RunTask(IFluidicsTask task, CancellationToken cancelToken, Action<string> newsCallback, Action<string> detailsCallback)
    {
      // The finally block detaches both callbacks whether Process returns or throws, so they stay
      // attached to the task only for this one run.
      try
      {
        task.NewsEvent += newsCallback;
        task.StatusDetailsEvent += detailsCallback;
        task.Process(cancelToken);
      }
      finally
      {
        task.NewsEvent -= newsCallback;
        task.StatusDetailsEvent -= detailsCallback;
      }
    }

    public static void FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType eventType, string message, Guid sampleToken)
    {
      // Only recipients registered with this sampleToken receive the update.
      WeakReferenceMessenger.Default.Send(new CodexScanUpdateMessage(eventType, message), sampleToken);
    }

    // send a message requesting direction when things go wrong
    public static RequestResponseFromUserMessage FirePromptUserEvent(DialogType dialogType, string message, string title)
    {
      // Send returns the same message instance after the recipients on the status-panel channel
      // have handled it, so the caller reads back whatever those recipients set on it.
      var response = WeakReferenceMessenger.Default.Send(
        new RequestResponseFromUserMessage(dialogType, message, title),
        LegoUtil.STATUS_PANEL_CHANNEL);

      return response;
    }
  }
}
