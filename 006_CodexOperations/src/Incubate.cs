using System;
using Prinera.Fluidics;

using FenteRia;

using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// A Codex fluidics task that simply incubates for a specified number of seconds.
    /// </summary>
    [MangoSerialization(SerializeAs = "Incubate")]
    public partial class Incubate : AbstractFluidicsTask
    {
        #region Variables

        /// <summary>The number of seconds to incubate for.</summary>
        private int m_waitSeconds;

        #endregion Variables

        /// <summary>Constructor taking a required instrument and the incubation time.</summary>
        /// <param name="instrument">required instrument</param>
        /// <param name="waitSeconds">number of seconds to incubate for</param>
        public Incubate(IInstrument instrument, int waitSeconds)
            : base(instrument, "Incubate", string.Format(MiscStringDefs.INCUBATE_DETAILS.GetValueOrDefault(), waitSeconds))
        {
            // The wait must be between 1 and 2000 seconds.
            if (waitSeconds <= 0) { throw new ArgumentException(MiscStringDefs.INCUBATE_SECONDS_NEGATIVE.GetValueOrDefault()); }
            if (waitSeconds > 2000) { throw new ArgumentException(MiscStringDefs.INCUBATE_SECONDS_TOO_LONG.GetValueOrDefault()); }
            else { m_waitSeconds = waitSeconds; }
        }

        /// <summary>
        /// Performs required process actions.
        /// </summary>
        protected override void ProcessImpl()
        {
            // report incubate message
            Log.TraceInformation(GetDetailsMessage());

            // pause
            FluidicsInstrument.Sleep(TimeSpan.FromSeconds(m_waitSeconds), m_cancelToken);
        }

        /// <summary>
        /// Calculates estimated time in seconds.
        /// </summary>
        /// <returns></returns>
        protected override double CalculateEstimatedTimeSec()
        {
            // return wait time
            return m_waitSeconds;
        }

        /// <summary>
        /// Internal use to enable details unit testing.
        /// </summary>
        /// <returns></returns>
        internal string GetDetailsMessage() { return m_waitSeconds < 60 ? string.Format(MiscStringDefs.INCUBATE_DETAILS_SECONDS.GetValueOrDefault(), MiscStringDefs.INCUBATING.GetValueOrDefault(), m_waitSeconds) : 
                m_waitSeconds <= 62 ? MiscStringDefs.INCUBATE_DETAILS_MINUTE.GetValueOrDefault() : string.Format(MiscStringDefs.INCUBATE_DETAILS_MINUTES.GetValueOrDefault(), MiscStringDefs.INCUBATING.GetValueOrDefault(), m_waitSeconds / 60.0); }

        #region Serialization and Test Members

        /// <summary>Saves contents to the specified file.</summary>
        /// <param name="fileName">file to write to</param>
        internal void SaveToFile(string fileName)
        {
            Serializer.SerializeToFile(fileName, this, "Incubate");
        }

        /// <summary>Loads contents from the specified file.</summary>
        /// <param name="fileName">file to read from</param>
        /// <returns></returns>
        internal static IFluidicsTask LoadFromFile(string fileName)
        {
            // The parameterless constructor skips the range check; the wait comes only from the
            // file.
            Incubate rinseTask = new Incubate();
            Serializer.DeserializeFromFile<Incubate>(fileName, rinseTask, "Incubate");
            return rinseTask;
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

            // Stored in seconds, and read back under the same key.
            ser.Serialize(m_waitSeconds, "WaitSeconds");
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
                // The value read is not checked against the 1 to 2000 second limit.
                m_waitSeconds = ser.Deserialize<int>("WaitSeconds");
            }
            else
            {
                // Any version other than 1 is rejected.
                throw SerializerUtilities.MakeBadVersionException(this, deserializedVersion, "Incubate");
            }
        }

        #endregion Mango Serialize Support

        #endregion Serialization and Test Members
    }
}
