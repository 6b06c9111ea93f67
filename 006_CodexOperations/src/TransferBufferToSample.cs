using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;
using System;

namespace CodexOperations
{
    /// <summary>
    /// Fluidics task to dispense quantified volume of reagent from Buffer bottle to sample chamber according to given volume.
    /// Used for filling sample chamber before hyb or dehyb in a cycle.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "TransferBufferToSample")]
    public partial class TransferBufferToSample : AbstractFluidicsTask
    {
        /// <summary>
        /// Speeds in pump units and the wait in milliseconds, taken from the buffer bottle and
        /// sample defaults.
        /// </summary>
        private int m_drawSpeed;
        private int m_drawWait;
        private int m_dispenseSpeed;
        private SampleChamber m_sampleChamber = null;

        public TransferBufferToSample(IInstrument instrument, string taskName, string taskDesc,
            int volumeUl, SampleChamber sampleChamber)
            : base(instrument, taskName, taskDesc)
        {
            // Same volume for draw from the buffer bottle and dispense into the chamber, keyed by
            // the chamber ID.
            FluidDrawDictionary[FluidicsInstrument.BufferBottle.ID] = volumeUl;
            FluidDispenseDictionary[sampleChamber.ID] = volumeUl;
            m_sampleChamber = sampleChamber;
            m_drawSpeed = CavroPumpUtils.BufferBottleDrawSpeed;
            m_drawWait = CavroPumpUtils.BufferBottleDrawWait;
            m_dispenseSpeed = CavroPumpUtils.SampleDispenseSpeed;
        }

        /// <summary>
        /// Implementing the process of dispensing quantified volume of reagent from the given wash bottle to the sample chamber.
        /// </summary>
        protected override void ProcessImpl()
        {
            //Retrieved volume.
            int drawVol = FluidDrawDictionary[FluidicsInstrument.BufferBottle.ID];

            //Logging and status window.
            Log.TraceInformation(DrawingVolMsg + drawVol + MICROLITERSTR + ExpelingVolMsg + m_sampleChamber.DisplayName);

            //Retrieve from the bottle according to draw amount
            FluidicsInstrument.Transfer(FluidicsInstrument.BufferBottle, m_sampleChamber, drawVol,m_drawSpeed,m_dispenseSpeed,m_drawWait);
        }

        /// <summary>
        /// Implementing the calculation of time required to dispense quantified volume of reagent from buffer bottle.
        /// Time required depends on the drawing and dispensing speed and volume.
        /// </summary>
        /// <returns>Estimated time this task will take in seconds.</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            // Both volumes are read from the dictionaries; a chamber with another ID than the
            // stored one would throw.
            int drawVol = FluidDrawDictionary[FluidicsInstrument.BufferBottle.ID];
            int dispVol = FluidDispenseDictionary[m_sampleChamber.ID];

            int drawSpeed = m_drawSpeed;
            int dispSpeed = m_dispenseSpeed;

            // False because the dispense goes to the sample chamber. Example: 4000 ms pumping plus
            // a 1000 ms wait gives 5.0 seconds.
            return (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(
                drawVol, drawSpeed,
                dispVol, dispSpeed,
                false) + m_drawWait) / 1000.0;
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
            TransferBufferToSample task = new TransferBufferToSample();
            Serializer.DeserializeFromFile(
                fileName,
                task,
                ClassVersionName);
            return task;
        }

        /// <inheritdoc />
        public override void Serialize(Serializer ser)
        {
            // The chamber is written last; the volumes travel with the base state.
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
            // Version first, then base state, then fields in the order written.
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
		/// <summary>
		/// Get for testing.
		/// </summary>
		internal SampleChamber SampleChamberForTest { get { return m_sampleChamber; } }

		#endregion  Internal methods, for test of T2 code.
	}
}
