/*
 * Drives a scanner and a fluidics instrument through low-level test routines. It builds
 * acquisition protocols, saves them into the archive and runs scan tasks through acquirers. It
 * also runs hybridization and dehybridization experiments, leak tests and combined
 * fluidics-plus-imaging runs. Settings held on the instance (binning, coverslip thickness,
 * saturation protection, selected slide, TMA flag, JPEG quality, repeat count) are read when
 * protocols and tasks are built, so they must be set before a run starts. Scan routines first save
 * a protocol under a study and protocol name, then create TaskItems that refer to those names.
 * Fluidics routines initialize the instrument, pick a builder by the instrument's layout version
 * and process each resulting task, forwarding status and news messages to subscribers through the
 * class's events.
 */
using Acapella;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Lego.Util;
using Microsoft.Win32;
using Mango.Data;
using Newtonsoft.Json.Linq;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Prinera.Fluidics;
using CodexOperations;
using System.Collections.ObjectModel;
using FF = Lego.Data.ColorConstants.OmFilterFactory;
using static Lego.Data.ConfigHelper;

namespace Lego.Core
{
  /// <summary>
  /// Convenience class
  /// Encapsulate all variables and functions of the low-level test routines page
  /// so it doesn't all bleed into the big scanner control page.
  /// </summary>
  public class TestFeaturePageModel
  {
    /// <summary>
    /// The scanner, instrument, engine and array pool are set once by the constructor and shared by
    /// every acquirer and experiment built here. ConnectInstrument skips a null instrument, but the
    /// fluidics methods dereference it, so they need one.
    /// </summary>
    private ILegoSlideScanner _scanner;
    private IInstrument _instrument;
    private AcapellaEngine _engine;
    private ArrayPool<byte> _arrayPool;
    /// <summary>
    /// Backing delegates for the three public events; holding them as fields lets this class invoke
    /// them directly.
    /// </summary>
    private Action<string> _statusDetailsEvent;
    private Action<string> _statusNewsEvent;
    private Action<string> _leakTestProgressEvent;


    /// <summary>
    /// The custom accessors only combine into and remove from the private delegate;
    /// ReportStatusDetails and ReportStatusNews invoke the delegates behind a null check.
    /// </summary>
    public event Action<string> StatusDetailsEvent
    {
      add { _statusDetailsEvent += value; }
      remove { _statusDetailsEvent -= value; }
    }
    public event Action<string> StatusNewsEvent
    {
      add { _statusNewsEvent += value; }
      remove { _statusNewsEvent -= value; }
    }
    /// <summary>
    /// Raised once per leak-test cycle, with text such as "Leak Test Cycle 2 of 5", and again on
    /// cancellation.
    /// </summary>
    public event Action<string> LeakTestProgressEvent
    {
      add { _leakTestProgressEvent += value; }
      remove { _leakTestProgressEvent -= value; }
    }

    /// <summary>
    /// JPEG quality for TakeBrightfieldScan's protocol, kept within 1 to 100 by SetJPGQuality,
    /// which falls back to 90.
    /// </summary>
    private int _jpgQuality = 90;

    /// <summary>
    /// Number of repeated scans run by TakeBrightfieldScan and TakeMotifScan; RunCodexScan takes
    /// its own count as a parameter instead.
    /// </summary>
    private int _scanRepeatCount = 1;

    public ILegoSlideScanner Scanner => _scanner;
    public IInstrument Instrument => _instrument;
    public AcapellaEngine Engine => _engine;

    public bool HasScanner => Scanner != null;

    /// <summary>
    /// Copied into the protocols of TakeBrightfieldScan and TakeMotifScan; BuildScanProtocol sets
    /// Thick instead.
    /// </summary>
    private CoverslipThickness _coverslipThickness;
    public CoverslipThickness CoverslipThickness { get => _coverslipThickness; set => _coverslipThickness = value; }

    /// <summary>
    /// Slot index placed into the SlideLocation of the scan tasks made by TakeBrightfieldScan and
    /// TakeMotifScan.
    /// </summary>
    private int _selectedSlide;
    public int SelectedSlide { get => _selectedSlide; set => _selectedSlide = value; }
    /// <summary>
    /// Passed to CreateFinalPostProcessing for combined experiments; the scan protocols built in
    /// this class set NoProtection instead.
    /// </summary>
    private SaturationProtectionType _saturation;
    public SaturationProtectionType SaturationProtection { get => _saturation; set => _saturation = value; }
    private bool _sampleIsTMA;
    public bool SampleIsTMA { get => _sampleIsTMA; set => _sampleIsTMA = value; }

    /// <summary>
    /// When set, 20x acquisitions use 2x2 binning; 10x brightfield scans stay at binning 1.
    /// </summary>
    private bool _bin2x2;
    public bool Bin2x2 { get => _bin2x2; set => _bin2x2 = value; }

    /// <summary>
    /// Maps Bin2x2 to a binning factor: false gives 1 and true gives 2.
    /// </summary>
    private byte BinValue()
    {
      if (!Bin2x2)
        return 1;

      return 2;
    }
    /// <summary>
    /// Recomputed on every read: the four fresh-frozen channels are put into the scanner's
    /// acquisition order, and each is turned into an excitation/filter pair through GetFilter.
    /// </summary>
    public ExcitedFilterPair[] FreshFrozenFilters => ChannelNameUtilities.ChannelsInAcquisitionOrder(
      Scanner,
      new[] { FF.Fitc, FF.AF488, FF.AF546, FF.AF647 }).Select(GetFilter).ToArray();

    /// <summary>
    /// Same as FreshFrozenFilters but with the FFPE channel set, mapped through GetCameraFilter.
    /// </summary>
    public ExcitedFilterPair[] FfpeFilters => ChannelNameUtilities.ChannelsInAcquisitionOrder(
      Scanner,
      new[] { FF.Fitc, FF.AF546, FF.AF647, FF.AF750 }).Select(GetCameraFilter).ToArray();

