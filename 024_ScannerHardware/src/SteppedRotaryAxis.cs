/*
 * A base for stepper axes with no encoder. Moves are converted to microsteps using steps per motor
 * revolution, microsteps per step and the gear ratio. Configuration sets the encoder and the
 * motion-complete mode, has the subclass apply microstepping, then runs the base configuration.
 */
namespace Scanner.Hardware
{
    public abstract class SteppedRotaryAxis<TController> : MotionAxis<TController> where TController : IMagellanAxis
    {
        protected PMDSignalMask m_homeSignalMask;
        protected int m_ustepsPerStep = 1;
        protected double m_gearRatio = 1.0;
        protected DriveCurrentPars m_driveCurrentPars;
        protected int m_stepsPerMotorRev;

        protected SteppedRotaryAxis()
        {
        }

        protected internal bool AtHome
        {
            get { return PMDUtils.PMDSignalStatus(AxisController, m_homeSignalMask); }
        }

        /// <summary>
        /// For example, 200 steps, 16 microsteps and a gear ratio of 1.0 at 0.5 revolutions give
        /// 1600; fractions truncate toward zero.
        /// </summary>
        public int RevsToMicroSteps(double numRevs)
        {
            return (int) (MicrostepsPerStepperRev*m_gearRatio*numRevs);
        }

        private int MicrostepsPerStepperRev
        {
            get { return m_stepsPerMotorRev*m_ustepsPerStep; }
        }

        protected override void ConfigureMotorParameters()
        {
            TController controller = AxisController;
            controller.EncoderSource = PMDEncoderSource.None;
            controller = AxisController;
            controller.MotionCompleteMode = PMDMotionCompleteMode.CommandedPosition;
            SetMicrostepping();

            base.ConfigureMotorParameters();
        }

        protected abstract void SetMicrostepping();

        /// <summary>
        /// Degrees become revolutions first, e.g. 90 degrees gives 0.25 revolutions.
        /// </summary>
        protected int DegreesToMicroSteps(double degs)
        {
            double numrevs = degs/360.0;
            return RevsToMicroSteps(numrevs);
        }
    }
}
