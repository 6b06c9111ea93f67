using Prinera.Fluidics;

using FenteRia;

using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// A Codex fluidics task that washes the sample chamber using the DMSO reservoir line.
    /// </summary>
    [MangoSerialization(SerializeAs = "DMSOWasher")]
    public partial class DMSOWasher : AbstractFluidicsTask
    {
        #region Variables

        /// <summary>Draw rate for protein wash.</summary>
        private int m_drawRateUlSec;

        /// <summary>Delay after drawing to sample chamber and before dispensing to waste at same pump rate.</summary>
        private int m_drawWaitMs;

        /// <summary>Protein wash dispense pump rate.</summary>
        private int m_dispenseRateUlSec;

        #endregion Variables

        /// <summary>Constructor taking a required instrument, and name, desc, and draw and dispense volumes.</summary>
        /// <param name="instrument">required instrument</param>
        /// <param name="taskName">name</param>
        /// <param name="taskDesc">description</param>
        /// <param name="drawAmountUl">protein wash draw volume, in microliters</param>
        public DMSOWasher(IInstrument instrument, string taskName, string taskDesc, int drawAmountUl)
            : base(instrument, taskName, taskDesc)
        {
            // The draw and dispense volumes are stored in the base class tracking dictionaries
            // rather than in fields, so they are serialized by the base class and read back from
            // there.
            FluidDrawDictionary[FluidicsInstrument.DmsoBottle.ID] = drawAmountUl;
            // Everything drawn from the DMSO bottle is sent to the waste port, so both entries
            // hold the same volume.
            FluidDispenseDictionary[FluidicsInstrument.WastePort.ID] = drawAmountUl;

            // set drawAmt/dispenseAmt, drawRate/dispenseRate, drawWait, dispenseWait; and similar for cleaning
            m_drawRateUlSec = CavroPumpUtils.DMSOBottleDrawSpeed;
            // This wait runs between the draw and the dispense, and is added once to the time
            // estimate.
            m_drawWaitMs = CavroPumpUtils.DMSOBottleDrawWait;
            m_dispenseRateUlSec = CavroPumpUtils.WastePortDispenseSpeed;
        }

        /// <summary>
        /// Performs required process actions.
        /// </summary>
        protected override void ProcessImpl()
        {
            // get volume
            int volume = FluidDrawDictionary[FluidicsInstrument.DmsoBottle.ID];

            // report dmso wash message
            Log.TraceInformation(string.Format("Washing {0} line with {1}{2}", MiscStringDefs.SAMPLE_CHAMBER.GetValueOrDefault(), volume, MICROLITERSTR));

            // Transfer from reservoir to the sample chamber.
            FluidicsInstrument.RetrieveReagent(FluidicsInstrument.DmsoBottle, volume, m_drawRateUlSec);

            // delay
            FluidicsInstrument.Sleep(m_drawWaitMs, m_cancelToken);

            // Dispose to waste port through the sample chamber.
            FluidicsInstrument.DisposeToWastePort(volume, m_dispenseRateUlSec);
        }

        /// <summary>
        /// Calculates estimated time in seconds.
        /// </summary>
        /// <returns></returns>
        protected override double CalculateEstimatedTimeSec()
        {
            // Both keys must already be in the dictionaries; they are filled by the constructor or
            // restored by base deserialization.
            int draw = FluidDrawDictionary[FluidicsInstrument.DmsoBottle.ID];
            int dispense = FluidDispenseDictionary[FluidicsInstrument.WastePort.ID];

            // The washing path passes false for isWaste, so the estimate uses the shorter extra
            // wash time even though it dispenses to waste.
            return (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(draw, m_drawRateUlSec, dispense, m_dispenseRateUlSec, false) + m_drawWaitMs) / 1000.0;
        }

        #region Serialization and Test Members

        /// <summary>Saves contents to the specified file.</summary>
        /// <param name="fileName">file to write to</param>
        internal void SaveToFile(string fileName)
        {
            // The root name must match the one LoadFromFile reads.
            Serializer.SerializeToFile(fileName, this, "DMSOWasher");
        }

        /// <summary>Loads contents from the specified file.</summary>
        /// <param name="fileName">file to read from</param>
        /// <returns></returns>
        internal static IFluidicsTask LoadFromFile(string fileName)
        {
            // The parameterless constructor leaves the volumes to come from base deserialization.
            DMSOWasher washer = new DMSOWasher();
            Serializer.DeserializeFromFile<DMSOWasher>(fileName, washer, "DMSOWasher");
            return washer;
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

            // Only the pump settings are written here; the volume travels with the base class
            // dictionaries.
            ser.Serialize(m_drawRateUlSec, "DrawRateUlSec");
            ser.Serialize(m_drawWaitMs, "DrawWaitMsec");
            ser.Serialize(m_dispenseRateUlSec, "DispenseRateUlSec");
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
                // Key names must match Serialize exactly, or the read fails.
                m_drawRateUlSec = ser.Deserialize<int>("DrawRateUlSec");
                m_drawWaitMs = ser.Deserialize<int>("DrawWaitMsec");
                m_dispenseRateUlSec = ser.Deserialize<int>("DispenseRateUlSec");
            }
            else
            {
                // Any version other than 1 is rejected.
                throw SerializerUtilities.MakeBadVersionException(this, deserializedVersion, "DMSOWasher");
            }
        }

        #endregion Mango Serialize Support

        internal int DrawSpeedForTest { get { return m_drawRateUlSec; } }

        internal int DrawWaitForTest { get { return m_drawWaitMs; } }

        internal int DispenseSpeedForTest { get { return m_dispenseRateUlSec; } }

        #endregion Serialization and Test Members
    }
}