    public ObservableCollection<DisplayPair> WellPlateColumns { get; }
    public ObservableCollection<DisplayPair> WellPlateRows { get; }

    /// <summary>
    /// Set by RunCodexScan when it takes overviews and reused by later RunCodexScan calls that skip
    /// them. A scan without overviews therefore gets whatever the last one stored, or null if none
    /// ran.
    /// </summary>
    public MonoImageWithExtent<byte> SampleMaskForScan { get; private set; }
    public SlideOverview SlideOverview { get; private set; }

    public TestFeaturePageModel(ILegoSlideScanner scanner, AcapellaEngine engine, ArrayPool<byte> arrayPool, IInstrument instrument = null)
    {
      _scanner = scanner;
      _instrument = instrument;
      _engine = engine;
      _arrayPool = arrayPool;
      // Row index 0 is labelled "H" and index 7 is labelled "A", so GetWellFromWellName turns "A"
      // into row 7 and "H" into row 0.
      WellPlateRows = new ObservableCollection<DisplayPair>
      {
        new DisplayPair(0, "H"),
        new DisplayPair(1, "G"),
        new DisplayPair(2, "F"),
        new DisplayPair(3, "E"),
        new DisplayPair(4, "D"),
        new DisplayPair(5, "C"),
        new DisplayPair(6, "B"),
        new DisplayPair(7, "A"),
      };
      // Column labels are one-based: index 0 shows "1" and index 11 shows "12".
      WellPlateColumns = new ObservableCollection<DisplayPair>();
      for (int i = 0; i < 12; i++)
      {
        WellPlateColumns.Add(new DisplayPair(i, (i + 1).ToString()));
      }
    }

    /// <summary>
    /// True only for layout version 2. It dereferences the instrument, so an instrument is
    /// required.
    /// </summary>
    public bool IsSplinterHardware => _instrument.LayoutVersion == 2;
    /// <summary>
    /// Returns without doing anything when no instrument was given; otherwise LegoUtil connects
    /// only if the instrument is not already connected.
    /// </summary>
    public void ConnectInstrument()
    {
      if (Instrument != null)
      {
        LegoUtil.ConnectInstrumentIfNotConnected(Instrument);
      }
    }
    /// <summary>
    /// Initializes only when IsInitialized reports false. Hybridize, Dehybridize, RunDonatello and
    /// CycleFluidicsAndTakeOverviews call it first, so repeated calls do not re-run Initialize
    /// while the instrument reports itself initialized.
    /// </summary>
    public void InitializeInstrument()
    {
      if (!Instrument.IsInitialized)
      {
        Instrument.Initialize();
      }
    }

    #region UI Setting Helper Functions

    /// <summary>
    /// Boilerplate Code.
    /// Parses a series of exposure time strings containing ints into floats.
    /// Validates each parse to be valid, and in range.
    /// </summary>
    /// <param name="expTimeStrings"></param>
    /// <param name="expArray"></param>
    /// <returns>True if every element of Exposure Time Strings was a valid exposure time.</returns>
    public bool ValidateExposure(string[] expTimeStrings, out float[] expArray)
    {
      // Only values that parse and lie in range are collected. Invalid entries are dropped rather
      // than replaced, so the output can be shorter than the input.
      var validExposures = new List<float>();

      foreach (var expTime in expTimeStrings)
      {
        // Exposure time is specified in ms.
        int expAsInt;
        // Accepts whole milliseconds only: "12.5" fails int parsing and is dropped.
        if (int.TryParse(expTime, out expAsInt))
        {
          // The range is inclusive, 1 to 2000 ms, so "0" and "2001" are dropped.
          if (expAsInt >= 1 && expAsInt <= 2000)
            validExposures.Add(expAsInt);
        }
      }
      expArray = validExposures.ToArray();

      // Success means nothing was dropped. ["50","abc","3000"] yields expArray [50] and false,
      // while ["50","2000"] yields [50, 2000] and true. An empty input yields an empty array and
      // true.
      return expArray.Length == expTimeStrings.Length;
    }

    /// <summary>
    /// Looks the name up in the scanner's scope info, so a scanner is required.
    /// </summary>
    public Objective GetObjective(string objectiveName) => Scanner.ScopeInfo.GetObjectiveByName(objectiveName);

    #endregion

    #region Spectral Imaging

