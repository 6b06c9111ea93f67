using System;
using System.Threading;

using FenteRia;

using Mango.Serialization;

using Scanner.Hardware;

namespace Lego.Hardware
{
  /// <summary>
  /// The Z stage is used to drive the microscope objective up and down between locations in Z.
  /// The motor has to be commutated once after power on, before the stage can be homed.
  /// Homing drives the stage into its negative limit and captures the position there.
  /// </summary>
  [MangoSerializationAttribute(SerializeAs = "ZStage")]
  public class ZStage : Scanner.Hardware.ZAxis
  {


    #region Constructors

    public ZStage()
    {
      // Set before anything else because the builder reads the board and axis numbers ahead of the
      // subclass constructor body.
      BoardNumber = SlideScannerUtils.ZStageEndPoint.ChipID; // because it is referenced in the builder before subclass constructor
      AxisNumber = SlideScannerUtils.ZStageEndPoint.AxisID; // used by builder before subclass constructor

      Name = "ZStage";

      // the encoder has 50nm resolution
      MicronsPerCount = 50d / 1000d;

      NominalFocusMmFromIndex = 9.2d;

      // Three mm at 20000 counts per mm is 60000 counts.
      m_mechanismStatusFocusingOffsetCounts = MMToCounts(3);

      DefaultSpeedMmPerSecond = 80d;
      DefaultAccelMmPerSecond2 = 400d;

      // Copies the base limits into the working fields so the defaults above stay inside them.
      m_accelLimitMicronsPerSecond2 = AccelLimitMicronsPerSecond2;
      m_speedLimitMicronsPerSecond = SpeedLimitMicronsPerSecond;
    }

    #endregion Constructors

    #region Parameterization

    /// <summary>
    /// Encoder counts in one electrical phase period of the motor; every phase calculation below is
    /// taken modulo this value.
    /// </summary>
    protected override UInt16 PhaseCountsPeriod
    {
      get
      {
        return 9531;
      }
    }

    /// <summary>
    /// Microstep count used when defining home position.
    /// </summary>
    protected override UInt16 HomeCommutationPhase
    {
      get
      {
        return 5000;
      }
    }


    protected override int FarthestAwayPositionCounts
    {
      get
      {
        // Assumes Limits has been set by DefineLimits, which happens only during homing.
        return Limits.Max;
      }
    }

    /// <summary>
    /// The limit sensors are only sensed while this is set (during commutation and homing).
    /// </summary>
    bool _debug_IsCommutating = true;

    /// <summary>
    /// Signal mask setting for sensing the negative limit
    /// </summary>
    private PMDSignalMask SensingNegativeLimitSignalMask()
    {
      // Outside commutation and homing the mask is None, so a limit move would not be stopped by
      // the sensor.
      if (_debug_IsCommutating)
        return PMDSignalMask.NegativeLimitMask;

      return PMDSignalMask.None;
    }

    /// <summary>
    /// Signal mask setting for sensing the positive limit
    /// </summary>
    /// <returns></returns>
    private PMDSignalMask SensingPositiveLimitSignalMask()
    {
      if (_debug_IsCommutating)
        return PMDSignalMask.PositiveLimitMask;

      return PMDSignalMask.None;
    }

    public bool AtNegativeLimit
    {
      get
      {
        // Reading the limit state is only allowed while the flag is set; callers set it around the
        // read and restore it afterwards.
        if (!_debug_IsCommutating)
          throw new InvalidOperationException("the out C3 must be mirrored in as an input for this to work");

        return PMDUtils.PMDSignalStatus(AxisController, SensingNegativeLimitSignalMask());
      }
    }

    public bool AtPositiveLimit
    {
      get
      {
        if (!_debug_IsCommutating)
          throw new InvalidOperationException("the out C3 must be mirrored in as an input for this to work");

        return PMDUtils.PMDSignalStatus(AxisController, SensingPositiveLimitSignalMask());
      }
    }


