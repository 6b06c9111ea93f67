using Prinera.Fluidics;
using FenteRia;
using Lego.Core;
using Lego.Util;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lego.Core
{
    /// <summary>
    /// This is the base class used for the instrument to be in a safe place
    /// before the experiment starts.
    /// </summary>
    public abstract class BaseInteractiveSafetyCheckModel : ObservableObject
    {
        private IInstrument m_instrument;
        private Task m_pollSafetyStatusTask;
        private RunExperimentDto m_runExperimentDto;

        protected CancellationTokenSource m_cancelTokenSource;

        private Lego.Acquisition.ILegoSlideScanner m_scanner;

        public abstract bool IsReady { get; }

        public BaseInteractiveSafetyCheckModel(IInstrument instrument, Lego.Acquisition.ILegoSlideScanner scanner, RunExperimentDto runExperimentDto)
        {
            m_instrument = instrument;
            this.Scanner = scanner;
            RunExperimentDto = runExperimentDto;
        }

        /// <summary>
        /// The initial state of the RunExperimentDto should not be viewed while the user is making changes.
        /// After the first Prepare is done the dto is updated after each user change in UpdateExperimentDescription.
        /// </summary>
        protected RunExperimentDto RunExperimentDto { get { return m_runExperimentDto; } set { m_runExperimentDto = value; } }
        protected Lego.Acquisition.ILegoSlideScanner Scanner { get { return m_scanner; } private set { m_scanner = value; } }

        public bool IsRNA
        {
            get
            {
                // Once sample 1 has an experiment loaded this reports sample 1's RNA setting,
                // whatever sample 2 holds.
                if (RunExperimentDto.Sample1Settings.IsExperimentLoaded)
                {
                    return RunExperimentDto.Sample1Settings.IsRNA;
                }
                return RunExperimentDto.Sample2Settings.IsRNA;
            }
        }

        public bool UsingSample1
        {
            get
            {
                return RunExperimentDto.UsingSample1;
            }
        }

        public bool UsingSample2
        {
            get
            {
                return RunExperimentDto.UsingSample2;
            }
        }

        public bool UsingOnlySample1
        {
            get
            {
                return RunExperimentDto.UsingOnlySample1;
            }
        }

        public bool UsingOnlySample2
        {
            get
            {
                return RunExperimentDto.UsingOnlySample2;
            }
        }

        public bool UsingBothSamples
        {
            get
            {
                return RunExperimentDto.UsingBothSamples;
            }
        }

        private bool m_isLayoutVersion1;
        public bool IsLayoutVersion1 { get { return m_isLayoutVersion1; } protected set { m_isLayoutVersion1 = value; } }

        private bool m_isLeakSensorDry;
        public bool IsLeakSensorDry
        {
            get { return m_isLeakSensorDry; }
            protected set
            {
                SetProperty(ref m_isLeakSensorDry, value);
                // A wet sensor turns leak polling on and a dry one turns it off, provided leak
                // detection is enabled.
                CheckLeakSensorOnPoll = !m_isLeakSensorDry;
            }
        }

        private int m_leakSensorValue;
        public int LeakSensorValue { get { return m_leakSensorValue; } protected set { SetProperty(ref m_leakSensorValue, value); } }

        // Backing field for CheckLeakSensorOnPoll property
        private bool m_checkLeakSensorOnPoll = false;

        /// <summary>
        /// This property controls whether the app polls the leak sensor.
        /// </summary>
        public bool CheckLeakSensorOnPoll
        {
            get { return m_checkLeakSensorOnPoll; }
            set
            {
                // While leak detection is disabled, writes are ignored and the value keeps its
                // previous state, false at start.
                if (IsLeakSensorEnabled)
                {
                    m_checkLeakSensorOnPoll = value;
                }
            }
        }


        /// <summary>
        /// Only layout version 2 instruments have a leak sensor.
        /// </summary>
        public bool HasLeakSensor { get { return m_instrument.LayoutVersion == 2; } }

        /// <summary>
        /// This looks at the HasLeakSensor property and the configuration
        /// and determines whether Fusion checks for leaks.  
        /// If HasLeakSensor checks if the leak sensor exists as it does on Layout 2 instruments and then
        /// checks configuration to see if leak sensor is enabled.
        /// </summary>
        public bool IsLeakSensorEnabled
        {
            get
            {
                if (HasLeakSensor)
                {
                    return ConfigVariables.LeakDetectionEnabled;
                }
                return false;
            }
        }

        public void LatchDoor(bool latchDoor)
        {
            m_instrument.LatchDoor(latchDoor);
        }

        public void MoveToLoadPointAndUnlockDoor()
        {
            // The stage is parked at the load point whether unlatching succeeds or fails; on
            // failure the exception is rethrown after parking.
            try
            {
                LatchDoor(false);
                Log.TraceInformation("MoveToLoadPointAndUnlockDoor ok");
            }
            catch
            {
                Log.TraceInformation("MoveToLoadPointAndUnlockDoor exception");
                Scanner.ParkSafelyAtLoadPoint();
                throw;
            }
            Scanner.ParkSafelyAtLoadPoint();
        }


        /// <summary>
        /// Called to get the leak sensor status and set the IsLeakSensorDryFlag.
        /// If there isn't any risk of liquid spilled in the sample chamber then
        /// we don't need to run this function.
        /// </summary>
        public void PrepareToShowLeakStatus()
        {
            // With detection disabled the sensor is reported dry so the dialog never waits on it;
            // with it enabled the sensor is read now.
            if (!IsLeakSensorEnabled)
            {
                IsLeakSensorDry = true;
            }
            else
            {
                GetLeakSensorStatus();
            }
        }

        /// <summary>
        /// This will poll the safety state while the dialog is shown.
        /// </summary>
        public void StartPolling()
        {
            // Each call replaces the token source, so StartPolling must be paired with StopPolling
            // before it is called again.
            m_cancelTokenSource = new CancellationTokenSource();
            m_pollSafetyStatusTask = Task.Run(() =>
            {
                PollSafetyStatusLoop();
            });
            //Give the task time to start. Could be turned into await to Task.Yield()
            Thread.Sleep(10);
        }

        /// <summary>
        /// This must be called when switching pages.
        /// </summary>
        public void StopPolling()
        {
            // Calling this without StartPolling, or twice in a row, throws because the token
            // source is cleared at the end.
            if (m_cancelTokenSource == null)
            {
                throw new System.InvalidOperationException("Cannot stop polling safety status because start was not called.");
            }
            m_cancelTokenSource.Cancel();
            // Waits up to 5000 ms for the loop to see the cancel; a timeout throws and leaves the
            // token source undisposed.
            if (!m_pollSafetyStatusTask.Wait(5000))
            {
                throw new System.TimeoutException("StopPolling timed out after 5000 msec waiting for polling task to complete.");
            }
            m_cancelTokenSource.Dispose();
            m_cancelTokenSource = null;
        }

        /// <summary>
        /// This is the function that is polled.
        /// </summary>
        protected virtual void PollSafetyStatus()
        {
            // Derived classes must override this; otherwise the first poll throws and the loop
            // reports the error below.
            throw new NotImplementedException("This is the base class and this needs to be implemented in the derived class.");
        }

        /// <summary>
        /// Reads the leak sensor state and value from the instrument.
        /// </summary>
        protected void GetLeakSensorStatus()
        {
            // Any state other than IsDry counts as not dry.
            IsLeakSensorDry = m_instrument.LeakSensorState == Instrument.LeakState.Dry;
            LeakSensorValue = m_instrument.LeakSensorValue;
        }

        private void PollSafetyStatusLoop()
        {
            try
            {
                // Polls every 250 ms; cancel is noticed only between polls, within about one poll
                // plus 250 ms.
                while (!m_cancelTokenSource.IsCancellationRequested)
                {
                    PollSafetyStatus();
                    Thread.Sleep(250);
                }
            }
            catch (Exception e)
            {
                string msg = "Problem encountered sending LeakDetectionLiquidPresent message: " + e.Message + ", aborting experiment after detecting liquid during the experiment.";
                Log.TraceError(msg, e);
                WeakReferenceMessenger.Default.Send(new RequestResponseFromUserMessage(DialogType.ErrorLeakSensor,
                    msg, Resources.Acquisition.Strings.Get("ProbeConnectionErrorText")), LegoUtil.INTERACTIVE_SAFETY_CHANNEL);
            }
        }
    }
}
