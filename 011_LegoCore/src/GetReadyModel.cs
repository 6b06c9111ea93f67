/*
 * Extends the pre-run safety check with operator checkboxes and two cabinet bottle checks, and
 * judges readiness differently for RNA and non-RNA runs. The base constructor calls
 * GetLiquidRequirements, which here also sums each experiment's cabinet bottle volumes. The base
 * UpdateBottleStatuses then calls UpdateBottleValues to compare those sums with scale readings.
 * PollSafetyStatus refreshes the door, disk and bottle checks, and ReadyCheck combines all the
 * flags into the value the base IsReady reports.
 */
using Prinera.Fluidics;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Lego.Util;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lego.Core
{
    public class GetReadyModel : GetReadyModelBase
    {
        public GetReadyModel(IInstrument fluidicsInstrument, ILegoSlideScanner scanner, RunExperimentDto runExperimentDto)
            : base(fluidicsInstrument, scanner, runExperimentDto)
        {
        }

        [ExcludeFromCodeCoverage]
        public string BottleFreshnessText { get { return SafetyCheckV2Consts.DMSO_FRESHNESS_MSG; } }
        private bool m_bottleFreshnessIsChecked;
        public bool BottleFreshnessIsChecked
        {
            get { return m_bottleFreshnessIsChecked; }
            set
            {
                // Each checkbox setter logs the incoming value even when it is unchanged;
                // SetProperty then raises change notification only when the stored value actually
                // differs.
                Log.TraceInformation("Bottle Freshness check set to " + (value ? "checked" : "unchecked"));
                SetProperty(ref m_bottleFreshnessIsChecked, value);
            }
        }

        [ExcludeFromCodeCoverage]
        public string WaterCheckText { get { return SafetyCheckV2Consts.WATER_CHECK_MSG; } }
        private bool m_waterAmountConfirmed;
        public bool WaterAmountConfirmed
        {
            get { return m_waterAmountConfirmed; }
            set
            {
                Log.TraceInformation("WaterAmountConfirmed set to " + (value ? "checked" : "unchecked"));
                SetProperty(ref m_waterAmountConfirmed, value);
            }
        }

        [ExcludeFromCodeCoverage]
        public string ReservoirCheckText { get { return SafetyCheckV2Consts.REAGENT_4xSSC_CHECK_MSG; } }
        private bool m_reservoirCheckIsChecked;
        public bool ReservoirCheckIsChecked
        {
            get { return m_reservoirCheckIsChecked; }
            set
            {
                Log.TraceInformation("Reagent/Buffer Freshness check set to " + (value ? "checked" : "unchecked"));
                SetProperty(ref m_reservoirCheckIsChecked, value);
            }
        }

        [ExcludeFromCodeCoverage]
        public string ACDCheckText { get { return SafetyCheckV2Consts.ACD_CHECK_MSG; } }
        private bool m_acdCheckIsChecked;
        public bool EnoughAcd
        {
            get { return m_acdCheckIsChecked; }
            set
            {
                Log.TraceInformation("ACD amount check set to " + (value ? "checked" : "unchecked"));
                SetProperty(ref m_acdCheckIsChecked, value);
            }
        }

        [ExcludeFromCodeCoverage]
        public string LowDMSOBottleText { get { return SafetyCheckV2Consts.GetBottleDisplayName(FluidicsInstrument.Cab1Bottle); } }
        private bool m_enoughLowDMSO;
        public bool EnoughLowDMSO
        {
            get { return m_enoughLowDMSO; }
            // Written only by UpdateBottleValues, which runs only once the instrument is
            // initialized, so this stays false until then.
            protected set { SetProperty(ref m_enoughLowDMSO, value); }
        }

        [ExcludeFromCodeCoverage]
        public string HighDMSOBottleText { get { return SafetyCheckV2Consts.GetBottleDisplayName(FluidicsInstrument.Cab2Bottle); } }
        private bool m_enoughHighDMSO;
        public bool EnoughHighDMSO
        {
            get { return m_enoughHighDMSO; }
            protected set { SetProperty(ref m_enoughHighDMSO, value); }
        }

        [ExcludeFromCodeCoverage]
        public string AC1RingCheckText { get { return SafetyCheckV2Consts.AC1_RING_CHECK_MSG; } }
        private bool m_ac1RingIsChecked;
        public bool AC1RingIsChecked
        {
            get { return m_ac1RingIsChecked; }
            set
            {
                Log.TraceInformation("AC1 ring check set to " + (value ? "checked" : "unchecked"));
                SetProperty(ref m_ac1RingIsChecked, value);
            }
        }

        /// <summary>
        /// Cabinet volumes in mL. The required totals accumulate in GetLiquidRequirements; the
        /// available amounts are refreshed by UpdateBottleValues and are read only for logging.
        /// </summary>
        double m_cab1BufferRequired;
        double m_cab2BufferRequired;
        double m_cab1AvailableMl;
        double m_cab2AvailableMl;

        protected override void PollSafetyStatus()
        {
            CheckDoorIsClosed();
            UpdateDiskSpace();
            // UpdateBottleStatuses returns without reading any scale until IsInstrumentInitialized
            // is true, so bottle flags lag behind initialization by one poll.
            UpdateBottleStatuses();
        }

        protected override void UpdateBottleValues()
        {
            // CheckBottle passes back its conservative available-volume estimate through the out
            // value, which is kept here for LogStateOfBottles.
            double dummyOutValue;
            EnoughLowDMSO = CheckBottle(FluidicsInstrument.Cab1Bottle, m_cab1BufferRequired, out dummyOutValue);
            m_cab1AvailableMl = dummyOutValue;
            EnoughHighDMSO = CheckBottle(FluidicsInstrument.Cab2Bottle, m_cab2BufferRequired, out dummyOutValue);
            m_cab2AvailableMl = dummyOutValue;
        }

        protected override void GetLiquidRequirements(List<FluidicsOnlyExperiment> fluidicsOnlyExperiments)
        {
            // Buffer, waste and water totals are added first. The cabinet totals then accumulate
            // with += over every experiment passed in and are not reset here. This runs from the
            // base constructor, before this class's constructor body.
            base.GetLiquidRequirements(fluidicsOnlyExperiments);

            foreach (FluidicsOnlyExperiment fluidicsOnlyExperiment in fluidicsOnlyExperiments)
            {
                m_cab1BufferRequired += fluidicsOnlyExperiment.GetMlNeeded(FluidicsInstrument.Cab1Bottle);
                m_cab2BufferRequired += fluidicsOnlyExperiment.GetMlNeeded(FluidicsInstrument.Cab2Bottle);
            }
        }

        public override void LogStateOfBottles()
        {
            // Cabinet lines are written after the base waste and buffer lines.
            base.LogStateOfBottles();
            Log.TraceInformation("Cabinet 1 Buffer required: " + string.Format("{0:0.#}", m_cab1BufferRequired) + LegoUtil.MILLILITER_STRING);
            Log.TraceInformation("Cabinet 1 Approximate current Buffer: " + string.Format("{0:0.#}", m_cab1AvailableMl) + LegoUtil.MILLILITER_STRING);
            Log.TraceInformation("Cabinet 2 Buffer required: " + string.Format("{0:0.#}", m_cab2BufferRequired) + LegoUtil.MILLILITER_STRING);
            Log.TraceInformation("Cabinet 2 Approximate current Buffer: " + string.Format("{0:0.#}", m_cab2AvailableMl) + LegoUtil.MILLILITER_STRING);
        }

        protected override bool ReadyCheck()
        {
            // RNA runs skip the freshness, low/high DMSO and AC1 ring checks but require the
            // reservoir and ACD checks. Non-RNA runs do the reverse. For example, an RNA run with
            // every shared check passing, ReservoirCheckIsChecked true and EnoughAcd false is not
            // ready, whatever the DMSO flags say.
            var freshChecked = IsRNA || BottleFreshnessIsChecked;
            if (freshChecked && WaterAmountConfirmed && 
                Load96WellIsChecked && EnoughDiskSpace && (IsRNA ? ReservoirCheckIsChecked : true) && 
                (IsRNA ? EnoughAcd : true) && DoorClosed && IsInstrumentInitialized && EnoughBuffer && 
                (IsRNA ? true : EnoughLowDMSO) && (IsRNA ? true : EnoughHighDMSO) && EnoughWasteCapacity && 
                TightenCapsIsChecked && (IsRNA ? true : AC1RingIsChecked))
            {
                return true;
            }

            return false;
        }
    }
}