    internal double MechanismMmFromIdealNominalFocus
    {
      get
      {
        // Zero when the nominal focus equals the 9.2 mm default that the constructor sets.
        return NominalFocusMmFromIndex - 9.2;
      }
    }


    protected override short EngagedMotorBias
    {
      get { return 0; }
    }

    protected override short DisengagedMotorBias
    {
      get { return 0; }
    }


    #endregion Parameterization



    #region Hardware Control

    protected override void ConfigureMotorParameters()
    {
      // 1000 / 0.05 gives 20000 counts per mm; the value is rounded so that floating point error
      // does not truncate it to 19999.
      m_countsPerMM = (int)System.Math.Round(1000.0 / MicronsPerCount); // 0.00005mm/count * 1000 um/mm = 20 counts/um

      m_trackPars.SettleTimeMs = 25;
      m_trackPars.SettleWindow = 3000;
      m_trackPars.TrackingWindow = 10000;
      // The largest non-negative Int32, so this limit cannot trip while the base class configures
      // the axis.
      m_trackPars.PositionErrorLimit = Int32.MaxValue;

      m_focPars.ProportionalGain = 975;
      m_focPars.IntegralGain = 2000;
      m_focPars.IntegralSumLimit = 16383;

      m_positionServoPars.ProportionalGain = 250;
      m_positionServoPars.IntegralGain = 1200;
      m_positionServoPars.IntegralSumLimit = 100000;
      m_positionServoPars.DerivativeGain = 550;
      m_positionServoPars.DerivativeTime = 1;
      m_positionServoPars.OutputGain = 3000;
      m_foldbackPars.ContinuousCurrentLimit = 2.9;
      m_foldbackPars.EnergyLimit = 762.3;

      m_totalTravelMM = 30;

      // Runs before the base configuration, which uses the parameters filled in above.
      AxisController.SetAxisOutMask(PMDAxisNumber.Axis3, PMDAxisOutRegister.Out2, 0, 0);

      base.ConfigureMotorParameters();
    }

    protected override void ConfigureMotionProfiles()
    {
      // default acceleration, deceleration and speed for this axis; the base profiles are not used
      DefaultMotionProfile = new MotionProfile(
          MMToCounts(DefaultAccelMmPerSecond2),
          MMToCounts(DefaultAccelMmPerSecond2),
          0,
          MMToCounts(DefaultSpeedMmPerSecond),
          PMDProfileMode.Trapezoidal);

      // Values are raw counts. At 20000 counts per mm, 400000 is 20 mm per unit of speed.
      HomingProfile = new MotionProfile(
        3000000,
        3000000,
        0,
        400000,
        PMDProfileMode.Trapezoidal);

    }

    internal override void ReleaseMotor()
    {
      SafelyDisableMotor();
    }

    /// <summary>
    /// Commutate the axis. This can only be done once after power on.
    /// </summary>
    public override void CommutateMotor()
    {
      // Commutation sets the phase relation between rotor and encoder, so a second run would
      // overwrite a phase that homing has already fixed.
      if (m_commutationPerformed)
      {
        throw new InvalidOperationException("Z Stage can only be commutated at power on");
      }

      // The limit sensors are read during commutation, and they are only read while this flag is
      // set.
      _debug_IsCommutating = true;
      AxisController.ResetEventStatus(0);

      var position = AxisController.Position;

      // no bias and a safe drive limit during commutation
      AxisController.MotorBias = 0;
      // Caps the motor output while the rotor is driven open loop, before the phase is known.
      AxisController.MotorLimit = 20000;

      Log.TraceDebug("CommutateMotor(): commutate to absolute position 0");
      CommutateToPosition();

      EnableMotor();

      // Cleared before the position error is cleared. From here on the limit properties throw
      // until a homing step sets the flag again.
      _debug_IsCommutating = false;

      AxisController.ClearPositionError();

      AxisController.Update();

      m_commutationPerformed = true;
    }

