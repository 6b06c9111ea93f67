/*
 * Turns acquisition requests into trigger-count, stage-motion, option and readout settings for a
 * DSP controller, and fires camera triggers. Each public Configure method checks its input, may
 * upload a site lookup table or multiband table, and then calls ConfigureAcquisition, which sends
 * only the settings that differ from the cached values. TriggerCamera uses the cached motion mode
 * and options to pick the stage axes involved. For those axes it runs a background task that
 * activates their chips before the trigger and deactivates them once the DSP reports Idle.
 * AttachConnection must be called before any other call that reaches the DSP.
 */
using Scanner.Acquisition;
using Scanner.Hardware.Communication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenteRia;

namespace Scanner.Hardware.Impl
{
    public partial class TriggerManager : IAcceptCommandProcessor
    {
        /// <summary>
        /// Set only by AttachConnection; until then every method that reaches the DSP fails with a
        /// NullReferenceException.
        /// </summary>
        private DspController dsp;

        /// <summary>
        /// The current fields hold the last settings sent to the DSP, so ConfigureAcquisition can
        /// skip unchanged ones; they start at their type defaults.
        /// </summary>
        private short currentZStepCounts;
        private int currentZStartCounts;
        private ushort currentRepeatSequenceCount;
        private AcquisitionOptions currentOptions;
        private AcquisitionStageMotion currentStageMotionMode;
        /// <summary>
        /// Maps each stage axis to the chip number passed to ActivateChips and DeactivateChips
        /// during a stage-motion trigger.
        /// </summary>
        private readonly Dictionary<StageAxis, int> axisChipTable;
        private int currentReadout;

        /// <summary>
        /// Background task from the previous TriggerCamera call that holds chips active; a new
        /// trigger waits for it to finish first.
        /// </summary>
        private Task cameraTriggerRemovalTask;
        private CommandProcessor commandProcessor;
        public TriggerManager(IEnumerable<KeyValuePair<StageAxis, int>> axisChipTable, int sensorReadoutMicroseconds)
        {
            // ToDictionary throws if the same axis appears twice in the input.
            this.axisChipTable = axisChipTable.ToDictionary(a => a.Key, a => a.Value);
            // X, Y and Z must all be present, because GetAxisChip indexes the table directly and
            // any configured motion mode may need each axis.
            if (!this.axisChipTable.ContainsKey(StageAxis.X) ||
                !this.axisChipTable.ContainsKey(StageAxis.Y) ||
                !this.axisChipTable.ContainsKey(StageAxis.Z))
            {
                throw new ArgumentException("Axis chip table must contain a chip for stage axes XYZ.");
            }
            SetSensorReadOutTime(sensorReadoutMicroseconds);
        }

        public int ReadoutMicroseconds { get; private set; }

        private void SetSensorReadOutTime(int microSeconds)
        {
            ReadoutMicroseconds = microSeconds;
        }
        
        /// <summary>
        /// Adds readout (microseconds converted to ms), exposure, glow and a fixed 0.150 ms; for
        /// example, readout 20000 µs, exposure 10 ms and glow 2 ms give 20 + 10 + 2 + 0.15 = 32.15
        /// ms.
        /// </summary>
        public double FramePeriodMs(double expMs, double glowMs)
        {
            return ReadoutMicroseconds / 1000d + expMs + glowMs + 0.150;
        }
        #region Configurators
        public void ConfigureSingleFrame()
        {
            ConfigureAcquisition(1, AcquisitionStageMotion.None, AcquisitionOptions.None, 0, 0, ReadoutMicroseconds);
        }
        /// <summary>
        /// A null table leaves Z still; otherwise the table is sorted by its First value and
        /// uploaded, and Z follows it on each trigger. The table is uploaded before numImages is
        /// checked, so a bad count throws after the upload.
        /// </summary>
        public void ConfigureInterpolateZFromXSeries(int numImages, List<Pair<int, int>> xzCountTable)
        {
            var zStageMotion = AcquisitionStageMotion.None;
            if(xzCountTable != null)
            {
                var lookupTable = xzCountTable.OrderBy(a => a.First).ToList();
                ConfigureSiteLookupTable(lookupTable);
                zStageMotion = AcquisitionStageMotion.ZStageMoveLookupOnTrigger;
            }
            // The cast happens before the range check, so a negative count wraps to a large ushort
            // (-1 becomes 65535) and is rejected.
            ConfigureNumTriggersAndBands((ushort)numImages);
            ConfigureAcquisition((ushort)numImages, zStageMotion, AcquisitionOptions.XStageUpdateOnLastTrigger | AcquisitionOptions.XPositionCaptureOnTrigger, 0, 0, ReadoutMicroseconds);
        }
        public void ConfigureXStepTrigger()
        {
            ConfigureAcquisition(1, AcquisitionStageMotion.None, AcquisitionOptions.XStageUpdateOnLastTrigger, 0, 0, ReadoutMicroseconds);
        }
        public void ConfigureZSeriesTrigger(int numImages, int zStartCounts, int zStepCounts)
        {
            // The step is sent to the DSP as a short, so values outside the short range are
            // rejected rather than truncated.
            if (zStepCounts < short.MinValue || zStepCounts > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException("zStepCounts", string.Format("Z step size {0} outside of range {1}", zStepCounts, new Range<short>(short.MinValue, short.MaxValue)));
            }
            ConfigureNumTriggersAndBands((ushort)numImages);
            ConfigureAcquisition((ushort)numImages, AcquisitionStageMotion.ZStageMoveIncrementOnTrigger, AcquisitionOptions.None, zStartCounts, (short)zStepCounts, ReadoutMicroseconds);
        }

