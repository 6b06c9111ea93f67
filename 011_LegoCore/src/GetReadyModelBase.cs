/*
 * Base model for the pre-run safety check. It estimates how much buffer, water and waste the
 * selected sample experiments involve, compares these with scale readings of the instrument's
 * bottles, and tracks disk space, door state, initialization and operator checkboxes. The
 * constructor sets up the disk helpers and the instrument, takes the first readings, then calls
 * the virtual GetLiquidRequirements with one or two experiments. Subclasses supply ReadyCheck,
 * which IsReady evaluates on every read, and UpdateBottleValues, which UpdateBottleStatuses calls
 * after the shared buffer and waste checks. InitializeInstrument latches the door only around
 * initialization and releases it in a finally block.
 */
using Prinera.Fluidics;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Lego.Core;
using Lego.Util;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lego.Core
{
    public abstract class GetReadyModelBase : BaseInteractiveSafetyCheckModel
    {
        #region Public

        /// <summary>
        /// Result of InitializeInstrument. Unknown is only that method's starting value, since each
        /// of its paths returns one of the other three.
        /// </summary>
        public enum InstrumentInitStatus
        {
            Unknown,
            Success,
            Failure,
            DoorOpen
        }

        #endregion Public

        #region Private/Protected

        /// <summary>
        /// Set after the first full bottle update has been logged, so LogStateOfBottles runs once
        /// from UpdateBottleStatuses rather than on every poll.
        /// </summary>
        protected bool m_hasLoggedInitialBottleStatus = false;

        public GetReadyModelBase(Prinera.Fluidics.IInstrument fluidicsInstrument, ILegoSlideScanner scanner, RunExperimentDto runExperimentDto)
           : base(fluidicsInstrument, scanner, runExperimentDto)
        {
            // DiskInfo, DiskEstimator and FluidicsInstrument must be assigned before the checks
            // below, which read all three.
            DiskInfo = new DiskSpaceInfo();
            DiskEstimator = new CodexDiskSpaceEstimator(runExperimentDto);
            FluidicsInstrument = fluidicsInstrument;

            UpdateDiskSpace();
            CheckDoorIsClosed();
            // IsInstrumentInitialized is still false at this point, so this call returns without
            // reading any bottle. Bottle checks begin on the first poll after initialization is
            // recorded.
            UpdateBottleStatuses();

            // Read once from the instrument. Later changes arrive through InitializeInstrument or
            // the public setter.
            IsInstrumentInitialized = FluidicsInstrument.IsInitialized;

            List<FluidicsOnlyExperiment> fluidicsOnlyExperiments = new List<FluidicsOnlyExperiment>();
            if (RunExperimentDto.UsingSample1)
            {
                fluidicsOnlyExperiments.Add(RunExperimentDto.Sample1FluidicsOnlyExperiment);
            }
            if (RunExperimentDto.UsingSample2)
            {
                fluidicsOnlyExperiments.Add(RunExperimentDto.Sample2FluidicsOnlyExperiment);
            }
            // A virtual call from the constructor, so a subclass override runs before that
            // subclass's own constructor body.
            GetLiquidRequirements(fluidicsOnlyExperiments);
        }

        bool m_lastIsReady = false;
        public override bool IsReady
        {
            get
            {
                // ReadyCheck is evaluated on every read. Only a change from the previous result is
                // logged, so repeated polling does not repeat the message.
                bool currentIsReady = ReadyCheck();
                if (m_lastIsReady != currentIsReady)
                {
                    Log.TraceInformation("GetReadyModel IsReady " + (currentIsReady ? "became true" : "became false"));
                    m_lastIsReady = currentIsReady;
                }
                return m_lastIsReady;
            }
        }

        protected abstract void UpdateBottleValues();
        protected abstract bool ReadyCheck();


        [ExcludeFromCodeCoverage]
        public string Load96WellText { get { return SafetyCheckV2Consts.LOAD_WELLPLATE_MSG; } }
        [ExcludeFromCodeCoverage]
        public string Load96WellNoteText { get { return SafetyCheckV2Consts.LOAD_WELLPLATE_NOTE_MSG; } }
        private bool m_load96WellIsChecked;
        public bool Load96WellIsChecked
        {
            get { return m_load96WellIsChecked; }
            set
            {
                Log.TraceInformation("Load slide check set to " + (value ? "checked" : "unchecked"));
                SetProperty(ref m_load96WellIsChecked, value);
            }
        }


        protected CodexDiskSpaceEstimator DiskEstimator { get; set; }
        protected Prinera.Fluidics.IInstrument FluidicsInstrument { get; set; }

        /// <summary>
        /// Totals in mL built up by GetLiquidRequirements with +=; nothing here resets them.
        /// </summary>
        protected double WasteProducedMl { get; set; }
        protected double BufferRequiredMl { get; set; }
        protected double WaterRequiredMl { get; set; }

        private double m_approximateCurrentWasteMl;
        protected double ApproximateCurrentWasteMl { get { return m_approximateCurrentWasteMl; } }
        void SetApproximateCurrentWasteMl(double value) // so we don't need ExcludeFromCodeCoverage on the getter
        {
            m_approximateCurrentWasteMl = value;
        }

        protected double ApproximateCurrentBufferMl { get; set; }

        [ExcludeFromCodeCoverage]
        public string TightenCapsText { get { return SafetyCheckV2Consts.TIGHTEN_CAPS_MSG; } }
        private bool m_tightenCapsIsChecked;
        public bool TightenCapsIsChecked
        {
            get { return m_tightenCapsIsChecked; }
            set
            {
                Log.TraceInformation("Tighten caps check set to " + (value ? "checked" : "unchecked"));
                SetProperty(ref m_tightenCapsIsChecked, value);
            }
        }

        private bool m_enoughDiskSpace = false;
        public bool EnoughDiskSpace
        {
            get { return m_enoughDiskSpace; }
            protected set { SetProperty(ref m_enoughDiskSpace, value); }
        }
        private string m_diskSpaceText;
        public string DiskSpaceText
        {
            get { return m_diskSpaceText; }
            protected set { SetProperty(ref m_diskSpaceText, value); }
        }

        private bool m_doorClosed = false;
        public bool DoorClosed
        {
            get
            {
                return m_doorClosed;
            }
            protected set
            {
                // Logs only on a change of state, matching when SetProperty raises its
                // notification.
                if (value != m_doorClosed)
                {
                    Log.TraceInformation("Door Check status: " + (value ? "closed" : "open") + " / Disk Space Check status: ");
                }
                SetProperty(ref m_doorClosed, value);
            }
        }
        [ExcludeFromCodeCoverage]
        public string DoorDescriptionText { get { return SafetyCheckV2Consts.CLOSE_DOOR_MSG; } }

        internal IDiskSpaceInfo DiskInfo { get; set; }

        private bool m_isInstrumentInitialized = false;
        public bool IsInstrumentInitialized
        {
            get { return m_isInstrumentInitialized; }
            set
            {
                SetProperty(ref m_isInstrumentInitialized, value);
                // InitializeInstrumentText is computed from IsInstrumentInitialized, so its change
                // is raised as well for anything bound to it.
                OnPropertyChanged(nameof(InitializeInstrumentText));
            }
        }
        [ExcludeFromCodeCoverage]
        public string WasteBottleText { get { return SafetyCheckV2Consts.GetBottleDisplayName(FluidicsInstrument.WasteBottle); } }
        private bool m_enoughWasteCapacity = false;
        public bool EnoughWasteCapacity
        {
            get { return m_enoughWasteCapacity; }
            set { SetProperty(ref m_enoughWasteCapacity, value); }
        }

        [ExcludeFromCodeCoverage]
        public string PhenoCyclerBufferText
        {
            get 
            {
                // Layout version 1 takes the buffer bottle's display name from the V1 constants;
                // every other layout version uses V2.
                if (FluidicsInstrument.LayoutVersion != 1)
                {
                    return SafetyCheckV2Consts.GetBottleDisplayName(FluidicsInstrument.BufferBottle);
                }
                else
                {
                    return SafetyCheckV1Consts.GetBottleDisplayName(FluidicsInstrument.BufferBottle);
                }
            }
        }
        private bool m_enoughBuffer = false;
        public bool EnoughBuffer
        {
            get { return m_enoughBuffer; }
            protected set { SetProperty(ref m_enoughBuffer, value); }
        }
        [ExcludeFromCodeCoverage]
        public string InitializeInstrumentText { get { return SafetyCheckV2Consts.GetInitializeInstrumentMsg(IsInstrumentInitialized); } }

        public void LogDoorAndDiskState()
        {
            Log.TraceInformation("Door Check status: " + (DoorClosed ? "closed" : "open") + " / Disk Space Check status: ");
            // DiskSpaceText is set by UpdateDiskSpace; the ?? passes an empty string instead of
            // null to the logger.
            Log.TraceInformation(DiskSpaceText ?? string.Empty);
        }


        public InstrumentInitStatus InitializeInstrument(out string errorMsg)
        {
            InstrumentInitStatus retVal = InstrumentInitStatus.Unknown;
            errorMsg = null;
            try
            {
                // This early return still runs the finally block and unlatches the door. It
                // refreshes IsInstrumentInitialized but skips the completion log.
                if (FluidicsInstrument.IsInitialized)
                {
                    IsInstrumentInitialized = true;
                    return InstrumentInitStatus.Success;
                }

                Log.TraceInformation("Initializing Instrument");

                // This return comes before LatchDoor(true), yet the finally block still calls
                // LatchDoor(false). It also skips the IsInstrumentInitialized refresh and the
                // completion log below.
                if (FluidicsInstrument.DoorStatus == Prinera.Fluidics.Instrument.DoorState.Open)
                {
                    errorMsg = "The " + LegoUtil.CODEX_BRAND_NAME + " door must be closed before initializing.";
                    return InstrumentInitStatus.DoorOpen;
                }

                // The door stays latched across Initialize and MoveToHome. An exception from any
                // of these three calls becomes Failure with a generic message and logged details.
                FluidicsInstrument.LatchDoor(true);
                FluidicsInstrument.Initialize();
                FluidicsInstrument.MoveToHome();
                retVal = InstrumentInitStatus.Success;
            }
            catch (Exception ex)
            {
                errorMsg = "Instrument failed to initialize.";
                Log.TraceError(errorMsg, ex);
                retVal = InstrumentInitStatus.Failure;
            }

            finally
            {
                FluidicsInstrument.LatchDoor(false);
            }

            // Re-read from the instrument rather than taken from retVal, so after a caught failure
            // the flag still shows whatever state the instrument reports.
            IsInstrumentInitialized = FluidicsInstrument.IsInitialized;

            Log.TraceInformation("Completed Instrument Initialization");
            return retVal;
        }
        protected virtual void GetLiquidRequirements(List<FluidicsOnlyExperiment> fluidicsOnlyExperiments)
        {
            // The first experiment counts 5000 µL and each further one adds 2500 µL. With two
            // experiments that gives 7500 µL = 7.5 mL, and this amount is added once per
            // experiment, so waste and water each gain 15 mL. With an empty list the loop adds
            // nothing.
            int valvePickupVolumeMicroL = 5 * 1000 + (fluidicsOnlyExperiments.Count - 1) * 2500;
            double valvePickupVolumeMilliL = valvePickupVolumeMicroL / 1000d;

            foreach (FluidicsOnlyExperiment fluidicsOnlyExperiment in fluidicsOnlyExperiments)
            {
                // The 30 mL extra goes to both buffer and waste. The pickup volume goes to waste
                // and water but not to buffer.
                double extra = getExtraBufferVolume();
                BufferRequiredMl += fluidicsOnlyExperiment.GetMlNeeded(FluidicsInstrument.BufferBottle) + extra;
                WasteProducedMl += fluidicsOnlyExperiment.GetWasteMlProduced() + extra + valvePickupVolumeMilliL;
                WaterRequiredMl += fluidicsOnlyExperiment.GetMlNeeded(FluidicsInstrument.WaterBottle) + valvePickupVolumeMilliL;
            }
        }

        protected void UpdateBottleStatuses()
        {
            // Until initialization is recorded, EnoughBuffer, EnoughWasteCapacity and the subclass
            // flags keep their last values, which start as false.
            if (!IsInstrumentInitialized)
            {
                return;
            }

            double dummyOutValue;
            EnoughBuffer = CheckBottle(FluidicsInstrument.BufferBottle, BufferRequiredMl, out dummyOutValue);
            ApproximateCurrentBufferMl = dummyOutValue;
            CheckWasteBottleCapacity();

            // Runs after the shared buffer and waste checks, so the one-time log below sees every
            // result from this update.
            UpdateBottleValues();

            if (!m_hasLoggedInitialBottleStatus)
            {
                LogStateOfBottles();
                m_hasLoggedInitialBottleStatus = true;
            }
        }

        public virtual void LogStateOfBottles()
        {
            Log.TraceInformation("Total waste volume expected in Waste bottles: " + string.Format("{0:0.#}", WasteProducedMl) + LegoUtil.MILLILITER_STRING);
            Log.TraceInformation("Current Waste in Waste bottles: " + string.Format("{0:0.#}", ApproximateCurrentWasteMl) + LegoUtil.MILLILITER_STRING);
            Log.TraceInformation("Total Buffer volume required: " + string.Format("{0:0.#}", BufferRequiredMl) + LegoUtil.MILLILITER_STRING);
            Log.TraceInformation("Approximate current Buffer: " + string.Format("{0:0.#}", ApproximateCurrentBufferMl) + LegoUtil.MILLILITER_STRING);
        }

        protected void UpdateDiskSpace()
        {
            ulong diskSpaceAvailableMB = DiskInfo.AvailableMB;
            ulong estimatedRemainingNeededMB = DiskEstimator.GetEstimatedDiskSpaceMB();

            // The comparison is strict: available space equal to the estimate counts as not
            // enough.
            EnoughDiskSpace = diskSpaceAvailableMB > estimatedRemainingNeededMB;

            DiskSpaceText = SafetyCheckV2Consts.GetDiskSpaceMsg(estimatedRemainingNeededMB, diskSpaceAvailableMB);
        }

        protected void CheckDoorIsClosed()
        {
            DoorClosed = FluidicsInstrument.DoorStatus == Prinera.Fluidics.Instrument.DoorState.Closed;
        }

        protected void CheckWasteBottleCapacity()
        {
            Prinera.Fluidics.VacuumWasteBottle vacuumWasteBottle = FluidicsInstrument.WasteBottle;

            double wasteKgs = FluidicsInstrument.NetWeight(vacuumWasteBottle);
            // A negative net reading is clamped to 0 before the uncertainty is added on top, which
            // overestimates waste. For example, a reading of 100 with a factor of 0.05 gives 105;
            // with a buffer density of 1.0 that is 105 mL of current waste.
            double wasteKgs_WithScaleUncertaintyFactoring = wasteKgs < 0 ? 0 : wasteKgs;
            double wasteKgs_withAddedScaleUncertainty = wasteKgs_WithScaleUncertaintyFactoring * ConfigHelper.ScaleUncertaintyFactor;
            double wasteKgs_min = wasteKgs_WithScaleUncertaintyFactoring + wasteKgs_withAddedScaleUncertainty;

            double bufferDensity = FluidicsInstrument.BufferBottle.DensityInGramsPerCm3;
            double currentWasteVolume = wasteKgs_min / bufferDensity;
            double totalExpectedWasteVolume = currentWasteVolume + WasteProducedMl;
            SetApproximateCurrentWasteMl(currentWasteVolume);

            // Strict comparison: an expected total exactly at MaxWasteVolumeMl fails the check.
            EnoughWasteCapacity = totalExpectedWasteVolume < vacuumWasteBottle.MaxWasteVolumeMl;
        }

        protected bool CheckBottle(Prinera.Fluidics.Bottle bottle, double mlRequired, out double availableMl)
        {
            double currentWeight = FluidicsInstrument.NetWeight(bottle);
            // Here the uncertainty is subtracted, which underestimates the contents. For example,
            // a reading of 500 with a factor of 0.02 leaves 490; with density 1.0 that is 490 mL,
            // and a requirement of exactly 490 mL returns false.
            double weightUncertainty = ConfigHelper.ScaleUncertaintyFactor * currentWeight;

            // Being conservative in estimate of available amount
            double currentWeight_min = currentWeight - weightUncertainty;

            // Water uses a density of 1. Any other bottle must be a ReagentBottle, otherwise the
            // as-cast yields null and reading its density throws.
            double density = bottle is Prinera.Fluidics.WaterBottle ? 1 : (bottle as Prinera.Fluidics.ReagentBottle).DensityInGramsPerCm3;
            availableMl = currentWeight_min / density;

            return mlRequired < availableMl;
        }

        private double getExtraBufferVolume()
        {
            return 30;
        }
        #endregion Private/Protected
    }
}