    /// <summary>
    /// Take a single Scan with default times for the filters.
    /// This only exists to provide a slide for CodeX/spectral imaging.
    /// </summary>
    /// <param name="objectiveMag">10 for 10x, 20 for 20x.</param>
    public void TakeBrightfieldScan(int objectiveMag, CancellationToken cancelToken)
    {
      // Any magnification below 20 selects the 10x objective; 20 and above select 20x.
      string objective = objectiveMag < 20 ? Lego.Data.ConfigHelper.OBJECTIVE_10x : Lego.Data.ConfigHelper.OBJECTIVE_20x;
      Objective scanningObjective = GetObjective(objective);

      // Binning is forced to 1 at 10x and follows Bin2x2 at 20x, so objectiveMag 20 with Bin2x2
      // set gives binning 2.
      byte binning = objectiveMag < 20 ? (byte)1 : BinValue();

      // Focus and scan use identical resolutions.
      AcqResolution focusRes = new AcqResolution(scanningObjective, binning);
      AcqResolution scanRes = new AcqResolution(scanningObjective, binning);
      Protocol proto = new Protocol(PROTOCOL_NAME, EImagingMode.BrightFieldSingleObjective, scanRes, focusRes);
      proto.BarcodeFormats = LabelTextDecoder.BarcodeFormats.None;
      // Unlike the spectral protocols, which use LZW, brightfield output is JPEG-compressed at the
      // quality set by SetJPGQuality.
      proto.CompressionType = LibTIFF.CompressionType.JPEG;
      proto.JPEGQuality = _jpgQuality;
      proto.CoverslipThickness = CoverslipThickness;
      proto.ScanSaturationProtectionType = SaturationProtectionType.NoProtection;
      proto.SampleIsTMA = SampleIsTMA;
      // A single brightfield band from the glass compensation basis is scanned, with no MSI bands,
      // and focus runs on the "BF" band.
      proto.ScanBands = new SpectralSegmentBasis[] { DataUtilities.GetBasis(Scanner, objective, Lego.Data.BFCompensation.ColorFilterSet.Glass) };
      proto.MsiBands = new SpectralSegmentBasis[] { };
      proto.ScanFocusBand = "BF";
      var acq = new SlideScanAcquirer(Scanner, Engine, _arrayPool);
      string studyName = "FreshFrozenDev";
      string protocolName = "FreshFrozen";
      // Saved before any task runs because each task refers to the protocol only by the study and
      // protocol names that form this path.
      proto.Save(PathOfProtocolInArchive(studyName, protocolName));
      // One scan per repeat, each with its own timestamped slide id, reusing the same acquirer.
      // With a repeat count of zero or less, nothing is scanned.
      for (int i = 0; i < _scanRepeatCount; i++)
      {
        // The timestamp has ':' replaced by '-' and spaces by '_' before it becomes the slide id.
        var id = $"BfScan_{DateTime.Now.ToString(ISO8601MS).Replace(':', '-').Replace(' ', '_')}";
        // again, copypasta from the Brisket Sim Page
        var task = new TaskItem();
        task.Location = new SlideLocation(0, SelectedSlide);
        task.SlideId = id;
        task.Task = TaskType.Scan;
        task.StudyName = studyName;
        task.ProtocolName = protocolName;
        // The handler is attached only for this acquisition and detached afterwards, so repeated
        // scans on the shared acquirer do not stack duplicate handlers.
        acq.StatusDetailsEvent += ReportStatusDetails;
        acq.SetupForProcessing(task);
        acq.Process(cancelToken);
        acq.StatusDetailsEvent -= ReportStatusDetails;
      }
    }

    /// <summary>
    /// Take a Spectral Imaging dataset using an exposure time for each filter provided.
    /// Scan:
    /// At 10x, scan each slot from lowest to highest in predefined order.
    /// Focus:
    /// At 20x, take a picture around the ReferenceEpi filter, in an area close to the center.
    /// </summary>
    /// <param name="objectiveName"></param>
    /// <param name="expTimesMs"></param>
    public void TakeMotifScan(string objectiveName, float[] expTimesMs, CancellationToken cancelToken)
    {
      // Unlike TakeBrightfieldScan, the objective is chosen by name and binning always follows
      // Bin2x2.
      Objective objective = GetObjective(objectiveName);

      AcqResolution res = new AcqResolution(objective, BinValue());

      // One scan band per motif filter, then the exposures from expTimesMs are applied to the
      // bands. The first band becomes the scan focus band and the overview band below.
      var bands = FiltersHelper.MotifFilters.Select(e => new SpectralSegmentRules(e, 0, false))
        .ToArray().ApplyExposureTimes(expTimesMs);

      var proto = new Protocol(PROTOCOL_NAME, EImagingMode.MotifSpectraSingleObjective, res, res);
      proto.BarcodeFormats = LabelTextDecoder.BarcodeFormats.None;
      proto.CompressionType = LibTIFF.CompressionType.LZW;
      proto.CoverslipThickness = CoverslipThickness;
      proto.ScanSaturationProtectionType = SaturationProtectionType.NoProtection;
      proto.SampleIsTMA = SampleIsTMA;

      // Seven fixed MSI exposures are paired with the MSI filters by Zip, which stops at the
      // shorter sequence, so any filters past the seventh get no band. The first MSI band serves
      // as the MSI focus band.
      var msibands = FiltersHelper.MsiFilters.Select(e => new SpectralSegmentRules(e, 0, true))
        .Zip(new float[] { 5, 100, 10, 15, 10, 20, 20 }, (e, s) => e.ApplyExposureTime(s)).ToArray();
      proto.MsiBands = msibands;
      proto.MsiFocusBand = msibands[0].ExcitedBandIDString();
      proto.ScanBands = bands;
      proto.ScanFocusBand = bands[0].ExcitedBandIDString();
      proto.OverviewBand = bands[0].ExcitedBandIDString();
      // Called after every band list is assigned, so the default colors are applied to the
      // finished protocol.
      DataUtilities.SetDefaultFilterColors(proto);


      var acq = new SlideScanAcquirer(Scanner, Engine, _arrayPool);
      var studyName = "StudySpectralTest";
      var protocolName = "Spectral";
      // Saved before the loop, as in TakeBrightfieldScan, because the tasks refer to it by study
      // and protocol name.
      proto.Save(PathOfProtocolInArchive(studyName, protocolName));

      for (int i = 0; i < _scanRepeatCount; i++)
      {
        // Same slide id scheme as the brightfield scan, but without the "BfScan_" prefix.
        var id = $"{DateTime.Now.ToString(ISO8601MS).Replace(':', '-').Replace(' ', '_')}";
        // copy-pasta from BrisketSim page
        var task = new TaskItem();
        task.Location = new SlideLocation(0, SelectedSlide);
        task.SlideId = id;
        task.Task = TaskType.Scan;
        task.StudyName = studyName;
        task.ProtocolName = protocolName;
        task.UsePostProcessing = true;
        var scanTask = task;
        // These calls are made only for their effects; their results, and the BarcodeFormats value
        // read below, are discarded.
        TaskUtilities.GetScanPath(scanTask);
        TaskUtilities.GetScanResultsPath(scanTask);
        _ = scanTask.Protocol.BarcodeFormats;

        acq.StatusDetailsEvent += ReportStatusDetails;
        acq.SetupForProcessing(scanTask);
        acq.Process(cancelToken);
        acq.StatusDetailsEvent -= ReportStatusDetails;
      }
    }

