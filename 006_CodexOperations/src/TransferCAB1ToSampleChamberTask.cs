/*
 * Moves a given microliter volume of CAB 1 reagent from the CAB 1 bottle into a sample chamber
 * with a single Transfer call. The constructor records the volume as a draw from the bottle and a
 * dispense into the chamber, and takes pump speeds and a post-draw wait from CavroPumpUtils.
 * Unlike the reservoir task, it accepts any chamber without a name check. Execution, time estimate
 * and version-1 serialization follow the same pattern, with the chamber stored as the last key.
 */
namespace CodexOperations
{
    using System;
    using Prinera.Fluidics;
    using FenteRia;
    using Mango.Serialization;

    [MangoSerialization(SerializeAs = "TransferCAB1ToSample")]
    public partial class TransferCAB1ToSample : AbstractFluidicsTask
    {
        private int m_drawSpeed;
        private int m_drawWait;
        private int m_dispenseSpeed;
        /// <summary>
        /// The ID of this chamber keys the dispense entry, and the chamber is Transfer's target.
        /// </summary>
        private  SampleChamber m_sampleChamber;

        /// <summary>
        /// The draw entry is written before the chamber is touched, and both entries carry the same
        /// volume.
        /// </summary>
        public TransferCAB1ToSample(IInstrument instrument, string taskName, string taskDesc, int volumeUl, SampleChamber sampleChamber)
          : base(instrument, taskName, taskDesc)
        {
            this.FluidDrawDictionary[FluidicsInstrument.Cab1Bottle.ID] = volumeUl;
            this.FluidDispenseDictionary[sampleChamber.ID] = volumeUl;
            m_sampleChamber = sampleChamber;
            m_drawSpeed = CavroPumpUtils.CABDrawSpeed;
            m_drawWait = CavroPumpUtils.CAB1DrawWait;
            // This task uses the sample dispense speed, where the reservoir task uses the
            // reservoir speed.
            m_dispenseSpeed = CavroPumpUtils.SampleDispenseSpeed;
        }

        /// <summary>
        /// The volume comes from the draw entry only, and the four values fill the placeholders in
        /// order.
        /// </summary>
        protected override void ProcessImpl()
        {
            int volume = this.FluidDrawDictionary[FluidicsInstrument.Cab1Bottle.ID];
            Log.TraceInformation(
                string.Format(("Transfer {0} {1} {2} to {3}"),
                new object[4]
                {
          ("CAB 1 Reagent"),
          volume,
          MICROLITERSTR,
          m_sampleChamber.DisplayName
                })
            );

            FluidicsInstrument.Transfer(FluidicsInstrument.Cab1Bottle, m_sampleChamber, volume,
                                                   m_drawSpeed, m_dispenseSpeed, m_drawWait);
        }
        /// <summary>
        /// Pump milliseconds plus the draw wait, divided by 1000: 3000 ms and 500 ms give 3.5 s.
        /// </summary>
        protected override double CalculateEstimatedTimeSec()
        {
            int drawVolUl = this.FluidDrawDictionary[FluidicsInstrument.Cab1Bottle.ID];
            int disVolUl = this.FluidDispenseDictionary[m_sampleChamber.ID];
            double est = (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(drawVolUl,
                                                                          m_drawSpeed,
                                                                          disVolUl,
                                                                          m_dispenseSpeed, false) + m_drawWait) / 1000.0;
            return est;
        }



        internal void SaveToFile(string filepath)
        {
            Serializer.SerializeToFile(filepath, this, ("TransferCAB1ToSample"));
        }

        /// <summary>
        /// Fields are filled only by Deserialize, which also restores the chamber.
        /// </summary>
        internal static IFluidicsTask LoadFromFile(string filepath)
        {
            var obj = new TransferCAB1ToSample();
            Serializer.DeserializeFromFile(filepath, obj, ("TransferCAB1ToSample"));
            return obj;
        }

        /// <summary>
        /// The chamber is written after the pump settings, and Deserialize reads it in that same
        /// last position.
        /// </summary>
        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, ("Version"));
            base.Serialize(ser);
            ser.Serialize(m_drawSpeed, ("DrawSpeed"));
            ser.Serialize(m_drawWait, ("DrawWait"));
            ser.Serialize(m_dispenseSpeed, ("DispenseSpeed"));
            ser.Serialize(m_sampleChamber, ("SampleChamber"));
        }

        /// <summary>
        /// Versions other than 1 throw after the base data is already loaded.
        /// </summary>
        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            base.Deserialize(ser);

            if (version == 1)
            {
                m_drawSpeed = ser.Deserialize<int>("DrawSpeed");
                m_drawWait = ser.Deserialize<int>("DrawWait");
                m_dispenseSpeed = ser.Deserialize<int>("DispenseSpeed");
                m_sampleChamber = ser.Deserialize<SampleChamber>("SampleChamber");
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, ("TransferCAB1ToSample"));
            }
        }

        /// <summary>
        /// Read-only access for tests, including the stored chamber.
        /// </summary>
        internal int DrawSpeedForTest { get => m_drawSpeed; }
        internal int DrawWaitForTest { get => m_drawWait; }
        internal int DispenseSpeedForTest { get => m_dispenseSpeed; }
        internal SampleChamber SampleChamberForTest { get => m_sampleChamber; }

    }
}
