using System;

using Prinera.Fluidics;

using FenteRia;

using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// A Codex fluidics task that mixes the contents of a well using the DMSO reservoir line.
    /// </summary>
    [MangoSerialization(SerializeAs = "DMSOMixer")]
    public partial class DMSOMixer : AbstractFluidicsTask
    {
        #region Variables

        /// <summary>Well to mix.</summary>
        private Well m_mixWell;

        /// <summary>Volume to mix with.</summary>
        private int m_mixVolumeUl;

        /// <summary>Speed for interior well mixes.</summary>
        private int m_drawMixSpeedUlSec;

        /// <summary>Wait after each well mix operation.</summary>
        private int m_drawWaitMs;

        /// <summary>Speed for interior well mixes.</summary>
        private int m_dispenseMixSpeedUlSec;

        /// <summary>Number of times to mix.</summary>
        private int m_mixIterations;

        /// <summary>Wait after each well mix operation.</summary>
        private int m_dispenseWaitMs;

        #endregion Variables

        /// <summary>Constructor taking a required instrument, and name, desc, and draw and dispense volumes.</summary>
        /// <param name="instrument">required instrument</param>
        /// <param name="taskName">name</param>
        /// <param name="taskDesc">description</param>
        /// <param name="mixVolumeUl">volume to mix, in microliters</param>
        /// <param name="mixWell">well to mix</param>
        /// <param name="numIterations">number of iterations for mix</param>
        public DMSOMixer(IInstrument instrument, string taskName, string taskDesc, int mixVolumeUl, Well mixWell, int numIterations)
            : base(instrument, taskName, taskDesc)
        {
            // validate mix well
            if (!mixWell.Name.Contains(Codex.RESERVOIR_WELL_NAME)) { throw new ArgumentException("Mix well must be a reservoir well"); }

            // validate num iterations
            if (numIterations <= 0) { throw new ArgumentException("Mixing iterations must be greater than zero"); }

            // validate volume
            if (mixVolumeUl <= 0) { throw new ArgumentException("Mixing volume must be greater than zero"); }

            // store args
            m_mixWell = mixWell;
            // Each pass both draws and dispenses this same volume, so one value sets the whole
            // round trip into and back out of the well.
            m_mixVolumeUl = mixVolumeUl;
            // Speeds and waits come from the shared pump settings rather than the caller, so every
            // mixer built here uses the same profile until deserialization overwrites them.
            m_drawMixSpeedUlSec = CavroPumpUtils.MixingDrawSpeed;
            m_drawWaitMs = CavroPumpUtils.MixingDrawWait;
            m_dispenseMixSpeedUlSec = CavroPumpUtils.MixingDispenseSpeed;
            m_mixIterations = numIterations;
            m_dispenseWaitMs = CavroPumpUtils.MixingDispenseWait;
        }

        /// <summary>
        /// Performs required process actions.
        /// </summary>
        protected override void ProcessImpl()
        {
            // report mix message
            Log.TraceDebug("Mixing " + m_mixWell.DisplayName + " by iterating disposal to the same well.");

            // call accordingly
            for (int idx = 0; idx < m_mixIterations; ++idx)
            {
                // check if thread has cancelled
                ThrowIfCanceled();

                // Transfer from the mix well back into the same well.
                FluidicsInstrument.Transfer(m_mixWell, m_mixWell, m_mixVolumeUl, m_drawMixSpeedUlSec, m_dispenseMixSpeedUlSec, m_drawWaitMs);

                // pause
                FluidicsInstrument.Sleep(m_dispenseWaitMs, m_cancelToken);
            }
        }

        /// <summary>
        /// Calculates estimated time in seconds.
        /// </summary>
        /// <returns></returns>
        protected override double CalculateEstimatedTimeSec()
        {
            // Each iteration costs one draw plus one dispense of the mix volume, plus both waits;
            // for example 3 iterations at 10000 ms each give 30 seconds.
            return ((EstimatedTimeCalculator.DrawAndDispenseTimeMsec(m_mixVolumeUl, m_drawMixSpeedUlSec, m_mixVolumeUl, m_dispenseMixSpeedUlSec, false) + m_dispenseWaitMs + m_drawWaitMs) * m_mixIterations) / 1000.0;
        }

        #region Serialization and Test Members

        /// <summary>Saves contents to the specified file.</summary>
        /// <param name="fileName">file to write to</param>
        internal void SaveToFile(string fileName)
        {
            // The root name must match the one LoadFromFile reads and the SerializeAs attribute,
            // or saved files will not load back.
            Serializer.SerializeToFile(fileName, this, "DMSOMixer");
        }

        /// <summary>Loads contents from the specified file.</summary>
        /// <param name="fileName">file to read from</param>
        /// <returns></returns>
        internal static IFluidicsTask LoadFromFile(string fileName)
        {
            // The parameterless constructor skips the well, volume and iteration checks; every
            // field here comes from the file.
            DMSOMixer mixer = new DMSOMixer();
            Serializer.DeserializeFromFile<DMSOMixer>(fileName, mixer, "DMSOMixer");
            return mixer;
        }

        #region Mango Serialize Support

        /// <summary>
        /// Mango Serialization routine.
        /// </summary>
        /// <param name="ser">serializer</param>
        public override void Serialize(Serializer ser)
        {
            // note: dervied classes should create a new version, and handle deserialization of the base version number if needed;
            // this re-serialization scheme assumes all information is available from the base class and doesn't need extra data
            //
            // note: also assumes external field units don't change
            ser.Serialize(1, "Version");

            // call base first
            base.Serialize(ser);

            // The key names here are the file format; renaming one breaks reading of files already
            // saved under version 1.
            ser.Serialize(m_mixVolumeUl, "DrawAmountUl");
            ser.Serialize(m_drawMixSpeedUlSec, "DrawRateUlSec");
            ser.Serialize(m_drawWaitMs, "DrawWaitMsec");
            ser.Serialize(m_dispenseMixSpeedUlSec, "DispenseRateUlSec");
            ser.Serialize(m_dispenseWaitMs, "DispenseWaitMsec");
            ser.Serialize(m_mixIterations, "NumMixed");
            // The well goes last, and Deserialize reads it last too; keep both lists in the same
            // order.
            ser.Serialize(m_mixWell, "MixWell");
        }

        /// <summary>
        /// Mango Serialization routine.
        /// </summary>
        /// <param name="ser">serializer</param>
        public override void Deserialize(Serializer ser)
        {
            // note: dervied classes should create a new version, and handle deserialization of the base version number if needed;
            // this re-serialization scheme assumes all information is available from the base class and doesn't need extra data
            //
            // note: also assumes external field units don't change
            int deserializedVersion = ser.Deserialize<int>("Version");

            // call base first
            base.Deserialize(ser);

            // check version too
            if (deserializedVersion == 1)
            {
                // Values read here are not checked against the constructor rules, so a file can
                // hold zero iterations or a well that is not a reservoir well.
                m_mixVolumeUl = ser.Deserialize<int>("DrawAmountUl");
                m_drawMixSpeedUlSec = ser.Deserialize<int>("DrawRateUlSec");
                m_drawWaitMs = ser.Deserialize<int>("DrawWaitMsec");
                m_dispenseMixSpeedUlSec = ser.Deserialize<int>("DispenseRateUlSec");
                m_dispenseWaitMs = ser.Deserialize<int>("DispenseWaitMsec");
                m_mixIterations = ser.Deserialize<int>("NumMixed");
                m_mixWell = ser.Deserialize<Well>("MixWell");
            }
            else
            {
                // Any version other than 1 is rejected rather than partly read.
                throw SerializerUtilities.MakeBadVersionException(this, deserializedVersion, "DMSOMixer");
            }
        }

        #endregion Mango Serialize Support

        /// <summary>
        /// These accessors exist only so tests can see the pump settings chosen in the constructor.
        /// </summary>
        internal int DrawSpeedForTest { get { return m_drawMixSpeedUlSec; } }

        internal int DrawWaitForTest { get { return m_drawWaitMs; } }

        internal int DispenseSpeedForTest { get { return m_dispenseMixSpeedUlSec; } }

        internal int MixIterationsForTest { get { return m_mixIterations; } }

        internal int MixDispenseWaitForTest { get { return m_dispenseWaitMs; } }

        #endregion Serialization and Test Members
    }
}
