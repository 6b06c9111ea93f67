using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using FenteRia;
using Lego.Util;
using NUnit.Engine;

namespace AlignmentApp.Core
{
    /// <summary>
    /// Class used to run TestRunner.dll as a series of Nunit tests.
    /// </summary>
    public class TestRunner : IDisposable
    {
        /// <summary>
        /// NUnit interface for running tests.
        /// </summary>
        private ITestRunner mITestRunner;

        /// <summary>
        /// NUnit interface for controlling test runner
        /// </summary>
        private ITestEngine mTestEngine;

        /// <summary>
        /// Whether or not test runner should stop on error.
        /// </summary>
        private bool mStopOnError;

        /// <summary>
        /// Dictionary containing key-value pairs of test_names and test_ids
        /// </summary>
        private Dictionary<string, string> mTestIds;

        /// <summary>
        /// Location for runtime xml files
        /// </summary>
        private string mSaveTestRunResultsLocation;

        /// <summary>
        /// The package runner runs.
        /// </summary>
        private TestPackage mPackage;

        /// <summary>
        /// Initializes the test runner so that tests can be run
        /// </summary>
        /// <param name="saveTestRunResultsLocation">location the runtime xml file is placed in</param>
        /// <param name="stopOnError">whether or not nunit test should stop on error</param>
        public TestRunner(string saveTestRunResultsLocation, bool stopOnError)
        {
            mSaveTestRunResultsLocation = saveTestRunResultsLocation;
            mStopOnError = stopOnError;
            // Passing false creates a new engine instead of reusing a shared one, and Dispose
            // releases it.
            mTestEngine = TestEngineActivator.CreateInstance(false);
            mTestEngine.InternalTraceLevel = InternalTraceLevel.Error;
            // The tests are always loaded from TestRunner.dll next to the application; a missing
            // file throws ArgumentException.
            string targetAssemblyPath = Path.GetFullPath(Path.Combine(AssemblyUtil.ApplicationLocation(), @"TestRunner.dll"));

            //this configures the package
            mTestEngine.WorkDirectory = Path.GetDirectoryName(targetAssemblyPath);
            if (!File.Exists(targetAssemblyPath))
            {
                throw new ArgumentException("The target assembly: " + targetAssemblyPath + " doesn't exist.");
            }
            mPackage = new TestPackage(targetAssemblyPath);

            //these settings adjust how tests are run
            mPackage.AddSetting("UnitTestFixtures", "True");
            // The stop-on-error flag is also passed to NUnit as a package setting; RunAllTests
            // additionally skips the second pass based on it.
            mPackage.AddSetting("ThrowOnRunError", stopOnError);
            mITestRunner = mTestEngine.GetRunner(mPackage);
        }
        
        /// <summary>
        /// Returns the active runner.
        /// </summary>
        private ITestRunner Runner
        {
            get { return mITestRunner; }
        }

        /// <summary>
        /// Saves the runner in the object.
        /// </summary>
        /// <param name="runner">runner to be set</param>
        private void SetRunner(ITestRunner runner)
        {
            mITestRunner = runner;
        }

        /// <summary>
        /// Used for retrieving names code in the targetAssembly. 
        /// Returns all tests which will be subsequently run. (This method is called 'TestFilter' in their API)
        /// </summary>
        /// <returns>test names</returns>
        private TestFilter TestNameFilterEmpty()
        {
            // An empty filter selects every test in the assembly.
            return TestFilter.Empty; //We rely on our app config for which tests are run
        }

        /// <summary>
        /// Container for an active ITestEngine.
        /// </summary>
        private ITestEngine TestEngine
        {
            get { return mTestEngine; }
        }

        /// <summary>
        /// Saves a valid ITestEngine in this object.
        /// </summary>
        /// <param name="engine">valid ITestEngine object</param>
        private void SetTestEngine(ITestEngine engine)
        {
            mTestEngine = engine;
        }

        /// <summary>
        /// Returns whether or not the test runner should stop on an error.
        /// </summary>
        private bool StopOnError
        {
            get { return mStopOnError; }
        }