    internal void MoveToBottomBeforeHoming()
    {
      //Jump ahead if we are already past the negative limit (happens
      //after commutation for instance)
      bool cacheCommutating = _debug_IsCommutating;
      try
      {
        // The flag is forced on so AtNegativeLimit and the limit mask work, and the finally block
        // restores the caller's value even if the move throws.
        _debug_IsCommutating = true;

        if (AtNegativeLimit)
          return;

        // push down all the way to the limit
        MoveIntoLimit(
          SensingNegativeLimitSignalMask(),
          MMToCounts(m_totalTravelMM),
          HomingProfile,
          PMDBreakpointAction.AbruptStop);
      }
      finally { _debug_IsCommutating = cacheCommutating; }
    }

    protected override void PerformHomeImpl()
    {
      // Homing needs a commutated motor.
      ValidateCommutation();

      DriveToNegativeLimit();

      TraceDebugHome();

      // Captures at the encoder index pulse, so zero is tied to the index mark and does not rely
      // on the repeatability of the limit switch.
      AxisController.CaptureSource = PMDCaptureSource.Index;

      EnablePositionCapture();

      int readSinglePosition;

      // stop the move as soon as a position has been captured
      using (var breakpoint = m_breakpointManager.GetBreakpoint(BoardNumber))
      {
        // A smooth stop on the capture event ends the sweep at the index. The breakpoint is
        // released when the using block ends.
        SetBreakpointOnEventChanged(
            PMDBreakpointAction.SmoothStop, PMDEventMask.CaptureReceived, PMDEventMask.CaptureReceived, breakpoint);
        Log.TraceDebug("PerformHomeImpl(): CaptureEncoder");
        // The target is a full travel length in the negative direction. It is only a bound,
        // because the capture breakpoint normally stops the move first.
        MoveAbsolute(
            -MMToCounts(m_totalTravelMM), HomingProfile, false);
      }

      Log.TraceDebug("ReadCapturedPosition");
      readSinglePosition = ReadCapturedPosition();

      Log.TraceDebug("PerformHomeImpl(): attributed readSinglePosition");

      // Moves back onto the captured index so that the home phase and zero position are applied
      // exactly there.
      MoveAbsolute(readSinglePosition, HomingProfile, false);

      // Must match CalculateCommutationPosition, which offsets every phase from
      // HomeCommutationPhase.
      AxisController.PhaseAngle = HomeCommutationPhase;

      // the captured position becomes the zero position
      AxisController.ActualPosition = 0;

      // to ensure that not exceed the position error limit during the autofocus  move.
      AxisController.PositionErrorLimit = (uint)MMToCounts(0.200);
      #region Config Home
      m_indexPos = 0;
      // -ve is towards specimen, metric is in mm
      m_engagedPositionCounts = -1 * MMToCounts(-2.3);
      m_nominalFocusCounts = -1 * MMToCounts(NominalFocusMmFromIndex);
      m_safePosition = -1 * MMToCounts(-2.3);
      // 20000 / 1000 gives a settle window of 20 counts, which is 1 micron.
      AxisController.SettleWindow = (ushort)(m_countsPerMM / 1000);
      // Switches capture back to the home signal once the index has been used.
      AxisController.CaptureSource = PMDCaptureSource.Home;
      // set the stage limits in terms of counts (ie microsteps)
      DefineLimits();
      #endregion
      MoveToHomeImpl();
    }

    private void TraceDebugHome()
    {
      Log.TraceDebug("PerformHomeImpl()");
      Log.TraceDebug("PerformHomeImpl(): ActualPosition=" + AxisController.ActualPosition);
    }

    internal int MotorCommand
    {
      get { return AxisController.ActiveMotorCommand; }

    }

    internal int MotorLimit
    {
      get { return AxisController.MotorLimit; }

    }

