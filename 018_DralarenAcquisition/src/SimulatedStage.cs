/*
 * A stage with no hardware that keeps its position in stage counts in a field. Moves overwrite
 * that field at once and sleep 10 ms to mimic motion. User coordinates and counts are converted in
 * both directions by base class mapping methods, and reads map the stored counts back. Home is a
 * stored count position that `DoMakeCurrentPositionHome` captures and `DoHomeStage` restores. Test
 * hooks set XY user limits, move without validation and report whether nominal focus was
 * requested.
 */
namespace Dralaren.Acquisition {
  using System;
  using System.Drawing;
  using System.Threading;

  using FenteRia;

  using Mango.Serialization;

  [MangoSerialization(SerializeAs = "SimulatedStage")]
  public partial class SimulatedStage : Stage {
    const string serializationVersionName = "SimulatedStage_Version";
    protected PointD_3D m_positionStageCounts;
    /// <summary>
    /// Stays `Empty` until `DoMakeCurrentPositionHome` stores the current counts.
    /// </summary>
    protected PointD_3D m_homePosition = PointD_3D.Empty;
    protected bool m_wasMakeNominalFocusCalled;
    private bool m_joystickEnabled;

    /// <summary>
    /// Speed and acceleration ranges handed to the base; Z ranges are a tenth of the XY ones.
    /// </summary>
    private static MotionParameterLimits simulatedMotionParameterLimits =
      new MotionParameterLimits(
        xySpeed: new Range<double>(10000, 100000),
        zSpeed: new Range<double>(1000, 10000),
        xyAccel: new Range<double>(50000, 500000),
        zAccel: new Range<double>(5000, 50000));

    public SimulatedStage(SlideOrientation orientation)
      : base(simulatedMotionParameterLimits, orientation) {
      Name = "Simulated";
      // One count per unit on each axis.
      StepSize = new PointD_3D(x: 1, y: 1, z: 1);
    }

    internal void SetOrientationForTest(bool isPortraitOrientation) {
      // Both rectangles start at (-5000, -5000). Portrait spans x -5000 to 30000 and y -5000 to
      // 80000, and landscape swaps the extents.
      var userRange = isPortraitOrientation
        ? new Rectangle(-5000, -5000, 35000, 85000)
        : new Rectangle(-5000, -5000, 85000, 35000);
      SetUserLimitsForTest(userRange);
    }

    internal void SetUserLimitsForTest(Rectangle limits) {
      SetUserLimitsXY(limits);
    }

    // Synchronous move to position.
    internal void DriveToLocationForTest(PointD position) {
      // Unlike `DoMoveXY`, `ValidateXYPosition` is not called.
      var counts = MapUserPositionToStageCounts(position);
      MoveXYTestImpl(counts, sleepToSimulateMotion: true);
    }

    public bool WasMakeNominalFocusCalledForTest() {
      return m_wasMakeNominalFocusCalled;
    }

    protected override void ConnectImpl() {
      /* Nothing to do */
    }

    protected override void MakeSafeToInitializeImpl() {
      /* Nothing to do */
    }

    protected override void InitializeAfterConnectImpl() {
      /* Nothing to do */
    }

    protected override void ShutdownBeforeDisconnectImpl() {
      /* Nothing to do */
    }

    protected override void DisconnectImpl() {
      /* Nothing to do */
    }

    protected override void DoStartUp() {
    }

    protected override void DoShutdown() {
    }

    /// <summary>
    /// Returns the stored counts as they are, and `DoGetXYZ` builds the user position from them.
    /// </summary>
    protected override PointD_3D GetCurrentPositionInStageCounts() {
      return m_positionStageCounts;
    }

    protected override PointD_3D DoGetXYZ() {
      return MapStageCountsToUserPosition(GetCurrentPositionInStageCounts());
    }

    protected override void DoMakeCurrentPositionHome() {
      m_homePosition = GetCurrentPositionInStageCounts();
    }

    protected override void DoMakeCurrentZPositionNominal() {
      // Only sets the flag, and the Z position is not changed.
      m_wasMakeNominalFocusCalled = true;
    }
    protected override void DoHomeStage() {
      // All three axes come back from the stored home counts.
      m_positionStageCounts = m_homePosition;
      // Simulate the time taken for the homing operation to complete.
      Thread.Sleep(10);
    }

    protected override void DoMoveToLoadPosition() {
      MoveToHomePosition();
      // Z is set to 0 counts directly, without mapping from a user height.
      MoveZTestImpl(0, sleepToSimulateMotion: true);
    }

    protected override void DoMoveXYZ(PointD_3D p) {
      // XY moves before Z is validated, so a rejected Z still leaves the XY move applied.
      DoMoveXY(p.XY);
      DoMoveZ(p.Z);
    }
    protected override void DoMoveXY(PointD p) {
      ValidateXYPosition(p);
      var counts = MapUserPositionToStageCounts(p);
      MoveXYTestImpl(counts, sleepToSimulateMotion: true);
    }
    protected override void DoMoveZ(double Z) {
      ValidateZPosition(Z);
      var counts = MapUserHeightToStageCounts(Z);
      MoveZTestImpl(counts, sleepToSimulateMotion: true);
    }

    protected override void MoveToStageCountsXY(PointD counts) {
      MoveXYTestImpl(counts, sleepToSimulateMotion: true);
    }

    /// <summary>
    /// Replaces XY and keeps the current Z count.
    /// </summary>
    private void MoveXYTestImpl(PointD counts, bool sleepToSimulateMotion) {
      // Set the stage position.
      m_positionStageCounts = new PointD_3D(counts, m_positionStageCounts.Z);
      if(sleepToSimulateMotion) {
        // Simulate the time taken for the XY move to complete.
        Thread.Sleep(10);
      }
    }

    /// <summary>
    /// Replaces Z and keeps the current XY counts.
    /// </summary>
    private void MoveZTestImpl(double counts, bool sleepToSimulateMotion) {
      // Set the focus position.
      m_positionStageCounts = new PointD_3D(m_positionStageCounts.XY, counts);
      if(sleepToSimulateMotion) {
        // Simulate the time taken for the Z move to complete.
        Thread.Sleep(10);
      }
    }
    /// <summary>
    /// Only stores the value, with no other effect in this class.
    /// </summary>
    public override bool JoystickEnabled {
      get {
        return m_joystickEnabled;
      }
      set {
        m_joystickEnabled = value;
      }
    }

    public override void Serialize(Serializer ser) {
      ser.Serialize(1, serializationVersionName);
      base.Serialize(ser);
    }
    /// <summary>
    /// Accepts only version 1; any other value throws before base data is read.
    /// </summary>
    public override void Deserialize(Serializer ser) {
      int version = ser.Deserialize<int>(serializationVersionName);
      if(version == 1) {
        base.Deserialize(ser);
      }
      else {
        throw new ArgumentOutOfRangeException("version",
          string.Format("Unsupported serialization version - {0}", version));
      }
    }
  }
}
