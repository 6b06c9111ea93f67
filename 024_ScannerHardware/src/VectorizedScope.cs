/*
 * Provides a scope base whose motion axes and command-processor connections come from two
 * overridable lists, both empty here. AttachConnection hands one shared DspController to each
 * connection, ConnectImpl configures all axes in parallel and DisconnectImpl shuts them down in
 * parallel. Derived classes only list their parts and inherit this lifecycle. The filter,
 * objective, shutter and lamp hooks do nothing here. The slot-index selectors call the filter or
 * objective hook, then the matching UndefineCurrent method. Serialization prefixes the base Scope
 * data with this class's own version number.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mango.Serialization;
using Dralaren.Acquisition;
using Scanner.Hardware.Communication;

namespace Scanner.Hardware
{
    /// <summary>
    /// Base scope whose devices are driven through motion axes and shared connections.
    /// </summary>
    public abstract class VectorizedScope : Scope, IComplexSetup
    {
        public VectorizedScope()
        {
            Name = "EArm/InvertedHMD";
        }

        /// <summary>
        /// Empty by default, so connect and disconnect do nothing unless a derived class overrides
        /// this.
        /// </summary>
        protected virtual IEnumerable<IMotionAxis> AllAxes
        {
            get { return new IMotionAxis[0]; }
        }

        /// <summary>
        /// Empty by default, so AttachConnection does nothing unless a derived class overrides
        /// this.
        /// </summary>
        protected virtual IEnumerable<IAcceptCommandProcessor> AllConnections
        {
            get { return new IAcceptCommandProcessor[0]; }
        }

        public override bool HasFLFieldStop
        { get { return false; } }

        public override bool HasMotorizedCondenser
        { get { return false; } }

        public override bool UserChangeEventsPending
        {
            get { return false; }
        }

        #region IComplexSetup implementation

        public void AttachConnection(DspController dsp)
        {
            // Loop over all connections and attach the shared connection
            foreach (IAcceptCommandProcessor axis in this.AllConnections)
            {
                axis.AttachConnection(dsp);
            }
        }

        #endregion

        #region Device overrides

        protected override void ConnectImpl()
        {
            // Parallel.ForEach configures the axes concurrently and returns only after all finish;
            // any failure surfaces as an AggregateException.
            Parallel.ForEach(this.AllAxes, axis => axis.Configure());
        }

        protected override void MakeSafeToInitializeImpl()
        { }

        protected override void InitializeAfterConnectImpl()
        { }

        protected override void ShutdownBeforeDisconnectImpl()
        { }

        protected override void DisconnectImpl()
        {
            Parallel.ForEach(this.AllAxes, axis => axis.Shutdown());
        }

        #endregion

        #region Scope overrides

        protected override void SelectFilterImpl(int logicalPosition)
        { }

        internal void SelectFilterBySlotIndex(int slotIndex)
        {
            // Calls the overridable hook with the raw slot index, then UndefineCurrentEpiFilter,
            // in that order.
            SelectFilterImpl(slotIndex);
            UndefineCurrentEpiFilter();
        }

        protected override void SelectObjectiveImpl(int position)
        { }

        internal void SelectObjectiveBySlotIndex(int slotIndex)
        {
            // Calls the overridable hook with the raw slot index, then UndefineCurrentObjective,
            // in that order.
            SelectObjectiveImpl(slotIndex);
            UndefineCurrentObjective();
        }

        protected override void SetShutterStateImpl(ShutterState s)
        { }

        protected override void SetTransLampImpl(LampState s)
        { }

        protected override void SetTransLampLevelImpl(int level)
        { }

        protected override void SetUserControlsEnabledImpl(bool enabled)
        {
            // Enabling is accepted and does nothing; only disabling throws.
            if (!enabled) throw new ArgumentOutOfRangeException("Disabling user controls not supported.");
        }

        #endregion

        #region IMangoSerializable implementation

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(2, "Version");           // version must match deserialize()
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            // Version 1 is refused before any base data is read. Any other version except 2 is
            // refused only after base.Deserialize has run.
            if (version == 1)
                throw new ArgumentException("Version used for testing; not supported for deserialization.");

            base.Deserialize(ser);

            if (version != 2)
                throw SerializerUtilities.MakeBadVersionException(this, version, "of class for deserialization");
        }

        /// <summary>
        /// Reads the base Scope data without first reading the version number that Deserialize
        /// expects.
        /// </summary>
        protected void DeserializeLegacyFixup(Serializer ser)
        {
            base.Deserialize(ser);
        }

        #endregion
    }
}