    /// <summary>
    /// drive the stage to the negative limit, so that we can determine the zero position.
    /// </summary>
    internal void DriveToNegativeLimit()
    {
      bool cacheCommutating = _debug_IsCommutating;
      try
      {
        _debug_IsCommutating = true;

        // Already there: move off the limit first
        if (AtNegativeLimit)
          MoveFromLimit(
              SensingNegativeLimitSignalMask(),
              MMToCounts(-20),
              HomingProfile,
              PMDBreakpointAction.AbruptStop);

        // Before limits exist the move covers the full 30 mm. After that it covers only the
        // distance down to Limits.Min.
        MoveIntoLimit(
            SensingNegativeLimitSignalMask(),
            Limits.IsEmpty ?
              MMToCounts(m_totalTravelMM) :
            AxisController.ActualPosition - Limits.Min,
            HomingProfile,
            PMDBreakpointAction.AbruptStop);
      }
      finally { _debug_IsCommutating = cacheCommutating; }
    }

    /// <summary>
    /// Sets the travel limits of the stage relative to the home position.
    /// </summary>
    internal void DefineLimits()
    {
      // The range is -17 mm to +8.4 mm, which at 20000 counts per mm is -340000 to 168000 counts
      // from home.
      Limits = new Range<int>(-1 * MMToCounts(20 - 3), -1 * MMToCounts(-8.4));
    }

    protected override void MoveToHomeImpl()
    {
      MoveAbsolute(0, DefaultMotionProfile, false);
    }

    private void CommutateToPosition()
    {
      if (AtNegativeLimit)
      {
        Log.TraceDebug("CommutateToPosition(): At negative limit ");

        // When the stage starts on a limit, that limit's known location is used directly as the
        // commutation start.
        CommutateIfInSafePosition(-8.55);
      }
      else if (AtPositiveLimit)
      {
        Log.TraceDebug("CommutateToPosition(): At positive limit ");

        CommutateIfInSafePosition(15.65);
      }
      else
      {
        Log.TraceDebug("CommutateToPosition(): At neither limit");

        // When the stage is on neither limit, the rotor is locked near 0 mm and then stepped down
        // until the negative limit or -7.5 mm.
        CaptureForcerAtLocation(0);

        CommutateToSafePosition(0);

        CommutateIfInSafePosition(-7.5);
      }

      // Sets the maximum limit first, then tightens it to 0.2 mm once commutation is finished.
      AxisController.PositionErrorLimit = int.MaxValue;
      AxisController.PositionErrorLimit = (uint)MMToCounts(0.200);
    }

    /// <summary>
    /// Drives the motor open loop with a slowly rising command at the phase of the given location,
    /// so that the rotor locks onto that phase.
    /// </summary>
    /// <returns>the limit that the stage ended up at, if any</returns>
    internal PMDSignalMask CaptureForcerAtLocation(double positionMm)
    {
      int phase = CalculateForcerPhase(positionMm);

      // The encoder is switched off so the motor is driven purely open loop by the phase angle.
      AxisController.EncoderSource = PMDEncoderSource.None;
      AxisController.OperatingMode = PMDOperatingModeMask.AxisEnabledMask | PMDOperatingModeMask.MotorOutputEnabledMask;

      ushort commandStep = 323;

      Log.TraceDebug("CaptureForcerAtLocation(): position {0} mm, phase {1}", positionMm, phase);

      int motorCommand = 2048;
      // The command ramps over 20 steps of 323, from 2048 to 8185, for about 4 seconds in total,
      // so the rotor locks onto the phase without jumping.
      for (int i = 0; i < 20; i++)
      {
        AxisController.MotorCommand = (short)motorCommand;
        AxisController.PhaseAngle = (ushort)phase;
        AxisController.Update();

        motorCommand += commandStep;
        Thread.Sleep(200);
      }

      if (AtNegativeLimit)
        return PMDSignalMask.NegativeLimitMask;

      if (AtPositiveLimit)
        return PMDSignalMask.PositiveLimitMask;

      return PMDSignalMask.None;
    }

