using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Prinera.Fluidics;
using FenteRia;

namespace Lego.Core
{
    /// <summary>
    /// Turns on the pump vacuum, samples pump and return line vacuum, turns it off again, and
    /// checks the medians against configured ranges.
    /// </summary>
    public class VacuumChecker
    {
        public VacuumChecker(IInstrument instrument)
        {
            this.instrument = instrument;
        }

        public bool Run(out string errorMsg)
        {
            instrument.EnableVacuum(VacuumSource.VacuumPump);
            return this.CheckVacuumLevels(out errorMsg);
        }

        private bool CheckVacuumLevels(out string errorMsg)
        {
            errorMsg = null;
            // Lets the vacuum settle for the configured time before the first reading.
            instrument.Sleep(TimeSpan.FromSeconds(Data.ConfigHelper.VacuumWaitTimeSec), System.Threading.CancellationToken.None);

            var pumpVacuums = new List<double>();
            var returnVacuums = new List<double>();

            // 7 readings, 500 ms apart, take about 3.5 s after the settling wait.
            for (int ii = 0; ii < VacuumChecker.NUM_PRESSURE_READINGS; ii++)
            {
                pumpVacuums.Add(instrument.ReadPumpVacuum());
                returnVacuums.Add(instrument.ReadReturnLineVacuum());
                instrument.Sleep(WAIT_BETWEEN_READINGS_MS, System.Threading.CancellationToken.None);
            }

            // The vacuum is turned off before evaluating, so it is not left on when a range check
            // fails; it stays on if a reading throws.
            this.instrument.DisableVacuum();

            this.LogVacuums(pumpVacuums, returnVacuums);
            double medianPumpLineVacuum = this.GetMedian(pumpVacuums);
            Log.TraceDebug($"Median pump line vacuum: {medianPumpLineVacuum}");
            double medianReturnLineVacuum = this.GetMedian(returnVacuums);
            Log.TraceDebug($"Median return line vacuum: {medianReturnLineVacuum}");

            var pumpVacuumInRange = Data.ConfigHelper.PumpLinePressureRange.Contains(medianPumpLineVacuum);
            var returnVacuumInRange = Data.ConfigHelper.ReturnLinePressureRange.Contains(medianReturnLineVacuum);
            // Both lines must be in range; each failing line adds one line to the message.
            var vacuumIsOkay = pumpVacuumInRange && returnVacuumInRange;

            var messageBuilder = new StringBuilder();
            if (!pumpVacuumInRange)
                messageBuilder.AppendLine($"\tModeled pump line vacuum = {medianPumpLineVacuum:f1}" +
                    $" mmHg, expected from {Data.ConfigHelper.PumpLinePressureRange.Min}" +
                    $" to {Data.ConfigHelper.PumpLinePressureRange.Max} mmHg");

            if (!returnVacuumInRange)
                messageBuilder.AppendLine($"\tModeled return line vacuum = {medianReturnLineVacuum:f1}" +
                    $" mmHg, expected from {Data.ConfigHelper.ReturnLinePressureRange.Min} " +
                    $"to {Data.ConfigHelper.ReturnLinePressureRange.Max} mmHg");

            if (messageBuilder.Length > 0)
            {
                Log.TraceWarning($"Low Vacuum {messageBuilder}");
                errorMsg = $"Low Vacuum: \n{messageBuilder}{Environment.NewLine}Replace tubing line with matching quality tubing.";
            }
            return vacuumIsOkay;
        }

        private void LogVacuums(IEnumerable<double> pumpVacuums, IEnumerable<double> returnVacuums)
        {
            var pumpLineVacuums = pumpVacuums.ToList();
            Log.TraceDebug("pumpLineVacuums:");
            for (var i = 0; i < pumpLineVacuums.Count; ++i)
            {
                Log.TraceDebug($"pumpLineVacuums[{i}]: {pumpLineVacuums[i]}");
            }
            var retLineVacuums = returnVacuums.ToList();
            Log.TraceDebug("retLineVacuums:");
            for (var i = 0; i < retLineVacuums.Count; ++i)
            {
                Log.TraceDebug($"retLineVacuums[{i}]: {retLineVacuums[i]}");
            }
        }

        // The input IEnumerable will have an odd number of items due to NUM_PRESSURE_READINGS
        // being a constant odd value. The predecessor code always rounded down when computing
        // the index of the median item, so we'll continue that behavior despite the fact that
        // the mathematically correct median would be the average between the two middle items
        private double GetMedian(IEnumerable<double> items)
        {
            // For 7 sorted readings the index is 7 / 2 = 3, the exact middle item; an empty list
            // would throw.
            return items.OrderBy(d => d).ElementAt((items.Count()) / 2);
        }

        private readonly IInstrument instrument;

        // In order to get a modeled vacuum, take NUM_PRESSURE_READINGS readings of vacuum
        // over the time period NUM_PRESSURE_READINGS * WAIT_BETWEEN_READINGS_MS. The modeled
        // vacuum will be the median of these readings
        internal const int NUM_PRESSURE_READINGS = 7;
        internal const int WAIT_BETWEEN_READINGS_MS = 500;
    }
}
