using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;
using System;

namespace CodexOperations
{
    /// <summary>
    /// Fluidics task to dispense reagent from the buffer bottle into the given reservoir well.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "BufferToReservoirTask")]
    public partial class TransferBufferToReservoir : AbstractFluidicsTask
    {
        /// <summary>
        /// The reservoir must be a reagent reservoir, checked in the constructor; the well is kept
        /// for the log and the estimate lookup.
        /// </summary>
        private Well m_reservoirWell = null;
        private int m_drawSpeed = 0;
        private int m_drawWait = 0;
        private int m_dispenseSpeed = 0;

        public TransferBufferToReservoir(IInstrument instrument, string taskName, string taskDesc,
            Well reservoirWell, int volumeUl)
            : base(instrument, taskName, taskDesc)
        {
            // Wells whose name lacks the reservoir name part throw before anything is stored.
            if (!reservoirWell.Name.Contains(ReagentReservoirNamePart))
            {
                throw new ArgumentException(ResWellNotReagentReservoirMsg2);
            }
            m_reservoirWell = reservoirWell;
            // The draw is keyed by the buffer bottle and the dispense by the reservoir well, each
            // with the same volume.
            FluidDrawDictionary[FluidicsInstrument.BufferBottle.ID] = volumeUl;
            FluidDispenseDictionary[m_reservoirWell.ID] = volumeUl;
            m_drawSpeed = CavroPumpUtils.BufferBottleDrawSpeed;
            m_drawWait = CavroPumpUtils.BufferBottleDrawWait;
            m_dispenseSpeed = CavroPumpUtils.ReservoirDispenseSpeed;
        }

        /// <summary>
        /// Implementing the process of dispensing reagent from the buffer bottle to the reoservoir well.
        /// </summary>
        protected override void ProcessImpl()
        {
            //retrieved volume.
            int drawVol = FluidDrawDictionary[FluidicsInstrument.BufferBottle.ID];

            //Logging and status window.
            Log.TraceInformation(DrawingVolMsg + drawVol + MICROLITERSTR + ExpelingVolMsg + m_reservoirWell.DisplayName);

            //Retrieve from the bottle according to draw amount
            FluidicsInstrument.Transfer(FluidicsInstrument.BufferBottle, m_reservoirWell, drawVol,m_drawSpeed,m_dispenseSpeed,m_drawWait);
        }

        /// <summary>
        /// Implementing the calculation of time required to dispense reagent from the buffer bottle to the reservoir well.
        /// Time required depends on the drawing and dispensing speed and volume.
        /// </summary>
        /// <returns>Estimated time this task will take in seconds.</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            int drawVol = FluidDrawDictionary[FluidicsInstrument.BufferBottle.ID];

            int drawSpeed = m_drawSpeed;

            // The dispense volume is looked up by reservoir ID, so the well must still be the one
            // set in the constructor.
            int dispVol = FluidDispenseDictionary[m_reservoirWell.ID];
            int dispSpeed = m_dispenseSpeed;

            // False because the dispense goes to a reservoir, not the waste port. Example: 3500 ms
            // pumping plus a 500 ms wait gives 4.0 seconds.
            return (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(
                drawVol, drawSpeed,
                dispVol, dispSpeed,
                false) + m_drawWait )/ 1000.0;
        }

        #region  File saving and loading.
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
            TransferBufferToReservoir task = new TransferBufferToReservoir();
            Serializer.DeserializeFromFile(
                fileName,
                task,
                ClassVersionName);
            return task;
        }

        /// <inheritdoc />
        public override void Serialize(Serializer ser)
        {
            // Here the well is written before the speeds; Deserialize must keep this order.
            const int currVersion = 1;
            ser.Serialize(currVersion, ClassVersionField);
            base.Serialize(ser);
            ser.Serialize(m_reservoirWell, ReservoirWellField);
            ser.Serialize(m_drawSpeed, DrawSpeedField);
            ser.Serialize(m_drawWait, DrawWaitField);
            ser.Serialize(m_dispenseSpeed, DispenseSpeedField);
        }

        /// <inheritdoc />
        public override void Deserialize(Serializer ser)
        {
            // Read in the same order as written: version, base, well, then speeds and wait.
            int version = ser.Deserialize<int>(ClassVersionField);
            base.Deserialize(ser);
            if (version == 1)
            {
                m_reservoirWell = ser.Deserialize<Well>(ReservoirWellField);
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
