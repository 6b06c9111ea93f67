using System;

namespace Prinera.Fluidics.Hardware
{
    /// <summary>
    /// The robot lost more steps than can be recovered by homing during a move; the robot must be
    /// homed before it is moved again.
    /// </summary>
    public class RobotCriticalMotionException : Exception
    {
        public RobotCriticalMotionException(string message) : base(message) { }
    }

    /// <summary>
    /// Moves kept losing steps after the allowed number of home-and-retry attempts.
    /// </summary>
    public class RobotIrrecoverableLostStepsException : Exception
    {
        public RobotIrrecoverableLostStepsException(string message) : base(message) { }
    }

    /// <summary>
    /// The leak sensor reports liquid where there should be none.
    /// </summary>
    public class LeakDetectedException : Exception
    {
        public LeakDetectedException() : base("A fluidics leak was detected.") { }
        public LeakDetectedException(string message) : base(message) { }
    }
}
