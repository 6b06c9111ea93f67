using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading;
using FenteRia;

namespace Prinera.Fluidics.Hardware
{
   /// <summary>
   /// Instances of this class handle all interaction with the robot.
   /// </summary>
   public class Robot : IFluidicsDevice, IDisposable
   {
      #region Constants
      /// <summary>
      /// Max moving distance for X axis (microns)
      /// </summary>
      internal const int MAX_X_MOVE_DIST = 243000;
      /// <summary>
      /// Max moving distance for Y axis (microns)
      /// </summary>
      internal const int MAX_Y_MOVE_DIST = 143000;
      /// <summary>
      /// Max moving distanse for Z axis
      /// </summary>
      internal const int MAX_Z_MOVE_DIST = 75000;

      #endregion

      RobotEnums.Readiness m_readiness;
      IRobotConfiguration m_robotConfig;
      internal readonly double m_xMmPerStep = 0.01747274; // constant known at design time
      internal readonly double m_yMmPerStep = 0.01747274; // constant known at design time
      internal readonly double m_zMmPerStep = 0.0019843748; // constant known at design time
      IAccelCtrlCommands m_accelCtrl = new AccelCtrlCommands();
      public Robot(IRobotConfiguration configuration)
      {
         m_robotConfig = configuration;
      }

      internal RobotEnums.Readiness StatusForTests => m_readiness;

      internal IAccelCtrlCommands TestAccelApi { set => m_accelCtrl = value; }

      #region IRobotDevice Members

      public int RobotMaxMoveZMicrons => MAX_Z_MOVE_DIST;

      public void Connect(string portName)
      {
         // Connecting twice is rejected, so a new port requires a call to Disconnect first.
         if ((m_readiness & RobotEnums.Readiness.Connected) == RobotEnums.Readiness.Connected)
            throw new InvalidOperationException(LOC.GET("ErrRobotAlreadyConnected"));

         try
         {
            m_accelCtrl.Connect(portName);
            Log.TraceInformation(LOC.GET("RobotControllerConnected"));
         }
         catch (Exception)
         {
            Disconnect();
            throw;
         }

         // Assigning the flag replaces any earlier state, so a fresh connection always starts
         // without Configured or Homed.
         m_readiness = RobotEnums.Readiness.Connected;
      }

      public void Initialize()
      {
         // Configuration must come first, since HomeAll checks for the Configured flag.
         ConfigureMotion();
         HomeAll();
      }

      /// <summary>
      /// configures the robot motion using the current configuration,
      /// but doesn't not home any of the axes
      /// </summary>
      internal void ConfigureMotion()
      {
         CheckConnected(LOC.GET("RobotConfigureMotion"));

         ConfigureAxisX();
         ConfigureAxisY();
         ConfigureAxisZ();

         // The flag is set only after all three axes configure without an exception.
         m_readiness |= RobotEnums.Readiness.Configured;
      }

      /// <summary>
      /// Uses the passed in motion configuration from then on
      /// </summary>
      /// <param name="robotConfig"></param>
      internal void UpdateRobotConfiguration(IRobotConfiguration robotConfig)
      {
         if (robotConfig == null)
            throw new ArgumentException("robotConfig");

         // The new configuration is stored before it is applied, so if applying it fails the
         // object still keeps the new values.
         m_robotConfig = robotConfig;
         ConfigureMotion();
      }

      /// <summary>
      /// Assumes robot is already connected and ready for configuration.
      /// </summary>
      private void ConfigureAxisX()
      {
         try
         {
            const RobotEnums.Axis axis = RobotEnums.Axis.X;
            const RobotEnums.MotorDirection direction = RobotEnums.MotorDirection.Positive;
            const RobotEnums.EncoderState encoderState = RobotEnums.EncoderState.Enable;
            const RobotEnums.EncoderDirectionPolarity encoderPolarity = RobotEnums.EncoderDirectionPolarity.Negative;

            uint accelDecel = m_robotConfig.XAxisConfiguration.AccelDecel;

            // X uses sixteenth microstepping, which the X millimetres-per-step constant depends
            // on; the mode is written only when it differs.
            if (m_accelCtrl.GetMicroStepMode(axis) != RobotEnums.MicroStepMode.Sixteenth)
               m_accelCtrl.SetMicroStepMode(axis, RobotEnums.MicroStepMode.Sixteenth);
            m_accelCtrl.SetMotorDirection(axis, direction);
            SetMotorCurrents(
               axis,
               m_robotConfig.XAxisConfiguration.Current,
               m_robotConfig.XAxisConfiguration.HoldCurrent);
            SetMotorProfile(
               axis,
               m_robotConfig.XAxisConfiguration.MotionProfile,
               m_robotConfig.XAxisConfiguration.StartingSpeed,
               m_robotConfig.XAxisConfiguration.MaxSpeed,
               accelDecel,
               accelDecel,
               m_robotConfig.XAxisConfiguration.Jerk);
            m_accelCtrl.SetMotorHomeTimeout(axis, m_robotConfig.XAxisConfiguration.TimeOut);
            SetEncoder(axis, encoderState, encoderPolarity);
            // The encoder monitor is turned off, so the position check is done in software after
            // each move by MoveTo.
            SetEncoderMonitor(axis, RobotEnums.EncoderMonitorState.Disable);
         }
         catch (Exception ex)
         {
            Log.TraceError("Could not configure axis X", ex);
            throw;
         }
      }

