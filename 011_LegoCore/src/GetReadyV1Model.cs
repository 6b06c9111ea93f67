/*
 * Decides whether a run may start on a layout with DMSO and water bottles, adding those two
 * bottles to the base model's checks. GetLiquidRequirements adds the DMSO volume of at most one
 * fluidics-only experiment to m_dmsoMlRequired. UpdateBottleValues compares the DMSO and water
 * bottles with their required volumes and sets EnoughDmso and EnoughWater. PollSafetyStatus
 * refreshes disk space, then door state, then bottle statuses, and ReadyCheck joins these flags
 * with the base model's flags into one answer.
 */
using Prinera.Fluidics;
using Lego.Util;
using System;
using System.Collections.Generic;

namespace Lego.Core
{
    public class GetReadyV1Model : GetReadyModelBase
    {
        public GetReadyV1Model(IInstrument fluidicsInstrument, Lego.Acquisition.ILegoSlideScanner scanner, RunExperimentDto runExperimentDto)
            : base(fluidicsInstrument, scanner, runExperimentDto)
        {
        }

        private double m_dmsoMlRequired;
        private double m_waterOfflineMlRequired;
        private double m_waterOfflineMlBottle;
        private bool m_enoughDmso;
        private bool m_enoughWater;

        public string DmsoMsg => $"{SafetyCheckV1Consts.GetBottleDisplayName(FluidicsInstrument.DmsoBottle)}";
        public string WaterMsg => $"{SafetyCheckV1Consts.GetBottleDisplayName(FluidicsInstrument.WaterBottle)}";

        public bool EnoughDmso { get => m_enoughDmso; private set => SetProperty(ref m_enoughDmso, value); }
        public bool EnoughWater { get => m_enoughWater; private set => SetProperty(ref m_enoughWater, value); }

        public override void LogStateOfBottles()
        {
            base.LogStateOfBottles();
            FenteRia.Log.TraceInformation($"Required volume for {FluidicsInstrument.DmsoBottle} bottle: {m_dmsoMlRequired} {LegoUtil.MILLILITER_STRING}");
            FenteRia.Log.TraceInformation($"Required volume for {FluidicsInstrument.WaterBottle} bottle (offline): " + $"{m_waterOfflineMlRequired} {LegoUtil.MILLILITER_STRING}");
            FenteRia.Log.TraceInformation($"Required volume for {FluidicsInstrument.WaterBottle} bottle (after run): {WaterRequiredMl} {LegoUtil.MILLILITER_STRING}");
            FenteRia.Log.TraceInformation($"Volume in {FluidicsInstrument.WaterBottle} bottle (offline): {m_waterOfflineMlBottle} {LegoUtil.MILLILITER_STRING}");
        }

        protected override void PollSafetyStatus()
        {
            UpdateDiskSpace();
            CheckDoorIsClosed();
            UpdateBottleStatuses();
        }

        protected override void UpdateBottleValues()
        {
            // CheckBottle returns whether the bottle holds the required volume and reports the
            // volume it found through mlInBottle, which the water check then reuses.
            EnoughDmso = CheckBottle(FluidicsInstrument.DmsoBottle, m_dmsoMlRequired, out double mlInBottle);
            m_waterOfflineMlRequired = mlInBottle;
            EnoughWater = CheckBottle(FluidicsInstrument.WaterBottle, WaterRequiredMl, out mlInBottle);
            // Keeps the water bottle's measured volume for LogStateOfBottles.
            m_waterOfflineMlBottle = mlInBottle;
        }

        /// <summary>
        /// Gets the required amount of Dmso and Water for an experiment. The Dmso is not actually needed for this round, but it needs to be checked to see whether
        /// there is enough Dmso to do the next round (i.e. it doesn't completely run out mid-experiment).
        /// </summary>
        /// <param name="fluidicsOnlyExperiments"></param>
        protected override void GetLiquidRequirements(List<FluidicsOnlyExperiment> fluidicsOnlyExperiments)
        {
            // Only zero or one fluidics-only experiment is accepted. With an empty list, no DMSO
            // is required.
            if (fluidicsOnlyExperiments.Count > 1)
                throw new InvalidOperationException($"Currently only support one fluidics-only experiment in Get Ready.");
            // The base requirements are computed even for an empty list, but only after the count
            // check has passed.
            base.GetLiquidRequirements(fluidicsOnlyExperiments);
            if (fluidicsOnlyExperiments.Count == 0)
                return;

            FluidicsOnlyExperiment fluidicsExp = fluidicsOnlyExperiments[0];
            // Adds to the current value rather than replacing it; for example, 0 mL plus an
            // experiment needing 15 mL gives 15 mL.
            m_dmsoMlRequired = m_dmsoMlRequired + fluidicsExp.GetMlNeeded(FluidicsInstrument.DmsoBottle);
        }

        protected override bool ReadyCheck()
        {
            // All nine flags must be true; a single false one, such as an open door, makes the
            // model not ready.
            return Load96WellIsChecked && EnoughDiskSpace && DoorClosed && IsInstrumentInitialized && EnoughBuffer && EnoughDmso && EnoughWater
                && EnoughWasteCapacity && TightenCapsIsChecked;
        }
    }
}