    /// <summary>
    /// Steps the forcer phase downward in 2mm steps until the negative limit is reached or -7.5mm is passed.
    /// </summary>
    private void CommutateToSafePosition(double startPositionMm)
    {
      // From 0 the steps are 0, -2, -4 and -6. The next step, -8, is below -7.5, so the loop stops
      // there.
      for (double positionMm = startPositionMm; positionMm >= -7.5; positionMm -= 2d)
      {
        AxisController.PhaseAngle = (ushort)CalculateForcerPhase(positionMm);
        Thread.Sleep(250);

        if (AtNegativeLimit)
          return;
      }
    }

    /// <summary>
    /// Phase that pulls the rotor towards the given location (three quarters of a period ahead of its commutation phase).
    /// </summary>
    private int CalculateForcerPhase(double positionMm)
    {
      int commutationPosition = CalculateCommutationPosition(positionMm);
      // Adding three quarters of a period sets the forcer phase 90 electrical degrees away from
      // the commutation phase. For example, with commutation phase 0 the forcer phase is 7148.
      return (commutationPosition + 3 * PhaseCountsPeriod / 4) % PhaseCountsPeriod;
    }

    /// <summary>
    /// Commutation phase of the given location, relative to the home commutation phase.
    /// </summary>
    private int CalculateCommutationPosition(double positionMm)
    {
      // One period covers 30.5 mm. At 0 mm this gives (5000 + 9531) % 9531, which is 5000, the
      // home phase. Positions past 30.5 mm make the term negative, and % can then return a
      // negative result.
      return (HomeCommutationPhase + (int)((1d - positionMm / 30.5) * PhaseCountsPeriod)) % PhaseCountsPeriod;
    }

    private void CommutateIfInSafePosition(double startPositionMm)
    {
      // Maximum error limit so that overwriting the position below cannot raise a following-error
      // fault.
      AxisController.PositionErrorLimit = int.MaxValue;

      ushort commutationPosition = (ushort)CalculateCommutationPosition(startPositionMm);
      var startPositionCounts = MMToCounts(startPositionMm);


      Log.TraceDebug(
        "Name " + Name +
        ", PhaseCommand=" + commutationPosition +
        ", PositionCommand=" + startPositionCounts);

      // motor off
      AxisController.MotorCommand = 0;

      AxisController.Update();

      // The encoder is switched back on before the phase and position are written, so closed-loop
      // control starts from them.
      AxisController.EncoderSource = PMDEncoderSource.Incremental;

      AxisController.PhaseAngle = commutationPosition;

      // the current location becomes the given start position
      AxisController.ActualPosition = startPositionCounts;

      //set position still appears to trigger position errors in the motor controller
      AxisController.ClearPositionError();
      AxisController.Update();

      // The loops are enabled last, after the phase, the position and the cleared error are all in
      // place.
      AxisController.OperatingMode =
        PMDOperatingModeMask.AxisEnabledMask |
        PMDOperatingModeMask.MotorOutputEnabledMask |
        PMDOperatingModeMask.PositionLoopEnabledMask |
        PMDOperatingModeMask.TrajectoryEnabledMask;

      Log.TraceDebug("Value of Motor = " + Name);
    }



    #endregion Hardware Control


    #region Implements IAcceptSerializer

    /// <summary>
    /// Serialization and Deserialization
    /// </summary>
    /// <param name="ser"></param>
    public override void Serialize(Serializer ser)
    {
      // Version 2 is written ahead of the base data. Deserialize reads it first.
      ser.Serialize(2, "ZStageVersion");
      base.Serialize(ser);
    }

    public override void Deserialize(Serializer ser)
    {
      var version = ser.Deserialize<int>("ZStageVersion");
      // Data older than version 2 goes through the version-aware base reader.
      if (version < 2)
        base.DeserializeImpl(ser, version);
      else
        base.Deserialize(ser);

      switch (version)
      {
        case 1:
        case 2:
          break;
        default:
          // Rejects versions other than 1 and 2, which includes negative or zero values, after the
          // base data has already been read.
          throw SerializerUtilities.MakeBadVersionException(this, version, "Lego.Hardware.ZStage");
      }
    }


    #endregion
  }

}