      /// <summary>
      /// Assumes robot is already connected and ready for configuration.
      /// </summary>
      private void ConfigureAxisY()
      {
         try
         {
            const RobotEnums.Axis axis = RobotEnums.Axis.Y;
            const RobotEnums.MotorDirection direction = RobotEnums.MotorDirection.Positive;
            const RobotEnums.EncoderState encoderState = RobotEnums.EncoderState.Enable;
            const RobotEnums.EncoderDirectionPolarity encoderPolarity = RobotEnums.EncoderDirectionPolarity.Negative;

            uint accelDecel = m_robotConfig.YAxisConfiguration.AccelDecel;

            if (m_accelCtrl.GetMicroStepMode(axis) != RobotEnums.MicroStepMode.Sixteenth)
               m_accelCtrl.SetMicroStepMode(axis, RobotEnums.MicroStepMode.Sixteenth);
            m_accelCtrl.SetMotorDirection(axis, direction);
            SetMotorCurrents(
                axis,
                m_robotConfig.YAxisConfiguration.Current,
                m_robotConfig.YAxisConfiguration.HoldCurrent);
            SetMotorProfile(
               axis,
               m_robotConfig.YAxisConfiguration.MotionProfile,
               m_robotConfig.YAxisConfiguration.StartingSpeed,
               m_robotConfig.YAxisConfiguration.MaxSpeed,
               accelDecel,
               accelDecel,
               m_robotConfig.YAxisConfiguration.Jerk);
            m_accelCtrl.SetMotorHomeTimeout(axis, m_robotConfig.YAxisConfiguration.TimeOut);
            SetEncoder(axis, encoderState, encoderPolarity);
            SetEncoderMonitor(axis, RobotEnums.EncoderMonitorState.Disable);
         }
         catch (Exception ex)
         {
            Log.TraceError("Could not configure axis Y", ex);
            throw;
         }
      }

      /// <summary>
      /// Assumes robot is already connected and ready for configuration.
      /// </summary>
      private void ConfigureAxisZ()
      {
         try
         {
            const RobotEnums.Axis axis = RobotEnums.Axis.Z;
            // Z runs in the negative motor direction with positive encoder polarity, the reverse
            // of X and Y.
            const RobotEnums.MotorDirection direction = RobotEnums.MotorDirection.Negative;
            const RobotEnums.EncoderState encoderState = RobotEnums.EncoderState.Enable;
            const RobotEnums.EncoderDirectionPolarity encoderPolarity = RobotEnums.EncoderDirectionPolarity.Positive;

            uint accelDecel = m_robotConfig.ZAxisConfiguration.AccelDecel;

            // Z uses quarter microstepping, unlike X and Y; the Z millimetres-per-step constant
            // depends on this mode.
            if (m_accelCtrl.GetMicroStepMode(axis) != RobotEnums.MicroStepMode.Quarter)
               m_accelCtrl.SetMicroStepMode(axis, RobotEnums.MicroStepMode.Quarter);

            m_accelCtrl.SetMotorDirection(axis, direction);
            SetMotorCurrents(
                axis,
                m_robotConfig.ZAxisConfiguration.Current,
                m_robotConfig.ZAxisConfiguration.HoldCurrent);
            SetMotorProfile(
               axis,
               m_robotConfig.ZAxisConfiguration.MotionProfile,
               m_robotConfig.ZAxisConfiguration.StartingSpeed,
               m_robotConfig.ZAxisConfiguration.MaxSpeed,
               accelDecel,
               accelDecel,
               m_robotConfig.ZAxisConfiguration.Jerk);
            m_accelCtrl.SetMotorHomeTimeout(axis, m_robotConfig.ZAxisConfiguration.TimeOut);
            SetEncoder(axis, encoderState, encoderPolarity);
            SetEncoderMonitor(axis,RobotEnums.EncoderMonitorState.Disable);
         }
         catch (Exception ex)
         {
            Log.TraceError("Could not configure axis Z", ex);
            throw;
         }
      }

