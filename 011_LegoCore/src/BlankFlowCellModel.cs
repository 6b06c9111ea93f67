/*
 * Tracks the operator's progress through the blank flow cell safety check and decides when the run
 * may go on. The constructor chooses prompt text by instrument layout version (1 or 2; any other
 * value throws). It creates one wash/prime widget model per sample position in use and records
 * whether the carrier is already absent. IsReady combines four flags, set by callers or by
 * polling, with the readiness of each widget that exists. Polling latches carrier removal. Once
 * removal, blank loading and carrier connection are all true, it reads the leak sensor, if leak
 * checks on poll are enabled.
 */
using Prinera.Fluidics;
using FenteRia;
using Lego.Acquisition;
using Lego.Util;
using System;

namespace Lego.Core
{
    /// <summary>
    /// Gates the blank flow cell step on carrier handling, a passing vacuum check and a finished
    /// wash/prime of every position in use.
    /// </summary>
    public class BlankFlowCellModel : BaseInteractiveSafetyCheckModel
    {
        private VacuumChecker m_vacuumChecker;

        private bool m_carrierRemoved;
        private bool m_carrierConnected;
        private bool m_blankFlowCellLoaded;
        /// <summary>
        /// Holds whether the last vacuum check passed, not just whether one was tried, because
        /// RunVacuumCheck stores the checker's return value here.
        /// </summary>
        private bool m_vacuumCheckWasRun = false;

        private BlankFlowCellWidgetModel m_widgetModel1;
        private BlankFlowCellWidgetModel m_widgetModel2;

        private string m_loadBlankTrayMessage;
        private string m_connectCarrierMessage;
        private string m_connectCarrierNote = string.Empty;

        public BlankFlowCellModel(ILegoSlideScanner scanner, IInstrument inst, RunExperimentDto runExperimentDto) : base(inst, scanner, runExperimentDto)
        {
            switch (inst.LayoutVersion)
            {
                case 1:
                {
                    LoadBlankTrayMessage = SafetyCheckV1Consts.LOAD_BLANK_TRAY_MSG;
                    ConnectCarrierMessage = SafetyCheckV1Consts.CONNECT_CARRIER_MSG;
                    IsLayoutVersion1 = true;
                    break;
                }
                case 2:
                {
                    // In layout 2 the tray prompt depends on which sample positions the run uses.
                    LoadBlankTrayMessage = SafetyCheckV2Consts.GetLoadBlankTrayMsg(runExperimentDto.UsingSample1, runExperimentDto.UsingSample2);
                    ConnectCarrierMessage = SafetyCheckV2Consts.CONNECT_CARRIER_MSG;
                    ConnectCarrierNote = SafetyCheckV2Consts.CONNECT_CARRIER_NOTE;
                    break;
                }
                default:
                    throw new ArgumentException($"Unknown Layout Version: {inst.LayoutVersion}");
            }
            

            if (runExperimentDto.UsingSample1)
            {
                // Position 1, when used, always gets the larger first-wash volume.
                WashPrimeModel1 = new BlankFlowCellWidgetModel(inst, inst.SampleChamber, firstWash: true);
            }
            if (runExperimentDto.UsingSample2)
            {
                // Position 2 gets the first-wash volume only when position 1 is unused. With both
                // in use, position 1 washes 5000 µL and position 2 washes 2500 µL.
                WashPrimeModel2 = new BlankFlowCellWidgetModel(inst, inst.SampleChamber2, firstWash: !runExperimentDto.UsingSample1);
            }
            // Seeds the removal flag from the carrier state at construction, so a carrier that is
            // already out counts as removed.
            bool carrierRemoved = Scanner.GetCarrierType() == Data.LegoCarrierStatus.LegoCarrierType.Missing;
            Log.TraceInformation(!carrierRemoved ? "Blank Flow Cell Safety Check: Carrier connected" : "Blank Flow Cell Safety Check: No Carrier connected");
            m_carrierRemoved = carrierRemoved;
            m_vacuumChecker = new VacuumChecker(inst);
        }

        private VacuumChecker VacuumChecker
        {
            get => m_vacuumChecker;
        }

        public override bool IsReady
        {
            // A null widget gives null, and null != false is true, so an unused position never
            // blocks readiness. For example, with only sample 1 in use, WashPrimeModel2 is null
            // and only WashPrimeModel1 is checked.
            get => CarrierRemoved && BlankFlowCellLoaded && CarrierConnected 
                && VacuumCheckWasRun && WashPrimeModel1?.IsReady != false && WashPrimeModel2?.IsReady != false;
        }

        public bool CarrierRemoved
        {
            get => m_carrierRemoved;
            set
            {
                // Logs only on an actual change, so repeated polling with the same value adds no
                // log lines.
                if (m_carrierRemoved != value)
                {
                    Log.TraceInformation($"Blank Flow Cell Safety Check: Carrier {(value ? "Removed" : "Inserted")}");
                }
                // SetProperty raises change notification, so the UI sees the removal while
                // polling. The other flags are set without notification.
                SetProperty(ref m_carrierRemoved, value);
                
            }
        }

        public bool CarrierConnected
        {
            get => m_carrierConnected;
            set => m_carrierConnected = value;
        }

        public bool BlankFlowCellLoaded
        {
            get => m_blankFlowCellLoaded;
            set => m_blankFlowCellLoaded = value;
        }

        public bool VacuumCheckWasRun
        {
            get => m_vacuumCheckWasRun;
            set => m_vacuumCheckWasRun = value;
        }

        public BlankFlowCellWidgetModel WashPrimeModel1
        {
            get => m_widgetModel1;
            private set => m_widgetModel1 = value;
        }
        public BlankFlowCellWidgetModel WashPrimeModel2
        {
            get => m_widgetModel2;
            private set => m_widgetModel2 = value;
        }

        public string LoadBlankTrayMessage
        {
            get => m_loadBlankTrayMessage;
            private set => m_loadBlankTrayMessage = value;
        }

        public string ConnectCarrierMessage
        {
            get => m_connectCarrierMessage;
            private set => m_connectCarrierMessage = value;
        }

        public string ConnectCarrierNote
        {
            get => m_connectCarrierNote;
            private set => m_connectCarrierNote = value;
        }

        public string RemoveCarrierMessage
        {
            get => SafetyCheckV2Consts.REMOVE_CARRIER_MSG;
        }

        /// <summary>
        /// A failed check sets VacuumCheckWasRun back to false, so running it again can withdraw
        /// readiness as well as grant it; the checker supplies errorMsg.
        /// </summary>
        public void RunVacuumCheck(out string errorMsg)
        {
            Log.TraceInformation("Blank Flow Cell Safety Check: Begin Vacuum Check");
            VacuumCheckWasRun = VacuumChecker.Run(out errorMsg);
        }

        protected override void PollSafetyStatus()
        {
            //Check when the carrier is removed if the leak is wet
           
            CarrierRemoved = CarrierRemoved || Scanner.GetCarrierType() == Data.LegoCarrierStatus.LegoCarrierType.Missing;
            // The leak sensor is read only after the carrier has been removed, the blank has been
            // loaded and the carrier has been reconnected.
            bool canCheckLeaks = CarrierRemoved && BlankFlowCellLoaded && CarrierConnected;

            if (CheckLeakSensorOnPoll & canCheckLeaks)
            {
                GetLeakSensorStatus();
            } 
        }
    }
}
