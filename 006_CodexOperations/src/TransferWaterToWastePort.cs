using Prinera.Fluidics;
using FenteRia;

namespace CodexOperations
{
    /// <summary>
    /// Fluidics task to transfer water from the chassis water bottle into the waste port
    /// </summary>
    [Mango.Serialization.MangoSerialization(SerializeAs = "TransferWaterToWastePort")]
    public partial class TransferWaterToWastePort : AbstractFluidicsTask
    {
        #region Private Variables

        int mm_drawUlPerSec;
        int mm_drawWaitMs;
        int mm_dispenseUlPerSec;
        int mm_numIterations;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for the fluidics task to transfer water from chassis water bottle to a waste port
        /// </summary>
        /// <param name="instrument">instrument on which we are performing the fluid movement</param>
        /// <param name="taskName">task name</param>
        /// <param name="taskDesc">task description</param>
        /// <param name="volumeUl">volume in microliters to be drawn and dispensed per iteration</param>
        /// <param name="numIterations">number of times to repeat the entire draw/dispense code</param>     
        public TransferWaterToWastePort(IInstrument instrument, string taskName, string taskDesc, int volumeUl, int numIterations)
        : base(instrument, taskName, taskDesc)
        {
            // Totals are volume times iterations; the waste port key is used only for the
            // estimate.
            FluidDrawDictionary[FluidicsInstrument.WaterBottle.ID] = volumeUl * numIterations;
            FluidDispenseDictionary[FluidicsInstrument.WastePort.ID] = volumeUl * numIterations;

            mm_drawUlPerSec = CavroPumpUtils.WaterBottleDrawSpeed;
            mm_drawWaitMs = CavroPumpUtils.WaterBottleDrawWait;
            mm_dispenseUlPerSec = CavroPumpUtils.WastePortDispenseSpeed;
            mm_numIterations = numIterations;
        }
        #endregion

        #region Abstract class implementations

        /// <summary>
        /// Execute the fluidics task to move fluid from water Bottle to waste port
        /// </summary>
        protected override void ProcessImpl()
        {
            // The guard avoids dividing by zero when no iterations are configured.
            int drawVol = mm_numIterations == 0 ? 0 : FluidDrawDictionary[FluidicsInstrument.WaterBottle.ID] / mm_numIterations;

            for (int i = 0; i < mm_numIterations; ++i)
            {
                ThrowIfCanceled();

                Log.TraceInformation($"[{miz_name}] Draw {drawVol}{MICROLITERSTR} from the water bottle" +
                    $" and dispense to the waste port (iteration {i + 1} of {mm_numIterations})");

                // Transfer water bottle to Waste Port
                FluidicsInstrument.RetrieveReagent(FluidicsInstrument.WaterBottle, drawVol, mm_drawUlPerSec);

                // wait between draw and dispense
                FluidicsInstrument.Sleep(mm_drawWaitMs, m_cancelToken);

                // dispense to waste port
                FluidicsInstrument.DisposeToWastePort(drawVol, mm_dispenseUlPerSec);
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

            int drawVol = FluidDrawDictionary[FluidicsInstrument.WaterBottle.ID] / mm_numIterations;
            int dispenseVol = FluidDispenseDictionary[FluidicsInstrument.WastePort.ID] / mm_numIterations;

            // Passes true where the sample transfers pass false, so this estimate includes
            // dispense time; the result is scaled by the iteration count.
            double estTimeSec = mm_numIterations * (EstimatedTimeCalculator.DrawAndDispenseTimeMsec(drawVol, mm_drawUlPerSec, dispenseVol, mm_dispenseUlPerSec, true) + mm_drawWaitMs) / 1000;

            return estTimeSec;
        }

        /// <summary>
        /// Save this class to a file
        /// </summary>
        /// <param name="fileName">where to save to</param>
        internal void SaveToFile(string fileName)
        {
            Mango.Serialization.Serializer.SerializeToFile(fileName, this, nameof(TransferWaterToWastePort));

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
            TransferWaterToWastePort o = new TransferWaterToWastePort();

            Mango.Serialization.Serializer.DeserializeFromFile(fileName, o, nameof(TransferWaterToWastePort));

            return o;
        }

        /// <summary>
        /// Serialize/Deserialize methods
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize(Mango.Serialization.Serializer ser)
        {
            // The version goes first so Deserialize can check it before reading members.
            ser.Serialize(CURRENT_VERSION, VERSIONKEY);

            base.Serialize(ser);

            // Serialize members
            ser.Serialize(mm_drawUlPerSec, DSPDKEY);
            ser.Serialize(mm_drawWaitMs, DWKEY);
            ser.Serialize(mm_dispenseUlPerSec, DONSPDKEY);
            ser.Serialize(mm_numIterations, NTDKEY);

            return;
        }

        public override void Deserialize(Mango.Serialization.Serializer ser)
        {
            // Key order here must match Serialize.
            int deserializedVersion = ser.Deserialize<int>(VERSIONKEY);

            base.Deserialize(ser);

            // Deserialize based on version
            if (deserializedVersion == CURRENT_VERSION)
            {
                mm_drawUlPerSec = ser.Deserialize<int>(DSPDKEY);
                mm_drawWaitMs = ser.Deserialize<int>(DWKEY);
                mm_dispenseUlPerSec = ser.Deserialize<int>(DONSPDKEY);
                mm_numIterations = ser.Deserialize<int>(NTDKEY);
            }
            else
            {
                // Unknown version
                throw Mango.Serialization.SerializerUtilities.MakeBadVersionException(this, deserializedVersion, nameof(TransferWaterToWastePort));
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
        #endregion
    }
}
