using System.Collections.Generic;

using Prinera.Fluidics;

namespace CodexOperations
{
    /// <summary>
    /// Estimated time calculator for tasks and experiments.
    /// </summary>
    public static class EstimatedTimeCalculator
    {
        /// <summary>
        /// The padding values are in milliseconds; waste dispenses get the longer one.
        /// </summary>
        private const int EXTRA_WASTE_TIME = 3000;
        private const int EXTRA_WASH_TIME = 500;
        private const int DRAW_DISPENSE_EXTRA_ESTIMATE = 2000;

        /// <summary>
        /// Used twice in the reporter-on estimate, for two syringe cleanings.
        /// </summary>
        private static int m_cleanSyringeDrawTimeMsec = 12000;  // Estimated measured number.

        /// <summary>
        /// Calculated the total estimated time for a draw and dispense loop in MSec,
        /// assuming the default wash volume of 20 ul.
        /// </summary>
        public static double DrawAndDispenseTimeMsec(int drawAmountUl, int drawSpeed, int dispenseAmountUl, int dispenseSpeed, bool isWaste)
        {
            // Only one padding value applies per loop, chosen by the destination.
            int extraWaitTimeMsec = isWaste ? EXTRA_WASTE_TIME : EXTRA_WASH_TIME;
            // For example, if each pump operation takes 2000 ms, a wash loop totals 2000 + 2000 +
            // 500 + 2000 = 6500 ms.
            double sumTimes = InstrumentUtils.PumpOperationTimeMsec(drawAmountUl, drawSpeed) + 
                InstrumentUtils.PumpOperationTimeMsec(dispenseAmountUl, dispenseSpeed) + extraWaitTimeMsec +
                DRAW_DISPENSE_EXTRA_ESTIMATE;
            return sumTimes;
        }

        /// <summary>
        /// Calculated the total estimated time for a single draw followed by a number of dispense steps in MSec.
        /// </summary>
        public static double DrawAndDispenseByStepsTimeMsec(int drawAmountUl, int drawSpeed, int dispenseAmountUl, int dispenseSpeed, int number, bool useWait = false, int waitTimeMs = 0)
        {
            // The draw happens once; only the dispense repeats number times.
            double drawTime = InstrumentUtils.PumpOperationTimeMsec(drawAmountUl, drawSpeed);
            double dispenseTime = 0;
            for (int i = 0; i < number; i++)
            {
                dispenseTime += InstrumentUtils.PumpOperationTimeMsec(dispenseAmountUl, dispenseSpeed);
                if (useWait)
                {
                    // With useWait the caller's wait replaces the default padding; without it both
                    // are added on each step.
                    dispenseTime += waitTimeMs;
                }
                else
                {
                    dispenseTime += EXTRA_WASH_TIME + waitTimeMs;
                }
            }
            // If number is zero, only the draw and the fixed extra remain.
            return drawTime + dispenseTime + DRAW_DISPENSE_EXTRA_ESTIMATE;
        }
        
        /// <summary>
        /// Calculated the total estimated time for a draw and dispense loop in MSec.
        /// Used when dispensing every steps in different amount.
        /// </summary>
        public static double DrawAndVaryDispenseTimeMsec(int drawAmountUl, int drawSpeed, List<(int dispenseAmountUl, int waitMsec)> dispenseSteps, int dispenseSpeed)
        {
            // calculate dispense amounts and wait times
            double drawTime = InstrumentUtils.PumpOperationTimeMsec(drawAmountUl, drawSpeed);
            // Each step has its own volume and wait, so a list of steps gives per-step totals with
            // no added padding.
            double dispenseTime = 0;
            for (int i = 0; i < dispenseSteps.Count; i++)
            {
                var (dispenseAmountUl, waitMsec) = dispenseSteps[i];
                dispenseTime += InstrumentUtils.PumpOperationTimeMsec(dispenseAmountUl, dispenseSpeed);
                dispenseTime += waitMsec;
            }
                
            // sum into single time
            return drawTime + dispenseTime + DRAW_DISPENSE_EXTRA_ESTIMATE;
        }

        /// <summary>
        /// Calculated the estimated time for a draw only operation in MSec.
        /// </summary>
        public static double DrawOnlyTimeMsec(int drawAmountUl, int drawSpeed)
        {
            // No padding is added, unlike the draw and dispense estimates.
            return InstrumentUtils.PumpOperationTimeMsec(drawAmountUl, drawSpeed);
        }

        /// <summary>
        /// Calculate the total estimated time to perform sample protein hybridization, in Msec.
        /// </summary>
        public static double ProteinHybRobotTimeMsec()
        {
            return 110000;
        }

        /// <summary>
        /// Calculated the total estimated time to perform protein dehybridization.  (Pipeline 1)
        /// </summary>
        public static double ProteinDehybRobotTimeMsec()
        {
            return 22 * 1000;
        }

        /// <summary>
        /// Calculated the total estimated time for a zero pump operation in MSec.
        /// </summary>
        public static double ZeroPumpTimeMsec(IInstrument instrument, Well well = null)
        {
            // A null well gives the short estimate; any other well depends on the plumbing layout.
            switch (well)
            {
                case null:
                    return 9 * 1000;
                default:
                    {
                        double retVal = 0;
                        // Layouts other than 1 or 2 give zero.
                        switch (instrument.LayoutVersion)
                        {
                            case 1: retVal = 20 * 1000; break;
                            case 2: retVal = 31 * 1000; break;
                        }
                        return retVal;
                    }
            }
        }

        /// <summary>
        /// Calculated the total estimated time to deliver reporter oligo in MSec.
        /// </summary>
        public static double ReporterDelivererRobotTimeMsec()
        {
            return 44 * 1000;
        }

        /// <summary>
        /// Calculated the total estimated time to clear tissue
        /// from a units with an internal plate reagent frame.
        /// </summary>
        public static double ClearTissueStandaloneRobotTimeMsec()
        {
            return 396 * 1000;
        }

        /// <summary>
        /// Calculated the total estimated time to perform a Codex sample hybridization
        /// with a single additional washes.
        /// </summary>
        public static double CodexHybRobotTimeMsec()
        {
            return 11 * 1000;
        }

        /// <summary>
        /// Calculated the total estimated time to strip Codex hyb.
        /// </summary>
        public static double CodexDehybRobotTimeMsec()
        {
            return 66 * 1000; // without toolbag;
        }
        /// <summary>
        /// Calculated the total estimated time to hyb Codex reagents.
        /// </summary>
        public static double AcdRnaDapiRobotTimeMsec()
        {
            return 44 * 1000;
        }

        /// <summary>
        /// Calculated the total estimated time to performed sample protein rna reporter operation,
        /// assuming reagents are already loaded.
        /// </summary>
        public static double AcdRnaReportersOnRobotTimeMsec()
        {
            // Two fixed robot phases plus two syringe cleanings: 110000 + 24000 = 134000 ms.
            return (44 + 66) * 1000 + (2 * m_cleanSyringeDrawTimeMsec); // assumes pooled reporter
        }

        /// <summary>
        /// Calculated the total estimated time for Rna reporter off.
        /// </summary>
        public static double AcdRnaReportersOffRobotTimeMsec()
        {
            return 110 * 1000;  // Toolbag version.
        }
    }
}
