using Prinera.Fluidics;
using FenteRia;

namespace CodexOperations
{
    /// <summary>
    /// Fluidics task to transfer DI water from the chassis water bottle into the sample chamber
    /// </summary>
    [Mango.Serialization.MangoSerialization(SerializeAs = "TransferWaterToSample")]
    public partial class TransferWaterToSample : AbstractFluidicsTask
    {
        #region Private Variables

        int mm_drawUlPerSec;
        int mm_drawWaitMs;
        int mm_dispenseUlPerSec;
        int mm_numIterations;

        SampleChamber mr_sampleChamber;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the fluidics task to transfer water from chassis water bottle to sample chamber
        /// </summary>
        /// <param name="instrument">instrument on which we are performing the fluid movement</param>
        /// <param name="taskName">task name</param>
        /// <param name="taskDesc">task description</param>
        /// <param name="volumeUl">volume in microliters to be drawn and dispensed per iteration</param>
        /// <param name="numIterations">number of times to repeat the entire draw/dispense code</param>  
        /// <param name="sampleChamber">sample chamber to dispense the water to</param>
        public TransferWaterToSample(IInstrument instrument, string taskName, string taskDesc, int volumeUl, int numIterations,
            SampleChamber sampleChamber)
        : base(instrument, taskName, taskDesc)
        {
            // Totals are stored as volume times iterations, e.g. 300 ul x 3 stores 900; large
            // values can overflow int silently.
            FluidDrawDictionary[FluidicsInstrument.WaterBottle.ID] = volumeUl * numIterations;
            FluidDispenseDictionary[sampleChamber.ID] = volumeUl * numIterations;

            mr_sampleChamber = sampleChamber;

            mm_drawUlPerSec = CavroPumpUtils.WaterBottleDrawSpeed;
            mm_drawWaitMs = CavroPumpUtils.WaterBottleDrawWait;
            mm_dispenseUlPerSec = CavroPumpUtils.SampleDispenseSpeed;
            // Zero iterations is allowed: nothing runs and the estimate returns 0.
            mm_numIterations = numIterations;
        }
        #endregion

        #region Abstract class implementations

        /// <summary>
        /// Execute the fluidics task to move fluid from water Bottle to sampleChamber
        /// </summary>
        protected override void ProcessImpl()
        {
            // The guard avoids dividing by zero when no iterations are configured.
            int drawVol = mm_numIterations == 0 ? 0 : FluidDrawDictionary[FluidicsInstrument.WaterBottle.ID] / mm_numIterations;

            for (int i = 0; i < mm_numIterations; ++i)
            {
                // Cancellation is checked only between iterations, not during a transfer.
                ThrowIfCanceled();

                Log.TraceInformation($"[{miz_name}] Drawing {drawVol}{MICROLITERSTR} from water bottle in chassis" +
                    $" and dispensing to {mr_sampleChamber.DisplayName} (iteration {i + 1} of {mm_numIterations})");

                // Transfer water bottle to sample chamber
                FluidicsInstrument.Transfer(FluidicsInstrument.WaterBottle, mr_sampleChamber, drawVol, mm_drawUlPerSec, mm_dispenseUlPerSec, mm_drawWaitMs);
            }
        }

        /// <summary>
        /// Function to calculate how long this task will take to perform
        /// </summary>
        /// <returns>estimated time in seconds</returns>

        protected override double CalculateEstimatedTimeSec()
        {
            // If no steps have been configured then the task completes instantly
            if (mm_numIterations == 0)
            {
                return 0;
            }

            // Per iteration volumes come back from the stored totals by integer division, e.g. 900
            // / 3 gives 300.
            int drawVol = FluidDrawDictionary[FluidicsInstrument.WaterBottle.ID] / mm_numIterations;
            int dispenseVol = FluidDispenseDictionary[mr_sampleChamber.ID] / mm_numIterations;

            //  No dispense times
            double estTimeSec = mm_numIterations * (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(drawVol, mm_drawUlPerSec, dispenseVol, mm_dispenseUlPerSec, false) + mm_drawWaitMs) / 1000;

            return estTimeSec;
        }

        /// <summary>
        /// Save this class to a file
        /// </summary>
        /// <param name="fileName">where to save to</param>
        internal void SaveToFile(string fileName)
        {
            Mango.Serialization.Serializer.SerializeToFile(fileName, this, nameof(TransferWaterToSample));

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
            TransferWaterToSample o = new TransferWaterToSample();

            // Loaded state comes from Deserialize; the dictionary totals must come back from base
            // state for ProcessImpl to find the water bottle key.
            Mango.Serialization.Serializer.DeserializeFromFile(fileName, o, nameof(TransferWaterToSample));

            return o;
        }

        /// <summary>
        /// Serialize/Deserialize methods
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize(Mango.Serialization.Serializer ser)
        {
            // The version goes first so Deserialize can reject an unknown layout before reading
            // members.
            ser.Serialize(CURRENT_VERSION, VERSIONKEY);

            base.Serialize(ser);

            // Serialize members
            ser.Serialize(mm_drawUlPerSec, DSPDKEY);
            ser.Serialize(mm_drawWaitMs, DWKEY);
            ser.Serialize(mm_dispenseUlPerSec, DONSPDKEY);
            ser.Serialize(mm_numIterations, NTDKEY);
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
                mm_numIterations = ser.Deserialize<int>(NTDKEY);
                mr_sampleChamber = ser.Deserialize<SampleChamber>(STSKEY);
            }
            else
            {
                // Unknown version
                throw Mango.Serialization.SerializerUtilities.MakeBadVersionException(this, deserializedVersion, nameof(TransferWaterToSample));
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
        internal int NumIterationsForTest
        {
            get { return mm_numIterations; }
        }
        internal SampleChamber SampleChamberForTest
        {
            get { return mr_sampleChamber; }
        }
        #endregion
    }
}
