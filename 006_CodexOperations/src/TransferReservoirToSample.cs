using System;
using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// Fluidics task to transfer Codex reagent from one reservoir well into the sample chamber.  
    /// </summary>
    [MangoSerialization(SerializeAs = "ProteinReservoirSampleDeliverer")]
    public partial class TransferReservoirToSample : AbstractFluidicsTask
    {
        #region Private Variables

        Well mr_reservoir;

        int mm_drawUlPerSec;
        int mm_drawWaitMs;

        int mm_dispenseNumTimes;
        int mm_dispenseUlPerSec;
        int mm_dispenseWaitMs;

        SampleChamber mr_sampleChamber;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the fluidics task to transfer codex reagent to sample chamber
        /// </summary>
        /// <param name="instrument">instrument on which we are performing the fluid movement</param>
        /// <param name="taskName">task name</param>
        /// <param name="taskDesc">task description</param>
        /// <param name="reservoirWell">reservoir to move Fluid from</param>
        /// <param name="drawAmountUl">amount of fluid to draw from the reservoir (in microliters)</param>
        /// <param name="dispenseAmountUl">amount to be dispensed per iteration of the multiple dispensation (in microliters)</param>
        /// <param name="numDispenses">amount of times to repeat the dispense</param>
        /// <param name="dispenseWaitMs">wait time (in milliseconds) between dispenses</param>
        /// <param name="sampleChamber">where do we want to move the fluid to</param>
        public TransferReservoirToSample(IInstrument instrument, string taskName, string taskDesc, Well reservoirWell, int drawAmountUl, int dispenseAmountUl, int numDispenses, int dispenseWaitMs,
            SampleChamber sampleChamber)
            : base(instrument, taskName, taskDesc)
        {
            // Substring match on the name; a null well throws NullReferenceException first.
            if (!reservoirWell.Name.Contains(Codex.RESERVOIR_WELL_NAME))
            {
                throw new ArgumentException(reservoirWell.Name + " is not a codex reservoir well");
            }

            // set the well and drawing volume from the reservoir
            mr_reservoir = reservoirWell;
            mm_dispenseNumTimes = numDispenses;
            mm_dispenseWaitMs = dispenseWaitMs;
            mr_sampleChamber = sampleChamber;

            FluidDrawDictionary[reservoirWell.ID] = drawAmountUl;
            // Only the total is stored; the per dispense volume is recovered by dividing by the
            // count, e.g. 50 ul x 4 stores 200.
            FluidDispenseDictionary[sampleChamber.ID] = dispenseAmountUl * mm_dispenseNumTimes;

            // get the timing for the draw and dispense calls
            mm_drawUlPerSec = CavroPumpUtils.ReservoirDrawSpeed;
            mm_drawWaitMs = CavroPumpUtils.ReservoirDrawWait;

            mm_dispenseUlPerSec = CavroPumpUtils.SampleDispenseSpeed;
        }
        #endregion

        #region Abstract class implementations

        /// <summary>
        /// Function to calculate how long this task will take to perform
        /// </summary>
        /// <returns>estimated time in seconds</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            int drawVol = FluidDrawDictionary[mr_reservoir.ID];
            // Integer division; a zero dispense count throws DivideByZeroException here.
            int dispenseVol = FluidDispenseDictionary[mr_sampleChamber.ID] / mm_dispenseNumTimes;

            double estTimeSec = (EstimatedTimeCalculator.DrawAndDispenseByStepsTimeMsec(drawVol, mm_drawUlPerSec, dispenseVol, mm_dispenseUlPerSec, mm_dispenseNumTimes, true, mm_dispenseWaitMs) + mm_drawWaitMs) / 1000;

            return estTimeSec;

        }

        /// <summary>
        /// Execute the fluidics task to move fluid from a given reservoir to Sample Chamber
        /// </summary>
        protected override void ProcessImpl()
        {
            //   Draw fluid from reservoir well once and dispense it in equal portions
            int drawVol = FluidDrawDictionary[mr_reservoir.ID];
            // Integer division recovers the per dispense volume; a zero count throws
            // DivideByZeroException before anything moves.
            int dispVol = FluidDispenseDictionary[mr_sampleChamber.ID] / mm_dispenseNumTimes;

            Log.TraceInformation($"[{miz_name}] Drawing {drawVol}{MICROLITERSTR} from {mr_reservoir.DisplayName} and" +
                $" dispensing {dispVol}{MICROLITERSTR} to {mr_sampleChamber.DisplayName} {mm_dispenseNumTimes} times");

            // DRAW OPERATION
            FluidicsInstrument.Retrieve(mr_reservoir, drawVol, mm_drawUlPerSec);

            // wait between draw and eject
            FluidicsInstrument.Sleep(mm_drawWaitMs, m_cancelToken);

            // The wait is applied after every dispense, including the last one.
            for (int i = 0; i < mm_dispenseNumTimes; ++i)
            {
                // before each dispense make sure the operater has the chance to cancel this operation
                CancelIfRequested();

                FluidicsInstrument.Dispense(mr_sampleChamber, dispVol, mm_dispenseUlPerSec);

                // wait between each dispense if need be
                FluidicsInstrument.Sleep(mm_dispenseWaitMs, m_cancelToken);
            }

            // DONE!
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
        internal int NumDispensesForTest
        {
            get { return mm_dispenseNumTimes; }
        }

        internal int DispenseWaitMsForTest
        {
            get { return mm_dispenseWaitMs; }
        }
        #endregion

    }
}
