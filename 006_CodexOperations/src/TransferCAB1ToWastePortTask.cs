/*
 * Sends a volume of CAB 1 reagent to the waste port as three separate instrument steps: draw from
 * the bottle, wait, then dispose to the waste port. The constructor keys the draw entry on the
 * bottle and the dispense entry on the instrument's waste port, both with the same volume. Because
 * the waste port comes from the instrument, only the pump settings are serialized.
 */
namespace CodexOperations
{
    using Prinera.Fluidics;
    using FenteRia;
    using Mango.Serialization;

    [MangoSerialization(SerializeAs = "TransferCAB1ToWastePort")]
    public partial class TransferCAB1ToWastePort : AbstractFluidicsTask
    {
        /// <summary>
        /// Protected, so derived classes can read or replace the speeds and wait.
        /// </summary>
        protected int m_drawSpeed;
        protected int m_drawWait;
        protected int m_dispenseSpeed;

        public TransferCAB1ToWastePort(IInstrument instrument, string taskName, string taskDesc, int volumeUl)
          : base(instrument, taskName, taskDesc)
        {
            this.FluidDrawDictionary[this.FluidicsInstrument.Cab1Bottle.ID] = volumeUl;
            this.FluidDispenseDictionary[this.FluidicsInstrument.WastePort.ID] = volumeUl;
            m_drawSpeed = CavroPumpUtils.CABDrawSpeed;
            m_drawWait = CavroPumpUtils.CAB1DrawWait;
            m_dispenseSpeed = CavroPumpUtils.WastePortDispenseSpeed;
        }

        /// <summary>
        /// The draw and dispose volumes are read from their own entries. Cancellation is checked
        /// once before any pump motion, and after that only the Sleep between drawing and disposing
        /// takes the cancel token.
        /// </summary>
        protected override void ProcessImpl()
        {
            int drawVolUl = this.FluidDrawDictionary[FluidicsInstrument.Cab1Bottle.ID];
            int dispVolUl = this.FluidDispenseDictionary[FluidicsInstrument.WastePort.ID];

            CancelIfRequested();
            Log.TraceInformation(string.Format(("Transfer {0} {1} {2} to waste port"), ("CAB 1 Reagent"), drawVolUl, MICROLITERSTR));

            FluidicsInstrument.RetrieveReagent(FluidicsInstrument.Cab1Bottle,
                                               drawVolUl, m_drawSpeed);

            // Holds for m_drawWait milliseconds after the draw and before the dispose starts.
            FluidicsInstrument.Sleep(m_drawWait, m_cancelToken);
            FluidicsInstrument.DisposeToWastePort(dispVolUl, m_dispenseSpeed);
        }

        /// <summary>
        /// Same milliseconds-to-seconds sum as the other tasks, but with true as the last argument:
        /// 5000 ms of pumping and a 500 ms wait give 5.5 s.
        /// </summary>
        protected override double CalculateEstimatedTimeSec()
        {
            int drawVolUl = this.FluidDrawDictionary[FluidicsInstrument.Cab1Bottle.ID];
            int disVolUl = this.FluidDispenseDictionary[FluidicsInstrument.WastePort.ID];
            double est = (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(drawVolUl,
                                                                          m_drawSpeed,
                                                                          disVolUl,
                                                                          m_dispenseSpeed, true) +
                                                                   m_drawWait) / 1000.0;
            return est;
        }

        internal void SaveToFile(string filepath)
        {
            Serializer.SerializeToFile(filepath, this, ("TransferCAB1ToWastePort"));
        }

        internal static IFluidicsTask LoadFromFile(string filepath)
        {
            var obj = new TransferCAB1ToWastePort();
            Serializer.DeserializeFromFile(filepath, obj, ("TransferCAB1ToWastePort"));
            return obj;
        }

        /// <summary>
        /// There is no target field to write, so the version-1 layout is just the three pump
        /// values.
        /// </summary>
        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, ("Version"));
            base.Serialize(ser);
            ser.Serialize(m_drawSpeed, ("DrawSpeed"));
            ser.Serialize(m_drawWait, ("DrawWait"));
            ser.Serialize(m_dispenseSpeed, ("DispenseSpeed"));
        }

        /// <summary>
        /// Reads the keys in the same order as Serialize, and throws on any version other than 1.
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
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, ("TransferCAB1ToWastePort"));
            }
        }

        /// <summary>
        /// Test accessors for the pump settings.
        /// </summary>
        internal int DrawSpeedForTest { get => m_drawSpeed; }
        internal int DrawWaitForTest { get => m_drawWait; }
        internal int DispenseSpeedForTest { get => m_dispenseSpeed; }
    }
}