    /// <summary>
    /// Accepts 1 to 100; anything else, including non-numeric text, resets to 90 instead of keeping
    /// the previous value. For example, "75" sets 75, while "0" or "abc" sets 90.
    /// </summary>
    public void SetJPGQuality(string jpgText)
    {
      int jpgVal;
      if (int.TryParse(jpgText, out jpgVal)
        && jpgVal > 0 && jpgVal <= 100)
      {
        _jpgQuality = jpgVal;
      }
      else
      {
        _jpgQuality = 90;
      }
    }
    /// <summary>
    /// Any integer parses, including 0 or negative values, which make the scan loops run no
    /// iterations. Non-numeric text resets the count to 1.
    /// </summary>
    public void SetScanRepeatCount(string scanRepeatText)
    {
      int val = 1;
      if (int.TryParse(scanRepeatText, out val))
      {
        _scanRepeatCount = val;
      }
      else
      {
        _scanRepeatCount = 1;
      }
    }

    /// <summary>
    /// Only the archive root folder is validated here. The returned path is
    /// ArchiveRoot/studyName/protocolName plus the protocol extension.
    /// </summary>
    private string PathOfProtocolInArchive(string studyName, string protocolName)
    {
      DirectoryUtils.ValidateFolder(ConfigHelperBase.ArchiveRoot);
      var studyFolder = Path.Combine(ConfigHelperBase.ArchiveRoot, studyName);
      return Path.Combine(studyFolder, protocolName + ConfigHelperBase.ProtocolExtension);
    }
    #endregion // Spectral Imaging

    #region Fluidics

    /// <summary>
    /// Does nothing when the instrument is not initialized; called after runs and on cancellation.
    /// </summary>
    public void MoveInstrumentHome()
    {
      if (this._instrument.IsInitialized)
      {
        this._instrument.MoveToHome();
      }
    }

    /// <summary>
    /// Do a simple hybridization.
    /// </summary>
    /// <param name="well"></param>
    /// <param name="cancelToken"></param>
    public void Hybridize(Well well, bool isFirstCycle, CancellationToken cancelToken, SampleCell sampleCell = SampleCell.Sample1)
    {
      // Initialization comes first. The experiment is then built for the instrument's layout
      // version, and its tasks run in order.
      InitializeInstrument();
      foreach (var task in GetHybridizationExperiment(well, isFirstCycle, sampleCell).GetTasks())
      {
        try
        {
          task.StatusDetailsEvent += ReportStatusDetails;
          task.NewsEvent += ReportStatusNews;
          // Cancellation is checked before each task, after subscribing, so the finally block
          // still detaches the handlers. A cancelled run returns normally without an exception, so
          // callers must check the token themselves.
          if (cancelToken.IsCancellationRequested)
          {
            return;
          }
          task.Process(cancelToken);
        }
        finally
        {
          task.StatusDetailsEvent -= ReportStatusDetails;
          task.NewsEvent -= ReportStatusNews;
        }
      }
    }

    /// <summary>
    /// The director fills the builder, and the builder returns the experiment. Layout version 1
    /// uses the CodexDirector and rejects Sample2. Version 2 uses the ProteinDirector, with Sample1
    /// mapped to SampleChamber and any other cell to SampleChamber2. Any other version throws
    /// ApplicationException.
    /// </summary>
    private CodexExperiment GetHybridizationExperiment(Well well, bool isFirstCycle, SampleCell sampleCell)
    {
      if (Instrument.LayoutVersion == 1)
      {
        if (sampleCell == SampleCell.Sample2)
        {
          throw new ArgumentException("TestFeaturePageModel, Unable to use Sample2 for V1 instruments");
        }

        var director = new CodexDirector();
        var builder = new CodexExperimentBuilder(Instrument);
        director.CodexBuilder = builder;
        director.BuildHybridization(well, isFirstCycle);
        return builder.GetExperimentResult();
      }

      if (_instrument.LayoutVersion == 2)
      {
        var director = new ProteinDirector();
        var builder = new ProteinExperimentBuilder(Instrument, sampleCell == SampleCell.Sample1 ? Instrument.SampleChamber : Instrument.SampleChamber2);
        director.Builder = builder;
        director.BuildHybridization(well, isFirstCycle);
        return builder.GetExperimentResult();
      }

      throw new ApplicationException("Unhandled Instrument.LayoutVersion");
    }

    /// <summary>
    /// Do a simple dehybridization.
    /// </summary>
    /// <param name="well"></param>
    /// <param name="cancelToken"></param>
    public void Dehybridize(Well well, bool isFirstCycle, CancellationToken cancelToken, SampleCell sampleCell = SampleCell.Sample1)
    {
      // Runs the same per-task loop as Hybridize, with the cancellation check before each task,
      // over the dehybridization experiment.
      InitializeInstrument();
      foreach (var task in GetDehybridizationExperiment(well, isFirstCycle, sampleCell).GetTasks())
      {
        try
        {
          task.StatusDetailsEvent += ReportStatusDetails;
          task.NewsEvent += ReportStatusNews;
          if (cancelToken.IsCancellationRequested)
          {
            return;
          }
          task.Process(cancelToken);
        }
        finally
        {
          task.StatusDetailsEvent -= ReportStatusDetails;
          task.NewsEvent -= ReportStatusNews;
        }
      }
    }

