/*
 * Runs the wash-then-prime sequence for one blank flow cell position and exposes its progress to
 * the UI. A wash moves water into the chamber, using a larger volume for the run's first wash. A
 * prime moves buffer in two fixed transfers, and the operator confirms that there are no leaks.
 * IsReady needs all three. Failures come back through an out exception rather than being thrown: a
 * leak returns the LeakDetectedException itself, and other errors are wrapped with the position
 * name. A failed prime clears all three flags, so the sequence starts again from washing.
 */
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;
using CommunityToolkit.Mvvm.ComponentModel;
using FenteRia;
using Lego.Util;
using System;

namespace Lego.Core
{
    public class BlankFlowCellWidgetModel : ObservableObject
    {
        internal const string WASH_LEAK_MSG = "Leak detected during the wash of the blank flow cell. The leak sensor is wet and needs to be cleaned. ";
        internal const string PRIME_LEAK_MSG = "Leak detected during the prime of the blank flow cell. The leak sensor is wet and needs to be cleaned. ";

        /// <summary>
        /// Volumes are in microlitres. A prime is NUM_BUFFER_TRANSFERS × BUFFER_FOR_PRIME_UL, so 2
        /// × 2500 = 5000 µL of buffer.
        /// </summary>
        internal const int NUM_BUFFER_TRANSFERS = 2;
        internal const int BUFFER_FOR_PRIME_UL = 2500; //2.5mL in the worst case
        internal const int SUBSEQUENT_WASH_UL = 2500; //2.5mL in the worst case
        internal const int FIRST_WASH_UL = 5000; //5mL in the worst case

        /// <summary>
        /// Cleared once no-leak confirmation is set true. Any later wash of this position, such as
        /// one after Reset, then uses SUBSEQUENT_WASH_UL.
        /// </summary>
        private bool m_firstWash = false;
        private IInstrument m_instrument;
        private SampleChamber m_sampleChamber;
        private SafetyCheckUtils m_safetyCheckUtils;

        private string m_positionText;
        private string m_leaksMessage;
        private bool m_washed;
        private bool m_primed;
        private bool m_confirmedNoLeaks;

        public BlankFlowCellWidgetModel(IInstrument instrument, SampleChamber sampleChamber, bool firstWash)
        {
            m_instrument = instrument;
            m_sampleChamber = sampleChamber;
            m_firstWash = firstWash;
            PositionText = GetPositionName(sampleChamber);
            LeaksMessage = GetLeakMessage(sampleChamber);

            // Performs the water and buffer transfers and supplies their time estimates and error
            // text.
            m_safetyCheckUtils = new SafetyCheckUtils(instrument);
            
        }

        public string PositionText
        {
            get => m_positionText;
            private set => m_positionText = value;
        }
        public string LeaksMessage
        {
            get => m_leaksMessage;
            private set => m_leaksMessage = value;
        }
        public bool IsReady
        {
            get => Washed && ConfirmedNoLeaks && Primed;
        }
        public bool Washed
        {
            get => m_washed;
            // SetProperty raises change notification so bound UI updates when the flag changes.
            private set => SetProperty(ref m_washed, value);
        }
        public bool Primed
        {
            get => m_primed;
            private set => SetProperty(ref m_primed, value);
        }
        public bool ConfirmedNoLeaks
        {
            get => m_confirmedNoLeaks;
            set
            {
                if (m_confirmedNoLeaks != value)
                    Log.TraceInformation("noleaks= " + (value ? "true" : "false"));
                SetProperty(ref m_confirmedNoLeaks, value);
                if (value) // prevent double count
                    m_firstWash = false;
            }
        }

        public int WashUl
        {
            // A first wash gives 5000 µL; otherwise, or after confirmation clears the flag, it
            // gives 2500 µL.
            get => m_firstWash ? FIRST_WASH_UL : SUBSEQUENT_WASH_UL;
        }
        public int PrimeEstimatedTransferTimeSeconds
        {
            // The cast truncates one transfer's estimate before doubling it. For example, 12.7 s
            // becomes 12, then 24.
            get => (int)m_safetyCheckUtils.GetTransferBufferToSampleTimeSec(BUFFER_FOR_PRIME_UL) * NUM_BUFFER_TRANSFERS;
        }

