using System;
using System.Collections.Generic;
using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// Fluidics task to transfer Codex reagent from one reservoir well into the sample chamber.  
    /// </summary>
    [MangoSerialization(SerializeAs = "TransferResToSampleVaryDispense")]
    public partial class TransferResToSampleVaryDispense : AbstractFluidicsTask
    {
        #region Private Variables

        /// <summary>
        /// Each entry is (dispense volume in microliters, wait in milliseconds after that
        /// dispense); this list is the caller's own instance, not a copy.
        /// </summary>
        protected List<(int, int)> m_multipDispense = new List<(int, int)>();

        Well mr_reservoir;

        int mm_drawUlPerSec;

        int mm_drawWaitMs;

        int mm_dispenseUlPerSec;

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
        /// <param name="dispenseSteps">how much fluid to dispense at once and a parameter to set a wait between the next intake...a tuple (int, int) is expected in the form (dispense amount, wait time in milliseconds)</param>
        /// <param name="sampleChamber">where do we want to move the fluid to</param>
        public TransferResToSampleVaryDispense(IInstrument instrument, string taskName, string taskDesc, Well reservoirWell, int drawAmountUl, List<(int, int)> dispenseSteps,
            SampleChamber sampleChamber)
            : base(instrument, taskName, taskDesc)
        {
            // Substring match on the name; a null well throws NullReferenceException before this
            // check can report anything.
            if (!reservoirWell.Name.Contains(Codex.RESERVOIR_WELL_NAME))
            {
                throw new ArgumentException("Cannot use the given well as a Codex reservoir well");
            }

            m_multipDispense = dispenseSteps;

            // set the well and drawing volume from the reservoir
            mr_reservoir = reservoirWell;
            FluidDrawDictionary[reservoirWell.ID] = drawAmountUl;

            // set the sample chamber destination
            mr_sampleChamber = sampleChamber;

            //  calculate the number of steps and total amount to be dispensed
            int a_totalDispenseAmount = 0;

            // The dispense total is the sum of step volumes only, e.g. steps (100, 2000) and (150,
            // 0) give 250; it is not checked against the draw amount. An empty list gives 0.
            for (int a_index = 0; a_index < dispenseSteps.Count; a_index++)
            {
                //  only use the amount to dispense on each step
                (int a_dispenseAmount, _) = dispenseSteps[a_index];

                a_totalDispenseAmount += a_dispenseAmount;
            }

            FluidDispenseDictionary[sampleChamber.ID] = a_totalDispenseAmount;

            // get the timing for the draw and dispense calls
            mm_drawUlPerSec = CavroPumpUtils.ReservoirDrawSpeed;
            // The draw wait is applied once, after the single draw and before the first dispense.
            mm_drawWaitMs = CavroPumpUtils.ReservoirDrawWait;
            mm_dispenseUlPerSec = CavroPumpUtils.SampleDispenseSpeed;

        }
        #endregion

        #region Abstract class implementations

        /// <summary>
        /// Execute the fluidics task to move desired volume of Codex reagent from the Codex reservoir well to the SampleChamber in a series of dispense steps
        /// </summary>
        protected override void ProcessImpl()
        {

            //   Draw fluid from reservoir well once, then dispense it step by step
            int drawVol = FluidDrawDictionary[mr_reservoir.ID];

            // A single draw covers every dispense step that follows.
            Log.TraceInformation($"[{miz_name}] Drawing {drawVol}{MICROLITERSTR} from {mr_reservoir.DisplayName}");

            FluidicsInstrument.Retrieve(mr_reservoir, drawVol, mm_drawUlPerSec);

            // wait between draw and eject
            FluidicsInstrument.Sleep(mm_drawWaitMs, m_cancelToken);

            // DISPENSE OPERATION

            // begin loop for each step
            for (int a_index = 0; a_index < m_multipDispense.Count; a_index++)
            {
                // before each step make sure the operater has the chance to cancel this operation
                CancelIfRequested();

                (int a_amount, _) = m_multipDispense[a_index];

                // using the sleep to create the wait time between steps
                TimeSpan a_waitPeriod = new TimeSpan(0, 0, 0, 0, m_multipDispense[a_index].Item2);

                // The wait is shown rounded to whole seconds, so 1500 ms is logged as 2 seconds;
                // the actual sleep uses the exact milliseconds.
                Log.TraceInformation($@"[{miz_name}] Currently on step " +
                    $@"[{a_index}], Dispensing {a_amount}{MICROLITERSTR}, waiting {Math.Round(a_waitPeriod.TotalSeconds)} seconds until the next dispense...");

                // Dispense fluid
                FluidicsInstrument.Dispense(mr_sampleChamber, a_amount, mm_dispenseUlPerSec);

                // wait between each dispense if need be
                FluidicsInstrument.Sleep(a_waitPeriod, m_cancelToken);
            }
        }

        /// <summary>
        /// Function to calculate how long this task will take to perform
        /// </summary>
        /// <returns>estimated time in seconds</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            // The estimate passes the whole step list, so each step's wait counts toward the
            // total.
            int drawVol = FluidDrawDictionary[mr_reservoir.ID];

            double estTimeSec = (EstimatedTimeCalculator.DrawAndVaryDispenseTimeMsec(drawVol, mm_drawUlPerSec, m_multipDispense, mm_dispenseUlPerSec) + mm_drawWaitMs) / 1000;

            return estTimeSec;
        }

        /// <summary>
        /// Returns a fixed run time per dispense: up to 200 ul gives 5, up to 500 ul gives 10, and
        /// anything larger throws ArgumentException.
        /// </summary>
        protected int DispenseOnlyRunTime(int dispenseAmountUL)
        {
            if (dispenseAmountUL <= 200)
            {
                return 5;
            }

            if (dispenseAmountUL <= 500)
            {
                return 10;
            }
            else
            {
                throw new ArgumentException($"Can only dispense up to 500 ul, {dispenseAmountUL} ul requested");
            }
        }
        #endregion
    }
}