        /// <summary>
        /// Sets whether or not the test runner should stop on an error.
        /// </summary>
        /// <param name="stopOnError">whether the test runner should stop on an error</param>
        private void SetStopOnError(bool stopOnError)
        {
            mStopOnError = stopOnError;
        }

        /// <summary>
        /// Contained for test name dictionary.
        /// </summary>
        private Dictionary<string, string> TestNames
        {
            get { return mTestIds; }
        }

        /// <summary>
        /// Saves dictionary for test names in this object.
        /// </summary>
        /// <param name="testNames">test names mapped to their test ids</param>
        private void SetTestNames(Dictionary<string, string> testNames)
        {
            mTestIds = testNames;
        }

        /// <summary>
        /// Returns the NUnit save result location.
        /// </summary>
        private string SaveResultLocation
        {
            get { return mSaveTestRunResultsLocation; }
        }

        /// <summary>
        /// Sets the location where Nunit results log is saved.
        /// </summary>
        /// <param name="saveResultLocation">location where the results are saved</param>
        private void SetSaveResultLocation(string saveResultLocation)
        {
            mSaveTestRunResultsLocation = saveResultLocation;
        }

        /// <summary>
        /// Holds a reference to the test package that is the description of the assembly whose test are to be run.
        /// </summary>
        private TestPackage Package
        {
            get { return mPackage; }
        }

        /// <summary>
        /// Sets the value for the package of the test runner.
        /// </summary>
        /// <param name="package">package to be run</param>
        private void SetPackage(TestPackage package)
        {
            mPackage = package;
        }

        /// <summary>
        /// Get the names of the tests that can be run as a list of strings
        /// </summary>
        /// <returns>string list of test names</returns>
        public List<string> GetTestNames()
        {
            List<string> ret = new List<string>();
            SetTestNames(new Dictionary<string, string>());

            //get the first child of the test-run then loop through its children
            XmlElement exploreNode = (XmlElement)Runner.Explore(TestNameFilterEmpty());
            // The XPath "//test-case" searches the whole document, so nested fixtures are
            // included. A duplicate fullname makes Dictionary.Add throw.
            foreach (XmlElement testElement in exploreNode.SelectNodes("//test-case"))
            {
                string test_name = testElement.GetAttribute("fullname");
                string test_id = testElement.GetAttribute("id");
                ret.Add(test_name);
                TestNames.Add(test_name, test_id);
            }
            return ret;
        }

        /// <summary>
        /// Runs a single Nunit test based on the provdided test name.
        /// </summary>
        /// <param name="testName">name of the test to be run</param>
        /// <returns>the result of the test together with its name</returns>
        public string RunSingleTest(string testName)
        {
            ITestFilterBuilder filterbuilder = TestEngine.Services.GetService<ITestFilterService>().GetTestFilterBuilder();
            // Throws KeyNotFoundException if the name was not returned by the most recent
            // GetTestNames call.
            filterbuilder.AddTest(TestNames[testName]);
            //the above adds the tests to filterbuilder, now we can build the filter and pass it to Runner
            XmlNode results = Runner.Run(null, filterbuilder.GetFilter());
            // Takes the first test-case in the results; if no test case ran, indexing [0] fails.
            string ret = ((XmlElement)results.SelectNodes("//test-case")[0]).GetAttribute("result");
            return "Result is " + ret + " -- " + testName;
        }