      public void HomeAll()
      {
         CheckConnected(LOC.GET("RobotHomeAll"));
         CheckConfigured(LOC.GET("RobotHomeAll"));

         // NOTE: Robot homing order - Z has to leave its home switch first, then X and Y,
         // so that nothing obstructs the home sensors while the axes are homing
         const int zRoughCalFeedStepMicrons = 2000;

         // 2000 microns at 0.0019843748 mm per step rounds to 1008 steps.
         uint desiredZInitFeedStep = ConvertMicronsToZSteps(zRoughCalFeedStepMicrons);

         MoveOffHomeSwitch(RobotEnums.Axis.Z, desiredZInitFeedStep);

         Point cameraWasteXYMicrons = new Point(2000, 2000);
         Point cameraWasteXYStep = ConvertXYMicronsToSteps(cameraWasteXYMicrons);

         // X and Y leave their switches only after Z has left its own, following the homing order
         // noted above; 2000 microns at 0.01747274 mm per step is 114 steps on each axis.
         MoveOffHomeSwitch(RobotEnums.Axis.X, (uint)cameraWasteXYStep.X);
         MoveOffHomeSwitch(RobotEnums.Axis.Y, (uint)cameraWasteXYStep.Y);

         // Z is homed before X and Y, using the full Z travel of 75000 microns (37795 steps) as
         // the homing limit.
         uint zHomeDestStep = ConvertMicronsToZSteps(MAX_Z_MOVE_DIST);
         Home(RobotEnums.Axis.Z, zHomeDestStep);

         // These limits lie beyond MAX_X_MOVE_DIST and MAX_Y_MOVE_DIST, so homing can travel past
         // the normal move range to reach the switch; 256000 microns is 14652 steps and 145000
         // microns is 8299 steps.
         Point laserTrapWasteXYMicrons = new Point(256000, 145000);

         Point laserTrapWasteXYStep = ConvertXYMicronsToSteps(laserTrapWasteXYMicrons);

         // X and Y are homed in parallel; Homed is set only if both complete, because an exception
         // from either leaves this method before the flag is set.
         ParallelTaskRunner.RunAsParallelTasks(new List<Action>
         {
            () => Home(RobotEnums.Axis.X, (uint)laserTrapWasteXYStep.X),
            () => Home(RobotEnums.Axis.Y, (uint)laserTrapWasteXYStep.Y),
         }, true);

         m_readiness |= RobotEnums.Readiness.Homed;
      }

      /// <summary>
      /// Moves the axis away from its home switch if the switch is closed,
      /// and throws if the switch is still closed afterwards.
      /// </summary>
      /// <param name="axis">The axis to move.</param>
      /// <param name="destinationSteps">The absolute destination in steps.</param>
      private void MoveOffHomeSwitch(RobotEnums.Axis axis, uint destinationSteps)
      {
         // A switch that is already open needs no move, so the axis stays where it is.
         if (this.GetHomeSwitchState(axis) == RobotEnums.HomeSwitchState.Closed)
         {
            m_accelCtrl.MoveAbsolute(axis, destinationSteps);
            this.WaitForMoveComplete(axis);

            // A switch still closed after the move means the axis did not leave home, and homing
            // stops here before anything else moves.
            if (this.GetHomeSwitchState(axis) == RobotEnums.HomeSwitchState.Closed)
               throw new InvalidOperationException(LOC.GET("ErrRobotHomeZInitFailed") + string.Format(LOC.GET("ErrRobotHomeZInitFailedDetails"), axis));
         }
      }

      /// <summary>
      /// Homes and waits until complete for one axis only
      /// </summary>
      /// <param name="axis">The axis to be homed.</param>
      internal void Home(RobotEnums.Axis axis, uint homeDestInSteps)
      {
         // Unlike the other callers, these checks pass the plain method name, not a localized
         // string.
         CheckConnected("RobotHome");
         CheckConfigured("RobotHome");

         // NOTE: Robot Home utilizes motor commands: motor home & motor move. cannot be run in parallel     
         RobotEnums.ProfileMode currentAxisProfileMode = m_accelCtrl.GetProfileMode(axis);
         try
         {
            // Homing always runs with a trapezoidal profile, whatever profile the axis
            // configuration sets.
            m_accelCtrl.SetProfileMode(axis, RobotEnums.ProfileMode.Trapezoidal);
            m_accelCtrl.MotorHome(axis, homeDestInSteps);
            WaitForMoveComplete(axis);
         }

         finally
         {
            // put back to profile mode 
            m_accelCtrl.SetProfileMode(axis, currentAxisProfileMode);
         }
      }

