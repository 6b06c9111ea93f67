using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// Fluidics task to dispense quantified volume of reagent from ACD bottle to sample chamber according to given volume.
    /// Used for filling sample chamber before hyb or dehyb in a cycle.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "TransferACDToSample")]
    public partial class TransferACDToSample : AbstractFluidicsTask
    {
        /// <summary>
        /// Speeds in pump units and the wait in milliseconds, set from the ACD defaults at
        /// construction.
        /// </summary>
        private int m_drawSpeed;
        private int m_drawWait;
        private int m_dispenseSpeed;
        private SampleChamber m_sampleChamber = null;

        public TransferACDToSample(IInstrument instrument, string taskName, string taskDesc, 
            int volumeUl , SampleChamber sampleChamber)
            : base(instrument, taskName, taskDesc)
        {
            // The same volume is entered for draw and dispense; the dispense entry is keyed by the
            // chamber's ID.
            FluidDrawDictionary[FluidicsInstrument.ACDBufferBottle.ID] = volumeUl;
            FluidDispenseDictionary[sampleChamber.ID] = volumeUl;
            m_drawSpeed = CavroPumpUtils.ACDDrawSpeed;
            m_drawWait = CavroPumpUtils.ACDDrawWait;
            m_dispenseSpeed = CavroPumpUtils.SampleDispenseSpeed;
            m_sampleChamber = sampleChamber;
        }
        /// <summary>
        /// Implementing the calculation of time required to dispense quantified volume of reagent from ACD bottle.
        /// Time required depends on the drawing and dispensing speed and volume.
        /// </summary>
        /// <returns>Estimated time this task will take in seconds.</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            int drawVol = FluidDrawDictionary[FluidicsInstrument.ACDBufferBottle.ID];
            int drawSpeed = m_drawSpeed;
            // The estimate reuses the draw volume as the dispense volume, since the constructor
            // sets them equal.
            int dispVol = drawVol;
            int dispSpeed = m_dispenseSpeed;
            // False because the dispense goes to the sample chamber. Example: 2500 ms pumping plus
            // a 500 ms wait gives 3.0 seconds.
            return (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(
                drawVol, drawSpeed,
                dispVol, dispSpeed, false) + m_drawWait) / 1000.0;
        }

        /// <summary>
        /// Implementing the process of dispensing quantified volume of reagent from the ACD bottle into sample chamber.
        /// </summary>
        protected override void ProcessImpl()
        {
            //Retrieved volume.
            int drawVol = FluidDrawDictionary[FluidicsInstrument.ACDBufferBottle.ID];
            // Only the draw volume is logged, because the transfer moves the same amount to the
            // chamber.
            Log.TraceInformation(DrawingVolMsg + drawVol + MICROLITERSTR);
            //Retrieve from the ACD according to draw amount
            FluidicsInstrument.Transfer(FluidicsInstrument.ACDBufferBottle, m_sampleChamber, drawVol,m_drawSpeed,m_dispenseSpeed,m_drawWait);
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
            TransferACDToSample task = new TransferACDToSample();
            Serializer.DeserializeFromFile(
                fileName,
                task,
                ClassVersionName);
            return task;
        }

        /// <inheritdoc />
        public override void Serialize(Serializer ser)
        {
            // Volumes are not written here; they are kept in the base dictionaries and saved with
            // the base state.
            const int currVersion = 1;
            ser.Serialize(currVersion, ClassVersionField);
            base.Serialize(ser);
            ser.Serialize(m_drawSpeed, DrawSpeedField);
            ser.Serialize(m_drawWait, DrawWaitField);
            ser.Serialize(m_dispenseSpeed, DispenseSpeedField);
            ser.Serialize(m_sampleChamber, SampleChamberField);
        }

        /// <inheritdoc />
        public override void Deserialize(Serializer ser)
        {
            // The read order must match Serialize, or the fields would be filled from the wrong
            // entries.
            int version = ser.Deserialize<int>(ClassVersionField);
            base.Deserialize(ser);
            if (version == 1)
            {
                m_drawSpeed = ser.Deserialize<int>(DrawSpeedField);
                m_drawWait = ser.Deserialize<int>(DrawWaitField);
                m_dispenseSpeed = ser.Deserialize<int>(DispenseSpeedField);
                m_sampleChamber = ser.Deserialize<SampleChamber>(SampleChamberField);
            }
            else
            {
                // Versions other than 1 are rejected.
                throw SerializerUtilities.MakeBadVersionException(this, version, ClassVersionName);
            }
        }
        #endregion  File saving and loading.

		#region Internal methods, for testing the T2 code.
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

		#endregion  Internal methods, for testing the T2 code.
	}
}