        /// <summary>
        /// Configures the camera to trigger (numImages) images, adding a (settleMs) delay between each trigger and in between (numImages) settle delays beginning with LCTF Settle.
        /// </summary>
        public void ConfigureLCTFTrigger(int numImages, bool triggerXStepAfterLast, float settleMs)
        {
            var options = AcquisitionOptions.TriggerLCTF;
            if (triggerXStepAfterLast)
            {
                options |= AcquisitionOptions.XStageUpdateOnLastTrigger;
            }
            // The DSP takes one time value for readout and LCTF settle, so the larger one is sent;
            // readout 20000 µs with settle 35 ms sends 35000.
            var readoutPlusSettle = Math.Max(ReadoutMicroseconds, (int)(settleMs*1000d));
            ConfigureNumTriggersAndBands((ushort)numImages);
            ConfigureAcquisition((ushort)numImages, AcquisitionStageMotion.None, options, 0, 0, readoutPlusSettle);
        }

        /// <summary>
        /// Configures the camera to trigger 3 images (brightfield, fluorescence, brightfield).
        /// </summary>
        public void ConfigureColorWheelTrigger(bool triggerXStepAfterLast)
        {
            // Always configures three triggers, so the frame count is fixed whatever
            // triggerXStepAfterLast is.
            var options = AcquisitionOptions.BrightfieldFilterWheelSync;
            if (triggerXStepAfterLast)
            {
                options |= AcquisitionOptions.XStageUpdateOnLastTrigger;
            }
            // Assume 3 images for rapid XerxesPC color wheel toggling.
            ConfigureAcquisition(3, AcquisitionStageMotion.None, options, 0, 0, ReadoutMicroseconds);
        }

        public void ConfigureXZSeries(IEnumerable<Pair<int, int>> sitesInCounts)
        {
            ConfigureStageIterationMotion(sitesInCounts, AcquisitionStageMotion.XZTableIteration);
        }

        public void ConfigureYZSeries(IEnumerable<Pair<int, int>> sitesInCounts)
        {
            ConfigureStageIterationMotion(sitesInCounts, AcquisitionStageMotion.YZTableIteration);
        }

        private void ConfigureStageIterationMotion(IEnumerable<Pair<int, int>> sitesInCounts, AcquisitionStageMotion stageMotionMode)
        {
            // Each site is one trigger, so the site count must pass the 1–127 check.
            var numTriggers = (ushort)sitesInCounts.Count();
            ConfigureNumTriggersAndBands(numTriggers);
            // Only sites after the first are uploaded; for sites A, B, C the DSP receives B and C
            // and starts from where the stage already is.
            ConfigureSiteLookupTable(sitesInCounts.Skip(1)); // Site 0 is the initial location
            ConfigureAcquisition(numTriggers, stageMotionMode, AcquisitionOptions.None,
                0, 0, ReadoutMicroseconds);
        }

