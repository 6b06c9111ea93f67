/*
 * Runs a Z-robot slip test and reports missed motor steps. The model holds a runner and forwards
 * work to it. Each change to NumberOfCycles recomputes the estimated-time text from the runner.
 * RunTest initializes the instrument if needed, homes it, and then moves Z at the waste port
 * between 0 and the port's height once per cycle, checking for cancellation on every cycle. It
 * then homes again and writes the missed microns for each axis into TestResults. Failure paths put
 * a failure or homing message there instead, and cancellation leaves it empty.
 */
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;
using FenteRia;
using Scanner.Data;
using System;
using System.Threading;

namespace AlignmentApp.Core
{
    public class ZRobotSlipTestModel : BaseFluidicsModel
    {
        /// <summary>
        /// Owns the instrument access and the last results, which TestResults exposes.
        /// </summary>
        private readonly ZRobotSlipTestRunner _zRobotSlipTestRunner;
        private uint _numCycles;
        private string _estimatedTimeText;

        public uint MaxCycles = 100;

        public ZRobotSlipTestModel(IConfigurableInstrument instrument) :
            base(instrument)
        {
            _zRobotSlipTestRunner = new ZRobotSlipTestRunner(instrument);
            // Goes through the property rather than the field, so EstimatedTimeText is filled at
            // construction; 10 cycles give "00:03:00".
            NumberOfCycles = DefaultNumberOfCycles;
        }

        public uint DefaultNumberOfCycles => 10;

        public uint NumberOfCycles
        {
            get
            {
                return _numCycles;
            }

            set
            {
                _numCycles = value;
                // Setting the count recomputes the estimate, so EstimatedTimeText stays in step
                // with it.
                UpdateEstimatedTime();
            }
        }

        public string EstimatedTimeText
        {
            get
            {
                return _estimatedTimeText;
            }
        }

        private void SetEstimatedTime(string time)
        {
            _estimatedTimeText = time;
        }

        public string TestResults => _zRobotSlipTestRunner.TestResults;

        public void RunSlipTest(CancellationTokenSource token, IProgress<string> progressReport, uint numberOfCycles)
        {
            // Blocks the calling thread until the runner returns. The run uses this argument and
            // not the NumberOfCycles property, so the run length can differ from the shown
            // estimate.
            _zRobotSlipTestRunner.RunTest(token, progressReport, numberOfCycles);
        }

        private void UpdateEstimatedTime()
        {
            SetEstimatedTime(_zRobotSlipTestRunner.GetEstimatedTime(NumberOfCycles));
        }
    }

    public class ZRobotSlipTestRunner
    {
        private readonly IConfigurableInstrument _instrument;
        private string _testResults;

        public ZRobotSlipTestRunner(IConfigurableInstrument instrument)
        {
            _instrument = instrument;
        }

        public string TestResults
        {
            get
            {
                return _testResults;
            }

            set
            {
                _testResults = value;
            }
        }

        public string GetEstimatedTime(uint numCycles)
        {
            // Allows 18 seconds per cycle; for example, 10 cycles gives 180 s, formatted as
            // "00:03:00".
            return TimeSpan.FromSeconds(numCycles * 18).ToString(@"hh\:mm\:ss");
        }