    /// <summary>
    /// Mirrors GetHybridizationExperiment with the dehybridization build step; the same Sample2
    /// restriction and layout-version dispatch apply.
    /// </summary>
    private CodexExperiment GetDehybridizationExperiment(Well well, bool isFirstCycle, SampleCell sampleCell)
    {
      if (_instrument.LayoutVersion == 1)
      {
        if (sampleCell == SampleCell.Sample2)
        {
          throw new ArgumentException("TestFeaturePageModel, Unable to use Sample2 for V1 instruments");
        }

        var director = new CodexDirector();
        var builder = new CodexExperimentBuilder(Instrument);
        director.CodexBuilder = builder;
        director.BuildDeHybridization(well, isFirstCycle);
        return builder.GetExperimentResult();
      }

      if (_instrument.LayoutVersion == 2)
      {
        var director = new ProteinDirector();
        var builder = new ProteinExperimentBuilder(Instrument, sampleCell == SampleCell.Sample1 ? Instrument.SampleChamber : Instrument.SampleChamber2);
        director.Builder = builder;
        director.BuildDehybridization(well, true);
        return builder.GetExperimentResult();
      }
      throw new ApplicationException("Unhandled Instrument.LayoutVersion");
    }

    /// <summary>
    /// Forwards only GeneralStatus messages to StatusDetailsEvent subscribers; every other event
    /// type is ignored.
    /// </summary>
    private void ReportStatusUpdate(object sender, CodexScanUpdateMessage e)
    {
      if(e.EventType != CodexScanUpdateMessage.ScanEventType.GeneralStatus)
      {
        return;
      }

      _statusDetailsEvent?.Invoke(e.Message);
    }

    /// <summary>
    /// Assembles a full experiment for one chamber from a processed-state scan TaskItem used as a
    /// template, the description's resolution set to 20x with Bin2x2 binning, a fluidics maker
    /// chosen by layout version, and an imaging maker tied to the chamber's mask and overview.
    /// </summary>
    private CodexTaskFullExperiment CreateCodexTaskFullExperiment(int chamber, ExperimentDescription desc, float[] exposures, String[] channels, MonoImageWithExtent<byte> cellSampleMask, SlideOverview overview)
    {
      // For chamber 1 the id reads "CrStitch_1_" followed by the cleaned timestamp.
      string sampleId = $"CrStitch_{chamber}_{DateTime.Now.ToString(ISO8601MS).Replace(':', '-').Replace(' ', '_')}";

      var task = new TaskItem();
      task.CompletionStatus = TaskItemBase.Completion.Processed;
      task.ImagingCycleIndex = 0;
      task.Location = new SlideLocation(0, chamber);
      task.SampleDescription = $"CrStitch_{chamber}";
      task.SequenceNumber = 1;
      task.SlideId = sampleId;
      task.StudyName = Lego.Data.ConfigHelper.PROTOCOL_NAME;
      task.ProtocolName = Lego.Data.ConfigHelper.PROTOCOL_NAME;
      task.Task = TaskType.Scan;
      task.UsePostProcessing = true;

      // Might be odd to introduce a scope dependency here, but it's the
      // easiest place to get the objectives information for resolution
      // in the desc
      desc.SetResolution(new AcqResolution(Scanner.ScopeInfo.GetObjectiveByName(Lego.Data.ConfigHelper.OBJECTIVE_20x), Bin2x2 ? (byte)2 : (byte)1));

      // Chamber 0 uses SampleChamber; every other value, not just 1, uses SampleChamber2.
      var sampleChamber = chamber == 0 ? Instrument.SampleChamber : Instrument.SampleChamber2;

      FluidicsOnlyMaker fluidicsMaker;

      // Shares desc by reference.  Accept that we're lying about the channels used in
      // fluidics runs, stain 1/2 are still dapi & atto but fluidicsMaker won't know
      if (_instrument.LayoutVersion != 1)
      {
        fluidicsMaker = new CodexV2FluidicsMaker(Instrument, sampleChamber, desc);
      }
      else
      {
        fluidicsMaker = new CodexV1FluidicsMaker(Instrument, sampleChamber, desc);
      }
      // The imaging maker receives the mask and overview captured for this chamber, so they must
      // be acquired before this call.
      var cycleMaker = new CodexImagingMaker(Scanner, Engine, _arrayPool, cellSampleMask, overview, sampleChamber);

      return new CodexTaskFullExperiment(
        fluidicsMaker.CreateExperiment(),

        // Do not save low magnification scans for a tiled experiment
        cycleMaker.CreateImagingRuns(task, desc, false),
        cycleMaker.CreatePostProcessingCycles(task, desc),
        cycleMaker.CreateFinalPostProcessing(task, desc, SaturationProtection),
        desc, TaskUtilities.GetScanFolder(task));
    }