        /// <summary>
        /// Runs all the tests, the individual tests first and then the test sequences.
        /// </summary>
        public string RunAllTests()
        {
            bool didPass = true;
            string subStr = "Pass One";
            ITestFilterBuilder filterbuilder = TestEngine.Services.GetService<ITestFilterService>().GetTestFilterBuilder();
            // Pass one runs every test outside the TEST_SEQUENCE category.
            filterbuilder.SelectWhere("cat!=TEST_SEQUENCE"); //handles only individual test listed in this category
            XmlNode results = Runner.Run(null, filterbuilder.GetFilter());

            StringBuilder str = new StringBuilder("Test Run Summary");
            str.AppendLine();

            didPass = ParseXmlTestRun(results, str);

            //next tests we check our sequence tests
            XmlNode dependencyResults = null;
            // Sequences run only when stop-on-error is off, or when pass one passed. The single &
            // behaves like && here, since both sides are bool.
            if (!StopOnError || (StopOnError & didPass))
            {
                // This replaces the earlier where-clause, so pass two runs only the TEST_SEQUENCE
                // tests.
                filterbuilder.SelectWhere("cat==TEST_SEQUENCE"); //handles tests that depend on other tests
                dependencyResults = Runner.Run(null, filterbuilder.GetFilter());
                didPass &= ParseXmlTestRun(dependencyResults, str);
            }

            if (didPass)
            {
                // The file prefix names the last pass reached: "Pass Two" only when everything
                // passed, otherwise "Pass One".
                subStr = "Pass Two";
            }

            //save results for all tests to one location for easier retreival
            string timestamp = LegoUtil.GetCurrentTimestampWithSeconds;
            string fileName = Path.Combine(SaveResultLocation, string.Format(subStr + "_TestRunResults_{0}.xml", timestamp));
            // Writes a results file even after a failure. dependencyResults stays null when pass
            // two was skipped.
            WriteXmlToFile(fileName, results, dependencyResults);

            if (!didPass)
            {
                str.AppendLine();
                str.AppendLine("See log files in the test results directory for more information");
            }

            return str.ToString();
        }

        /// <summary>
        /// Appends the result of each test case of a run to the summary and reports whether all of them passed.
        /// </summary>
        /// <param name="results">the xml results of a test run</param>
        /// <param name="str">a stringbuilder that collects the test results</param>
        private bool ParseXmlTestRun(XmlNode results, StringBuilder str)
        {
            bool didPass = true;
            // A null results node would throw here, because the method dereferences it without
            // checking.
            foreach (XmlElement testElement in results.SelectNodes("//test-case"))
            {
                string test_name = testElement.GetAttribute("fullname");
                string test_result = testElement.GetAttribute("result");
                str.AppendLine(test_result + " -- " + test_name);
                if (TestFailed(test_result))
                {
                    didPass = false;
                }
            }
            return didPass;
        }

        /// <summary>
        /// Used for writing logged Nunit run data to a file.
        /// </summary>
        /// <param name="fileName">file the results are written to</param>
        /// <param name="passOneResults">results of the individual tests</param>
        /// <param name="passTwoResults">results of the test sequences</param>
        private void WriteXmlToFile(string fileName, XmlNode passOneResults, XmlNode passTwoResults)
        {
            XmlWriter writer = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true, ConformanceLevel = ConformanceLevel.Auto });

            using (writer)
            {
                writer.WriteStartDocument();
                // Both runs' contents go under one root element, so the combined file is
                // well-formed XML.
                writer.WriteStartElement("test-combined-xml");

                if (passOneResults != null)
                {
                    // WriteContentTo writes the node's children, not the node itself, into the
                    // combined root.
                    passOneResults.WriteContentTo(writer);
                }

                if (passTwoResults != null)
                {
                    passTwoResults.WriteContentTo(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Helper method that checks whether a test result counts as a failure.
        /// </summary>
        /// <param name="result_string">result of a test</param>
        /// <returns>true when the result differs from the expected one</returns>
        private bool TestFailed(string result_string)
        {
            // Any result other than "Passed" counts as failed. The comparison ignores case.
            return !result_string.Equals("Passed", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Disposes of the runner and the test engine.
        /// </summary>
        public void Dispose()
        {
            // Disposes the runner before the engine that created it, and sets each to null so that
            // calling Dispose again does nothing.
            if (Runner != null)
            {
                Runner.Dispose();
                SetRunner(null);
            }
            if (TestEngine != null)
            {
                TestEngine.Dispose();
                SetTestEngine(null);
            }
        }
    }
}