        public void RunTest(CancellationTokenSource token, IProgress<string> progressReport, uint numberOfCycles)
        {
            // Clears the previous run's results first; the cancellation path sets nothing else, so
            // a cancelled run ends with an empty result.
            TestResults = string.Empty;

            if (!_instrument.IsInitialized)
            {
                _instrument.Initialize();
            }

            Log.TraceInformation(TaskUtilities.TaskBreakLine);
            Log.TraceInformation($"Z ROBOT SLIP TEST ({numberOfCycles} cycles): ");

            // Reads the waste-port height once, before any motion, and uses it as the far Z target
            // on every cycle.
            int height = _instrument.GetHeight(_instrument.WastePort);

            // Home
            try
            {
                // A homing failure here ends the run before any cycling; passing false selects the
                // message shown before a test starts.
                _instrument.HomeFromCurrentPosition();
            }
            catch (Exception ex)
            {
                HandleHomingError(ex, false);
                return;
            }

            // Move to waste port and then cycle sample probe in and out
            try
            {
                // Move to waste port
                _instrument.MoveToZNoRetry(_instrument.WastePort, 0);

                for (int i = 0; i < numberOfCycles; i++)
                {
                    string cycleNumber = (i + 1).ToString();

                    // Progress reporting and cancellation
                    progressReport.Report($"Cycle number: {cycleNumber}");

                    // The check comes after the cycle number is reported, so the reported cycle is
                    // not moved. The robot is homed before returning, and an exception from that
                    // homing falls to the catches below.
                    if (token.IsCancellationRequested)
                    {
                        progressReport.Report("Received stop request, canceling task...");
                        Log.TraceInformation($"Received stop request, canceling task");
                        Log.TraceInformation(TaskUtilities.TaskBreakLine);

                        _instrument.HomeFromCurrentPosition();
                        return;
                    }

                    // Cycle
                    _instrument.MoveToZNoRetry(_instrument.WastePort, height);
                    _instrument.MoveToZNoRetry(_instrument.WastePort, 0);
                }
            }
            catch (RobotCriticalMotionException ex)
            {
                // All three catches set the same failure text and return without homing again or
                // reading missed steps; only their log messages differ.
                Log.TraceInformation("Z-Robot slip test had a critical error. TC has stopped the test and has started robot homing. Please check that the robot is not in an unsafe position after homing is complete. (RobotCriticalMotionException)", ex);
                TestResults = "Z-Robot slip Test: Failed. Abort";
                return;
            }
            catch (RobotIrrecoverableLostStepsException ex)
            {
                Log.TraceInformation("There are irrecoverable lost steps", ex);
                TestResults = "Z-Robot slip Test: Failed. Abort";
                return;
            }
            catch (Exception ex)
            {
                Log.TraceInformation("Z-Robot slip Test: Failed. Abort", ex);
                TestResults = "Z-Robot slip Test: Failed. Abort";
                return;
            }

            // Home and report number of lost steps after test is completed
            // Home

            try
            {
                // Runs only when every cycle finished. Homing comes before the missed-micron
                // queries, and a failure in either goes to HandleHomingError with
                // afterTestCompleted set to true.
                _instrument.HomeFromCurrentPosition();

                //Report Missing Steps
                var xmissedMicrons = _instrument.GetNumberOfMissedMicrons(RobotEnums.Axis.X);
                var ymissedMicrons = _instrument.GetNumberOfMissedMicrons(RobotEnums.Axis.Y);
                var zmissedMicrons = _instrument.GetNumberOfMissedMicrons(RobotEnums.Axis.Z);

                TestResults = $"X missed microns: {xmissedMicrons}, Y missed microns: {ymissedMicrons}, Z missed microns: {zmissedMicrons} ";
            }
            catch (Exception ex)
            {
                HandleHomingError(ex, true);
                return;
            }

            // Only a completed run logs here; the failure paths log in their catches or in
            // HandleHomingError.
            Log.TraceInformation(TestResults);
        }

        private void HandleHomingError(
            Exception ex,
            bool afterTestCompleted = false)
        {
            // An InvalidOperationException gets a homing message that depends on whether cycling
            // had finished, and any other exception gets the generic failure text.
            if (ex is InvalidOperationException)
            {
                TestResults =
                    afterTestCompleted ?
                        "Test completed, but homing encountered an error. Verify that robot is in a safe position." :
                        "Homing in progress. Home robot before starting a test";
            }
            else
            {
                TestResults = "Z-Robot slip Test: Failed. Abort";
            }

            Log.TraceInformation(TestResults, ex);
        }
    }
}
