using System.Threading;
using Prinera.Fluidics;
using FenteRia;

namespace AlignmentApp.Core
{
    /// <summary>
    /// This class is responsible for perfoming stress test routine on the robot
    /// </summary>
    public class RobotStressTestModel : BaseFluidicsModel
    {
        #region Member Data
        private RobotStressTestRunner m_robotStressTestRunner;
        private uint m_numberOfCycles;
        #endregion


        #region Construction and Initialization
        /// <summary>The public constructor.</summary>
        public RobotStressTestModel(IConfigurableInstrument instrument) : base(instrument)
        {
            m_robotStressTestRunner = new RobotStressTestRunner(instrument);
            // The initial cycle count is 5; the MaxCycles ceiling of 480 is not enforced by the
            // setter.
            NumberOfCycles = DefaultNumberOfCycles;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// The default number of cycles
        /// </summary>
        public uint DefaultNumberOfCycles => 5;

        /// <summary>
        /// Maximum number of cycles that is allowed to run
        /// </summary>
        public uint MaxCycles => 480;

        /// <summary>
        /// Number of cycles to run the stress test routine
        /// </summary>
        public uint NumberOfCycles
        {
            get { return m_numberOfCycles; }
            set { m_numberOfCycles = value; }
        }

        /// <summary>
        /// String which indicates the runtime of the stress test routine
        /// </summary>
        public string EstimatedRunTimeText
        {
            get { return m_robotStressTestRunner.GetEstimatedRunTime(m_numberOfCycles); }
        }

        /// <summary>
        /// Run the stress test routine
        /// </summary>
        public void RunStressTest(CancellationTokenSource token, System.IProgress<string> progressReport, uint numberOfCycles)
        {
            // Runs with the numberOfCycles argument rather than the NumberOfCycles property, so
            // the estimate and the actual run can differ.
            m_robotStressTestRunner.RunTest(token, progressReport, numberOfCycles);
        }

        #endregion

    }
}