        public int WashEstimatedTransferTimeSeconds
        {
            get => (int)m_safetyCheckUtils.GetTransferWaterToSampleTimeSec(WashUl);
        }

        /// <summary>
        /// Sets exception to null and Washed to true only when the transfer returns without
        /// throwing. Any failure leaves Washed false and does not change Primed or
        /// ConfirmedNoLeaks.
        /// </summary>
        public void WashBlank(out Exception exception)
        {
            try
            {
                Log.TraceInformation($"About to transfer {WashUl} to {m_sampleChamber.DisplayName}");

                m_safetyCheckUtils.TransferWaterToSample(WashUl, m_sampleChamber);
                exception = null;
                Washed = true;
            }
            catch(LeakDetectedException leak)
            {
                Log.TraceError(WASH_LEAK_MSG + m_safetyCheckUtils.GetErrorMessage(leak, String.Empty), leak);
                Washed = false;
                exception = leak;
            }
            catch (Exception e) 
            {
                string msg = m_safetyCheckUtils.GetErrorMessage(e, "ERROR: Washing Flow Cell. Position=" + m_sampleChamber.DisplayName);
                Log.TraceError(msg, e);
                Washed = false;
                exception = new Exception(msg, e);
            }
        }

        public void PrimeBlank(out Exception exception)
        {
            // Throws only when both Washed and ConfirmedNoLeaks are false; either flag being true
            // lets priming go ahead.
            if (!Washed && !ConfirmedNoLeaks)
                throw new InvalidOperationException("Cannot Prime the Blank Flow Cell before washing occurs");
            try
            {
                Log.TraceInformation("About to transfer buffer to the blank flow cell");

                // A failure in either transfer reaches the catch blocks, so a prime is never
                // half-marked as done.
                for (int numTransfers = 0; numTransfers < NUM_BUFFER_TRANSFERS; numTransfers++)
                    m_safetyCheckUtils.TransferBufferToSample(BUFFER_FOR_PRIME_UL, m_sampleChamber);

                Primed = true;
                exception = null;
            }
            catch(LeakDetectedException leak)
            {
                Log.TraceError(PRIME_LEAK_MSG + m_safetyCheckUtils.GetErrorMessage(leak, String.Empty), leak);
                // Reset clears Washed, Primed and ConfirmedNoLeaks, so the operator must wash and
                // confirm again before IsReady can return.
                Reset();
                exception = leak;
            }
            catch (Exception e)
            {
                string msg = m_safetyCheckUtils.GetErrorMessage(e, "ERROR: Filling Flow Cell with buffer. Position=" + m_sampleChamber.DisplayName);
                Log.TraceError(msg, e);
                Reset();
                exception = new Exception(msg,e);
            }
        }

        /// <summary>
        /// Clearing ConfirmedNoLeaks does not set m_firstWash back to true, so a repeat wash after
        /// an earlier confirmation uses the smaller volume.
        /// </summary>
        public void Reset()
        {
            Washed = false;
            Primed = false;
            ConfirmedNoLeaks = false;
        }

        private string GetPositionName(SampleChamber sampleChamber)
        {
            if (m_instrument.LayoutVersion == 1)
            {
                return SafetyCheckV1Consts.BLANK_FLOW_POS_MSG;
            }
            
            // In layout 2, index 0 maps to carrier position 1; any other index maps to position 2.
            return sampleChamber.Index == 0
                   ? LegoUtil.CARRIER_POSITION_1_NAME
                   : LegoUtil.CARRIER_POSITION_2_NAME;
        }
        private string GetLeakMessage(SampleChamber sampleChamber)
        {
            if (m_instrument.LayoutVersion == 1)
            {
                return SafetyCheckV1Consts.BLANK_LEAKS_MSG;
            }
            return sampleChamber.Index == 0
                   ? SafetyCheckV2Consts.BLANK_LEAKS_CONFIRM_POS1_MSG
                   : SafetyCheckV2Consts.BLANK_LEAKS_CONFIRM_POS2_MSG;
        }
    }
}
