/*
 * Backs a reference-taking dashboard for one ILegoSlideScanner. Check methods test the stage
 * carrier, the 20XLWD objective and the fluorescence filters; each raises ShowInfoEvent on a
 * problem and returns whether to continue. TakeReferences then runs a reference helper chosen by
 * ReferenceType and keeps it as Runner. Progress titles, the catch block and the final failure
 * report all read Runner's description and results. The scanner is parked at the load point after
 * every attempt. Factory methods hand out reference models built on the same scanner, and
 * DiskSpaceInfo reports the free and total space of the archive drive.
 */
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Lego.Util;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Lego.Core
{
  public class DashBoardModel
  {
    public DashBoardModel(ILegoSlideScanner scanner)
    {
      m_scanner = scanner;
      // Progress<string> captures the synchronization context that is current at construction, so
      // its handlers run on that context when TakeReferences reports.
      ProgressMessage = new Progress<string>();
      ProgressTitle = new Progress<string>();
    }

    private ILegoSlideScanner m_scanner;

    // title for fluorescence
    public const string SCANTRA_FL_TITLE = "Fluorescence References";

    // title for fluorescence all widefield cycles
    public const string SCANTREX_FL_TITLE = "Fluorescence References for Coverslipped Slides";

    // description for brightfield on Tra
    public const string SCANTRA_BF_DESCRIPTION = "Takes shading references for " + 
      "brightfield scans and overviews.";   

    // description for brightfield on Tre or Con
    public const string SCANTREX_BF_DESCRIPTION = "Takes shading references for brightfield(BF) scans of " + 
      "coverslipped slides and BF overviews used for slides and flow cells.";

    // description for fluorescence on Tra
    public const string SCANTRA_FL_DESCRIPTION = "Takes shading references in all filter bands for fluorescence scans and overviews." ;

    // description for fluorescence on Tre or Con
    public static string SCANTREX_FL_DESCRIPTION =>
      "Takes shading references in all filter bands for all fluorescence scans of " +
        $"coverslipped slides or overviews for slides and flow cells. Reference slide needs {LegoUtil.CODEX_BRAND_NAME}, Widefield " +
        "or BF/FL Combo tissue.";

    // description for image of both fluorescence czi files for flowcell create
    public static string FL_FLOWCELL_DESCRIPTION =>
      "Takes two sets of flowcell references with the proper scan area and antibody marker scan settings " +
        $"for this scanner using a {LegoUtil.CODEX_BRAND_NAME} reference slide.";

    public static string VIEW_BF_REFERENCE_TEXT => "Pressing OK will take brightfield references.\n\n" 
      + "Please ensure that an appropriate tissue slide is loaded on the stage.";

    public static string VIEW_FL_REFERENCE_TEXT => "Pressing OK will take fluorescence references.\n\n"
      + "Please ensure that the Prinera reference slide is loaded on the stage.";
   
    public IProgress<string> ProgressMessage { get; internal set; }
    public IProgress<string> ProgressTitle { get; internal set; }

    /// <summary>
    /// A handler's return value is passed back to the caller, and with several subscribers only the
    /// last one's value comes back. CheckCarrierOnStage uses it as the OK/Cancel answer; the other
    /// callers ignore it.
    /// </summary>
    public delegate bool ShowInfoHandler(object model, ShowMessageArgs eventArgs);

    public event ShowInfoHandler ShowInfoEvent;

    public ReferenceHelperBase Runner { get => m_runner; }

    private ReferenceHelperBase m_runner;

    private void SetRunner(ReferenceHelperBase runner)
    {
      // Assigns only when the helper is a different reference; passing the current helper leaves
      // it unchanged.
      if (!ReferenceEquals(runner, Runner))
      {
        m_runner = runner;
      }
    }

    public bool ReportFailures()
    {
      // All failures are joined one per line into a single error dialog. The method returns false
      // when any are reported and true otherwise.
      if (CollectionUtils.AnyFailures(m_runner.ReferenceFailures))
      {
        var e = new ShowMessageArgs(
          ShowMessageArgs.MessageBoxTypeEnum.Error,
          new MessageForUserDto(
            m_runner.ReferenceFailures.Aggregate((allFailures, failure) => allFailures + Environment.NewLine + failure),
            "Failed Reference Steps"));

        ShowInfoEvent(this, e);

        return false;
      }

      return true;
    }

    public bool CheckCarrierOnStage()
    {
      // Only the CODEX_REFERENCEDVDSLIDEGJB carrier passes. Any other type shows an error and
      // returns false without asking the user anything.
      if (m_scanner.GetCarrierType() != LegoCarrierStatus.LegoCarrierType.CODEX_REFERENCEDVDSLIDEGJB)
      {
        ShowMessageArgs e = new ShowMessageArgs(
                  ShowMessageArgs.MessageBoxTypeEnum.Error,
                  new MessageForUserDto("Please make sure a Prinera reference slide is loaded first.",
                    "Prinera Reference Slide Not Found"));
        ShowInfoEvent(this, e);
        return false;
      }

      ShowMessageArgs eCarrierOk = new ShowMessageArgs(
                  ShowMessageArgs.MessageBoxTypeEnum.OKCancel,
                  new MessageForUserDto(
                    "Reference images will be acquired.\n\nPlease make sure you still have the reference slide on the stage," +
                    " then press OK to proceed, or cancel to stop.",
                    "Ready to take Fluorescence references?"));

      // The handler's answer to the OK/Cancel prompt becomes the result, so true means proceed.
      return ShowInfoEvent(this, eCarrierOk);
    }

    public bool Confirm20XLWD()
    {
      const string name = "20XLWD";
      // Matches the objective Name exactly, including case.
      bool foundName = m_scanner.ScopeInfo.Objectives.Any(e => e.Name == name);
      if (!foundName)
      {
        var e = new ShowMessageArgs(
          ShowMessageArgs.MessageBoxTypeEnum.Error,
          new MessageForUserDto(
            msg: $"{name} objective or reference resolution not configured for this scanner.",
            title: "Missing Objective or Reference Resolution"));

        ShowInfoEvent(this, e);

        return false;
      }

      return true;
    }

    public bool ConfirmFilters()
    {
      var missingFilters = new List<ExcitedFilterPair>();
      // Each required filter pair is looked up by IDString among the scope's configured filters.
      // Misses are collected so one message can list them all; for example, two missing bands A
      // and B appear as A, B.
      foreach (var codexFilter in FiltersHelper.CodexFilters)
      {
        bool foundFilter = m_scanner.ScopeInfo.Filters.Any(e => e.IDString == codexFilter.FilterPair.IDString);
        if (!foundFilter)
        {
          missingFilters.Add(codexFilter);
        }
      }

      if (CollectionUtils.AnyFailures(missingFilters))
      {
        string missingFilterStr = string.Join(
          separator: ", ",
          values: missingFilters.Select(filter => filter.ExcitedBand));

        var e = new ShowMessageArgs(
          ShowMessageArgs.MessageBoxTypeEnum.Error,
          new MessageForUserDto(
            msg: "Missing filter(s) needed for fluorescence reference setup: " +
                       $"{missingFilterStr}{Environment.NewLine}Please contact Prinera support to resolve this problem.",
            title: "Missing Filter Needed"));

        ShowInfoEvent(this, e);
      }

      // Returns true only when no filter is missing; when any is missing, the error dialog above
      // has already been raised.
      bool foundEm = CollectionUtils.AnyFailures(missingFilters);

      return !foundEm;
    }

    public void TakeReferences(ReferenceType referenceType, CancellationToken token)
    {
      string ongoingTitle = null;
      string finishedTitle = null;

      try
      {
        ReferenceHelperBase newRunner = GetReferenceHelper(referenceType);
        // Runner is set before the catch block, which reads Runner.TaskDescription; if
        // GetReferenceHelper throws on the first call, Runner is still null there and the
        // message names the reference type instead.
        SetRunner(newRunner);

        // assign the task-specific status message
        ongoingTitle = CyclerRunnerUtils.MakeEstimatedTimeMessage(
            prefix: Runner.TaskDescription, 
            startTime: DateTime.Now,
            estimatedTimeInSec: (int)Runner.EstimatedRunTimeSec,
            initialEstimate: false);

        // With an EstimatedRunTimeSec of 5400 and a start at 14:00, the estimate names 15:30. The
        // title gets the task description and the message line gets this estimate. After Process,
        // both are replaced, and the message is cleared with an empty string.
        ProgressTitle.Report(Runner.TaskDescription + "...");
        ProgressMessage.Report(ongoingTitle);

        // Take Reference.
        Runner.Process(token);

        // Reached only when Process returns without throwing; otherwise control goes straight to
        // the catch and none of the completion messages are sent.
        finishedTitle =
          CyclerRunnerUtils.MakeCompletedTimeMessage(Runner.TaskDescription, DateTime.Now);

        ProgressTitle.Report(finishedTitle);
        ProgressMessage.Report(string.Empty);

        string dialogMessage = "Finished taking " + Runner.TaskDescription.ToLower() + "...";
        Log.TraceInformation(dialogMessage);

        // announce to the user that we've finished
        var eFinished = new ShowMessageArgs(
          ShowMessageArgs.MessageBoxTypeEnum.Info,
          new MessageForUserDto(
            dialogMessage,
            "References Finished"));

        ShowInfoEvent(this, eFinished);
      }
      catch (Exception e)
      {
        // Exceptions are logged and shown as an error dialog, not rethrown, so callers of
        // TakeReferences never see them.
        string message = "Problem encountered when taking " + (Runner?.TaskDescription ?? referenceType.ToString()).ToLower();
        Log.TraceError(message, e);

        var eError = new ShowMessageArgs(
          ShowMessageArgs.MessageBoxTypeEnum.Error,
          new MessageForUserDto(
            message,
            "Reference Error")
          );

        ShowInfoEvent(this, eError);
      }
      finally
      {
        // Runs after both success and failure. The scanner is parked at the load point first, then
        // any failures the helper recorded get their own error dialog, so a failed run can show
        // two dialogs.
        ResetScanner();

        if (Runner != null)
        {
          ReportFailures();
        }
      }
    }

    public BrightFieldReferenceModel GetBrightfieldReferenceModel(bool secretMode)
    {
      // Each call builds a new model around the same scanner and passes secretMode through
      // unchanged.
      return new BrightFieldReferenceModel(m_scanner, secretMode);
    }

    public PhenoCyclerReferenceModel GetCodexReferenceModel(bool secretMode)
    {
      return new PhenoCyclerReferenceModel(m_scanner, secretMode);
    }

    public FluorescenceReferenceModel GetFluorescenceReferenceModel(bool secretMode)
    {
      return new FluorescenceReferenceModel(m_scanner, secretMode);
    }

    public void ResetScanner()
    {
      m_scanner.ParkSafelyAtLoadPoint();
    }

    internal ReferenceHelperBase GetReferenceHelper(ReferenceType referenceType)
    {
      // Fluorescence and PhenoCycler both use ReferenceTakerFL and differ only in the flag passed
      // to it; any other value throws NotImplementedException.
      switch (referenceType)
      {
        case ReferenceType.Brightfield:
          return new ReferenceTakerBF(m_scanner);
        case ReferenceType.Fluorescence:
          return new ReferenceTakerFL(m_scanner, false);
        case ReferenceType.PhenoCycler:
          return new ReferenceTakerFL(m_scanner, true);
        default:
          throw new NotImplementedException($"Unexpected {referenceType}");
      }
    }

    // Establish whether to disable reference storing when showing references to the lab or 
    // production line techs.
    internal void SetReferenceStoreDisable(ReferenceType referenceType, bool state)
    {
      // Both fluorescence types share FluorescenceReferenceStore, so setting the flag for one also
      // sets it for the other.
      switch (referenceType)
      {
        case ReferenceType.Brightfield:
          m_scanner.BrightfieldReferenceStore.DisableSaveForTesting = state;
          break;
        case ReferenceType.Fluorescence:
        case ReferenceType.PhenoCycler:
          m_scanner.FluorescenceReferenceStore.DisableSaveForTesting = state;
          break;
        default:
          throw new NotImplementedException($"Unexpected {referenceType}");
      }
    }
  }

  public class DiskSpaceInfo : IDiskSpaceInfo
  {
    public DiskSpaceInfo()
    {
      // The drive info is built once, from the archive root at construction time. DrivePath reads
      // ConfigHelperBase.ArchiveRoot on every access, so later changes to that root do not move
      // m_drive.
      m_drive = new FenteRia.UncSafeDriveInfo(DrivePath);
    }

    public string DrivePath => ConfigHelperBase.ArchiveRoot;
    /// <summary>
    /// For a folder path of D:\Archive this gives D:\.
    /// </summary>
    public string DriveName => Path.GetPathRoot(m_drive.FolderPath);
    /// <summary>
    /// Integer division drops the remainder: 1,572,864,000 bytes give 1500 MB, and anything under 1
    /// MB gives 0.
    /// </summary>
    public ulong AvailableMB => m_drive.AvailableFreeSpace / (1024 * 1024);
    public ulong TotalMB => m_drive.TotalSize / (1024 * 1024);

    private UncSafeDriveInfo m_drive;
  }
}
