/*
 * Runs a robot stress test that moves the instrument's robot through a fixed set of deck locations
 * for a requested number of cycles, and estimates how long such a run takes. The instrument's
 * layout version decides both which locations are visited and the seconds assumed per cycle.
 * RunTest gets the location list once, moves to each location in turn, and logs the encoder
 * position at the end of each completed cycle. Cancellation is checked before each move and ends
 * the test by re-homing the robot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Prinera.Fluidics;
using FenteRia;
using Lego.Util;
using Scanner.Data;

namespace AlignmentApp.Core
{

    public class RobotStressTestRunner
    {
        /// <summary>
        /// Instrument used for heights, moves, encoder reads, re-homing and the deck layout
        /// version.
        /// </summary>
        private IConfigurableInstrument li;

        public RobotStressTestRunner(IConfigurableInstrument instrument)
        {
            li = instrument;
        }

        // Just format the response
        public string GetEstimatedRunTime(uint numCycles)
        {
            // Example: 40 cycles on layout 1 gives 3600 seconds, shown as 1 hours 0 minutes 0
            // seconds.
            TimeSpan ts = TimeSpan.FromSeconds(EstimatedRunTimeSeconds(numCycles));
            return $"Estimated Run Time = {ts.Hours} hours {ts.Minutes} minutes {ts.Seconds} seconds";
        }

        public string GetEstimatedCompletionTime(uint numCycles)
        {
            return TimeEstimator.MakeLongCompletionMsg(EstimatedRunTimeSeconds(numCycles));
        }
        public void RunTest(CancellationTokenSource token, IProgress<string> progressReport, uint numberOfCycles)
        {
            Log.TraceInformation(TaskUtilities.TaskBreakLine);
            Log.TraceInformation($"Starting robot stress test. Total number of cycles requested: {numberOfCycles}");

            // Fetched before the loop, so an unsupported layout throws ArgumentException before
            // the robot moves.
            List<DeckLocation> locList = GetDeckLocations();

            // No increment here, because the cycle counter only advances after a cycle runs to the
            // end.
            for (uint cycle = 1; cycle <= numberOfCycles;)
            {
                // The completion estimate always covers all requested cycles, not only the cycles
                // still left.
                var progress = $"Cycle {cycle} of {numberOfCycles}. " + GetEstimatedCompletionTime(numberOfCycles);
                progressReport.Report(progress);

                foreach (DeckLocation loc in locList)
                {
                    // A move that has already started is not interrupted. Cancellation is only
                    // seen between moves.
                    if (token.IsCancellationRequested)
                    {
                        progressReport.Report("Cancelling Robot Test" );
                        li.ReHomeRobot();
                        Log.TraceInformation("Cancelling Robot test.  Robot Home commanded.");
                        Log.TraceInformation(TaskUtilities.TaskBreakLine);
                        return;
                    }
                    // Each list ends with Home, so every cycle finishes back at Home.
                    MoveToDeckLocation(loc);
                }

                // Only increment cycle if this cycle completed
                if (!token.IsCancellationRequested)
                    LogDeckLocation(cycle++);
            }

            Log.TraceInformation("Finished robot stress test.");
            Log.TraceInformation(TaskUtilities.TaskBreakLine);
        }

        public void MoveToDeckLocation(DeckLocation testLocation)
        {
            // Each location's own Z height is looked up before the move.
            int zHeight = li.GetHeight(testLocation);
            li.MoveToZNoRetry(testLocation, zHeight, ConfigVariables.RobotEncoderXYTolerance, ConfigVariables.RobotEncoderZTolerance);
        }

        public void LogDeckLocation(uint cycleNumber)
        {
            // This runs after the last location in the list, so each row records where the robot
            // ended the cycle.
            PointD_3D currentposition = li.GetEncoderPosition();
            // Writing with a string because it's easier to copy from the log that way
            Log.TraceInformation("\t" + $"{cycleNumber}\t{currentposition.X}\t{currentposition.Y}\t{currentposition.Z}");
        }

        //The locations below are specific to the stress test and should remain
        // the same for any type of instrument (96 well, 24 well)
        internal List<DeckLocation> GetDeckLocations()
        {
            // These do not change regardless of how many rear positions are used
            switch (li.LayoutVersion)
            {
                // Nine locations: four corner wells and a middle well of the 96-well plate, two
                // left reservoirs, the waste port and Home.
                case 1:
                    return new List<DeckLocation>
                    {
                        li.Plate96.GetWell(0, 0),
                        li.Plate96.GetWell(0, 11),
                        li.Plate96.GetWell(7, 0),
                        li.Plate96.GetWell(7, 11),
                        li.Plate96.GetWell(3, 5),
                        li.ReservoirLeftB1,
                        li.WastePort,
                        li.ReservoirLeftB2,
                        li.Home
                    };

                case 2:

                    // Ten locations. A right reservoir is added, and the second left reservoir is
                    // B4 rather than B2.
                    return new List<DeckLocation>
                    {
                        li.Plate96.GetWell(0, 0),
                        li.Plate96.GetWell(0, 11),
                        li.Plate96.GetWell(7, 0),
                        li.Plate96.GetWell(7, 11),
                        li.Plate96.GetWell(3, 5),
                        li.ReservoirLeftB1,
                        li.WastePort,
                        li.ReservoirLeftB4,
                        li.ReservoirRightB1,
                        li.Home
                    };

                default:
                    throw new ArgumentException($"Unexpected deck layout id '{li.LayoutVersion}'");
            }
        }

        // Just to make the call interface nicer
        long EstimatedRunTimeSeconds(uint numberOfCycles)
        {
            // Time per cycle is basically just how many times you have to move the robot
            //  more positions for the larger deck layout
            int timePerCycle;
            // Any layout other than 1 uses 110 seconds, including ids that GetDeckLocations
            // rejects.
            switch (li.LayoutVersion)
            {
                case 1:
                    timePerCycle = 90;
                    break;

                default:
                    timePerCycle = 110;
                    break;
            }

            // The int times uint product is computed as a long, so large cycle counts do not
            // overflow. Example: 100 cycles at 110 seconds gives 11000.
            return timePerCycle * numberOfCycles;
        }
    }
}
