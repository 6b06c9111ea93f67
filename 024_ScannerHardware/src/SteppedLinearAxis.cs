using System.Threading;

namespace Scanner.Hardware
{
    using System;

    public abstract class SteppedLinearAxis : AllegroSteppedRotaryAxis
    {
        //Steps per mm
        protected double m_stepsPerMM;
        protected PMDSignalMask m_positiveLimitSignalMask;
        protected MotionProfile m_slowHomeProfile;
        protected PMDSignalMask m_sensorSignalMask;
        protected int m_touchOffDelayMs;

        public bool AtPositiveLimit
        {
            get { return PMDUtils.PMDSignalStatus(AxisController, m_positiveLimitSignalMask); }
        }

        public bool AtMiddleSensor
        {
            get { return PMDUtils.PMDSignalStatus(AxisController, m_sensorSignalMask); }
        }

        protected abstract double TotalTravelMm { get; }
        internal abstract double UsableTravelMm { get; }
        protected abstract double LimitMarginMm { get; }

        protected int TotalTravelRangeCounts
        {
            get { return MMToMicrosteps(TotalTravelMm); }
        }

        internal virtual int MMToMicrosteps(double mms)
        {
            return (int)(m_ustepsPerStep * m_stepsPerMM * mms);
        }

        internal virtual double MicrostepsToMM(int counts)
        {
            return counts / (m_ustepsPerStep * m_stepsPerMM);
        }


        internal int[] FindLimitsAndMiddleSensorForTest()
        {
            // Homes against the negative switch over the full travel, then defines that point as
            // position zero.
            TouchOffLimitSwitch(m_homeSignalMask, HomingProfile, -1 * TotalTravelRangeCounts);
            AxisController.ActualPosition = 0;
            int middleSensor = 0;
            // A zero mask means the axis has no middle sensor, and its slot in the result stays 0.
            if (m_sensorSignalMask != 0)
            {
                TouchOffLimitSwitch(m_sensorSignalMask, HomingProfile, TotalTravelRangeCounts);
                middleSensor = AxisController.CommandedPosition;
            }
            TouchOffLimitSwitch(m_positiveLimitSignalMask, HomingProfile, TotalTravelRangeCounts);
            // Result is negative limit (0), middle sensor, and positive limit in microsteps.
            return new int[] { 0, middleSensor, AxisController.CommandedPosition };
        }

        /// <summary>
        /// Two-pass touch-off: move into the switch, back off half the approach distance, then
        /// approach again, usually slower, and stop abruptly so the final position is repeatable.
        /// </summary>
        protected void TouchOffLimitSwitch(PMDSignalMask mask, MotionProfile approachProfile, int approachDistance)
        {
            // The sign of the approach distance sets the direction, so zero has no meaning.
            if (approachDistance == 0)
                throw new ArgumentException("Approach direction cannot be zero");

            if (m_touchOffDelayMs > 0)
                Thread.Sleep(m_touchOffDelayMs);

            //If we're not already at the limit switch, move into it.
            if (!PMDUtils.PMDSignalStatus(AxisController, mask))
            {
                // Smooth stop on the first, faster approach to avoid stalling the stepper at the
                // switch.
                MoveIntoLimit(mask, approachDistance, approachProfile, PMDBreakpointAction.SmoothStop);
            }
            if (!PMDUtils.PMDSignalStatus(AxisController, mask))
            {
                throw new MotionAxisException(string.Format("Axis {0} failed to reach hard limit switch {1}.", Name,
                                                            mask.ToString()));
            }

            //Checkpoint our limit switch position before moving off
            int switchPosition = AxisController.CommandedPosition;

            if (m_touchOffDelayMs > 0)
                Thread.Sleep(m_touchOffDelayMs);
            //Move away from the limit by half of our approach distance
            int distanceAway = -approachDistance / 2;
            // The opposite sign of the approach moves away; half the distance is enough to clear
            // the switch.
            MoveFromLimit(mask, distanceAway, approachProfile, PMDBreakpointAction.SmoothStop);
            if (PMDUtils.PMDSignalStatus(AxisController, mask))
            {
                throw new MotionAxisException(string.Format("Axis {0} failed to move off limit switch {1}.", Name, mask.ToString()));
            }

            //Calculate the corrected distance we have to move to get back to the switch.

            //The target is the checkpointed switch position, pushed 10 mm further in the direction of the original approach.
            // ExpectedSwitchPosition = SwitchPosition + (10mm * Sign(approach) )
            int finalPosition = AxisController.CommandedPosition;
            // Target overshoots the recorded switch point by 10 mm, so the second approach is sure
            // to reach the switch even if it triggered late the first time.
            int expectedSwitchPosition = switchPosition + Math.Sign(approachDistance) * MMToMicrosteps(10d);

            //Bound our position if the limits are set.
            if (!Limits.IsEmpty)
                expectedSwitchPosition = Limits.Bound(expectedSwitchPosition);

            //By subtracting the current position from the target to get our approach distance we account for bounded positions
            //that we were unable to move to.
            int secondApproachDistance = expectedSwitchPosition - finalPosition;

            //Optional delay before approaching the limit switch again
            if (m_touchOffDelayMs > 0)
                Thread.Sleep(m_touchOffDelayMs);

            //Now do the same thing we did two-steps ago to move back into the switch, but at usually a slower velocity because we're approaching from
            //a known distance - hopefully. 
            MotionProfile slowHomingProfileOverride = m_slowHomeProfile != null ? m_slowHomeProfile : HomingProfile;
            // Abrupt stop on the slow approach so the switch edge sets the final position with
            // little overrun.
            MoveIntoLimit(mask, secondApproachDistance, slowHomingProfileOverride, PMDBreakpointAction.AbruptStop);
            if (!PMDUtils.PMDSignalStatus(AxisController, mask))
            {
                //If the limit switch information is out-of-date or wrong, we need to indicate this to the user and stop the scanner!
                //If we continue from here, we could crash into the hardware stoppers at the end of the rail or from the negative side.
                throw new MotionAxisException(string.Format("Axis {0} failed to move back onto limit switch {1}.", Name, mask.ToString()));
            }
        }
    }
}
