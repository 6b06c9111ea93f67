/*
 * A scope without hardware, where every device hook is an empty override, so base class logic runs
 * without any I/O. Serialization writes version 1 before the base data, and reading requires that
 * version first.
 */
namespace Dralaren.Acquisition {
  using System;
  using FenteRia;

  using Mango.Serialization;

  [MangoSerialization(SerializeAs = "SimulatorScope")]
  public partial class SimulatedScope : Scope {
    const string serializationVersionName = "SimulatedScope_Version";
    /// <summary>
    /// The lamp range goes to the base, and the name is fixed.
    /// </summary>
    public SimulatedScope(Range<int> transLampRange) : base(transLampRange) {
      Name = "Simulated";
    }

    protected override void MakeSafeToInitializeImpl() { }
    protected override void InitializeAfterConnectImpl() { }
    protected override void ShutdownBeforeDisconnectImpl() { }

    protected override void SelectFilterImpl(int position) { }
    protected override void SelectObjectiveImpl(int position) { }

    protected override void SetShutterStateImpl(ShutterState s) { }
    protected override void SetTransLampImpl(LampState s) { }

    protected override void ConnectImpl() { }
    protected override void DisconnectImpl() { }

    protected override void SetUserControlsEnabledImpl(bool enabled) { }

    public override void Serialize(Serializer ser) {
      ser.Serialize(1, serializationVersionName);
      base.Serialize(ser);
    }
    /// <summary>
    /// Any stored version other than 1 throws before base data is read, so version 1 is the only
    /// accepted format.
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