    /// <summary>
    /// Sample1 runs in chamber 0 and sample2 in chamber 1. A null description leaves its runner
    /// null and takes no overview for that chamber.
    /// </summary>
    public void RunDonatello(ExperimentDescription sample1Desc, ExperimentDescription sample2Desc, float[] expTimes, string[] channels, CancellationTokenSource cancelSource)
    {
      InitializeInstrument();
      MaskFindingModel maskFindingScan = new MaskFindingModel(Scanner,Engine);
      CodexTaskFullExperiment cycleRunner1 = null;
      if(sample1Desc != null)
      {
        // The same MaskFindingModel is acquired again for chamber 1, so its mask and images are
        // taken right after each acquisition to give each runner its own chamber's data.
        maskFindingScan.AcquireFlowCellOverview(0, cancelSource.Token);
        // The SlideOverview constructor takes the label image first and the brightfield
        // overview second.
        cycleRunner1 = CreateCodexTaskFullExperiment(0, sample1Desc, expTimes, channels, maskFindingScan.SampleMaskForScan, new SlideOverview(maskFindingScan.LabelImage, maskFindingScan.BfOverview, string.Empty));
      }

      CodexTaskFullExperiment cycleRunner2 = null;
      if (sample2Desc != null)
      {
        maskFindingScan.AcquireFlowCellOverview(1, cancelSource.Token);
        cycleRunner2 = CreateCodexTaskFullExperiment(1, sample2Desc, expTimes, channels, maskFindingScan.SampleMaskForScan, new SlideOverview(maskFindingScan.LabelImage, maskFindingScan.BfOverview, string.Empty));
      }

      var sampleOrchestrator = new MultiSampleOrchestrator(Instrument,
        "Studies",
        LegoScanAcquirerBase.DefaultProtocolName,
        null,
        cancelSource);
      // Homing and parking happen after normal completion and after cancellation. Any other
      // exception propagates without them.
      try
      {
        sampleOrchestrator.RunExperiments(cycleRunner1, cycleRunner2);
        MoveInstrumentHome();
        _scanner.ParkSafelyAtLoadPoint();
      }
      catch (OperationCanceledException)
      {
        MoveInstrumentHome();
        _scanner.ParkSafelyAtLoadPoint();
      }
    }

    public void RunLeakTest(int numCycles, CancellationTokenSource cancelSource)
    {
      // Each cycle uses two consecutive wells from the row-major list: cycle 1 uses (row 0, col 0)
      // and (row 0, col 1), cycle 2 the next two, and so on. Both cells are hybridized, then both
      // are dehybridized, and only the first cycle is flagged as first.
      var wellList = CreateWellList();
      using (IEnumerator<Well> wellEnumerator = wellList.GetEnumerator())
      {
        for (int i = 0; i < numCycles; i++)
        {
          // Cycle numbers are reported one-based, so index 0 reads "Leak Test Cycle 1 of N".
          var statusMessage = $"Leak Test Cycle {i + 1} of {numCycles}";
          Log.TraceInformation(statusMessage);
          _leakTestProgressEvent(statusMessage);

          bool firstCycle = i == 0;

          wellEnumerator.MoveNext();
          var sample1Well = wellEnumerator.Current;
          Hybridize(sample1Well, firstCycle, cancelSource.Token, SampleCell.Sample1);
          if (cancelSource.Token.IsCancellationRequested)
          {
            CancelLeakTest();
          }

          wellEnumerator.MoveNext();
          var sample2Well = wellEnumerator.Current;
          Hybridize(sample2Well, firstCycle, cancelSource.Token, SampleCell.Sample2);
          if (cancelSource.Token.IsCancellationRequested)
          {
            CancelLeakTest();
          }

          Dehybridize(sample1Well, firstCycle, cancelSource.Token, SampleCell.Sample1);
          if (cancelSource.Token.IsCancellationRequested)
          {
            CancelLeakTest();
          }

          Dehybridize(sample2Well, firstCycle, cancelSource.Token, SampleCell.Sample2);
          if (cancelSource.Token.IsCancellationRequested)
          {
            CancelLeakTest();
          }
        }
        // After all cycles the fluidic head is sent home and the scanner is parked at its load
        // point.
        MoveInstrumentHome();
        Scanner.ParkSafelyAtLoadPoint();
      }
    }

    /// <summary>
    /// Logs and reports the cancellation to leak-test subscribers, then homes the instrument if it
    /// is initialized.
    /// </summary>
    private void CancelLeakTest()
    {
      var statusMessage = "LeakTest was cancelled. Returning fluidic head home";
      Log.TraceInformation(statusMessage);
      _leakTestProgressEvent(statusMessage);
      MoveInstrumentHome();
    }

    /// <summary>
    /// Builds the list in row-major order: every column of row 0, then every column of row 1, with
    /// row and column counts taken from the plate's well type.
    /// </summary>
    private List<Well> CreateWellList()
    {
      List<Well> wells = new List<Well>();

      for (int row = 0; row < WellTypeHelper.RowCount(Plate96.WellType); row++)
      {
        for (int col = 0; col < WellTypeHelper.ColCount(Plate96.WellType); col++)
        {
          wells.Add(Instrument.Plate96.GetWell(row, col));
        }
      }

      return wells;
    }

    #endregion //Fluidics

    /// <summary>
    /// Best-effort way of turning the well => sample
    /// This appears to hydrate the stain sample mother to the child chambers via the well,
    /// but that logic shouldn't be run all the way up here.  I just don't know what to do
    /// in client code w/respect to this.
    /// </summary>
    /// <param name="path"></param>
    /// <param name="cancelToken"></param>
    public void CycleFluidicsAndTakeOverviews(string path, CancellationToken cancelToken)
    {
      // Overviews go into one timestamped folder under the default study, shared by all cycles and
      // numbered by cycle index.
      var sendslide = $"CrStitch_{DateTime.Now.ToString(ISO8601MS).Replace(':', '-').Replace(' ', '_')}";
      var singleCyclePath = Path.Combine(ConfigHelperBase.ArchiveRoot, LegoScanAcquirerBase.DefaultStudyName, sendslide);
      // The only real difference here is that we're driving off of the number of
      // cycles from the input description, and computing a well from the cycle description.
      InitializeInstrument();
      int cycleKount = 0;

      var desc = new ExperimentDescription(path);
      // Each cycle finds its well by name, hybridizes, takes an overview and dehybridizes; the
      // token is checked after the cycle, and the called methods also return early when cancelled.
      // Every cycle here uses the default Sample1 cell. For example, the second cycle with
      // WellName "A1" uses row 7, column 0 and writes BfOverview1.jpg and Label1.jpg.
      foreach (var cycleDesc in desc.Cycles)
      {
        bool firstCycle = cycleKount == 0;

        var well = GetWellFromWellName(cycleDesc.WellName);
        Hybridize(well, firstCycle, cancelToken);
        // The post-increment numbers this overview with the current index and advances the counter
        // for the next cycle.
        TakeOverview(singleCyclePath, cycleKount++, cancelToken);
        Dehybridize(well, firstCycle, cancelToken);
        if (cancelToken.IsCancellationRequested)
        {
          break;
        }
      }

    }