      public virtual void MoveTo(Point xyMicrons, int zMicrons, int? encoderXYTol = null, int? encoderZTol = null)
      {
         CheckHomed("RobotMoveTo");
         CheckDestinationIsValid(xyMicrons, zMicrons);

         PointD currentXYMicrons = new PointD(GetMotorXYPositionInMicrons());
         int currentZMicrons = GetMotorZPositionInMicrons();

         PointD desiredXYMicrons = new PointD(xyMicrons);

         // Distance is measured in XY only; Z is moved on every call regardless.
         const int maxTravelForFullEncoderCheck = 25; // in microns

         PointD encoderXYPositionMicrons = PointD.Empty; // calculated later
         string encoderXYTolString = encoderXYTol.HasValue ?
            string.Format(LOC.GET("RobotEncoderXYTol"), encoderXYTol.Value) : string.Empty;
         string encoderZTolString = encoderZTol.HasValue ?
            string.Format(LOC.GET("RobotEncoderXYZ"), encoderZTol.Value) : string.Empty;

         // XY moves longer than 25 microns lift Z to zero first, so the probe is raised before any
         // lateral travel; a shorter XY change skips the lift but still moves XY.
         bool liftZFirst = desiredXYMicrons.DistanceTo(currentXYMicrons) > maxTravelForFullEncoderCheck;
         {
            // for XY robot must move separately in 2 steps because there's only possible home for XY
            // also recordZHomeSwitch(); is unnecessary because robot is only required to lower when needed

            if (liftZFirst)
               MoveZ(0, encoderZTol);
            Point desiredMotionAxesXYSteps = ConvertXYMicronsToSteps(xyMicrons);

            // Commands arranged for optimal performance - overlapping
            // moves on the X and Y axes.
            m_accelCtrl.MoveAbsolute(RobotEnums.Axis.X, (uint)desiredMotionAxesXYSteps.X);
            m_accelCtrl.MoveAbsolute(RobotEnums.Axis.Y, (uint)desiredMotionAxesXYSteps.Y);
            WaitForMoveComplete(RobotEnums.Axis.X);
            WaitForMoveComplete(RobotEnums.Axis.Y);

            encoderXYPositionMicrons = new PointD(GetEncoderPositionXYMicrons());

            Log.TraceInformation(string.Format(LOC.GET("RobotMoveToXYTrace"), LOC.GET("String_MotionRobot"), desiredXYMicrons) +
               string.Format(LOC.GET("RobotEncoderXYZTrace"), encoderXYPositionMicrons, encoderXYTolString));

            if (encoderXYTol.HasValue)
               CheckEncoderXY(desiredXYMicrons, encoderXYPositionMicrons, encoderXYTol.Value);
         }

         // These differences are computed but not read afterwards.
         int xDifferenceMicrons = (int)Math.Abs(desiredXYMicrons.X - currentXYMicrons.X);
         int yDifferenceMicrons = (int)Math.Abs(desiredXYMicrons.Y - currentXYMicrons.Y);
         Point desiredMotionXYMicronsDiff = new Point(xDifferenceMicrons, yDifferenceMicrons);

         // Z descends only after the XY move and its encoder check, so a lost-steps exception
         // stops the robot before it lowers.
         MoveZ(zMicrons, encoderZTol);
      }

      /// <summary>
      /// Robot reports the location of its motors in terms of steps. 
      /// The encoders provide real-time feedback about the mechanical position of Z. 
      /// In practice, after a move completes, the actual 
      /// mechanical position of Z sometimes differs from the 
      /// theoretical mechanical poisiton given the number of steps, likely due to the 
      /// vibrational dampers. 
      /// </summary>
      private void CheckEncoderXY(PointD desiredXYMicrons, PointD encoderXYPositionMicrons, int toleranceMicrons)
      {
         // The tolerance is applied to the straight-line XY distance, while ReportXYLostSteps
         // checks each axis separately against its own limit.
         double encoderXYResultantDistanceMicrons = desiredXYMicrons.DistanceTo(encoderXYPositionMicrons);
         if (encoderXYResultantDistanceMicrons > toleranceMicrons)
         {
            SizeD encoderXYMicrons = encoderXYPositionMicrons - desiredXYMicrons;

            string message = string.Format(LOC.GET("RobotEncoderXYTrace"), LOC.GET("String_MotionRobot"), encoderXYPositionMicrons) +
                  string.Format(LOC.GET("RobotEncoderToleranceErrorTrace"), toleranceMicrons) +
                  string.Format(LOC.GET("RobotXYEncoderTrace"), desiredXYMicrons) +
                  string.Format(LOC.GET("RobotXYMissedStepsTrace"), encoderXYMicrons);
            Log.TraceError(message);

            // ReportXYLostSteps throws RobotCriticalMotionException when either axis is past the
            // maximum encoder error, and that takes precedence over the RobotLostStepsException
            // below.
            ReportXYLostSteps(new Size((int)encoderXYMicrons.Width, (int)encoderXYMicrons.Height));

            throw new RobotLostStepsException(LostStepsAxisType.XY, message) { DistanceXY = encoderXYMicrons };
         }
      }

      private void MoveZ(int zMicrons, int? encoderZTol)
      {
         uint zSteps = ConvertMicronsToZSteps(zMicrons);

         DateTime zMoveStart = DateTime.Now;
         m_accelCtrl.MoveAbsolute(RobotEnums.Axis.Z, zSteps);
         WaitForMoveComplete(RobotEnums.Axis.Z);
         int encoderZPositionMicrons = GetEncoderPositionZMicrons();

         string encoderZTolString = encoderZTol.HasValue ? string.Format(LOC.GET("RobotEncoderXYZ"), encoderZTol.Value) : string.Empty;
         Log.TraceInformation(string.Format(LOC.GET("RobotMoveZTrace0"), LOC.GET("String_MotionRobot"), zMicrons) +
            string.Format(LOC.GET("RobotEncoderXYZTrace"), encoderZPositionMicrons, encoderZTolString));

         if (encoderZTol.HasValue)
            CheckEncoderZ(zMicrons, encoderZPositionMicrons, encoderZTol.Value);
      }

