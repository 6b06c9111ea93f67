/*
 * Sends a volume of CAB 2 reagent to the waste port. It draws from the CAB 2 bottle, waits for the
 * CAB 2 draw wait, and then disposes the dispense volume through the instrument's waste port. The
 * constructor keys the two dictionary entries on the bottle and the waste port with the same
 * volume and takes the pump settings from CavroPumpUtils. The estimate and the version-1
 * serialization of the three pump values work as in the CAB 1 waste-port task.
 */
namespace CodexOperations
{
    using Prinera.Fluidics;
    using FenteRia;
    using Mango.Serialization;

    [MangoSerialization(SerializeAs = "TransferCAB2ToWastePort")]
    public partial class TransferCAB2ToWastePort : AbstractFluidicsTask
    {
        /// <summary>
        /// Protected pump settings, serialized so a loaded task keeps its saved values.
        /// </summary>
        protected int m_drawSpeed;
        protected int m_drawWait;
        protected int m_dispenseSpeed;

        public TransferCAB2ToWastePort(IInstrument instrument, string taskName, string taskDesc, int volumeUl)
          : base(instrument, taskName, taskDesc)
        {
            this.FluidDrawDictionary[FluidicsInstrument.Cab2Bottle.ID] = volumeUl;
            this.FluidDispenseDictionary[FluidicsInstrument.WastePort.ID] = volumeUl;
            m_drawSpeed = CavroPumpUtils.CABDrawSpeed;
            // This task uses the CAB 2 wait, while the speeds are the same ones the CAB 1
            // waste-port task uses.
            m_drawWait = CavroPumpUtils.CAB2DrawWait;
            m_dispenseSpeed = CavroPumpUtils.WastePortDispenseSpeed;
        }

        /// <summary>
        /// A single cancellation check comes before drawing. The wait between draw and dispose is
        /// then the only step here that is handed the cancel token.
        /// </summary>
        protected override void ProcessImpl()
        {
            int drawVolUl = this.FluidDrawDictionary[FluidicsInstrument.Cab2Bottle.ID];
            int dispVolUl = this.FluidDispenseDictionary[FluidicsInstrument.WastePort.ID];

            CancelIfRequested();
            Log.TraceInformation(string.Format(("Transfer {0} {1} {2} to waste port"), ("CAB 2 Reagent"), drawVolUl, MICROLITERSTR));

            FluidicsInstrument.RetrieveReagent(FluidicsInstrument.Cab2Bottle,
                                               drawVolUl, m_drawSpeed);

            FluidicsInstrument.Sleep(m_drawWait, m_cancelToken);
            FluidicsInstrument.DisposeToWastePort(dispVolUl, m_dispenseSpeed);
        }

        /// <summary>
        /// Passes true as the last argument, like the other waste-port task: 6000 ms of pumping
        /// plus a 1000 ms wait give 7.0 s.
        /// </summary>
        protected override double CalculateEstimatedTimeSec()
        {
            int drawVolUl = this.FluidDrawDictionary[FluidicsInstrument.Cab2Bottle.ID];
            int disVolUl = this.FluidDispenseDictionary[FluidicsInstrument.WastePort.ID];
            double est = (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(drawVolUl,
                                                                          m_drawSpeed,
                                                                          disVolUl,
                                                                          m_dispenseSpeed,true) +
                                                                   m_drawWait) / 1000.0;
            return est;
        }

        internal void SaveToFile(string filepath)
        {
            Serializer.SerializeToFile(filepath, this, ("TransferCAB2ToWastePort"));
        }

        /// <summary>
        /// The empty instance is filled entirely by Deserialize from the file.
        /// </summary>
        internal static IFluidicsTask LoadFromFile(string filepath)
        {
            var obj = new TransferCAB2ToWastePort();
            Serializer.DeserializeFromFile(filepath, obj, ("TransferCAB2ToWastePort"));
            return obj;
        }

        /// <summary>
        /// The version comes first and the pump values follow in the order Deserialize expects.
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
        /// Throws on any version other than 1, after the base part has been read.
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
                throw SerializerUtilities.MakeBadVersionException(this, version, ("TransferCAB2ToWastePort"));
            }
        }

        /// <summary>
        /// Test accessors exposing the pump settings read-only.
        /// </summary>
        internal int DrawSpeedForTest { get => m_drawSpeed; }
        internal int DrawWaitForTest { get => m_drawWait; }
        internal int DispenseSpeedForTest { get => m_dispenseSpeed; }
    }
}
