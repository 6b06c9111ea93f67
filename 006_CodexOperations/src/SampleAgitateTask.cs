using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// Task to withdraw a set amount from the sample chamber then dispense in the sample chamber.
    /// Used for stripping, dehybing, and agitating with hybes.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "SampleAgitateTask")]
    public partial class SampleAgitateTask : AbstractFluidicsTask
    {
        /// <summary>
        /// Microliters to withdraw from the sample chamber.
        /// </summary>
        private int m_drawVolumeUl;
        /// <summary>
        /// Microliters to dispense into the sample chamber.
        /// </summary>
        private int m_dispenseVolumeUl;
        /// <summary>
        /// Pump speed to use when drawing from the sample chamber.
        /// </summary>
        private int m_drawSpeed;

        /// <summary>
        /// Wait (in milliseconds) for draw to stabilize before disposing.
        /// </summary>
        private int m_drawWait = 0;

        /// <summary>
        /// Pump speed to use when dispensing into the sample chamber.
        /// </summary>
        private int m_dispenseSpeed;

        /// <summary>
        /// Create a SampleAgitateTask object with the given fields.
        /// </summary>
        /// <param name="instrument">Instrument to execute this task.</param>
        /// <param name="drawVolumeUl">The number of microliters to withdraw from the sample chamber.</param>
        /// <param name="dispenseVolumeUl">The number of microliters to dispense into the sample chamber.</param>
        /// <param name="waitMs">Wait (in milliseconds) for draw to stabilize before disposing.</param>
        public SampleAgitateTask(IInstrument instrument, int drawVolumeUl, int dispenseVolumeUl, int waitMs)
            : base(instrument, AgitateVolMsg, AgitateVolMsg)
        {
            // Draw and dispense volumes are stored here in fields, not in the base dictionaries,
            // because both ends are the sample chamber.
            m_drawVolumeUl = drawVolumeUl;
            m_dispenseVolumeUl = dispenseVolumeUl;
            // Both speeds come from the sample chamber defaults; only the wait is supplied by the
            // caller.
            m_drawSpeed = CavroPumpUtils.SampleDrawSpeed;
            m_drawWait = waitMs;
            m_dispenseSpeed = CavroPumpUtils.SampleDispenseSpeed;
        }
        #region Method(s) overridden from AbstractFluidicsTask.

        /// <summary>
        /// Do the process of agitate the sample chamber by drawing according to draw amount then dispensing in the sample chamber.
        /// </summary>
        protected override void ProcessImpl()
        {
            Log.TraceInformation(DrawDispenseAgitateMsg +
                DrawDispenseVolMsg1 + m_drawVolumeUl + MICROLITERSTR +
                DrawDispenseVolMsg2 + m_dispenseVolumeUl + MICROLITERSTR);
            // Draw, wait and dispense are done in a single instrument call, so the order and the
            // wait are applied by the instrument.
            FluidicsInstrument.SampleAgitate(m_drawVolumeUl, m_drawSpeed, m_dispenseVolumeUl,m_dispenseSpeed,m_drawWait);
        }

        /// <summary>
        /// Implementation to calculate the time required to do this task. 
        /// For agitation there is the fluid draw and dispense, so the times are added up.
        /// </summary>
        /// <returns>Estimated time this task will take in seconds.</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            // The volumes come from the fields, unlike the transfer tasks, which read them from
            // the dictionaries.
            int drawVol = m_drawVolumeUl;
            int drawSpeed = m_drawSpeed;
            int dispVol = m_dispenseVolumeUl;
            int dispSpeed = m_dispenseSpeed;
            // The last argument is false because the dispense goes back to the sample chamber, not
            // the waste port. Example: 3000 ms pumping plus a 1000 ms wait gives 4.0 seconds.
            return (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(drawVol, drawSpeed, 
                dispVol ,dispSpeed,
                false) + m_drawWait)/ 1000.0;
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
            SampleAgitateTask task = new SampleAgitateTask();
            Serializer.DeserializeFromFile(
                fileName,
                task,
                ClassVersionName);
            return task;
        }

        /// <inheritdoc />
        public override void Serialize(Serializer ser)
        {
            // Raise this when fields change and keep a read branch for version 1.
            const int currVersion = 1;
            ser.Serialize(currVersion, ClassVersionField);
            base.Serialize(ser);
            ser.Serialize(m_drawSpeed, DrawSpeedField);
            ser.Serialize(m_drawWait, DrawWaitField);
            ser.Serialize(m_dispenseSpeed, DispenseSpeedField);
            // The draw volume is written under the plain volume field, and the dispense volume
            // under its own field.
            ser.Serialize(m_drawVolumeUl, VolumeField);
            ser.Serialize(m_dispenseVolumeUl, DispenseVolumeField);
        }

        /// <inheritdoc />
        public override void Deserialize(Serializer ser)
        {
            // Read in the same order as Serialize, starting with the version and base state.
            int version = ser.Deserialize<int>(ClassVersionField);
            base.Deserialize(ser);
            if (version == 1)
            {
                m_drawSpeed = ser.Deserialize<int>(DrawSpeedField);
                m_drawWait = ser.Deserialize<int>(DrawWaitField);
                m_dispenseSpeed = ser.Deserialize<int>(DispenseSpeedField);
                m_drawVolumeUl = ser.Deserialize<int>(VolumeField);
                m_dispenseVolumeUl = ser.Deserialize<int>(DispenseVolumeField);
            }
            else
            {
                // Only version 1 is readable; anything else throws.
                throw SerializerUtilities.MakeBadVersionException(this, version, ClassVersionName);
            }
        }
        #endregion   File saving and loading.

        #endregion Method(s)  overridden from AbstractFluidicsTask.
        #region Methods for testing
        /// <summary>
        /// Get draw speed for testing readonly.
        /// </summary>
        internal int DrawSpeedForTest { get { return m_drawSpeed; } }
        /// <summary>
        /// Get draw wait for testing readonly.
        /// </summary>
        internal int DrawWaitForTest { get { return m_drawWait; } }
        /// <summary>
        /// Get dispense speed for testing readonly.
        /// </summary>
        internal int DispenseSpeedForTest { get { return m_dispenseSpeed; } }

		#endregion Methods for testing
	}
}
