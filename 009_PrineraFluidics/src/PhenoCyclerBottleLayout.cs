/*
 * Abstract bottle layout that keeps scale tare data for each bottle: a fixture voltage and a
 * bottle weight in grams, both keyed by Bottle.ID. Every tare getter and setter first checks that
 * the bottle is in m_bottlesOnScale, which maps weighed bottles to analog input channels. If the
 * bottle is not there, it throws InvalidOperationException. Subclasses supply the concrete
 * bottles, bottle validation and pump channel lookup. Only the two tare dictionaries are
 * serialized, under version 1.
 */
using System;
using System.Collections.Generic;
using Prinera.Fluidics.Hardware;
using Mango.Serialization;

namespace Prinera.Fluidics
{
    public abstract class PhenoCyclerBottleLayout : IMangoSerializable
    {
        /// <summary>
        /// Not assigned in this class, so derived layouts must fill it before any weighed-bottle
        /// method runs, since each of those methods reads it.
        /// </summary>
        protected Dictionary<string, AnalogInputChannel> m_bottlesOnScale;
        public PhenoCyclerBottleLayout() {
            FixtureTareVoltages = new Dictionary<string, double>();
            BottleTareGrams = new Dictionary<string, double>();
        }
        public abstract WaterBottle WaterBottle { get; }
        public abstract DmsoBottle DmsoBottle { get; }
        public abstract BufferBottle BufferBottle { get; }
        public abstract Cab1BufferBottle Cab1Bottle { get; }
        public abstract Cab2BufferBottle Cab2Bottle { get; }
        public abstract ACDBufferBottle ACDBufferBottle { get; }
        protected Dictionary<string, double> FixtureTareVoltages { get; private set; }
        public Dictionary<string, double> BottleTareGrams { get; private set; }
        /// <summary>
        /// Builds a new VacuumWasteBottle on each read rather than holding one.
        /// </summary>
        public VacuumWasteBottle WasteBottle { get { return new VacuumWasteBottle(); } }
        public AnalogInputChannel GetInputChannelForWeighedBottle(Bottle b) {
            ValidateWeighedBottle(b);
            return m_bottlesOnScale[b.ID];
        }
        public double GetFixtureTareForWeighedBottle(Bottle b) {
            ValidateWeighedBottle(b);
            // A bottle that is on the scale but whose fixture tare was never set or deserialized
            // raises KeyNotFoundException here.
            return FixtureTareVoltages[b.ID];
        }
        public void SetFixtureTareForWeighedBottle(Bottle b, double voltage) {
            ValidateWeighedBottle(b);
            // Indexer assignment adds or overwrites, so setting a tare twice keeps the last value.
            FixtureTareVoltages[b.ID] = voltage;
        }
        public double GetBottleTareForWeighedBottle(Bottle b) {
            ValidateWeighedBottle(b);
            return this.BottleTareGrams[b.ID];
        }
        public void SetBottleTareForWeighedBottle(Bottle b, double weight) {
            ValidateWeighedBottle(b);
            this.BottleTareGrams[b.ID] = weight;
        }
        public abstract void ValidateBottle(Bottle b);
        private void ValidateWeighedBottle(Bottle b) {
            if (!m_bottlesOnScale.ContainsKey(b.ID)) {
                throw new InvalidOperationException("Bottle is not on a scale");
            }
        }
        public abstract PumpChannel GetPumpChannelFromId(string pumpChannelId);

        #region Mango Serialization
        /// <summary>
        /// Writes the version first so that Deserialize can pick how to read the rest.
        /// </summary>
        public virtual void Serialize(Serializer ser) {
            const int version = 1;
            ser.Serialize(version, "Version");
            ser.Serialize(FixtureTareVoltages, "FixtureTareVoltages");
            ser.Serialize(BottleTareGrams, "BottleTareGrams");
        }

        /// <summary>
        /// Replaces both tare dictionaries wholesale with the stored ones; m_bottlesOnScale is left
        /// as it was.
        /// </summary>
        public virtual void Deserialize(Serializer ser) {
            int version = ser.Deserialize<int>("Version");

            switch (version) {
                case 1:
                    FixtureTareVoltages = ser.Deserialize<Dictionary<string, double>>("FixtureTareVoltages");
                    BottleTareGrams = ser.Deserialize<Dictionary<string, double>>("BottleTareGrams");
                    break;
                default:
                    throw SerializerUtilities.MakeBadVersionException(this, version, "PhenoCyclerBottleLayout.Deserialize");
            }
        }
        #endregion Mango Serialization

    }

}
