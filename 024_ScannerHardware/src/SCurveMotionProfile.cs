/*
 * An S-curve motion profile: it hands acceleration, deceleration, start velocity and velocity to
 * the base profile in S-curve mode, and keeps a jerk value.
 */
using Scanner.Hardware.Impl;

namespace Scanner.Hardware
{
    public class SCurveMotionProfile : MotionProfile
    {
        private int jerk;

        public SCurveMotionProfile(int accel, int decel, int startvel, int velocity, int jerk)
            : base(accel, decel, startvel, velocity, PMDProfileMode.SCurve)
        {
            Jerk = jerk;
        }

        public int Jerk
        {
            get { return jerk; }
            private set { jerk = value; }
        }
    }
}
