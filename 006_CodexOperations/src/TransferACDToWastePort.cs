using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// Fluidics task to dispense reagent from ACD bottle to waste port according to given volume.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "TransferACDToWastePort")]
    public partial class TransferACDToWastePort : AbstractFluidicsTask
    {
        /// <summary>
        /// These fields are protected, unlike in the other tasks, so subclasses can read or change
        /// the speeds and wait.
        /// </summary>
        protected int m_drawSpeed = 0;
        protected int m_drawWait = 0;
        protected int m_dispenseSpeed = 0;

        public TransferACDToWastePort(IInstrument instrument, string taskName, string taskDesc,
            int volumeUl)
            : base(instrument, taskName, taskDesc)
        {
            // Draw and waste dispense get the same volume, so everything drawn from the ACD bottle
            // goes to waste.
            FluidDrawDictionary[FluidicsInstrument.ACDBufferBottle.ID] = volumeUl;
            FluidDispenseDictionary[FluidicsInstrument.WastePort.ID] = volumeUl;
            m_drawSpeed = CavroPumpUtils.ACDDrawSpeed;
            m_drawWait = CavroPumpUtils.ACDDrawWait;
            // Waste port dispense speed is used, not the sample speed, because the fluid goes to
            // waste.
            m_dispenseSpeed = CavroPumpUtils.WastePortDispenseSpeed;
        }

        /// <summary>
        /// Implementing the process of dispensing reagent from the given ACD bottle.
        /// </summary>
        protected override void ProcessImpl()
        {
            //Retrieved volume.
            int drawVol = FluidDrawDictionary[FluidicsInstrument.ACDBufferBottle.ID];

            //Dispense volume
            int dispVol = FluidDispenseDictionary[FluidicsInstrument.WastePort.ID];

            //see if we should abort before we've done the major work.
            CancelIfRequested();

            //Logging and status window.
            Log.TraceInformation(DrawingVolMsg + drawVol + MICROLITERSTR);

            //Retrieve from the ACD bottle according to draw amount
            FluidicsInstrument.RetrieveReagent(FluidicsInstrument.ACDBufferBottle, drawVol, m_drawSpeed);

            //Let it stabilize.
            FluidicsInstrument.Sleep(m_drawWait, m_cancelToken);

            //Dispense the amount.
            FluidicsInstrument.DisposeToWastePort(dispVol, m_dispenseSpeed);
        }

        /// <summary>
        /// Implementing the calculation of time required to dispense reagent from ACD bottle to waste port.
        /// Time required depends on the drawing and dispensing speed and volume.
        /// </summary>
        /// <returns>Estimated time this task will take in seconds.</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            int drawVol = FluidDrawDictionary[FluidicsInstrument.ACDBufferBottle.ID];
            int dispVol = FluidDispenseDictionary[FluidicsInstrument.WastePort.ID];

            int drawSpeed = m_drawSpeed;
            //Dispense to waste port.
            int dispSpeed = m_dispenseSpeed;
            // True marks a dispense to the waste port, as in the reservoir withdrawer. Example:
            // 2000 ms pumping plus a 500 ms wait gives 2.5 seconds.
            return (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(
                drawVol, drawSpeed,
                dispVol, dispSpeed, true) + m_drawWait) / 1000.0;
        }

        #region File saving and loading.
        /// <summary>
        /// Save task to given file.
        /// </summary>
        /// <param name="fileName">File path to save task to.</param>
        internal void SaveToFile(string fileName)
        {
            Serializer.SerializeToFile(fileName, this, ClassVersionName);
        }

        /// <summary>
        /// Load task from given file.
        /// </summary>
        /// <param name="fileName">File path of serialized task to load.</param>
        /// <returns>The loaded task.</returns>
        internal static IFluidicsTask LoadFromFile(string fileName)
        {
            TransferACDToWastePort task = new TransferACDToWastePort();
            Serializer.DeserializeFromFile(
                fileName,
                task,
                ClassVersionName);
            return task;
        }

        /// <inheritdoc />
        public override void Serialize(Serializer ser)
        {
            // Only the speeds and wait are written; both bottle and waste port come from the
            // instrument, so no well is stored.
            const int currVersion = 1;
            ser.Serialize(currVersion, ClassVersionField);
            base.Serialize(ser);
            ser.Serialize(m_drawSpeed, DrawSpeedField);
            ser.Serialize(m_drawWait, DrawWaitField);
            ser.Serialize(m_dispenseSpeed, DispenseSpeedField);
        }

        /// <inheritdoc />
        public override void Deserialize(Serializer ser)
        {
            // Version first, then base state, then the three fields, in the order written.
            int version = ser.Deserialize<int>(ClassVersionField);
            base.Deserialize(ser);
            if (version == 1)
            {
                m_drawSpeed = ser.Deserialize<int>(DrawSpeedField);
                m_drawWait = ser.Deserialize<int>(DrawWaitField);
                m_dispenseSpeed = ser.Deserialize<int>(DispenseSpeedField);
            }
            else
            {
                // Any version but 1 throws.
                throw SerializerUtilities.MakeBadVersionException(this, version, ClassVersionName);
            }
        }
        #endregion  File saving and loading.

		#region Internal methods, for test of T2 code.

		/// <summary>
		/// Get for testing.
		/// </summary>
		internal int DrawSpeedForTest { get { return m_drawSpeed; } }
		/// <summary>
		/// Get for testing.
		/// </summary>
		internal int DrawWaitForTest { get { return m_drawWait; } }
		/// <summary>
		/// Get for testing.
		/// </summary>
		internal int DispenseSpeedForTest { get { return m_dispenseSpeed; } }

		#endregion  Internal methods, for test of T2 code.
	}
}