      /// <summary>
      /// Robot reports the location of its motors in terms of steps. 
      /// The encoders provide real-time feedback about the mechanical position of Z. 
      /// In practice, after a move completes, the actual 
      /// mechanical position of Z sometimes differs from the 
      /// theoretical mechanical poisiton given the number of steps, likely due to the 
      /// vibrational dampers. 
      /// </summary>
      private void CheckEncoderZ(int zMicrons, int encoderZPositionMicrons, int toleranceMicrons)
      {
         int encoderZDistanceMicrons = Math.Abs(encoderZPositionMicrons - zMicrons);
         if (encoderZDistanceMicrons > toleranceMicrons)
         {
            string message = string.Format(LOC.GET("RobotEncoderZTrace"), LOC.GET("String_MotionRobot"), encoderZPositionMicrons) +
                  string.Format(LOC.GET("RobotEncoderToleranceErrorTrace"), toleranceMicrons) +
                  string.Format(LOC.GET("RobotEncoderZErrorTrace"), zMicrons, encoderZDistanceMicrons);
            Log.TraceError(message);

            // As with XY, an error past the maximum encoder error turns into
            // RobotCriticalMotionException instead of RobotLostStepsException.
            ReportZLostSteps(encoderZDistanceMicrons);

            throw new RobotLostStepsException(LostStepsAxisType.Z, message) { DistanceZ = encoderZDistanceMicrons };
         }
      }

      private void ReportXYLostSteps(Size encoderXYStepsLost)
      {
         // use separate checks because the max error is relevant only to each axis
         string stepsString = string.Empty;
         if (Math.Abs(encoderXYStepsLost.Width) > RobotHelpers.MAX_ENCODER_ERROR_MICRONS)
         {
            stepsString += string.Format(LOC.GET("RobotStepsLostTotal"), LOC.GET("String_MotionRobot"), encoderXYStepsLost.Width) +
               string.Format(LOC.GET("RobotMaxEncoderXYWarning"), RobotHelpers.MAX_ENCODER_ERROR_MICRONS);
         }
         if (Math.Abs(encoderXYStepsLost.Height) > RobotHelpers.MAX_ENCODER_ERROR_MICRONS)
         {
            stepsString += string.Format(LOC.GET("RobotStepsLostY"), LOC.GET("String_MotionRobot"), encoderXYStepsLost.Height) +
               string.Format(LOC.GET("RobotMaxEncoderXYWarning"), RobotHelpers.MAX_ENCODER_ERROR_MICRONS);
         }

         if (!string.IsNullOrEmpty(stepsString))
         {
            Log.TraceError(stepsString);
            throw new RobotCriticalMotionException(stepsString);
         }
      }

      private void ReportZLostSteps(int zSteps)
      {
         // use separate checks because the max error is relevant only to each axis
         string stepsString = string.Empty;
         if (Math.Abs(zSteps) > RobotHelpers.MAX_ENCODER_ERROR_MICRONS)
         {
            stepsString += string.Format(LOC.GET("RobotStepsLostX"), LOC.GET("String_MotionRobot"), zSteps) +
               string.Format(LOC.GET("RobotMaxEncoderXYWarning"), RobotHelpers.MAX_ENCODER_ERROR_MICRONS);
         }

         if (!string.IsNullOrEmpty(stepsString))
         {
            // The Z message uses the X string resource together with the XY warning text.
            Log.TraceError(stepsString);
            throw new RobotCriticalMotionException(stepsString);
         }
      }