        public void ConfigureXZMultiBandSeries(IEnumerable<Pair<int, int>> sitesInCounts, IEnumerable<MultiBandSettingsItem> multiBandItems)
        {
            ConfigureStageMotionMultiBand(sitesInCounts, multiBandItems, AcquisitionStageMotion.XZTableIterationMultiband);
        }

        public void ConfigureYZMultiBandSeries(IEnumerable<Pair<int, int>> sitesInCounts, IEnumerable<MultiBandSettingsItem> multiBandItems)
        {
            ConfigureStageMotionMultiBand(sitesInCounts, multiBandItems, AcquisitionStageMotion.YZTableIterationMultiband);
        }

        /// <summary>
        /// Each site takes one image per band, so the trigger count is sites times bands; for
        /// example, 10 sites with 3 bands give 30 triggers. Only the site count is range-checked.
        /// An empty site list fails that check before First() is reached. The first site's Second
        /// value is sent as the Z start count.
        /// </summary>
        private void ConfigureStageMotionMultiBand(IEnumerable<Pair<int, int>> sitesInCounts, IEnumerable<MultiBandSettingsItem> multiBandItems, AcquisitionStageMotion stageMotionMode)
        {
            var numSites = (ushort)sitesInCounts.Count();
            var bandsPerSite = (ushort)multiBandItems.Count();
            ConfigureNumTriggersAndBands(numSites);
            ConfigureSiteLookupTable(sitesInCounts.Skip(1)); // Site 0 is the initial location
            ConfigureMultiBandSettings(multiBandItems);
            ConfigureAcquisition((ushort)(numSites * bandsPerSite), stageMotionMode, AcquisitionOptions.None,
                 sitesInCounts.First().Second, 0, ReadoutMicroseconds);
        }

        /// <summary>
        /// Only validates; the count is sent later by ConfigureAcquisition. A count not contained
        /// in the range 1..127 throws, and zero sites or images fall into that case.
        /// </summary>
        private void ConfigureNumTriggersAndBands(ushort numTriggers)
        {
            if (!new Range<ushort>(1, 127).Contains(numTriggers))
            {
                throw new ArgumentOutOfRangeException("numTriggers", string.Format("{0} must be within chip range.", numTriggers));
            }
        }

        /// <summary>
        /// Forces the camera to stop acquiring either a frame or scan.
        /// </summary>
        public void CancelAcquisition()
        {
            dsp.CancelAcquisition();
        }

        /// <summary>
        /// Stores the controller and takes its command processor, which the trigger-removal task
        /// uses to switch chips.
        /// </summary>
        public void AttachConnection(DspController dsp)
        {
            this.dsp = dsp;
            commandProcessor = dsp.CommandProcessor;
        }

        #endregion

        #region Triggering and Polling Functions

        /// <summary>
        /// Sends a trigger to the camera and automatically removes the trigger if there's stageMotion, ensuring the camera will not double-acquire.
        /// </summary>
        public void TriggerCamera()
        {
            // The axes come from the last configured mode and options, so a Configure call must
            // happen before triggering for them to apply.
            var stageMotionAxes = GetStageMotionAxes();
            try
            {
                // Blocks until the chips from the previous trigger have been deactivated, so two
                // tasks never hold the same chips at once.
                while (cameraTriggerRemovalTask != null && !cameraTriggerRemovalTask.IsCompleted)
                {
                    Thread.Sleep(10);
                }
                // The three flags coordinate with RemoveTriggerWhenStagesMove and must be reset
                // before a new task starts. Otherwise a leftover true value would let that task
                // skip its waits.
                booleanThreadEndOfScan = false;
                cameraTriggerDispatchComplete = false;
                awaitCancelTriggerRemoval = false;
                if (stageMotionAxes.Any())
                {
                    // The task activates the stage chips and then sets
                    // cameraTriggerDispatchComplete; the trigger is sent only after that.
                    cameraTriggerRemovalTask = Task.Run(() => RemoveTriggerWhenStagesMove(stageMotionAxes));
                    while (!cameraTriggerDispatchComplete && !cameraTriggerRemovalTask.IsCompleted)
                    {
                        Thread.Sleep(10);
                    }
                    // If the task ended without setting the flag, for example because
                    // ActivateChips threw, no trigger is sent.
                    if (!cameraTriggerDispatchComplete)
                    {
                        return;
                    }
                }
                else
                {
                    cameraTriggerRemovalTask = null;
                }

                // Sent only after any needed chips are active, so stage motion tied to the trigger
                // can follow it.
                dsp.SendTriggerToCamera(); // camera trigger
                // Lets the removal task start polling the acquisition state; the flag is set only
                // after the trigger has been sent.
                booleanThreadEndOfScan = true;
            }
            catch (Exception)
            {
                // On failure the task is released and waited for, so its finally block deactivates
                // the chips. The exception is then rethrown to the caller.
                if (cameraTriggerRemovalTask != null)
                {
                    booleanThreadEndOfScan = true;
                    awaitCancelTriggerRemoval = true;
                    cameraTriggerRemovalTask.Wait();
                }
                throw;
            }
        }

