/*
 * Defines the second bottle layout: the scale channel and nominal tare voltage for each bottle
 * position, each bottle's empty weight, the bottle objects the layout supplies, and how a bottle
 * ID maps to a pump channel. The constructor fills the base class's tables by reading the bottle
 * properties, each of which builds a new bottle, so lookups match on ID rather than object
 * identity. The DMSO property throws, so nothing in this layout may read it.
 */
using Prinera.Fluidics.Hardware;
using System;
using System.Collections.Generic;

namespace Prinera.Fluidics
{
    public class BottleLayout2 : PhenoCyclerBottleLayout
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

        public BottleLayout2()
        {
            // CAB2 sits front left, buffer front right, CAB1 rear left and waste rear right; the
            // water bottle gets no scale channel here.
            m_bottlesOnScale = new Dictionary<string, AnalogInputChannel>
            {
                { FluidicsControlV1Config.BottleScale_CAB2Bottle, AnalogInputChannel.FrontLeftBottle },
                { FluidicsControlV1Config.BottleScale_BufferBottle, AnalogInputChannel.FrontRightBottle },
                { FluidicsControlV1Config.BottleScale_CAB1Bottle, AnalogInputChannel.RearLeftBottle },
                { FluidicsControlV1Config.BottleScale_WasteBottle, AnalogInputChannel.RearRightBottle },
            };

            // Tare voltages follow the same positions as the channel map above, so moving a bottle
            // needs the matching change in both places.
            FixtureTareVoltages.Add(Cab2Bottle.ID, FRONT_LEFT_NOMINAL_VOLTAGE);
            FixtureTareVoltages.Add(BufferBottle.ID, FRONT_RIGHT_NOMINAL_VOLTAGE);
            FixtureTareVoltages.Add(Cab1Bottle.ID, REAR_LEFT_NOMINAL_VOLTAGE);
            FixtureTareVoltages.Add(WasteBottle.ID, REAR_RIGHT_NOMINAL_VOLTAGE);

            // Empty weights come from each bottle's constructor, for example 55 g for CAB2 and 250
            // g for CAB1 via BottleUtils.
            BottleTareGrams.Add(Cab2Bottle.ID, Cab2Bottle.EmptyWeightGrams);
            BottleTareGrams.Add(BufferBottle.ID, BufferBottle.EmptyWeightGrams);
            BottleTareGrams.Add(Cab1Bottle.ID, Cab1Bottle.EmptyWeightGrams);
            BottleTareGrams.Add(WasteBottle.ID, WasteBottle.EmptyWeightGrams);
        }

        /// <summary>
        /// Each getter returns a fresh instance, so callers must compare bottles by ID, not by
        /// reference.
        /// </summary>
        public override WaterBottle WaterBottle
        {
            get { return new WaterBottleV2(); }
        }

        public override DmsoBottle DmsoBottle
        {
            // Neither the constructor nor GetPumpChannelFromId reads this property, which is what
            // keeps them from throwing.
            get { throw new NotImplementedException(); }
        }

        public override BufferBottle BufferBottle
        {
            get { return new AC1BottleV2(); }
        }

        public override Cab1BufferBottle Cab1Bottle
        {
            get { return new Cab1BufferBottle(); }
        }

        public override Cab2BufferBottle Cab2Bottle
        {
            get { return new Cab2BufferBottle(); }
        }

        public override ACDBufferBottle ACDBufferBottle
        {
            get { return new ACDBufferBottle(); }
        }

        /// <summary>
        /// Compares the ID against each bottle in turn, building a new bottle per check; the first
        /// match wins and an unmatched ID throws.
        /// </summary>
        public override PumpChannel GetPumpChannelFromId(string pumpChannelId)
        {
            if (pumpChannelId == BufferBottle.ID)
                return PumpChannel.AC1BufferBottle;
            if (pumpChannelId == WaterBottle.ID)
                return PumpChannel.WaterBottle;
            if (pumpChannelId == Cab1Bottle.ID)
                return PumpChannel.CAB1Bottle;
            if (pumpChannelId == Cab2Bottle.ID)
                return PumpChannel.CAB2Bottle;
            if (pumpChannelId == ACDBufferBottle.ID)
                return PumpChannel.ACDBufferBottle;

            throw new InvalidOperationException("No pump channel for " + pumpChannelId +
                                                " in BottleLayout2. Did you mix up version 1 and version 2 bottles?");
        }

        public override void ValidateBottle(Bottle b)
        {
            // Accepts by runtime type: any WaterBottle subclass passes, but for buffer only
            // AC1BottleV2 does, so an AC1BottleV1 is rejected.
            if (b is WaterBottle || b is AC1BottleV2 || b is VacuumWasteBottle || b is Cab1BufferBottle ||
                b is Cab2BufferBottle || b is ACDBufferBottle)
                return;

            // The message includes the rejected bottle's runtime type to show what was passed in.
            throw new InvalidOperationException(
                "PhenoCycler 2 BottleLayout only allows WaterBottleV2, BufferBottleV2, Cab1BufferBottle, "
                + $"Cab2BufferBottle, ACDBufferBottle, and VacuumWasteBottle: attempt to use {b.GetType()}");
        }
    }
} ;
