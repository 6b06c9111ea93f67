using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;
using System;

namespace CodexOperations
{
    /// <summary>
    /// Withdraw fluid from a reservoir and dispense it to waste port. 
    /// After one reagent is dispensed into a reservoir, 
    /// we withdraw fluid until the barrel is empty and dispense to waste port.
    /// Because the reservoirs have a lower flow resistance than the dispense port
    /// (due to the valves and pipe differences), we can retrieve fluid much faster.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "ReservoirWithdrawer")]
    public partial class ReservoirWithdrawer : AbstractFluidicsTask
    {
        /// <summary>
        /// Pump speed to use when drawing at the reservoir.
        /// (Because we don't try to precisely draw exactly what we put in anymore, withdraw is at max speed.)
        /// </summary>
        private int m_drawSpeed;
        /// <summary>
        /// Wait (in milliseconds) for draw to stabilize before disposing.
        /// </summary>
        private int m_drawWait;
        /// <summary>
        /// Pump speed to use when dispensing into waste port.
        /// (Because we don't try to precisely dispense exactly what we drew anymore, we max out the dispense speed.)
        /// </summary>
        private int m_dispenseSpeed;
        /// <summary>
        /// Well of reservoir to withdraw from.
        /// </summary>
        private Well m_resWell = null;

        /// <summary>
        /// Create a ReservoirWithdrawer object with the given fields.
        /// </summary>
        /// <param name="instrument">Instrument to execute this task.</param>
        /// <param name="taskName">Display name of this task.</param>
        /// <param name="taskDesc">Description of this task.</param>
        /// <param name="resWell">Well of reservoir to withdraw from.</param>
        /// <param name="drawAmountUl">Volume in microliters to retrieve and dispense.</param>
        public ReservoirWithdrawer(IInstrument instrument, string taskName, string taskDesc, Well resWell,
            int drawAmountUl)
            : base(instrument, taskName, taskDesc)
        {
            // The same volume is drawn and dispensed, so the barrel ends empty after the waste
            // dispense.
            InitializeMembers(resWell, drawAmountUl, drawAmountUl);
        }

        /// <summary>
        /// Create a ReservoirWithdrawer object with the given volumes to retrieve and dispense.
        /// This is to retrieve more fluid than what is dispensed into waste port, such as for cleaning the reservoir.
        /// </summary>
        /// <param name="instrument">Instrument to execute this task.</param>
        /// <param name="taskName">Display name of this task.</param>
        /// <param name="taskDesc">Description of this task.</param>
        /// <param name="resWell">Well of reservoir to withdraw from.</param>
        /// <param name="drawAmountUl">Volume in microliters to retrieve.</param>
        /// <param name="dispenseAmountUl">Volume in microliters to dispense.</param>
        public ReservoirWithdrawer(IInstrument instrument, string taskName, string taskDesc, Well resWell,
            int drawAmountUl, int dispenseAmountUl)
            : base(instrument, taskName, taskDesc)
        {
            // Draw and dispense volumes may differ here; any difference is left in the pump barrel
            // or comes short of the draw.
            InitializeMembers(resWell, drawAmountUl, dispenseAmountUl);
        }

        /// <summary>
        /// Shared setup for both constructors. The well must be a reagent reservoir, checked by its
        /// name containing the reservoir name part; any other well throws before any state is set.
        /// </summary>
        private void InitializeMembers(Well resWell, int drawAmountUl, int dispenseAmountUl)
        {
            if (!resWell.Name.Contains(ReagentReservoirNamePart))
            {
                throw new ArgumentException(ResWellNotReagentReservoirMsg);
            }
            m_resWell = resWell;
            // Volumes live in the base class dictionaries keyed by well ID, not in fields, so the
            // estimate and the process both read them back from there.
            FluidDrawDictionary[m_resWell.ID] = drawAmountUl;
            FluidDispenseDictionary[FluidicsInstrument.WastePort.ID] = dispenseAmountUl;
            // Speeds and wait are taken from the pump defaults at construction, so a task keeps
            // the values it was built with even if it is later saved and loaded.
            m_drawSpeed = CavroPumpUtils.ReservoirDrawSpeed;
            m_drawWait = CavroPumpUtils.ReservoirDrawWait;
            m_dispenseSpeed = CavroPumpUtils.WastePortDispenseSpeed;
        }

