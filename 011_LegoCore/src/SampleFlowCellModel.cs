/*
 * Drives the preflight screen where the user removes the old carrier, loads the sample and primes
 * each sample position in use. The constructor reads which positions the run uses and creates a
 * SamplePrimeWidgetModel only for those, leaving the others null. IsReady and
 * EnableWidgetPosition2 combine the user checkbox, the polled carrier state and the widgets'
 * readiness. Polling sets CarrierRemoved from the scanner's reported carrier type.
 */
using Prinera.Fluidics;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using System;

namespace Lego.Core
{
    public class SampleFlowCellModel : BaseInteractiveSafetyCheckModel
    {
        private readonly IInstrument m_instrument;
        private readonly bool m_sample1;
        private readonly bool m_sample2;

        internal const int MAX_NUM_INITIAL_PRIMES = 5;
        internal const int MAX_NUM_FINAL_PRIMES = 5;

        public SampleFlowCellModel(IInstrument instrument, ILegoSlideScanner scanner, RunExperimentDto runExperimentDto) : base(instrument, scanner, runExperimentDto)
        {
            m_instrument = instrument;
            m_sample1 = runExperimentDto.UsingSample1;
            m_sample2 = runExperimentDto.UsingSample2;

            CarrierRemovedLabel = SafetyCheckV2Consts.REMOVE_CARRIER_MSG;
            // Layout version 1 gets one generic load message; later layouts get the
            // position-specific text chosen from the two sample flags.
            LoadSampleCheckboxLabel = m_instrument.LayoutVersion == 1 ? SafetyCheckV1Consts.LOAD_CARRIER_MSG : SafetyCheckV2Consts.GetLoadSampleMsg(m_sample1, m_sample2);
			ShowPosition1Widget = m_sample1;
            SamplePrimeWidgetModel1 = m_sample1 ? new SamplePrimeWidgetModel(instrument, instrument.SampleChamber, MAX_NUM_INITIAL_PRIMES, MAX_NUM_FINAL_PRIMES) : null;
            ShowPosition2Widget = m_sample2;
            // The placeholder fills the second widget's space only on layouts other than version 1
            // and only when position 2 is unused.
            ShowWidget2Placeholder = !ShowPosition2Widget && !(m_instrument.LayoutVersion == 1);
            SamplePrimeWidgetModel2 = m_sample2 ? new SamplePrimeWidgetModel(instrument, instrument.SampleChamber2, MAX_NUM_INITIAL_PRIMES, MAX_NUM_FINAL_PRIMES) : null;

            // Only a Default_W300 carrier is logged as a blank tray; any other type is logged as a
            // sample carrier.
            var carrierType = this.Scanner.GetCarrierType() == LegoCarrierStatus.LegoCarrierType.Default_W300 ? "W300 Blank tray" : "Sample carrier";
            Log.TraceInformation($"[SampleFlowCellModel] {carrierType} Detected");

            IsLayoutVersion1 = instrument.LayoutVersion == 1;
        }

        /// <summary>
        /// Each widget term short-circuits on its flag, so a null widget model for an unused
        /// position is never read. With neither position in use, readiness depends only on the
        /// carrier and checkbox.
        /// </summary>
        public override bool IsReady => CarrierRemoved && LoadSampleCheckbox && (!m_sample1 || SamplePrimeWidgetModel1.IsReady) && (!m_sample2 || SamplePrimeWidgetModel2.IsReady);

        public bool CarrierRemoved
        {
            get => m_carrierRemoved;
            set
            {
                // Logs only on a real change, so repeated polls that report the same state do not
                // flood the log.
                if (m_carrierRemoved != value)
                    Log.TraceInformation($"[SampleFlowCellModel] Carrier Removed Model : {(!value ? "Unplugged" : "Plugged in")}");

                SetProperty(ref m_carrierRemoved, value);
            }
        }
        private bool m_carrierRemoved;

        public string CarrierRemovedLabel { get => m_carrierRemovedLabel; private set => m_carrierRemovedLabel = value; }
        private string m_carrierRemovedLabel;

        public bool LoadSampleCheckbox { get => m_loadsampleCheckbox; set => m_loadsampleCheckbox = value; }
        private bool m_loadsampleCheckbox;

        public string LoadSampleCheckboxLabel { get => m_loadsampleCheckboxLabel; set => m_loadsampleCheckboxLabel = value; }
        private string m_loadsampleCheckboxLabel;

        public bool ShowPosition1Widget { get => m_showPosition1Widget; private set => m_showPosition1Widget = value; }
        private bool m_showPosition1Widget;
        public bool ShowPosition2Widget { get => m_showPosition2Widget; private set => m_showPosition2Widget = value; }
        private bool m_showPosition2Widget;

        public bool ShowWidget2Placeholder { get => m_showWidget2Placeholder; private set => m_showWidget2Placeholder = value; }
        private bool m_showWidget2Placeholder;


        public bool EnableWidgetPosition2
        {
            // ShowPosition1Widget and ShowPosition2Widget equal the two sample flags, so
            // SamplePrimeWidgetModel1 is non-null whenever it is read here. Position 2 waits for
            // position 1's priming when both are used.
            get
            {
                // widget 2 only; enable if all safety checks passed
                if (!ShowPosition1Widget && ShowPosition2Widget)
                    return CarrierRemoved && LoadSampleCheckbox;

                // both widgets; enable if widget 1 priming passed and all safety checks passed
                if (ShowPosition1Widget && ShowPosition2Widget)
                    return CarrierRemoved && LoadSampleCheckbox && SamplePrimeWidgetModel1.IsReady;

                // widget 1 only; never enable
                if (ShowPosition1Widget && !ShowPosition2Widget)
                    return false;

                // shouldnt get here
                throw new ApplicationException("Assumption about widget position was incorrect");
            }
        }

        public SamplePrimeWidgetModel SamplePrimeWidgetModel1 { get => m_samplePrimeWidgetModel1; private set => m_samplePrimeWidgetModel1 = value; }
        private SamplePrimeWidgetModel m_samplePrimeWidgetModel1;
        public SamplePrimeWidgetModel SamplePrimeWidgetModel2 { get => m_samplePrimeWidgetModel2; private set => m_samplePrimeWidgetModel2 = value; }
        private SamplePrimeWidgetModel m_samplePrimeWidgetModel2;

        protected override void PollSafetyStatus()
        {
            // CarrierRemoved becomes true only while the scanner reports a Default_W300 carrier;
            // any other carrier type sets it false on the next poll.
            CarrierRemoved = this.Scanner.GetCarrierType() == LegoCarrierStatus.LegoCarrierType.Default_W300;

            // The leak sensor is queried only when the base class's CheckLeakSensorOnPoll flag is
            // set.
            if (CheckLeakSensorOnPoll)
                GetLeakSensorStatus();
        }
    }
}
