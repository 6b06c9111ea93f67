using System.Collections.Generic;
using Dralaren.Acquisition;

namespace AlignmentApp.Core
{
    /// <summary>
    /// A class that holds information for Sysconf testing.
    /// </summary>
    public class SysConfTestModel : BaseAlignmentAppModel
    {
        public SysConfTestModel(Lego.Acquisition.ILegoServiceScanner scanner) : base(scanner) { }

        /// <summary>
        /// Used for running tests with TestRunner
        /// </summary>
        private TestRunner mRunner;

        /// <summary>
        /// Determines if an instrument can be opened
        /// </summary>
        public bool CheckCanOpen()
        {
            // True only when a scanner exists and reports that it is connected.
            if (Scanner != null && Scanner.IsConnected)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a new TestRunner.
        /// </summary>
        /// <param name="savePath">location for nunit results file</param>
        /// <param name="failOnError">whether test run stops when a test fails</param>
        public void CreateNewTestRunner(string savePath, bool failOnError)
        {
            // Disposes any earlier runner before replacing it, so an older engine is not left
            // open.
            CleanUp();
            mRunner = new TestRunner(savePath, failOnError);
        }

        /// <summary>
        /// disposes of objects
        /// </summary>
        public void CleanUp()
        {
            mRunner?.Dispose();
        }
        
        /// <summary>
        /// Ensures the stage is safe, shuts down the scanner, disconnects it, then creates the test runner.
        /// Also sets the save location for tests.
        /// </summary>
        /// <param name="savePath">save location for test run logs</param>
        /// <returns>names of the tests</returns>
        public List<string> PrepareScannerAndTestRunner(string savePath)
        {
            //ensure stage won't crash
            MakeScannerSafe();

            //shutdown scanner and disconnect from workspace
            Scanner.ShutdownBeforeDisconnect();
            // Disconnect happens after MakeScannerSafe and shutdown. The tests then run against
            // the instrument with this app no longer connected to it.
            Scanner.Disconnect();

            //now get the test names
            mRunner = new TestRunner(savePath, false); //fails silently
            return mRunner.GetTestNames();
        }

        /// <summary>
        /// Run a single Nunit test.
        /// </summary>
        /// <param name="testName">name of the test to run</param>
        /// <returns>string containing the test name and whether it passed or failed</returns>
        public string RunSingleTest(string testName)
        {
            // Needs GetTestNames to have run first, because test ids are looked up from the names
            // it collected.
            return mRunner.RunSingleTest(testName);
        }

        /// <summary>
        /// Run all of the tests in tha nunit DLL.
        /// </summary>
        public string RunAllTests()
        {
            return mRunner.RunAllTests();
        }

        /// <summary>
        /// Check whether a carrier is on the stage
        /// </summary>
        public bool IsAnyCarrierOnStage()
        {
            return Scanner.GetCarrierType() != Lego.Data.LegoCarrierStatus.LegoCarrierType.Missing;
        }
    }
}