        /// <summary>
        /// Implement the process of withdrawing fluid from the given reservoir well and dispensing it to the waste port.
        /// </summary>
        protected override void ProcessImpl()
        {
            //Retrieved volume.
            int drawVol = FluidDrawDictionary[m_resWell.ID];

            //Dispense volume
            int dispVol = FluidDispenseDictionary[FluidicsInstrument.WastePort.ID];

            //Logging and status window.
            Log.TraceInformation(ProcedureMsg + DrawingVolMsg + drawVol + MICROLITERSTR + ExpelingVolMsg + m_resWell.DisplayName + ExpelingToWasteVolMsg + dispVol + MICROLITERSTR);

            //Retrieve from the reservoir according to draw amount
            FluidicsInstrument.Retrieve(m_resWell, drawVol, m_drawSpeed);

            //Let it stabilize.
            FluidicsInstrument.Sleep(m_drawWait, m_cancelToken);

            //Dispense the amount.
            FluidicsInstrument.DisposeToWastePort(dispVol, m_dispenseSpeed);
        }
        #region Method(s) overridden from AbstractFluidicsTask


        /// <summary>
        /// Calculate the time required to do this task. 
        /// For retrieval there is the fluid draw, wait, and dispense.
        /// </summary>
        /// <returns>Estimated time this task will take in seconds.</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            // These lookups assume the dictionaries still hold entries for this reservoir and the
            // waste port; a missing key throws.
            int drawVol = FluidDrawDictionary[m_resWell.ID];
            int dispVol = FluidDispenseDictionary[FluidicsInstrument.WastePort.ID];

            //reservoir always pulled at max speed.
            int drawSpeed = m_drawSpeed;
            int dispSpeed = m_dispenseSpeed;

            // The draw wait is in milliseconds and added before the division. Example: 4000 ms
            // pumping plus a 500 ms wait gives 4.5 seconds.
            return (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(drawVol, drawSpeed,
                dispVol, dispSpeed, true) + m_drawWait) / 1000.0;
        }

        #region File saving and loading through serialization.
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
            // The parameterless constructor is not in this file; the fields are filled only by
            // Deserialize.
            ReservoirWithdrawer task = new ReservoirWithdrawer();
            Serializer.DeserializeFromFile(
                fileName,
                task,
                ClassVersionName);
            return task;
        }

        public override void Serialize(Serializer ser)
        {
            // Raise this version when the field list changes, and add a matching branch in
            // Deserialize so older files still load.
            const int currVersion = 1;
            // The version must be written first because Deserialize reads it before anything else
            // to choose the layout.
            ser.Serialize(currVersion, ClassVersionField);
            base.Serialize(ser);
            ser.Serialize(m_drawSpeed, DrawSpeedField);
            ser.Serialize(m_drawWait, DrawWaitField);
            ser.Serialize(m_dispenseSpeed, DispenseSpeedField);
            // The volumes are not written here; they travel with the base class state through
            // base.Serialize.
            ser.Serialize(m_resWell, ReservoirWellField);
        }

        /// <inheritdoc />
        public override void Deserialize(Serializer ser)
        {
            // Read order must match Serialize: version, base state, then the fields of this class.
            int version = ser.Deserialize<int>(ClassVersionField);
            base.Deserialize(ser);
            if (version == 1)
            {
                m_drawSpeed = ser.Deserialize<int>(DrawSpeedField);
                m_drawWait = ser.Deserialize<int>(DrawWaitField);
                m_dispenseSpeed = ser.Deserialize<int>(DispenseSpeedField);
                m_resWell = ser.Deserialize<Well>(ReservoirWellField);
            }
            else
            {
                // Any version other than 1, older or newer, is rejected instead of being read with
                // the wrong layout.
                throw SerializerUtilities.MakeBadVersionException(this,
                    version,
                    ClassVersionName);
            }
        }
        #endregion File saving and loading through serialization.


        #endregion Method(s) overridden from AbstractFluidicsTask
        #region Methods for testing
        /// <summary>
        /// Get retrieve/withdraw speed for read-only testing.
        /// </summary>
        internal int DrawSpeedForTest { get { return m_drawSpeed; } }
        /// <summary>
        /// Get retrieve/withdraw wait for read-only testing.
        /// </summary>
        internal int DrawWaitForTest { get { return m_drawWait; } }
        /// <summary>
        /// Get dispense speed for read-only testing.
        /// </summary>
        internal int DispenseSpeedForTest { get { return m_dispenseSpeed; } }

		#endregion Methods for testing
	}
}