    /// <summary>
    /// Returns before touching the scanner when cancellation is already requested.
    /// </summary>
    private void TakeOverview(string path, int count, CancellationToken cancelToken)
    {
      if (cancelToken.IsCancellationRequested)
      {
        return;
      }

      // Slide Scanner Brightfield Overview Scan
      var bfScanner = Scanner;

      // The scanner moves to the first reference field region. Focus is then measured at one site,
      // the center of the selected region's user limits, with an expected surface Z of 400.0.
      var emptyReferenceFieldInScanIndex = StageRegionUtilities.IndexOfFirstRegion(bfScanner, Dralaren.Acquisition.StageRegionType.ReferenceField);
      bfScanner.MoveToRegionCenter(emptyReferenceFieldInScanIndex);
      var allMeasurer = new HsoHelper(bfScanner);
      allMeasurer.ExpectedSurfaceFocusZ = 400.0;
      var sites = new PointD[] { new PointD(DrawingUtil.Center(bfScanner.StageInfo.SelectedRegion.UserLimits)) };

      var readings = allMeasurer.MeasureAtSites(sites, cancelToken);
      // The focus readings feed the brightfield overview acquirer, whose SlideOverview supplies
      // both images written below.
      var bfOverview = new OverviewAcquirerBF(
        bfScanner,
        readings,
        800,
        LabelTextDecoder.BarcodeFormats.None,
        Dralaren.Acquisition.StageRegionType.ReferenceField,
        Dralaren.Acquisition.StageRegionType.SampleArea,
        0);
      bfOverview.Process(cancelToken);
      var slideOverview = bfOverview.SlideOverview;

      // Spectral Data Setup
      Scanner.SetupForImagingMode(EImagingMode.MotifSpectraSingleObjective);

      // Creates the output folder if needed. File names carry the count, so count 3 gives
      // BfOverview3.jpg and Label3.jpg.
      DirectoryUtils.ValidateFolder(path);
      {
        string pathBf = System.IO.Path.Combine(path, String.Format("BfOverview{0}.jpg", count));
        Mango.Tiff.Support.WriteRgb(slideOverview.SampleBfOverview.Image, pathBf, false);

      }
      {
        string pathLabel = System.IO.Path.Combine(path, String.Format("Label{0}.jpg", count));
        Mango.Tiff.Support.WriteRgb(slideOverview.Label.Image, pathLabel, false);
      }
    }

    /// <summary>
    /// The first character is the row label and the rest is the column label, so "B12" gives row 6
    /// and column 11. An unknown label makes First throw InvalidOperationException, and an empty
    /// name makes Substring throw.
    /// </summary>
    public Well GetWellFromWellName(String name)
    {
      var first = name.Substring(0, 1);
      int row = (int)WellPlateRows.First(e => e.Display == first).Value;
      var second = name.Substring(1, name.Length - 1);
      int col = (int)WellPlateColumns.First(e => e.Display == second).Value;
      return Instrument.Plate96.GetWell(row, col);
    }


    /// <summary>
    /// Both helpers resolve a channel name through the same call.
    /// </summary>
    ExcitedFilterPair GetFilter(string channelName) => ChannelNameUtilities.GetExcitedFilterPair(Scanner, channelName);
    ExcitedFilterPair GetCameraFilter(string channelName) => ChannelNameUtilities.GetExcitedFilterPair(Scanner, channelName);

    /// <summary>
    /// Constructs a protocol using the same logic as is used in the 'UI Tab' for protocol definition.
    /// Lifting to TestFeaturePageModel as this logic is replicated for the FFPE Panel
    /// </summary>
    /// <returns></returns>
    /// <param name="filterSet">Fresh Frozen is a different set of filters than FFPE.</param>
    /// <param name="overviewAndFocusFilter"></param>
    /// <param name="exposures"></param>
    public Protocol BuildScanProtocol(ExcitedFilterPair[] filterSet, ExcitedFilterPair overviewAndFocusFilter, float[] exposures)
    {

      // Scan bands come from filterSet with the exposures applied, as in TakeMotifScan but with
      // filters chosen by the caller.
      var scanBands = filterSet
        .Select(e => new SpectralSegmentRules(e, 0, false))
        .ToArray().ApplyExposureTimes(exposures);
      // Both scan and focus always use 20x, with binning 2 when Bin2x2 is set and 1 otherwise.
      Objective objective20x = GetObjective(ConfigHelper.OBJECTIVE_20x);
        
      AcqResolution scanRes = new AcqResolution(objective20x, Bin2x2 ? (byte)2 : (byte)1); 
     
      AcqResolution focusRes = new AcqResolution(objective20x, Bin2x2 ? (byte) 2 : (byte)1);

      var proto = new Protocol(PROTOCOL_NAME, EImagingMode.MotifSpectraSingleObjective, scanRes, focusRes);
      proto.BarcodeFormats = LabelTextDecoder.BarcodeFormats.None;
      proto.CompressionType = LibTIFF.CompressionType.LZW;
      // Fixed at Thick, regardless of the CoverslipThickness property.
      proto.CoverslipThickness = CoverslipThickness.Thick;
      proto.ScanSaturationProtectionType = SaturationProtectionType.NoProtection;
      proto.SampleIsTMA = SampleIsTMA;


      // Uses the same seven fixed MSI exposures as TakeMotifScan, with the first MSI band as the
      // MSI focus band.
      var msibands = FiltersHelper.MsiFilters.Select(e => new SpectralSegmentRules(e, 0, true))
        .Zip(new float[] { 5, 100, 10, 15, 10, 20, 20 }, (e, s) => e.ApplyExposureTime(s)).ToArray();
      proto.MsiBands = msibands;      
      proto.MsiFocusBand = msibands[0].ExcitedBandIDString();
      proto.ScanBands = scanBands;

      // The supplied filter sets both the scan focus band and the overview band. The protocol is
      // returned unsaved; RunCodexScan saves it.
      proto.ScanFocusBand = overviewAndFocusFilter.IDString;
      proto.OverviewBand = overviewAndFocusFilter.IDString;
      DataUtilities.SetDefaultFilterColors(proto);
      return proto;
    }

