/*
 * Extends a trapezoidal MotionProfile with an engaged speed and engaged start and end positions.
 * The base receives acceleration, deceleration, start velocity and velocity unchanged; the three
 * extra values are set once here.
 */
namespace Scanner.Hardware
{
    public class DualSpeedProfile : MotionProfile
    {
        public DualSpeedProfile(int accel, int decel, int startvel, int velocity, int engagedspeed, int engagedstartpos, int engagedendpos) : base(accel, decel, startvel, velocity, PMDProfileMode.Trapezoidal)
        {
            EngagedSpeed = engagedspeed;
            EngagedEndPosition = engagedendpos;
            EngagedStartPosition = engagedstartpos;
        }
        public int EngagedSpeed { get; private set; }
        public int EngagedStartPosition { get; private set; }
        public int EngagedEndPosition { get; private set; }
    }
}