        /// <summary>
        /// Makes a running removal task stop polling and deactivate its chips, then waits for it.
        /// The cancel flag stays set until the next TriggerCamera resets it.
        /// </summary>
        internal void CancelTriggerRemovalTask()
        {
            awaitCancelTriggerRemoval = true;
            if (cameraTriggerRemovalTask != null)
            {
                cameraTriggerRemovalTask.Wait();
            }
            cameraTriggerRemovalTask = null;
        }

        /// <summary>
        /// Sends a trigger directly, with no chip activation, removal task or flag handling.
        /// </summary>
        internal void ForceSensorExposureStart()
        {
            dsp.SendTriggerToCamera();
        }
        
        /// <summary>
        /// X is added for XZ table modes or when an X option is set, Y for YZ table modes, and Z
        /// for every table or Z-move mode. For example, ZStageMoveLookupOnTrigger with
        /// XStageUpdateOnLastTrigger gives X and Z. No motion and no X options give an empty list.
        /// </summary>
        private IEnumerable<StageAxis> GetStageMotionAxes()
        {
            var axes = new List<StageAxis>();
            if(currentStageMotionMode == AcquisitionStageMotion.XZTableIteration || 
                currentStageMotionMode == AcquisitionStageMotion.XZTableIterationMultiband ||
                (currentOptions & AcquisitionOptions.XPositionCaptureOnTrigger) == AcquisitionOptions.XPositionCaptureOnTrigger ||
                (currentOptions & AcquisitionOptions.XStageUpdateOnLastTrigger) == AcquisitionOptions.XStageUpdateOnLastTrigger)
            {
                axes.Add(StageAxis.X);
            }
            if (currentStageMotionMode == AcquisitionStageMotion.YZTableIteration ||
                currentStageMotionMode == AcquisitionStageMotion.YZTableIterationMultiband)
            {
                axes.Add(StageAxis.Y);
            }

            if (currentStageMotionMode == AcquisitionStageMotion.XZTableIteration || 
                currentStageMotionMode == AcquisitionStageMotion.XZTableIterationMultiband || 
                currentStageMotionMode == AcquisitionStageMotion.YZTableIteration ||
                currentStageMotionMode == AcquisitionStageMotion.YZTableIterationMultiband ||
                currentStageMotionMode == AcquisitionStageMotion.ZStageMoveIncrementOnTrigger || 
                currentStageMotionMode == AcquisitionStageMotion.ZStageMoveLookupOnTrigger)
            {
                axes.Add(StageAxis.Z);
            }

            return axes;
        }

        /// <summary>
        /// Volatile because these flags are written on the caller's thread and polled on the task's
        /// thread, or the other way round.
        /// </summary>
        private volatile bool cameraTriggerDispatchComplete;
        private volatile bool awaitCancelTriggerRemoval;
        private volatile bool booleanThreadEndOfScan;
        /// <summary>
        /// Runs on a pool thread. It activates the chips, signals dispatch and waits for the
        /// trigger to be sent. It then polls every 10 ms until the DSP is Idle or cancellation is
        /// asked for. The finally block deactivates the chips on every exit, including exceptions.
        /// </summary>
        private void RemoveTriggerWhenStagesMove(IEnumerable<StageAxis> axes)
        {
            // Distinct means axes that share a chip cause only one activation.
            var chips = axes.Select(GetAxisChip).Distinct().ToArray();
            try
            {
                commandProcessor.ActivateChips(chips);
                cameraTriggerDispatchComplete = true;
                // Polling before the trigger is sent could see Idle from the previous acquisition
                // and release the chips too early.
                while (!booleanThreadEndOfScan)
                {
                    Thread.Sleep(10);
                }
                var acquisitionComplete = false;
                // The sleep comes before the first state read, so the DSP has at least 10 ms to
                // leave Idle after the trigger.
                do
                {
                    Thread.Sleep(10);
                    acquisitionComplete = GetAcquisitionState() ==
                                          VectorizedAcquisitionState.Idle;
                } while (!acquisitionComplete && !awaitCancelTriggerRemoval);
            }
            finally
            {
                commandProcessor.DeactivateChips(chips);
            }
        }

