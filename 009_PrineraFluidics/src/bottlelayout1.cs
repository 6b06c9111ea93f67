using Prinera.Fluidics.Hardware;
using System;
using System.Collections.Generic;

namespace Prinera.Fluidics
{
    /// <summary>
    /// First-generation layout: water, DMSO, buffer and waste bottles on the scale, with no cabinet
    /// or ACD bottles.
    /// </summary>
    public class BottleLayout1 : PhenoCyclerBottleLayout
    {
        /// <summary>
        /// Nominal tare voltage for the rear left bottle location (A) on the scale.
        /// </summary>
        internal const double REAR_LEFT_NOMINAL_VOLTAGE = 0.580;

        /// <summary>
        /// Nominal tare voltage for the front left bottle location (B) on the scale.
        /// </summary>
        internal const double FRONT_LEFT_NOMINAL_VOLTAGE = 0.765;

        /// <summary>
        /// Nominal tare voltage for the front right bottle location (C) on the scale.
        /// </summary>
        internal const double FRONT_RIGHT_NOMINAL_VOLTAGE = 0.715;

        /// <summary>
        /// Nominal tare voltage for the rear right bottle location (D) on the scale.
        /// </summary>
        internal const double REAR_RIGHT_NOMINAL_VOLTAGE = 0.740;

        public BottleLayout1()
        {
            // Scale position for each bottle; the tare voltages below must name the same
            // positions, or the nominal tare would belong to a different bottle.
            m_bottlesOnScale = new Dictionary<string, AnalogInputChannel>
            {
                { FluidicsControlV1Config.BottleScale_WaterBottle, AnalogInputChannel.FrontLeftBottle },
                { FluidicsControlV1Config.BottleScale_DMSOBottle, AnalogInputChannel.FrontRightBottle },
                { FluidicsControlV1Config.BottleScale_BufferBottle, AnalogInputChannel.RearLeftBottle },
                { FluidicsControlV1Config.BottleScale_WasteBottle, AnalogInputChannel.RearRightBottle },
            };

            // Each bottle property builds a new instance on every read, so only the ID and empty
            // weight are taken here; Add throws if two bottles share an ID.
            FixtureTareVoltages.Add(WaterBottle.ID, FRONT_LEFT_NOMINAL_VOLTAGE);
            FixtureTareVoltages.Add(DmsoBottle.ID, FRONT_RIGHT_NOMINAL_VOLTAGE);
            FixtureTareVoltages.Add(BufferBottle.ID, REAR_LEFT_NOMINAL_VOLTAGE);
            FixtureTareVoltages.Add(WasteBottle.ID, REAR_RIGHT_NOMINAL_VOLTAGE);

            // Tare grams come from each bottle class's empty weight, e.g. 582 g for the DMSO
            // bottle.
            BottleTareGrams.Add(WaterBottle.ID, WaterBottle.EmptyWeightGrams);
            BottleTareGrams.Add(DmsoBottle.ID, DmsoBottle.EmptyWeightGrams);
            BottleTareGrams.Add(BufferBottle.ID, BufferBottle.EmptyWeightGrams);
            BottleTareGrams.Add(WasteBottle.ID, WasteBottle.EmptyWeightGrams);
        }


        /// <summary>
        /// Returns a new instance on each access, so callers never share or mutate one bottle
        /// object.
        /// </summary>
        public override WaterBottle WaterBottle
        {
            get { return new WaterBottleV1(); }
        }

        public override DmsoBottle DmsoBottle
        {
            get { return new DmsoBottle(); }
        }

        public override BufferBottle BufferBottle
        {
            get { return new AC1BottleV1(); }
        }

        /// <summary>
        /// Cabinet and ACD bottles do not exist in this layout; reading these properties throws.
        /// </summary>
        public override Cab1BufferBottle Cab1Bottle
        {
            get { throw new NotImplementedException(); }
        }

        public override Cab2BufferBottle Cab2Bottle
        {
            get { throw new NotImplementedException(); }
        }

        public override ACDBufferBottle ACDBufferBottle
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Matches by bottle ID; waste has no pump channel and falls through to the exception, as
        /// do IDs of second-generation bottles.
        /// </summary>
        public override PumpChannel GetPumpChannelFromId(string pumpChannelId)
        {
            if (pumpChannelId == DmsoBottle.ID)
                return PumpChannel.DmsoBottle;
            if (pumpChannelId == BufferBottle.ID)
                return PumpChannel.AC1BufferBottle;
            if (pumpChannelId == WaterBottle.ID)
                return PumpChannel.WaterBottle;

            throw new InvalidOperationException("No pump channel for " + pumpChannelId);
        }

        /// <summary>
        ///     In older layouts, Water and DMSO are the same type of bottle: WaterBottle.
        ///     In newer layouts, Water and DMSO are different types of bottles: WaterBottleV2 and DmsoBottle.
        /// </summary>
        public override void ValidateBottle(Bottle b)
        {
            // The WaterBottle test also admits WaterBottleV2, since any WaterBottle subtype
            // passes.
            if (b is WaterBottle || b is AC1BottleV1 || b is DmsoBottle || b is VacuumWasteBottle)
                return;

            throw new InvalidOperationException(
                "Bottle layout 1 only allows WaterBottle, BufferBottle, DmsoBottle, and VacuumWasteBottle.");
        }
    }
}
