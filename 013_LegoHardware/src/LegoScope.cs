/*
 * Maps the base scope's filter, objective, shutter and transmitted-lamp operations onto two
 * devices it owns: an Olympus mechanism controller and a brightfield illumination unit. Each
 * selection or shutter override calls the base first, then commands the mechanism only when its
 * reported state differs. After connecting, the mechanisms are initialized before filter and
 * objective are driven to slot 0, and illumination is initialized last. Only the mechanisms object
 * is serialized, after a version number and the base state, and the read order mirrors the write
 * order.
 */
using Lego.Hardware.Communication;
using Dralaren.Acquisition;
using static Dralaren.Acquisition.Instrument;
using System;
using System.Collections.Generic;
using System.Linq;
using Lego.Data;
using FenteRia;
using Mango.Serialization;
using Scanner.Hardware;

namespace Lego.Hardware
{
    [MangoSerialization(SerializeAs = "LegoScope")]
    public partial class LegoScope : VectorizedScope
    {
        /// <summary>
        /// Written first by Serialize; Deserialize rejects any stored version other than this one.
        /// </summary>
        private const int c_legoScopeSerializationVersion = 1;

        OlympusMechanisms m_olympusMechanisms;
        BFIllumination m_bfIllumination;

        public LegoScope()
        {
            Name = "LegoScope";

            m_olympusMechanisms = new OlympusMechanisms();
            m_bfIllumination = new BFIllumination();
        }

        public override bool HasFLFieldStop => false;

        public override bool HasMotorizedCondenser => false;

        /// <summary>
        /// Appends both owned devices to the base connections, so whatever the base does with this
        /// sequence also covers them.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<IAcceptCommandProcessor> AllConnections =>
            base.AllConnections.Concat(new IAcceptCommandProcessor[] { m_olympusMechanisms, m_bfIllumination });

        protected override void SelectFilterImpl(int position)
        {
            base.SelectFilterImpl(position);
            // The base selection runs regardless; the hardware move is skipped when the wheel
            // already reports the requested position.
            if (position == m_olympusMechanisms.EpiWheelPosition)
                return;
            m_olympusMechanisms.SelectEpiFilter(position);
        }

        protected override void SelectObjectiveImpl(int position)
        {
            base.SelectObjectiveImpl(position);
            if (position == m_olympusMechanisms.NosepiecePosition)
                return;
            m_olympusMechanisms.SelectObjective(position);
        }

        protected override void SetShutterStateImpl(ShutterState s)
        {
            base.SetShutterStateImpl(s);
            // Compares against the mechanism's own shutter state rather than the requested one, so
            // repeated calls send no command.
            if (m_olympusMechanisms.ShutterState != s)
            {
                m_olympusMechanisms.SetFLShutter(s);
            }
        }

        protected override void MakeSafeToInitializeImpl()
        {
        }

        protected override void InitializeAfterConnectImpl()
        {
            m_olympusMechanisms.Initialize();
            
            // puts us in a known state
            SelectFilterImpl(FilterStore.SlotIndex(0));

            // Move Olympus 'scope to first position
            SelectObjectiveImpl(ObjectiveStore.SlotIndex(0));

            m_bfIllumination.Initialize();
        }

        protected override void ShutdownBeforeDisconnectImpl()
        {
            // Skipped when not initialized, so a failed connect does not try to move the
            // nosepiece.
            if(IsInitialized)
            {
                // Move 5x objective back into beam path, shut down illumination manager
                SelectObjectiveImpl(ObjectiveStore.SlotIndex(0));

                m_bfIllumination.Shutdown();
            }
        }

        internal OlympusMechanisms GetMechanismsForTest()
        {
            return m_olympusMechanisms;
        }

        internal BFIllumination GetBFIlluminationForTest()
        {
            return m_bfIllumination;
        }

        public void SetBFShutterState(ShutterState state)
        {
            m_bfIllumination.ShutterState = state;
        }

        protected override void SetTransLampImpl(LampState s)
        {
            m_bfIllumination.LampState = (s);
        }

        protected override void SetTransLampLevelImpl(int driveLevel)
        {
            // The ushort range is widened to int so the int argument is checked before the cast;
            // for example, -1 is rejected here instead of becoming 65535 after the cast.
            Range<ushort> r = BFIllumination.BrightnessRange;
            var lampDriveLevelRange = new Range<int>(r.Min, r.Max);

            if (!lampDriveLevelRange.Contains(driveLevel))
                throw new ArgumentException($"Transmitted light brightness out of range, valid range is {lampDriveLevelRange}.");
            m_bfIllumination.Brightness = (ushort)driveLevel;
        }

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(c_legoScopeSerializationVersion, c_serVersion);
            base.Serialize(ser);
            ser.Serialize(m_olympusMechanisms, c_olympusMechanisms);
        }

        public override void Deserialize(Serializer ser)
        {
            // Read before the base state because Serialize writes the version first; reading in a
            // different order would misalign the fields.
            int version = ser.Deserialize<int>(c_serVersion);

            base.Deserialize(ser);

            if (version == c_legoScopeSerializationVersion)
            {
                m_olympusMechanisms = ser.Deserialize<OlympusMechanisms>(c_olympusMechanisms);
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, c_deser);
            }
        }
    }
}
