/*
 * Runs a preflight check as a state machine. Each State maps, through m_functions, to a list of
 * checks and to the state to go to when they all pass; m_queries holds OK/Cancel prompts shown
 * before a state's checks. RunSafetyCheck starts at DefaultState and calls RunState until it
 * reaches Success or Canceled. A declined prompt, a check that calls CancelCheck, or any exception
 * ends in Canceled, after which the door is unlatched, the vacuum turned off and the scanner
 * parked. A check that returns false without cancelling leaves the state unchanged, so the same
 * prompts and checks run again.
 */
using Prinera.Fluidics;
using FenteRia;
using Lego.Acquisition;
using Lego.Core;
using Lego.Data;
using Mango.WPFWidgets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Lego.Widgets
{
    public abstract class SafetyDanceStateMachine
    {
        /// <summary>
        /// Source of the available space and drive name used by CheckDiskSpace; the constructor
        /// sets it to a new DiskSpaceInfo.
        /// </summary>
        internal IDiskSpaceInfo m_diskSpaceInfo = null;
        protected const string SAFETY_CHECK_FAILED_COLON = "Preflight Routine Failed:";
        private State m_currentState;

        protected enum State
        {
            BottleFreshness = 0,
            DiskSpace,
            HasReferences,
            Lines,
            Door,
            BottleStatus,
            WaterStatus,
            CarrierNotPresent,
            EmptyTissue,
            CarrierPresent,
            ReadyForScan,
            Success,
            Canceled
        }
        /// <summary>
        /// The key is the state. Item1 holds its checks, run in order, and Item2 is the next state
        /// once all of them return true.
        /// </summary>
        protected Dictionary<State, (List<Func<bool>>,State)> m_functions;
        /// <summary>
        /// Each entry is (state, message, caption); the entries for a state are shown in list order
        /// before that state's checks run.
        /// </summary>
        protected List<(State, string,string)> m_queries;
        protected abstract State DefaultState { get; }
        
        /// <summary>
        /// Must be set before CheckDiskSpace runs, because that method reads it directly.
        /// </summary>
        internal IEstimateDiskSpace DiskSpaceEstimator { get; set; }
        protected IProgress<string> ProgressReporting { get; set; }
        protected BottleStatus BottleStatus { get; set; }
        protected ILegoSlideScanner Scanner { get; private set; }
        protected IInstrument Instrument { get; private set; }
        protected IModalDialogService DialogService { get; private set; }
        /// <summary>
        /// True only when the last run reached Success; a cancelled run leaves it false.
        /// </summary>
        public bool IsReady { get { return (m_currentState == State.Success); } }
        
        public SafetyDanceStateMachine(IModalDialogService dialogService, ILegoSlideScanner scanner, IInstrument instrument, double extraWaterGram = 0)
        {
            Scanner = scanner;
            DialogService = dialogService;
            Instrument = instrument;
            m_currentState = DefaultState;
            m_diskSpaceInfo = new DiskSpaceInfo();
        }

        internal virtual bool CheckDiskSpace()
        {
            var estimatedDiskSpace = DiskSpaceEstimator.GetEstimatedDiskSpaceMB();
            Log.TraceInformation($"Available disk space is {m_diskSpaceInfo.AvailableMB} MB.");
            Log.TraceInformation($"Estimated disk space required is {estimatedDiskSpace} MB.");
            // The available space must be strictly more than the estimate. On a shortfall the
            // amount to delete is the gap plus 1 MB: for example, 5000 MB estimated and 4500 MB
            // available gives "501 MB". Gaps from 1000 MB up are shown divided by 1024 as GB.
            var diskSpaceAvailable = m_diskSpaceInfo.AvailableMB > estimatedDiskSpace;

            if (!diskSpaceAvailable)
            {
                var deleteTargetMB = (estimatedDiskSpace - m_diskSpaceInfo.AvailableMB) + 1;
                var deleteString = (deleteTargetMB < 1000) ?
                                    $"{deleteTargetMB} MB" :
                                    $"{deleteTargetMB / 1024} GB";

                var msg = $"This scan requires {estimatedDiskSpace / 1024} GB to be " +
                            $"run. There is not enough room.\n\nPlease delete at least {deleteString} from " +
                            $"the {m_diskSpaceInfo.DriveName} drive and try again.";

                DialogService.ShowWarningMessageBoxWithOK(msg, "Not Enough Disk Space!");
                Log.TraceWarning("Preflight Routine Failed: Disk Space with message: " + msg);
                // Cancelling here ends the run rather than letting the state retry against the
                // same disk.
                CancelCheck();
            }
            return diskSpaceAvailable;
        }

        internal bool ReadyForScan(string msg)
        {
            UpdatePleaseWaitDescription("Preflight Routine Complete.");
            var ready = DialogService.ShowWarningMessageBoxWithOKCancel(msg, "Preflight Routine Complete");

            // Choosing Cancel on the final prompt cancels the whole run, so the instrument is
            // reset.
            if (!ready)
            {
                CancelCheck();
            }

            return ready;
        }

        protected bool CheckBottleStatus()
        {
            UpdatePleaseWaitDescription("Checking Bottle Status...");

            var bottlesPassed = BottleStatus.CheckBottles();
            // A failure shows the reasons but does not cancel, so the state runs again after its
            // prompts.
            if (!bottlesPassed)
            {
                Log.TraceWarning("Preflight Routine Failed: " + BottleStatus.FailureReasons);
                DialogService.ShowWarningMessageBoxWithOK(BottleStatus.FailureReasons, "Failed Weight Check");
            }

            return bottlesPassed;
        }

        protected bool CloseDoor()
        {
            UpdatePleaseWaitDescription("Locking Door...");

            var doorClosed = (Instrument.DoorStatus == Prinera.Fluidics.Instrument.DoorState.Closed);
            // The latch is engaged only when the sensor already reports the door closed. An open
            // door returns false without cancelling, so the state repeats.
            if (doorClosed)
            {
                Instrument.LatchDoor(true);
            }

            Log.TraceInformation("Door " + (doorClosed ? "successfully closed" : "failed to close") + ".");

            return doorClosed;
        }

        protected bool CheckVacuum()
        {
            UpdatePleaseWaitDescription("Vacuum pressure check running. This will" +
                $" take {ConfigHelper.VacuumWaitTimeSec} seconds.");
            // The vacuum stays on through the wait and readings in CheckVacuumReading, which turns
            // it off again.
            Instrument.EnableVacuum(VacuumSource.VacuumPump);
            return CheckVacuumReading();
        }

        protected bool CheckCarrierStatus(LegoCarrierStatus.LegoCarrierType desiredType)
        {
            UpdatePleaseWaitDescription("Checking Carrier Status...");
            var type = Scanner.GetCarrierType();
            var matches = type == desiredType;
            Log.TraceInformation((matches ? "" : "Preflight Routine Failed: ") +
                $"Desired Carrier type was {desiredType} and the carrier was {type}");
            return matches;
        }

        protected void UpdatePleaseWaitDescriptionWithSleep(string description, TimeSpan sleepTime)
        {
            UpdatePleaseWaitDescription(description);
            Thread.Sleep(sleepTime);
        }

        protected void UpdatePleaseWaitDescription(string description)
        {
            ProgressReporting?.Report(description);
        }

        protected void CancelCheck()
        {
            m_currentState = State.Canceled;
            Log.TraceInformation("Preflight Routine Canceled.");
        }
        
        private bool CheckVacuumReading()
        {
            // Lets the pressure settle for VacuumWaitTimeSec before sampling.
            Instrument.Sleep(TimeSpan.FromSeconds(ConfigHelper.VacuumWaitTimeSec), CancellationToken.None);
            
            const int numReadings = 7;
            var pumpLineReadings = new List<double>();
            var returnLineReadings = new List<double>();
            const int MILLISECOND_DELAY = 500;
            // Takes seven paired readings from both lines, with a MILLISECOND_DELAY pause after
            // each pair. Each line is then reduced to its median, so a single outlier cannot
            // decide the result.
            for (int i = 0; i < numReadings; ++i)
            {
                pumpLineReadings.Add(Instrument.ReadPumpVacuum());
                returnLineReadings.Add(Instrument.ReadReturnLineVacuum());
                Instrument.Sleep(MILLISECOND_DELAY, CancellationToken.None);
            }
            Instrument.DisableVacuum();
            LogPressureSensorReadings(pumpLineReadings, returnLineReadings);
            var pumpPressure = GetMedianFilterValue(pumpLineReadings);
            Log.TraceDebug($"Pump line median value: {pumpPressure:0.000}");
            var returnPressure = GetMedianFilterValue(returnLineReadings);
            Log.TraceDebug($"Return line median value: {returnPressure:0.000}");

            var pumpReadingPasses = ConfigHelper.PumpLinePressureRange.Contains(pumpPressure);
            var returnReadingPasses = ConfigHelper.ReturnLinePressureRange.Contains(returnPressure);
            // Both lines must be inside their configured ranges. A pass holds its message for one
            // second; a failure moves straight on to the dialog.
            var passesPressureTest = pumpReadingPasses && returnReadingPasses;
            UpdatePleaseWaitDescriptionWithSleep($"Vacuum Check " +
                $"{(passesPressureTest ? "passed" : "failed")}...",
                TimeSpan.FromSeconds(passesPressureTest ? 1 : 0));

            StringBuilder sb = new StringBuilder();
            if (!pumpReadingPasses)
            {
                sb.AppendLine($"The vacuum pump reading of {pumpPressure:0.000}" +
                    $" is out of range [{ConfigHelper.PumpLinePressureRange.Min}, {ConfigHelper.PumpLinePressureRange.Max}].");
            }
            if (!returnReadingPasses)
            {
                sb.AppendLine($"The vacuum return reading of {returnPressure:0.000}" +
                    $" is out of range [{ConfigHelper.ReturnLinePressureRange.Min}, {ConfigHelper.ReturnLinePressureRange.Max}].");
            }

            // sb is non-empty exactly when a reading failed, so the dialog appears only on failure
            // and lists each line that was out of range.
            if (sb.Length > 0)
            {
                Log.TraceWarning("Preflight Routine Failed: Pressure Check with message " + sb.ToString());
                DialogService.ShowWarningMessageBoxWithOK($"{sb.ToString()} {Environment.NewLine} " +
                    "Check that all bottle caps are tight and the fluidic lines are clear.",
                    "Failed Pressure Check");
            }
            
            return passesPressureTest;
        }

        private void LogPressureSensorReadings(IEnumerable<double> pumpReadings, IEnumerable<double> returnLineReadings)
        {
            var pumpValues = pumpReadings.ToList();
            Log.TraceDebug("Pump sensor readings:");
            for(int i=0;i<pumpValues.Count; ++i)
            {
                Log.TraceDebug($"Pump reading {i}: {pumpValues[i]:0.000}");
            }
            var returnValues = returnLineReadings.ToList();
            Log.TraceDebug("Return line sensor readings:");
            for (int i = 0; i < returnValues.Count; ++i)
            {
                Log.TraceDebug($"Return line reading {i}: {returnValues[i]:0.000}");
            }
        }

        /// <summary>
        /// Sorts a copy and takes the element at index Count/2. For seven readings that is index 3,
        /// the fourth smallest and the true middle; for an even count it is the upper of the two
        /// middle values.
        /// </summary>
        private double GetMedianFilterValue(IEnumerable<double> values)
        {
            return values
                .ToList()
                .OrderBy(v=>v)
                .ElementAt(values.Count()/2);
        }

        public void RunSafetyCheck(IProgress<string> progress)
        {
            try
            {
                Log.TraceInformation($"Starting Preflight Routine: {GetType().Name}");
                ProgressReporting = progress;

                // Resetting here lets the same instance run again after a Success or Canceled.
                m_currentState = DefaultState;

                if (Instrument != null && !Instrument.IsConnected)
                {
                    Instrument.Connect();
                }

                // Each RunState pass either advances, cancels, or leaves the state as it was; in
                // the last case the same state is tried again.
                while (m_currentState != State.Success && m_currentState != State.Canceled)
                {
                    RunState();
                }
            }
            catch (Exception e)
            {
                // Any exception from a check or prompt, including a lookup of a state missing from
                // m_functions, is reported and turns the run into Canceled.
                Log.TraceError("Preflight Routine Failed: " + e.Message, e);
                DialogService.ShowWarningMessageBoxWithOK("Preflight Routine Failed: " + e.Message, "Failed Preflight Routine");
                CancelCheck();
            }

            // Only a cancelled run is reset; a run that reaches Success leaves the door latched.
            if (m_currentState == State.Canceled)
            {
                ResetInstrument();
            }

            Log.TraceInformation($"Preflight Routine: {GetType().Name} Ended " +
                $"with { m_currentState}.");
        }

        private void ResetInstrument()
        {
            Log.TraceInformation("Unlocking Door.");
            Instrument?.LatchDoor(false);
            Log.TraceInformation("Turning off vacuum.");
            Instrument?.DisableVacuum();
            Log.TraceInformation("Parking at load point.");
            Scanner.ParkSafelyAtLoadPoint();
        }

        private void RunState()
        {
            // Clears the progress text left by the previous state before the prompts appear.
            UpdatePleaseWaitDescription(string.Empty);

            var success = PromptMessage();
           
            if (!success)
            {
                CancelCheck();
                return;
            }
            
            var funcsToRun = m_functions[m_currentState].Item1;
            // Once a check returns false, success is no longer true, so the rest are skipped: the
            // loop still walks the list but calls nothing more.
            foreach(var f in funcsToRun)
            {
                if(success)
                {
                    success = f();
                }
            }

            // On failure the state stays put. If the failing check called CancelCheck, the state
            // is already Canceled and the run loop ends.
            if (success)
            {
                m_currentState = m_functions[m_currentState].Item2;
            }
        }

        private bool PromptMessage()
        {
            var queries = GetRelatedQueries(m_currentState);
            var proceed = true;
            foreach(var query in queries)
            {
                // Stops at the first Cancel, so later prompts for that state are not shown. A
                // state with no prompts goes straight to its checks.
                proceed &= DialogService.ShowWarningMessageBoxWithOKCancel(query.Item1, query.Item2);
                if(!proceed)
                {
                    break;
                }
            }
            return proceed;
        }

        private List<(string, string)> GetRelatedQueries(State aState)
        {
            List<(string, string)> queries = new List<(string, string)>();
            for(int i=0;i<m_queries.Count; ++i)
            {
                if(m_queries[i].Item1 == aState)
                {
                    queries.Add((m_queries[i].Item2,m_queries[i].Item3));
                }
            }
            return queries;
        }
    }
}
