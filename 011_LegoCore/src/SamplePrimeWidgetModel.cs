using System;
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;
using FenteRia;
using Lego.Util;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lego.Core
{
    /// <summary>
    /// Data model for the SamplePrimeWidget.
    /// Keeps track of info like number of primes run and if the prime was a success.
    /// </summary>
    public class SamplePrimeWidgetModel : ObservableObject
    {
        /// <summary>
        /// Leak message for the initial prime (for confirm user view).
        /// </summary>
        internal const string INITIAL_PRIME_LEAK_MSG = "Leak detected during the initial prime of the sample flow cell. The leak sensor is wet and needs to be cleaned. ";

        /// <summary>
        /// Leak message for the final prime (for confirm user view).
        /// </summary>
        internal const string FINAL_PRIME_LEAK_MSG = "Leak detected during the final prime of the sample flow cell. The leak sensor is wet and needs to be cleaned. ";

        /// <summary>
        /// The prime volume, in uL.
        /// </summary>
        internal const int PRIME_VOLUME_UL = 2500;
        private IInstrument _instrument;
        private SampleChamber _sampleChamber;
        private SafetyCheckUtils _utils;
        private string _positionText;
        private string _leakMessage;
        private bool _initialPrimeHasRun;
        private bool _finalPrimeHasRun;
        private bool _confirmedNoLeaks;
        private int _numberOfInitialPrimesRun;
        private int _numberOfFinalPrimesRun;
        private int _maxNumberOfInitialPrimes;
        private int _maxNumberOfFinalPrimes;

        /// <summary>
        /// Initializes an instance of <see cref="SamplePrimeWidgetModel"/>
        /// </summary>
        /// <param name="instrument">The FCE instrument object.</param>
        /// <param name="sampleChamber">The sample chamber being primed.</param>
        /// <param name="maxNumInitialPrimes">The max number of initial primes allowed.</param>
        /// <param name="maxNumFinalPrimes">The max number of final primes allowed.</param>
        public SamplePrimeWidgetModel(IInstrument instrument, SampleChamber sampleChamber, int maxNumInitialPrimes, int maxNumFinalPrimes)
        {
            _instrument = instrument;
            _sampleChamber = sampleChamber;
            MaxNumberOfInitialPrimes = maxNumInitialPrimes;
            MaxNumberOfFinalPrimes = maxNumFinalPrimes;
            // Position and leak texts are fixed at construction from the chamber and the
            // instrument layout; they never change later, so the setters raise no change
            // notification.
            PositionText = GetPositionText(sampleChamber);
            LeaksMessage = GetLeakMessage(sampleChamber);

            // Created after the fields are set so the utilities see the instrument passed in;
            // PrimeEstimatedTimeSeconds depends on this object.
            _utils = new SafetyCheckUtils(_instrument);
        }

        /// <summary>
        /// Gets the text describing the position of the sample widget view.
        /// </summary>
        public string PositionText
        {
            get { return _positionText; }
            private set {  _positionText = value; }
        }

        /// <summary>
        /// Gets the message to show when a leak is detected or confirmed.
        /// </summary>
        public string LeaksMessage
        {
            get { return _leakMessage; }
            private set { _leakMessage = value; }
        }

        /// <summary>
        /// Gets a boolean indicating if the user has confirmed no leaks and the initial/final primes have run.
        /// </summary>
        public bool IsReady
        {
            // Ready needs all three flags together. Any failed final prime calls Reset, which
            // clears all three, so the whole sequence must be repeated.
            get
            {
                if (InitialPrimeHasRun && ConfirmedNoLeaks && FinalPrimeHasRun)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a boolean indicating if the initial prime has run.
        /// </summary>
        public bool InitialPrimeHasRun
        {
            get { return _initialPrimeHasRun; }
            private set { SetProperty(ref _initialPrimeHasRun, value, nameof(InitialPrimeHasRun)); }
        }

        /// <summary>
        /// Gets a boolean indicating if the final prime has run.
        /// </summary>
        public bool FinalPrimeHasRun
        {
            get { return _finalPrimeHasRun; }
            private set { SetProperty(ref _finalPrimeHasRun, value, nameof(FinalPrimeHasRun)); }
        }

        /// <summary>
        /// Gets a boolean indicating if the user has confirmed they saw no leaks after the initial prime.
        /// </summary>
        public bool ConfirmedNoLeaks
        {
            get { return _confirmedNoLeaks; }
            set
            {
                // The trace is written only when the value actually changes, so repeated sets with
                // the same value leave no log entry.
                if (_confirmedNoLeaks != value)
                { 
                    Log.TraceInformation("Set {0} to {1}" + (value ? "true" : "false"));
                }
                SetProperty(ref _confirmedNoLeaks, value, nameof(ConfirmedNoLeaks));
            }
        }

        /// <summary>
        /// Gets the number of initial primes that have been run.
        /// </summary>
        public int NumberOfInitialPrimesRun
        {
            get { return _numberOfInitialPrimesRun; }
            private set { SetProperty(ref _numberOfInitialPrimesRun, value, nameof(NumberOfInitialPrimesRun)); }
        }

        /// <summary>
        /// Gets the number of final primes that have been run.
        /// </summary>
        public int NumberOfFinalPrimesRun
        {
            get { return _numberOfFinalPrimesRun; }
            private set { SetProperty(ref _numberOfFinalPrimesRun, value, nameof(NumberOfFinalPrimesRun)); }
        }

        /// <summary>
        /// Gets the max number of initial primes allowed.
        /// </summary>
        public int MaxNumberOfInitialPrimes
        {
            get { return _maxNumberOfInitialPrimes; }
            private set { _maxNumberOfInitialPrimes = value; }
        }

        /// <summary>
        /// Gets the max number of final primes allowed.
        /// </summary>
        public int MaxNumberOfFinalPrimes
        {
            get { return _maxNumberOfFinalPrimes; }
            private set { _maxNumberOfFinalPrimes = value; }
        }

        /// <summary>
        /// Gets a rough estimate on the time needed to complete a prime, in seconds.
        /// </summary>
        public int PrimeEstimatedTimeSeconds
        {
            // The estimate is for one prime of PRIME_VOLUME_UL (2500 uL); the fractional seconds
            // are truncated by the int cast, so 12.9 becomes 12.
            get { return (int)_utils.GetTransferBufferToSampleTimeSec(PRIME_VOLUME_UL); }
        }

        /// <summary>
        /// Attempts to run the initial prime using the instrument API.
        /// </summary>
        public void RunInitialPrime(out Exception exception)
        {
            exception = null;
            Log.TraceInformation($"Attempting to run initial prime ({NumberOfInitialPrimesRun+1} of {MaxNumberOfInitialPrimes})...");
            // The counter only rises on a successful prime, so failed attempts do not use up the
            // allowance. With a max of 2, the third call is refused here without touching the
            // hardware.
            if (NumberOfInitialPrimesRun >= MaxNumberOfInitialPrimes)
            {
                var msg = $"Max number of initial primes ({MaxNumberOfInitialPrimes}) reached. User must power cycle.";
                Log.TraceError(msg);
                exception = new Exception(msg);
                return;
            }

            try
            {
                // The flag and the counter are updated only after the transfer returns, so a
                // throwing transfer leaves the count unchanged.
                _utils.TransferBufferToSample(PRIME_VOLUME_UL, _sampleChamber);
                InitialPrimeHasRun = true;
                NumberOfInitialPrimesRun ++;
            }
            catch (LeakDetectedException leakEx)
            {
                // A leak exception is handed back as is, so callers can still tell a leak apart
                // from other failures by its type.
                Log.TraceError($"Leak detected while running prime. "+_utils.GetErrorMessage(leakEx, string.Empty), leakEx);
                // Only the initial flag is cleared here, unlike the final prime, which clears
                // everything through Reset.
                InitialPrimeHasRun = false;
                exception = leakEx;
            }
            catch (Exception ex)
            {
                // Other failures are wrapped in a new exception whose message names the chamber
                // and whose inner exception is the original.
                var msg = _utils.GetErrorMessage(ex, $"Failed to run prime for sample chamber " + _sampleChamber.DisplayName);
                Log.TraceError(msg, ex);
                InitialPrimeHasRun = false;
                exception = new Exception(msg, ex);
            }
        }

        /// <summary>
        /// Attempts to run the final prime using the instrument API.
        /// </summary>
        public void RunFinalPrime(out Exception exception)
        {
            exception = null;
            Log.TraceInformation($"Attempting to run final prime ({NumberOfFinalPrimesRun+1} of {MaxNumberOfFinalPrimes})...");
            if (NumberOfFinalPrimesRun >= MaxNumberOfFinalPrimes)
            {
                var msg = $"Max number of final primes({MaxNumberOfFinalPrimes}) reached. User must power cycle.";
                Log.TraceError(msg);
                exception = new Exception(msg);
                return;
            }

            try
            {
                _utils.TransferBufferToSample(PRIME_VOLUME_UL, _sampleChamber);
                FinalPrimeHasRun = true;
                NumberOfFinalPrimesRun ++;
            }
            catch (LeakDetectedException leakEx)
            {
                Log.TraceError($"Leak detected while running prime. " + _utils.GetErrorMessage(leakEx, string.Empty), leakEx);
                // A leak during the final prime also clears the initial prime and the leak
                // confirmation, so the user must start over from the initial prime. The prime
                // counters are not reset and still count toward the limits.
                Reset();
                exception = leakEx;
            }
            catch (Exception ex)
            {
                var msg = _utils.GetErrorMessage(ex, $"Failed to run prime for sample chamber " + _sampleChamber.DisplayName);
                Log.TraceError(msg, ex);
                Reset();
                exception = new Exception(msg, ex);
            }
        }

        /// <summary>
        /// Resets internal status.
        /// </summary>
        public void Reset()
        {
            // Counters and limits are left untouched; only the three readiness flags are cleared.
            InitialPrimeHasRun = false;
            FinalPrimeHasRun = false;
            ConfirmedNoLeaks = false;
        }

        private string GetPositionText(SampleChamber sampleChamber)
        {
            if(_instrument.LayoutVersion == 1)
                // V1 SCR had generic instructions that covered both sample chambers.
                return SafetyCheckV1Consts.SAMPLE_PRIME_WIDGET_HEADING;

            // Index 0 maps to carrier position 1; every other index maps to position 2.
            return (sampleChamber.Index == 0) ? LegoUtil.CARRIER_POSITION_1_NAME : LegoUtil.CARRIER_POSITION_2_NAME;
        }

        private string GetLeakMessage(SampleChamber sampleChamber)
        {
            if (_instrument.LayoutVersion == 1)
                // V1 SCR had generic instructions that covered both sample chambers.
                return SafetyCheckV1Consts.SAMPLE_LEAKS_MSG;

            // The same index rule as the position text: index 0 gets the position 1 message, and
            // anything else gets the position 2 message.
            return (sampleChamber.Index == 0) ? SafetyCheckV2Consts.SAMPLE_LEAKS_CONFIRM_POS1_MSG : SafetyCheckV2Consts.SAMPLE_LEAKS_CONFIRM_POS2_MSG;
        }
    }
}