    public void RunCodexScan(Protocol proto, int scanRepeatCount, CancellationToken cancelToken, bool takeOverviews)
    {
      // Acquires the chamber 0 flow cell overview and stores its mask and overview on the instance
      // for this and later scans.
      if (takeOverviews)
      {
        var overviewScanner = new MaskFindingModel(Scanner,Engine);
        overviewScanner.AcquireFlowCellOverview(0, cancelToken);
        SampleMaskForScan = overviewScanner.SampleMaskForScan;
        SlideOverview = new SlideOverview(overviewScanner.LabelImage, overviewScanner.BfOverview, string.Empty);
      }

      var scanner = new CodexScanAcquirer(Scanner, Engine, _arrayPool, SampleMaskForScan, SlideOverview);

      string studyName = LegoScanAcquirerBase.DefaultStudyName;
      string protocolName = LegoScanAcquirerBase.DefaultProtocolName;
      DirectoryUtils.ValidateFolder(ConfigHelperBase.ArchiveRoot);
      var studyFolder = Path.Combine(ConfigHelperBase.ArchiveRoot, studyName);
      var studyPath = Path.Combine(studyFolder, protocolName + ConfigHelperBase.ProtocolExtension);
      // Saved under the default study and protocol names, which every task below refers to.
      proto.Save(studyPath);

      try
      {
        for (int i = 0; i < scanRepeatCount; i++)
        {
          var sendslide = $"BfScan_{DateTime.Now.ToString(ISO8601MS).Replace(':', '-').Replace(' ', '_')}";
          {
            // Checked before each repeat. Cancellation is raised as an OperationCanceledException
            // naming the slide id, and it propagates after the finally block runs.
            if (cancelToken.IsCancellationRequested)
            {
              throw new OperationCanceledException(
                $"ScanRepeatOperation '{sendslide}' was cancelled. Stopping now.");
            }
          }

          var task = new TaskItem();
          // Always slot 0, unlike the scans that use SelectedSlide.
          task.Location = new SlideLocation(0, 0);
          task.SlideId = sendslide;
          task.Task = TaskType.Scan;
          task.StudyName = studyName;
          task.ProtocolName = protocolName;
          var scanTask = task;
          // This pre-validates/creates/whatever the directories
          _ = scanTask.Protocol.BarcodeFormats;

          scanner.StatusDetailsEvent += ReportStatusDetails;
          scanner.SetupForProcessing(scanTask);
          scanner.Process(cancelToken);
          scanner.StatusDetailsEvent -= ReportStatusDetails;
        }
      }
      finally
      {
        // Copypasta from the Brisket Simulator
        MoveInstrumentHome();
        // This cleanup runs after success, cancellation or error. It homes the instrument if
        // initialized, moves Z to 0, selects the 10x objective with the current epi filter at the
        // spectra position, and moves the stage to the background region center.
        Scanner.MoveToZ(0);
        Scanner.SetObjectiveFilterAndLctfTruck(ConfigHelper.OBJECTIVE_10x, Scanner.ScopeInfo.CurrentEpiFilter, TunableFilterPosition.Spectra);
        StageRegionUtilities.MoveToRegionCenter(Scanner, Dralaren.Acquisition.StageRegionType.Background);
      }
    }

    public void TakeSampleMaskScan(int chamber, CancellationToken token)
    {
      var sendslide = $"MaskProbe_{DateTime.Now.ToString(ISO8601MS).Replace(':', '-').Replace(' ', '_')}";

      // The scanner is made safe for the flow cell overview action before the acquirer is created
      // for the given chamber.
      Scanner.MakeSafeFor(HardwareAction.ProteinFlowcellOverview);

      var overview = new OverviewFlowCellAcquirer(Scanner, 800,
        Dralaren.Acquisition.StageRegionType.ReferenceField,
        Dralaren.Acquisition.StageRegionType.SampleArea,
        chamber,
        2,
        10,
        ConfigHelper.OverviewFlowCellStepMicrons);

      overview.Process(token, 0);
      // The output path is ArchiveRoot/DefaultStudyName/MaskProbe_<timestamp>.tif; the parent
      // folder is created if needed before the overview image is written and the scanner is
      // parked.
      var path = Path.Combine(ConfigHelperBase.ArchiveRoot, LegoScanAcquirerBase.DefaultStudyName, sendslide + ".tif");
      DirectoryUtils.ValidateParentFolder(path);
      Mango.Tiff.Support.Write(overview.FlowCellOverview.Image, path, null);
      Scanner.ParkSafelyAtLoadPoint();
    }

    /// <summary>
    /// Used as a handler on fluidics tasks; it does nothing when no one subscribes.
    /// </summary>
    private void ReportStatusNews(string message)
    {
      _statusNewsEvent?.Invoke(message);
    }

    /// <summary>
    /// Used as a handler on acquirers and fluidics tasks; it does nothing when no one subscribes.
    /// </summary>
    private void ReportStatusDetails(string message)
    {
      _statusDetailsEvent?.Invoke(message);
    }
  }
}
