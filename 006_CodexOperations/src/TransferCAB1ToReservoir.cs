/*
 * Moves a given microliter volume of CAB 1 reagent from the CAB 1 bottle into a reservoir well
 * with a single Transfer call. The constructor records that volume twice, as a draw from the
 * bottle and as a dispense into the well, and copies pump speeds and a post-draw wait from
 * CavroPumpUtils. ProcessImpl and CalculateEstimatedTimeSec read those entries back. Serialize and
 * Deserialize persist the well and pump settings under version 1, and SaveToFile and LoadFromFile
 * wrap them for file storage.
 */
namespace CodexOperations
{
    using System;
    using Prinera.Fluidics;
    using FenteRia;
    using Mango.Serialization;

    [MangoSerialization(SerializeAs = "TransferCAB1ToReservoirTask")]
    public partial class TransferCAB1ToReservoir : AbstractFluidicsTask
    {
        /// <summary>
        /// Its ID keys the dispense entry, and its DisplayName goes into the log line.
        /// </summary>
        private Well m_reservoirWell;
        /// <summary>
        /// Each pump setting is serialized, so a loaded task keeps the values it was saved with and
        /// does not take the current CavroPumpUtils values.
        /// </summary>
        private int m_drawSpeed;
        private int m_drawWait;
        private int m_dispenseSpeed;

        public TransferCAB1ToReservoir(IInstrument instrument, string taskName, string taskDesc, Well reservoirWell, int volumeUl)
          : base(instrument, taskName, taskDesc)
        {
            // Only reservoir wells are accepted here; any other well throws
            // before any dictionary entry is written, so a rejected task leaves no draw or
            // dispense volume behind.
            if (!reservoirWell.Name.Contains(Codex.RESERVOIR_WELL_NAME))
            {
                throw new ArgumentException("Well name should contain the Reservoir string");
            }
            m_reservoirWell = reservoirWell;
            this.FluidDrawDictionary[FluidicsInstrument.Cab1Bottle.ID] = volumeUl;
            this.FluidDispenseDictionary[m_reservoirWell.ID] = volumeUl;
            m_drawSpeed = CavroPumpUtils.CABDrawSpeed;
            m_drawWait = CavroPumpUtils.CAB1DrawWait;
            m_dispenseSpeed = CavroPumpUtils.ReservoirDispenseSpeed;
        }

        /// <summary>
        /// Only the draw entry is read, because the constructor stored the same number as the
        /// dispense entry and Transfer takes one volume for both ends.
        /// </summary>
        protected override void ProcessImpl()
        {
            int volume = this.FluidDrawDictionary[FluidicsInstrument.Cab1Bottle.ID];
            Log.TraceInformation(string.Format(("Transfer {0} {1} {2} to "), ("CAB 1 Reagent"),
                                                                                      volume,
                                                                                      MICROLITERSTR) +
                m_reservoirWell.DisplayName
            );
            FluidicsInstrument.Transfer(FluidicsInstrument.Cab1Bottle, m_reservoirWell, volume,
                                                   m_drawSpeed, m_dispenseSpeed, m_drawWait);
        }
        /// <summary>
        /// Adds the post-draw wait to the pump time and converts milliseconds to seconds: a pump
        /// time of 4000 ms and a wait of 500 ms give 4.5 s. The last argument is false here, while
        /// the waste-port tasks pass true.
        /// </summary>
        protected override double CalculateEstimatedTimeSec()
        {
            int drawVolUl = this.FluidDrawDictionary[FluidicsInstrument.Cab1Bottle.ID];
            int disVolUl = this.FluidDispenseDictionary[m_reservoirWell.ID];
            double est = (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(drawVolUl,
                                                                          m_drawSpeed,
                                                                          disVolUl,
                                                                          m_dispenseSpeed, false) + m_drawWait) / 1000.0;
            return est;
        }

        internal void SaveToFile(string filepath)
        {
            Serializer.SerializeToFile(filepath, this, ("TransferCAB1ToReservoirTask"));
        }

        /// <summary>
        /// The instance is not built through the reservoir-name check, so the loaded well is
        /// whatever the file holds.
        /// </summary>
        internal static IFluidicsTask LoadFromFile(string filepath)
        {
            var obj = new TransferCAB1ToReservoir();
            Serializer.DeserializeFromFile(filepath, obj, ("TransferCAB1ToReservoirTask"));
            return obj;
        }

        /// <summary>
        /// Deserialize reads the version first and then the same keys in the same order, so any
        /// change here must be mirrored there.
        /// </summary>
        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, ("Version"));
            base.Serialize(ser);
            ser.Serialize(m_reservoirWell, ("ReservoirWell"));
            ser.Serialize(m_drawSpeed, ("DrawSpeed"));
            ser.Serialize(m_drawWait, ("DrawWait"));
            ser.Serialize(m_dispenseSpeed, ("DispenseSpeed"));
        }

        /// <summary>
        /// Any version other than 1 throws after the base part has already been read into this
        /// object.
        /// </summary>
        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            base.Deserialize(ser);

            if (version == 1)
            {
                m_reservoirWell = ser.Deserialize<Well>("ReservoirWell");
                m_drawSpeed = ser.Deserialize<int>("DrawSpeed");
                m_drawWait = ser.Deserialize<int>("DrawWait");
                m_dispenseSpeed = ser.Deserialize<int>("DispenseSpeed");
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, ("TransferCAB1ToReservoirTask"));
            }
        }

        /// <summary>
        /// Read-only views of the pump settings for tests.
        /// </summary>
        internal int DrawSpeedForTest { get => m_drawSpeed; }
        internal int DrawWaitForTest { get => m_drawWait; }
        internal int DispenseSpeedForTest { get => m_dispenseSpeed; }
    }
}