      public void FineMoveX(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
      {
         FineMoveAxis(RobotEnums.Axis.X, direction, stepSize);
      }

      public void FineMoveY(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
      {
         FineMoveAxis(RobotEnums.Axis.Y, direction, stepSize);
      }

      public void FineMoveZ(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
      {
         FineMoveAxis(RobotEnums.Axis.Z, direction, stepSize);
      }

      private void FineMoveAxis(RobotEnums.Axis axis, RobotEnums.FineMoveDirection direction,
         RobotEnums.FineMoveStepSize stepSize)
      {
         int stepDistance = GetAxisMoveDistance(axis, stepSize);
         if (direction == RobotEnums.FineMoveDirection.Negative)
            stepDistance *= -1;

         // The position is read back from the controller, so each fine move is relative to where
         // the motor really is, not to the last requested target.
         long axisMoveDistance = GetMotorPosition(axis) + stepDistance;

         int maxAxisMoveDistance = GetAxisMaxMoveDistance(axis);
         // Both bounds are checked, so a negative step taken near zero cannot reach the cast to
         // uint below with a negative value.
         if (axisMoveDistance < 0 || axisMoveDistance > maxAxisMoveDistance)
            throw new InvalidOperationException(GetAxisMaxMoveDistanceException(axis));

         m_accelCtrl.MoveAbsolute(axis, (uint)axisMoveDistance);
         WaitForMoveComplete(axis);
      }

      private int GetAxisMoveDistance(RobotEnums.Axis axis, RobotEnums.FineMoveStepSize stepSize)
      {
         if (axis == RobotEnums.Axis.Z)
         {
            // Move distance for Z axis defined as the micron step size passed in
            return (int)ConvertMicronsToZSteps((int)stepSize);
         }

         // X and Y share one steps-per-micron factor, so the same enum value gives the same step
         // count on both axes.
         Point micronStepSize = ConvertXYMicronsToSteps(new Point((int)stepSize, (int)stepSize));
         if (axis == RobotEnums.Axis.X)
            return micronStepSize.X;

         return micronStepSize.Y;
      }

      private int GetAxisMaxMoveDistance(RobotEnums.Axis axis)
      {
         if (axis == RobotEnums.Axis.Z)
            return (int)ConvertMicronsToZSteps(MAX_Z_MOVE_DIST);

         Point maxMoveDistance = ConvertXYMicronsToSteps(new Point(MAX_X_MOVE_DIST, MAX_Y_MOVE_DIST));

         if (axis == RobotEnums.Axis.X)
            return maxMoveDistance.X;

         return maxMoveDistance.Y;
      }

      private string GetAxisMaxMoveDistanceException(RobotEnums.Axis axis)
      {
         int distanceMicrons;
         if (axis == RobotEnums.Axis.X)
            distanceMicrons = MAX_X_MOVE_DIST;
         else if (axis == RobotEnums.Axis.Y)
            distanceMicrons = MAX_Y_MOVE_DIST;
         else
            distanceMicrons = MAX_Z_MOVE_DIST;

         return string.Format(LOC.GET("ErrRobot"), axis, distanceMicrons);
      }

      private void CheckDestinationIsValid(Point xyMicrons, int zMicrons)
      {
         // Bounds are inclusive at both ends, so 0 and the full axis length are both valid
         // targets.
         if (xyMicrons.X < 0 || xyMicrons.X > MAX_X_MOVE_DIST)
            throw new ArgumentException(string.Format(LOC.GET("ErrRobotInvalidDestinationX"), MAX_X_MOVE_DIST));

         if (xyMicrons.Y < 0 || xyMicrons.Y > MAX_Y_MOVE_DIST)
            throw new ArgumentException(string.Format(LOC.GET("ErrRobotInvalidDestinationY"), MAX_Y_MOVE_DIST));

         if (zMicrons < 0 || zMicrons > MAX_Z_MOVE_DIST)
            throw new ArgumentException(string.Format(LOC.GET("ErrRobotInvalidDestinationZ"), MAX_Z_MOVE_DIST));
      }

      /// <summary>
      /// Moves the robot to the origin (X, Y and Z at zero)
      /// and waits for the move to complete before returning.
      /// </summary>
      void MoveToOrigin()
      {
         CheckHomed(LOC.GET("RobotMoveZHome"));

         MoveTo(new Point(0, 0), 0);
      }

      public Point GetEncoderPositionXY()
      {
         CheckHomed("RobotGetEncoderPositionXY");

         var xEncoderPosition = m_accelCtrl.GetEncoderPosition(RobotEnums.Axis.X);
         var yEncoderPosition = m_accelCtrl.GetEncoderPosition(RobotEnums.Axis.Y);
         return new Point(xEncoderPosition, yEncoderPosition);
      }

      public Point GetEncoderPositionXYMicrons()
      {
         // The controller reports encoder counts at two per motor step, so counts are halved
         // before the step-to-micron conversion, as for Z; a mismatch here shows up as lost steps
         // on every checked move.
         PointD onePulseEncoderSteps = new PointD(GetEncoderPositionXY()) / 2; // we're using two pulses per tail
         return ConvertXYStepsToMicrons(onePulseEncoderSteps.ToPoint);
      }

      public int GetEncoderPositionZ()
      {              
         CheckHomed("RobotGetEncoderPositionZ");
         return m_accelCtrl.GetEncoderPosition(RobotEnums.Axis.Z);
      }

      public int GetEncoderPositionZMicrons()
      {
         // Z encoder counts are halved before conversion, as for X and Y; integer division drops
         // an odd count, so a reading of 101 becomes 50 steps, about 99 microns.
         int encoderZSteps = GetEncoderPositionZ() / 2; // we're using two pulses per tail
         return ConvertZStepsToMicrons(encoderZSteps);
      }

      /// <summary>
      /// Thin wrapper around method of same name in IAccelCtrlCommands 
      /// </summary>
      /// <param name="axis">The axis from which to get the home switch state.</param>
      /// <returns></returns>
      private RobotEnums.HomeSwitchState GetHomeSwitchState(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetHomeSwitchState(axis);
      }

      #endregion

      #region IFluidicsDevice Members

      public void Shutdown()
      {
         // The robot is moved to the origin only when it has been homed, because MoveTo needs
         // homed state; otherwise shutdown leaves the axes where they are.
         if ((m_readiness & RobotEnums.Readiness.Homed) == RobotEnums.Readiness.Homed)
         {
            MoveToOrigin();
         }
      }

      public void Disconnect()
      {
         if ((m_readiness & RobotEnums.Readiness.Connected) == RobotEnums.Readiness.Connected)
            m_accelCtrl.Disconnect();

         // Readiness is cleared unconditionally, so Configured and Homed are dropped and must be
         // redone after reconnecting.
         m_readiness = RobotEnums.Readiness.NotConnected;
      }

      #endregion

      #region IDisposable Members

      /// <summary>
      /// Implements IDisposable. Disposes the motion controller commands object.
      /// </summary>
      public void Dispose()
      {
         // Only the controller object is disposed; the connection state is left as it is.
         if (m_accelCtrl == null)
            return;

         m_accelCtrl.Dispose();
      }

      #endregion

      /// <summary> 
      /// Waits for the robot to signal that it has completed its move. 
      /// </summary>
      public void WaitForMoveComplete(RobotEnums.Axis axis)
      {
         int waitsMade = 0;
         // The loop polls every 10 ms and gives up after about 1000 polls, roughly 10 seconds plus
         // the time spent on status calls; longer moves need a larger limit.
         while (GetMotorStatus(axis) == RobotEnums.MotorStatus.Busy)
         {
            if (waitsMade++ > 1000)
               throw new TimeoutException(LOC.GET("ErrRobotMoveTimeout"));

            Thread.Sleep(10);
         }

         return;
      }

      public void SetEncoder(RobotEnums.Axis axis, RobotEnums.EncoderState state, RobotEnums.EncoderDirectionPolarity direction)
      {
         m_accelCtrl.SetEncoderState(axis, state);
         m_accelCtrl.SetEncoderDirPolarity(axis, direction);
      }

      public void SetEncoderMonitor(RobotEnums.Axis axis, RobotEnums.EncoderMonitorState state, uint timerInterval = 10, uint minChangePulses = 5, uint errorCounts = 3)
      {
         m_accelCtrl.SetEncoderMonitorState(axis, state);
         if (state == RobotEnums.EncoderMonitorState.Enable)
         {
            m_accelCtrl.SetEncoderMonitorTimer(axis, timerInterval);
            m_accelCtrl.SetEncoderMonitorMinChangePulses(axis, minChangePulses);
            m_accelCtrl.SetEncoderMonitorErrorCounts(axis, errorCounts);
         }
      }

      public void SetMotorCurrents(RobotEnums.Axis axis, uint moveCurrent, uint holdCurrent)
      {
         m_accelCtrl.SetMoveCurrent(axis, moveCurrent);
         m_accelCtrl.SetHoldCurent(axis, holdCurrent);
      }

      /// <summary>
      /// Sets the motor speeds and profile, all zero decelerate to stop, zero
      /// acceleration for stop and standby, the exception being homing when all
      /// are configurable.
      /// </summary>
      /// <param name="axis">The axis to which to assign the speeds.</param>
      /// <param name="profileMode">The profile mode to assign to the axis.</param>
      /// <param name="startingSpeed">The start speed to assign to the axis.</param>
      /// <param name="maxSpeed">The maximum speed to which to assign the axis.</param>
      /// <param name="acceleration">The acceleration to assign to the axis.</param>
      /// <param name="deceleration">The deceleration to assign to the axis.</param>
      /// <param name="jerk">The jerk do assign to the axis.</param>
      public void SetMotorProfile(RobotEnums.Axis axis, RobotEnums.ProfileMode profileMode, uint startingSpeed, uint maxSpeed,
         uint acceleration, uint deceleration, uint jerk)
      {
         // The starting speed may not exceed the maximum speed; equal values are allowed.
         if (startingSpeed > maxSpeed)
            throw new ArgumentException(LOC.GET("ErrRobotInvalidSpeeds"));

         m_accelCtrl.SetProfileMode(axis, profileMode);
         m_accelCtrl.SetStartingSpeed(axis, startingSpeed);
         m_accelCtrl.SetMaxSpeed(axis, maxSpeed);
         m_accelCtrl.SetAcceleration(axis, acceleration);
         m_accelCtrl.SetDeceleration(axis, deceleration);
         m_accelCtrl.SetJerk(axis, jerk);
      }

      #region motor commands

      #region Get*

      public uint GetMotorPosition(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetMotorPosition(axis);
      }
      public uint GetMaxSpeed(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetMaxSpeed(axis);
      }

      public uint GetAcceleration(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetAcceleration(axis);
      }

      public uint GetDeceleration(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetDeceleration(axis);
      }

      public uint GetJerk(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetJerk(axis);
      }

      public uint GetHomeTimeout(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetHomeTimeout(axis);
      }

      public Point GetMotorXYPositionInMicrons()
      {
         int motorXPosition = (int)GetMotorPosition(RobotEnums.Axis.X);
         int motorYPosition = (int)GetMotorPosition(RobotEnums.Axis.Y);

         return ConvertXYStepsToMicrons(new Point(motorXPosition, motorYPosition));
      }

      public int GetMotorZPositionInMicrons()
      {
         int motorZPosition = (int)GetMotorPosition(RobotEnums.Axis.Z);

         return ConvertZStepsToMicrons(motorZPosition);
      }

      public RobotEnums.MicroStepMode GetMicroStepMode(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetMicroStepMode(axis);
      }

      public int GetNumberOfMissedMicrons(RobotEnums.Axis axis)
      {
         int missedSteps = m_accelCtrl.GetNumberOfMissedSteps(axis);
         switch (axis)
         {
            case RobotEnums.Axis.X:
               // X and Y convert directly from steps to micrometres, the same arithmetic as
               // ConvertXYStepsToMicrons; for example 100 missed steps give 1747 microns.
               return (int)Math.Round((missedSteps * m_xMmPerStep) * GlobalVariables.MillimeterToMicron);
            case RobotEnums.Axis.Y:
               return (int)Math.Round((missedSteps * m_yMmPerStep) * GlobalVariables.MillimeterToMicron);
            case RobotEnums.Axis.Z:
               return ConvertZStepsToMicrons(missedSteps);
         }

         // Reached only for an axis value that is not X, Y or Z.
         throw new ArgumentOutOfRangeException(LOC.GET("ErrRobotAxis"), LOC.GET("ErrRobotInvalidAxis"));
      }

      public uint GetMoveCurrent(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetMoveCurrent(axis);
      }

      public uint GetHoldCurrent(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetHoldCurrent(axis);
      }

      public RobotEnums.ProfileMode GetProfileMode(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetProfileMode(axis);
      }

      public uint GetStartingSpeed(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetStartingSpeed(axis);
      }

      public int GetEncoderPosition(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetEncoderPosition(axis);
      }

      public RobotEnums.EncoderState GetEncoderState(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetEncoderState(axis);
      }

      public RobotEnums.MotorStatus GetMotorStatus(RobotEnums.Axis axis)
      {
         return m_accelCtrl.GetMotorStatus(axis);
      }

      public bool IsPositiveLimitActive(RobotEnums.Axis axis)
      {
         return m_accelCtrl.IsPositiveLimitActive(axis);
      }

      public bool IsNegativeLimitActive(RobotEnums.Axis axis)
      {
         return m_accelCtrl.IsNegativeLimitActive(axis);
      }
      #endregion Get*
      #endregion motor commands

      private Point ConvertXYMicronsToSteps(Point xyMicrons)
      {
         // For example 2000 microns divided by 17.47274 microns per step is 114.46, which rounds
         // to 114 steps.
         int xSteps = (int)Math.Round(xyMicrons.X / (GlobalVariables.MillimeterToMicron * m_xMmPerStep));
         int ySteps = (int)Math.Round(xyMicrons.Y / (GlobalVariables.MillimeterToMicron * m_yMmPerStep));

         return new Point(xSteps, ySteps);
      }

      private uint ConvertMicronsToZSteps(int micronsZ)
      {
         // Negative microns yield a negative double whose conversion to uint is not meaningful;
         // callers pass values within 0 to MAX_Z_MOVE_DIST.
         return (uint)Math.Round(micronsZ / (GlobalVariables.MillimeterToMicron * m_zMmPerStep));
      }

      internal Point ConvertXYStepsToMicrons(Point steps)
      {
         int x = (int)Math.Round(steps.X * m_xMmPerStep * GlobalVariables.MillimeterToMicron);
         int y = (int)Math.Round(steps.Y * m_yMmPerStep * GlobalVariables.MillimeterToMicron);

         return new Point(x, y);
      }

      internal int ConvertZStepsToMicrons(int steps)
      {
         // For example 37795 steps times 1.9843748 microns per step gives 75000 microns.
         return (int)Math.Round(steps * m_zMmPerStep * GlobalVariables.MillimeterToMicron);
      }

      /// <summary>
      /// Ensures the robot has at least been connected and throwns and exception
      /// otherwise.
      /// </summary>
      /// <param name="callingMethodName">
      /// The name of the method that calls this method or some description, this
      /// info will be part of the exception message.
      /// </param>
      private void CheckConnected(string callingMethodName)
      {
         // The check uses bit flags so the later states can be added on top of Connected.
         if ((m_readiness & RobotEnums.Readiness.Connected) != RobotEnums.Readiness.Connected)
            throw new InvalidOperationException(string.Format(LOC.GET("ErrRobotCheckConnected"), callingMethodName));
      }

      /// <summary>
      /// Ensures the robot is both connected and configured, throwns an exception
      /// otherwise.
      /// </summary>
      /// <param name="callingMethodName">
      /// The name of the method that calls this method or some description, this
      /// info will be part of the exception message.
      /// </param>
      private void CheckConfigured(string callingMethodName)
      {
         CheckConnected(callingMethodName);
         if ((m_readiness & RobotEnums.Readiness.Configured) != RobotEnums.Readiness.Configured)
            throw new InvalidOperationException(string.Format(LOC.GET("ErrRobotCheckConfigured"), callingMethodName));
      }

      /// <summary>
      /// Ensures the robot is connected, configured and homed, throwns an exception
      /// otherwise.
      /// </summary>
      /// <param name="callingMethodName">
      /// The name of the method that calls this method or some description, this
      /// info will be part of the exception message.
      /// </param>
      private void CheckHomed(string callingMethodName)
      {
         // Each check calls the one below it, so homed implies configured and connected.
         CheckConfigured(callingMethodName);
         if ((m_readiness & RobotEnums.Readiness.Homed) != RobotEnums.Readiness.Homed)
            throw new InvalidOperationException(string.Format(LOC.GET("ErrRobotCheckHomed"), callingMethodName));
      }
   }
}