        /// <summary>
        /// Retrieves the X position of a triggered frame within a site.
        /// </summary>
        public int GetTriggeredX(int index)
        {
            // The index must lie between 0 and the last configured trigger count minus one; for a
            // multiband series that count is sites times bands.
            EnsureValidSite(index);
            return dsp.GetRecordedXPosition((ushort)index);
        }

        private void EnsureValidSite(int site)
        {
            if (site < 0 || site >= currentRepeatSequenceCount)
            {
                throw new ArgumentOutOfRangeException(string.Format("Site {0} outside range {1}", site, currentRepeatSequenceCount));
            }
        }

        /// <summary>
        /// Retrieves the current state of the DSP.
        /// </summary>
        public VectorizedAcquisitionState GetAcquisitionState()
        {
            return dsp.GetAcquisitionState();
        }

        /// <summary>
        /// Retrieves a copy of the acquisition block.
        /// </summary>
        public ushort[] GetAcquisitionBlock()
        {
            return dsp.GetAcquisitionBlock();
        }
        #endregion

        /// <summary>
        /// The first five values are sent together whenever any of them differs from the cache, and
        /// the cache is then updated. The readout time is checked and sent on its own. Calls with
        /// identical settings send nothing to the DSP.
        /// </summary>
        private void ConfigureAcquisition(ushort bands, AcquisitionStageMotion stageMotion, AcquisitionOptions options, int zStartCounts, short zStepSizeCounts, int readoutTime)
        {
            if (bands != currentRepeatSequenceCount || stageMotion != currentStageMotionMode || options != currentOptions || zStartCounts != currentZStartCounts || zStepSizeCounts != currentZStepCounts)
            {
                Log.TraceDebug("ConfigureAcquisition(triggers = {0}, stageMotion = {1}, options = {2}, zStart = {3}, zStep = {4})", bands, stageMotion, options, zStartCounts, zStepSizeCounts);
                dsp.SetAcquisitionParameters(bands, stageMotion, options, zStartCounts, zStepSizeCounts);
                currentRepeatSequenceCount = bands;
                currentStageMotionMode = stageMotion;
                currentOptions = options;
                currentZStartCounts = zStartCounts;
                currentZStepCounts = zStepSizeCounts;
            }
            // currentReadout starts at 0, so the first call sends any nonzero readout.
            if (readoutTime != currentReadout)
            {
                dsp.SetReadoutAndLctfSettleTime(readoutTime);
                Log.TraceDebug("SetReadoutMicroseconds({0})", readoutTime);
                currentReadout = readoutTime;
            }
        }

        /// <summary>
        /// The sequence is counted for the log and then turned into a list, so a lazy sequence is
        /// enumerated twice.
        /// </summary>
        private void ConfigureSiteLookupTable(IEnumerable<Pair<int, int>> sitesInCounts)
        {
            Log.TraceDebug("SetSiteLookupTable: Sending {0} sites", sitesInCounts.Count());
            dsp.SetSiteLookupTable(sitesInCounts.ToList());
            Log.TraceDebug("SetSiteLookupTable: Done Sending Sites");
        }

        private void ConfigureMultiBandSettings(IEnumerable<MultiBandSettingsItem> multiBandItems)
        {
            Log.TraceDebug("SetMultiBandParameters: Sending {0} entries ", multiBandItems.Count());
            dsp.SetMultiBandParameters(multiBandItems.ToList());
            Log.TraceDebug("SetMultiBandParameters: Done sending entries");
        }

        /// <summary>
        /// Throws KeyNotFoundException for an axis that is not in the table; the constructor
        /// guarantees X, Y and Z.
        /// </summary>
        private int GetAxisChip(StageAxis axis)
        {
            return axisChipTable[axis];
        }
    }
}
