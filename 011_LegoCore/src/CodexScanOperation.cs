/*
 * Runs one imaging cycle's macro scan as an instrument task. The constructor takes that cycle's
 * channel-to-exposure table from the experiment, builds the scan Protocol and attaches it to a
 * queued TaskItem. ProcessImpl later creates a CodexScanAcquirer, gives it the scan profile and
 * that task item, and exposes it as SubTask while it runs. It then disposes the acquirer and
 * records the elapsed time. Failures are logged and either rethrown as they are or wrapped with
 * the cycle number and experiment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acapella;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using LibTIFF;

namespace Lego.Core
{
    public class CodexScanOperation : InstrumentTask<IInstrumentTaskWithProgress>, IScanTask, IUpdateRunTimeEstimate
    {
        private readonly ILegoSlideScanner _scanner;
        private readonly AcapellaEngine _engine;

        private readonly ArrayPool<byte> _arrayPool;
        /// <summary>
        /// Channel name to exposure for this object's cycle only; its keys decide which bands
        /// GetProtocol builds.
        /// </summary>
        private readonly Dictionary<string, float> _exposureMap;
        private readonly int _binning;
        private readonly string _focusBand;

        private readonly MonoImageWithExtent<byte> m_sampleScanMask;
        private readonly LabelTextDecoder.BarcodeFormats _barcodeFormats;
        private readonly string _scanProfile;
        private readonly SlideOverview scanOverviewPass = null;
        private TaskItem _taskItem;
        private TimeSpan _actualRuntime;
        /// <summary>
        /// Holds an acquirer only while ProcessImpl is running; it is null before and after.
        /// </summary>
        private CodexScanAcquirer m_MacroAcq;
        private int m_cycleNumber;
        private ExperimentDescription m_Experiment;

        /// <summary>
        /// Construct a macro scan for Lego instruments
        ///
        /// Passed arguments will be validated in the CodexScanAcquirer constructor
        /// </summary>
        /// <param name="sampleName">Name of the Sample (e.g. tissue) label</param>
        /// <param name="scanProfileDescription">The name (Description) of the selected scan profile</param>
        public CodexScanOperation(ILegoSlideScanner scanner, AcapellaEngine engine, string sampleName, string study,
            int sequenceNumber, string description, ExperimentDescription exp, string focusChannel,
            MonoImageWithExtent<byte> sampleScanMask, SlideOverview overview, int cycleNumber, string scanProfileDescription,
            string wellName, ArrayPool<byte> arrayPool, int slot, bool isTma,
            LabelTextDecoder.BarcodeFormats barcodeFormats = LabelTextDecoder.BarcodeFormats.PDF417)
            : base(InstrumentTaskType.NoHardware, AppResources.Instance.AcquireMacro, AppResources.Instance.AcquiringMacro)
        {
            m_sampleScanMask = sampleScanMask;
            scanOverviewPass = overview;
            m_MacroAcq = null;
            _scanner = scanner;
            _engine = engine;
            _scanProfile = scanProfileDescription;
            _arrayPool = arrayPool;
            m_cycleNumber = cycleNumber;
            m_Experiment = exp;
            _taskItem = new TaskItem
            {
                ImagingCycleIndex = cycleNumber,
                SampleDescription = description,
                SequenceNumber = sequenceNumber,
                SlideId = sampleName,
                StudyName = study,
                UsePostProcessing = true,
                Location = new SlideLocation(0, slot),
                Task = Scanner.Data.TaskType.ScanMacro
            };
            // _exposureMap, _binning, _focusBand and _barcodeFormats must all be set before
            // GetProtocol runs, because it reads them along with the task item's SlideId and
            // ImagingCycleIndex.
            _exposureMap = exp.ExposureTable[cycleNumber];
            _focusBand = focusChannel;
            _barcodeFormats = barcodeFormats;
            _binning = exp.ScanResolution.Binning;
            _taskItem.Protocol = GetProtocol(wellName, isTma);

            _taskItem.CompletionStatus = TaskItem.Completion.Queued;
            // Binning 1 gets the longer of the two starting estimates; ProcessImpl does not change
            // this estimate.
            UpdateEstimatedRunTime(_binning == 1 ? 2200 : 1320);
        }

        /// <summary>
        /// OLD constructor for compatibility with tests.
        /// </summary>
        /// <param name="scanner"></param>
        /// <param name="engine"></param>
        internal CodexScanOperation(ILegoSlideScanner scanner, AcapellaEngine engine)
            : base(InstrumentTaskType.NoHardware, AppResources.Instance.AcquireMacro, AppResources.Instance.AcquiringMacro)
        {
            // This path only works under the fake-hardware setting and throws otherwise, whatever
            // scanner is passed. It leaves the task item and exposure map unset.
            if (!ConfigHelper.UseFakeHardware)
            {
                throw new ArgumentException(nameof(scanner) + " must not be null");
            }

            _scanner = scanner;
            _engine = engine;
        }

        /// <summary>
        /// Returns integral seconds
        /// </summary>
        public int ActualRunTimeSec => (int)Math.Round(_actualRuntime.TotalSeconds);

        /// <summary>
        /// A value set here replaces the task item that ProcessImpl later hands to the acquirer.
        /// </summary>
        internal TaskItem TaskItemForTest
        {
            get { return _taskItem; }
            set { _taskItem = value; }
        }

        internal string ScanProfileForTest => _scanProfile;

        protected override void ProcessImpl()
        {
            // A cancellation seen here stops the run before any acquirer is created or timing
            // starts.
            CancelIfRequested();
            var start = DateTime.UtcNow;

            // NOTE: A reference to the sub-task is passed via the SubTask property to this supertask
            try
            {
                m_MacroAcq = new CodexScanAcquirer(_scanner, _engine, _arrayPool, m_sampleScanMask, scanOverviewPass);

                m_MacroAcq.SetScanProfile(_scanProfile);
                m_MacroAcq.SetupForProcessing(_taskItem);
                // SubTask is set only after setup succeeds, so observers see a configured
                // acquirer.
                SubTask = m_MacroAcq;

                m_MacroAcq.Process(m_cancelToken, 100);

            }
            catch (Exception e)
            {
                // The cycle number is logged 1-based, so cycle index 0 appears as cycle 1.
                Log.TraceError($"Failed macro scan for cycle {m_cycleNumber+1}", e);
                if (ErrorUtils.IsScopeCommException(e))
                {
                    // throw the exception raised by the failed scanner command - this means the scanner client properly detected
                    // a hard failure, so upper levels will properly halt instrument status
                    throw;
                }

                // must throw the Cycle-specific ImageAcquisitionException so the app-level handler can properly generate cycleVariables
                throw new ImageAcquisitionException(m_cycleNumber, m_Experiment, e);
            }
            finally
            {
                // The null check covers a CodexScanAcquirer constructor that throws. SubTask is
                // cleared before Dispose, and the field is nulled after it, so no reference to the
                // disposed acquirer stays on this task.
                if (null != m_MacroAcq)
                {
                    SubTask = null;
                    m_MacroAcq.Dispose();
                    m_MacroAcq = null;
                }
            }
            // This line is skipped when an exception leaves the try block, so a failed run keeps
            // the previous runtime.
            _actualRuntime = DateTime.UtcNow - start;
        }

        private Protocol GetProtocol(string well, bool isTma)
        {
            float[] exposures = null;
            // Channels are put into the scanner's acquisition order first. Both the band rules and
            // the exposure array are built from this one ordered list, so the two line up index by
            // index.
            var channels = ChannelNameUtilities.ChannelsInAcquisitionOrder(_scanner, _exposureMap.Keys);
            var excitedFilterPairs = channels.
                Select(c => ChannelNameUtilities.GetExcitedFilterPair(_scanner, c)).
                Select(eFP => new SpectralSegmentRules(eFP, 0 /* overriden by apply exposures */, false)).ToArray();


            var values = GetExposureTimes(channels);

            exposures = values;
            // The rules were created with exposure 0, and the real per-channel times are filled in
            // here.
            var scanBands = SpectralHelpers.ApplyExposureTimes(excitedFilterPairs, exposures);

            var objective = _scanner.ScopeInfo.GetObjectiveByName(AppResources.Instance.Objective20xHalfNA);

            var acqRes10 = new AcqResolution(objective, (byte) _binning);

            // A little silly, but tissue scan protocol must be the same as tissue description tile scan protocol
            // which is contructed first. Sample protocol will be overwritten in TmaImager, so make this
            // throw-away sample protocol with the right output resolution
            var sampleProtocol = new AcqResolution(objective, (byte) _binning);

            // The same objective and binning are used for both the scan resolution and the
            // throw-away sample resolution.
            var protocol = new Protocol(_taskItem.SlideId, EImagingMode.Laser, acqRes10, sampleProtocol)
            {
                BarcodeFormats = _barcodeFormats,
                // perf
                CompressionType = CompressionType.LZW,
                CoverslipThickness = CoverslipThickness.Thin15,
                SampleIsTMA = isTma,
                ScanSaturationProtectionType = SaturationProtectionType.None,
                ScanBands = scanBands,
                ScanFocusBand = ChannelNameUtilities.GetExcitedFilterPair(_scanner,_focusBand).IDString,
                MsiBands = new SpectralSegmentBasis[] { }
            };
            // The MSI focus band copies the scan focus band even though MsiBands is empty.
            protocol.MsiFocusBand = protocol.ScanFocusBand;
            // For example, well "A1" at ImagingCycleIndex 0 gives "A1_cycle1".
            protocol.Name = $"{well}_cycle{_taskItem.ImagingCycleIndex + 1}";

            // Filter colors are applied last, after ScanBands has been set.
            DataUtilities.SetDefaultFilterColors(protocol);
            return protocol ;
        }

        private float[] GetExposureTimes(IEnumerable<string> channels)
        {
            // Each channel name must be a key in _exposureMap. The output order follows the
            // channels sequence, not the dictionary's order.
            return channels.Select(c => _exposureMap[c]).ToArray();
        }

        /// <summary>
        /// The explicit interface member simply forwards to the base task's estimate update.
        /// </summary>
        void IUpdateRunTimeEstimate.UpdateEstimatedRunTime(int seconds)
        {
            UpdateEstimatedRunTime(seconds);
        }
    }
}
