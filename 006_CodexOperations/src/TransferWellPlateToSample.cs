using System;
using Prinera.Fluidics;
using FenteRia;

namespace CodexOperations
{
    /// <summary>
    /// Fluidics task to transfer fluid from a specified well in the well plate into the sample chamber
    /// </summary>
    [Mango.Serialization.MangoSerialization(SerializeAs = "TransferWellPlateToSample")]
    public partial class TransferWellPlateToSample : AbstractFluidicsTask
    {
        #region Private Variables
        int mm_drawUlPerSec;
        int mm_drawWaitMs;
        int mm_dispenseUlPerSec;

        Well mr_wellToDrawFrom;
        SampleChamber mr_sampleChamber;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for the fluidics task to transfer fluid from a well plate well to sample chamber
        /// </summary>
        /// <param name="instrument">instrument on which we are performing the fluid movement</param>
        /// <param name="taskName">task name</param>
        /// <param name="taskDesc">task description</param>
        /// <param name="plateWell">well on plate to pull the fluid from</param>
        /// <param name="volumeUl">volume in microliters to be drawn and dispensed</param>
        /// <param name="sampleChamber">sample chamber to dispense the fluid to</param>
        public TransferWellPlateToSample(IInstrument instrument, string taskName, string taskDesc, Well plateWell, int volumeUl,
            SampleChamber sampleChamber)
        : base(instrument, taskName, taskDesc)
        {
            // Only names containing the first plate well marker pass; other plate wells are
            // rejected unless their names contain it too. A null well throws
            // NullReferenceException first.
            if (!plateWell.Name.Contains(Codex.PLATE_WELL_1_NAME))
            {
                throw new ArgumentException("Only expected to use a well plate well");
            }

            mr_wellToDrawFrom = plateWell;
            // Draw and dispense volumes are equal, so a single transfer moves the whole amount.
            FluidDrawDictionary[mr_wellToDrawFrom.ID] = volumeUl;

            FluidDispenseDictionary[sampleChamber.ID] = volumeUl;
            mr_sampleChamber = sampleChamber;

            mm_drawUlPerSec = CavroPumpUtils.WellPlateDrawSpeed;
            mm_drawWaitMs = CavroPumpUtils.WellPlateDrawWait;
            mm_dispenseUlPerSec = CavroPumpUtils.SampleDispenseSpeed;
        }
        #endregion

        #region Abstract class implementations

        /// <summary>
        /// Execute the fluidics task to move fluid from a well plate well to SampleChamber
        /// </summary>
        protected override void ProcessImpl()
        {
            int drawVol = FluidDrawDictionary[mr_wellToDrawFrom.ID];

            Log.TraceInformation($"[{miz_name}] Drawing {drawVol}{MICROLITERSTR} from {mr_wellToDrawFrom.DisplayName}" +
                $" and dispensing to {mr_sampleChamber.DisplayName}");

            // Transfer performs draw, wait and dispense as one call, with no cancellation check
            // between them.
            FluidicsInstrument.Transfer(mr_wellToDrawFrom, mr_sampleChamber, drawVol, mm_drawUlPerSec, mm_dispenseUlPerSec, mm_drawWaitMs);
        }

        /// <summary>
        /// Function to calculate how long this task will take to perform
        /// </summary>
        /// <returns>estimated time in seconds</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            int drawVol = FluidDrawDictionary[mr_wellToDrawFrom.ID];
            int dispenseVol = FluidDispenseDictionary[mr_sampleChamber.ID];

            //  No dispense times
            double estTimeSec = (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(drawVol, mm_drawUlPerSec, dispenseVol, mm_dispenseUlPerSec, false) + mm_drawWaitMs) / 1000;

            return estTimeSec;
        }

        /// <summary>
        /// Save this class to a file
        /// </summary>
        /// <param name="fileName">where to save to</param>
        internal void SaveToFile(string fileName)
        {
            Mango.Serialization.Serializer.SerializeToFile(fileName, this, nameof(TransferWellPlateToSample));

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
            // The parameterless constructor skips the plate well check, so the loaded well is only
            // as valid as the file it came from.
            TransferWellPlateToSample o = new TransferWellPlateToSample();

            Mango.Serialization.Serializer.DeserializeFromFile(fileName, o, nameof(TransferWellPlateToSample));

            return o;
        }

        /// <summary>
        /// Serialize/Deserialize methods
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize(Mango.Serialization.Serializer ser)
        {
            // The version goes first so Deserialize can reject an unknown layout.
            ser.Serialize(CURRENT_VERSION, VERSIONKEY);

            base.Serialize(ser);

            // Serialize members
            ser.Serialize(mm_drawUlPerSec, DSPDKEY);
            ser.Serialize(mm_drawWaitMs, DWKEY);
            ser.Serialize(mm_dispenseUlPerSec, DONSPDKEY);
            // The well and chamber are saved so a loaded task keeps its source and destination.
            ser.Serialize(mr_wellToDrawFrom, SWKEY);
            ser.Serialize(mr_sampleChamber, STSKEY);

            return;
        }

        public override void Deserialize(Mango.Serialization.Serializer ser)
        {
            // Key order here must match Serialize: version, base state, then the members.
            int deserializedVersion = ser.Deserialize<int>(VERSIONKEY);

            base.Deserialize(ser);

            // Deserialize based on version
            if (deserializedVersion == CURRENT_VERSION)
            {
                mm_drawUlPerSec = ser.Deserialize<int>(DSPDKEY);
                mm_drawWaitMs = ser.Deserialize<int>(DWKEY);
                mm_dispenseUlPerSec = ser.Deserialize<int>(DONSPDKEY);
                mr_wellToDrawFrom = ser.Deserialize<Well>(SWKEY);
                mr_sampleChamber = ser.Deserialize<SampleChamber>(STSKEY);
            }
            else
            {
                // Unknown version
                throw Mango.Serialization.SerializerUtilities.MakeBadVersionException(this, deserializedVersion, nameof(TransferWellPlateToSample));
            }

            return;
        }

        #endregion

        #region Public Properties for Testing
        internal int DrawSpeedForTest
        {
            get { return mm_drawUlPerSec; }
        }
        internal int DrawWaitForTest
        {
            get { return mm_drawWaitMs; }
        }
        internal int DispenseSpeedForTest
        {
            get { return mm_dispenseUlPerSec; }
        }

        internal Well WellForTest
        {
            get { return mr_wellToDrawFrom; }
        }
        internal SampleChamber SampleChamberForTest
        {
            get { return mr_sampleChamber; }
        }
        #endregion
    }
}
