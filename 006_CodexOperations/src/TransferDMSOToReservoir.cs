using System;
using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// Fluidics task class to handle the transfer of a specified volume of 
    /// DMSO from the chassis bottle to a reservoir well
    /// </summary>
    [MangoSerialization(SerializeAs = "TransferDMSOToReservoir")]
    public partial class TransferDMSOToReservoir : AbstractFluidicsTask
    {
        #region Private Variables

        Well mr_res;

        int mm_drawSpeedUlPerSec;

        int mm_drawWaitMs;

        int mm_dispenseSpeedUlPerSec;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the fluidics task to transfer DMSO from the DMSO bottle to a reservoir well
        /// </summary>
        /// <param name="instrument">instrument on which we are performing the fluid movement</param>
        /// <param name="taskName">task name</param>
        /// <param name="taskDesc">task description</param>
        /// <param name="reservoirWell">reservoir to move Fluid into</param>
        /// <param name="volumeUl">volume to be moved into the well (ul)</param>
        public TransferDMSOToReservoir(IInstrument instrument, string taskName, string taskDesc, Well reservoirWell, int volumeUl)
        : base(instrument, taskName, taskDesc)
        {
            // The check is a substring match on the well name, so any well whose name contains the
            // reservoir marker passes; a null well or name throws NullReferenceException before
            // this message.
            if (!reservoirWell.Name.Contains(Codex.RESERVOIR_WELL_NAME))
            {
                throw new ArgumentException("Cannot use the given well as a Codex reservoir well");
            }

            mr_res = reservoirWell;

            // Both dictionaries hold the same volume, so the base class sees a balanced draw and
            // dispense for this step.
            FluidDrawDictionary[FluidicsInstrument.DmsoBottle.ID] = volumeUl;
            FluidDispenseDictionary[mr_res.ID] = volumeUl;

            // Speeds and wait are copied from the pump defaults now, so later changes to those
            // defaults do not reach an already built or saved task.
            mm_drawSpeedUlPerSec = CavroPumpUtils.DMSOBottleDrawSpeed;
            mm_drawWaitMs = CavroPumpUtils.DMSOBottleDrawWait;
            mm_dispenseSpeedUlPerSec = CavroPumpUtils.ReservoirDispenseSpeed;
        }
        #endregion

        #region Abstract class implementations

        /// <summary>
        /// Execute the fluidics task to move DMSO from the DMSO chassis bottle to the reservoir well
        /// </summary>
        protected override void ProcessImpl()
        {
            // The volume is read back from the dictionary rather than a field, so whatever the
            // base class holds at run time is what gets moved.
            int drawVol = FluidDrawDictionary[FluidicsInstrument.DmsoBottle.ID];

            // The log names the reservoir as the draw source even though the fluid is drawn from
            // the DMSO bottle and dispensed into the reservoir.
            Log.TraceInformation($"[{miz_name}] Drawing {drawVol}{MICROLITERSTR} from {mr_res.DisplayName}");

            FluidicsInstrument.Transfer(FluidicsInstrument.DmsoBottle, mr_res, drawVol, mm_drawSpeedUlPerSec, mm_dispenseSpeedUlPerSec, mm_drawWaitMs);
        }

        /// <summary>
        /// Function to calculate how long this task will take to perform
        /// </summary>
        /// <returns>estimated time in seconds</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            // Throws KeyNotFoundException if the dictionaries no longer hold the bottle or
            // reservoir entry, for example after a load that did not restore them.
            int drawVol = FluidDrawDictionary[FluidicsInstrument.DmsoBottle.ID];
            int dispenseVol = FluidDispenseDictionary[mr_res.ID];

            //  No dispense times
            double estTimeSec = (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(drawVol, mm_drawSpeedUlPerSec, dispenseVol, mm_dispenseSpeedUlPerSec, false) + mm_drawWaitMs) / 1000;

            return estTimeSec;
        }

        /// <summary>
        /// Save this class to a file
        /// </summary>
        /// <param name="fileName">where to save to</param>
        internal void SaveToFile(string fileName)
        {
            // Writes through Serialize below, tagged with CURRENT_VERSION.
            Serializer.SerializeToFile(fileName, this, nameof(TransferDMSOToReservoir));

            return;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Load a class from a file
        /// </summary>
        /// <param name="fileName">where to load from</param>
        /// <returns>fluidics task to execute</returns>
        internal static IFluidicsTask LoadFromFile(string fileName)
        {
            // The parameterless constructor used here skips the reservoir name check, so a loaded
            // task is only as valid as the file it came from.
            TransferDMSOToReservoir o = new TransferDMSOToReservoir();

            Serializer.DeserializeFromFile(fileName, o, nameof(TransferDMSOToReservoir));

            return o;
        }

        /// <summary>
        /// Serialize/Deserialize methods
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize(Serializer ser)
        {
            // The version goes first so Deserialize can read it before anything else and reject
            // unknown layouts.
            ser.Serialize(CURRENT_VERSION, VERSIONKEY);

            base.Serialize(ser);

            // Serialize members
            ser.Serialize(mr_res, RESERVOIRKEY);
            ser.Serialize(mm_drawSpeedUlPerSec, DSPDKEY);
            ser.Serialize(mm_drawWaitMs, DWKEY);
            ser.Serialize(mm_dispenseSpeedUlPerSec, DONSPDKEY);

            return;
        }

        public override void Deserialize(Serializer ser)
        {
            // Key order here must match Serialize: version, base state, then the members.
            int deserializedVersion = ser.Deserialize<int>(VERSIONKEY);

            base.Deserialize(ser);

            // Deserialize based on version
            if (deserializedVersion == CURRENT_VERSION)
            {
                mr_res = ser.Deserialize<Well>(RESERVOIRKEY);
                // Saved speeds and wait replace the constructor defaults, so a loaded task runs
                // with the values it was saved with.
                mm_drawSpeedUlPerSec = ser.Deserialize<int>(DSPDKEY);
                mm_drawWaitMs = ser.Deserialize<int>(DWKEY);
                mm_dispenseSpeedUlPerSec = ser.Deserialize<int>(DONSPDKEY);
            }
            else
            {
                // Unknown version
                throw SerializerUtilities.MakeBadVersionException(this, deserializedVersion, nameof(TransferDMSOToReservoir));
            }

            return;
        }

        #endregion

        #region Public Properties for Testing
        /// <summary>
        /// Test accessors expose the pump settings chosen in the constructor.
        /// </summary>
        internal int DrawSpeedForTest
        {
            get { return mm_drawSpeedUlPerSec; }
        }
        internal int DrawWaitForTest
        {
            get { return mm_drawWaitMs; }
        }
        internal int DispenseSpeedForTest
        {
            get { return mm_dispenseSpeedUlPerSec; }
        }
        #endregion
    }
}
