using System;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using Dralaren.Acquisition;
using Lego.Hardware.Communication;
using System.Linq;

namespace Lego.Hardware {
    /// <summary>
    /// Serves as a shell for the ControlTower DLL's mechanisms
    /// </summary>
    public partial class OlympusMechanisms : OlympusCommandHelper, Scanner.Hardware.IAcceptCommandProcessor, IMangoSerializable {
		#region Constants
		private readonly Range<int> m_objectiveRange;
        private readonly Range<int> m_filterRange;

		int m_position;
		int m_objective;
        ShutterState m_flShutterState;

        #endregion
        #region Constructor
        public OlympusMechanisms() {
            // -1 means no position has been read from the controller yet.
            m_position = -1;
            m_objective = -1;
            m_flShutterState = ShutterState.NotLoaded;
            // The ranges are checked with Contains before any selection is sent.
            m_objectiveRange = new Range<int>(0, 6);
            m_filterRange = new Range<int>(0, 7);
		}
		#endregion
		#region Accessors
		public int EpiWheelPosition {
            get { return m_position; }
        }

        public int NosepiecePosition {
            get { return m_objective; }
        }

        public ShutterState ShutterState {
            get { return m_flShutterState; }
        }
        #endregion
        #region Olympus Mechanism Control
        /// <summary>
        /// Sets the imaging mode to Widefield and reads the positions of both wheels
        /// </summary>
        public void Initialize() {
            // Send the init command to the controller
            SetParameter(InitKey, 1);   
            // KeypadEnableKey is sent with no value, just the key and terminator.
            SetParameter(KeypadEnableKey);
            var imMode = QueryParameter(ImagingModeQueryKey).First();
            Log.TraceInformation("{0} Initial Imaging Mode Query Response During Lego Initialization: {1}", ErrorKey, imMode);
            // Disable objective and filter notifications
            SetParameter(ObjectiveEnableNotificationsKey, OFF);
            SetParameter(FilterEnableNotificationsKey, OFF);
            // The order matters: notifications are turned off before the mode, shutter and channel
            // amount are set.
            SetImagingMode(EImagingMode.im_Fluorescence);
            SetFlShutterInternally(false);
            SetExposureTimeChAmount(2);  // fluorescence fix
            // Get the initial filter/objective positions
            var pos = TryQuerySingleParameter(FilterKey);
            // The controller counts positions from 1, so they are stored here from 0. If a query
            // fails, the field keeps -1.
            if (pos.HasValue) { m_position = pos.Value - 1; }
            var obj = TryQuerySingleParameter(ObjectiveKey);
            if (obj.HasValue) { m_objective = obj.Value - 1; }
		}

		/// <summary>
		/// Sets the state of the fluorescence shutter
		/// </summary>
		/// <param name="state">Whether the fluorescence shutter should be opened or closed</param>
		public void SetFLShutter(ShutterState state) {
            switch(state) {
                case ShutterState.Open:
                    // The state is stored only after the command succeeds. A throw from
                    // SetParameter leaves the previous state in place.
                    SetFlShutterInternally(true);
                    break;
                case ShutterState.Closed:
                    SetFlShutterInternally(false);
                    break;
                case ShutterState.NotLoaded:
                    throw new ArgumentException("No shutter not loaded state.");
                default:
                    throw new ArgumentException(String.Format("No shutter state {0}", (int)state));
            }

            m_flShutterState = state;
        }

		/// <summary>
		/// Attaches the connection through which the commands are sent
		/// </summary>
		/// <param name="dsp">the controller connection</param>
		public void AttachConnection(Scanner.Hardware.Communication.DspController dsp) {
			// The cast yields null if dsp is not this namespace's DspController, and the next
			// command then fails.
			m_dspConnection = dsp as DspController;
		}

		/// <summary>
		/// Selects the fluorescence filter position
		/// </summary>
		/// <param name="position">The position to select</param>
		/// <exception cref="ArgumentOutOfRangeException">is thrown if the position is invalid</exception>
		public void SelectEpiFilter(int position) {
			if ( !m_filterRange.Contains(position) ) { throw new ArgumentOutOfRangeException(String.Format("The specified shutter index {0} is out of range {1}.", position, m_filterRange)); }

			// The stored 0-based position is sent to the controller plus one.
			SetParameter(FilterKey, position + 1);
			m_position = position;
		}

		/// <summary>
		/// Selects the objective position
		/// </summary>
		/// <param name="position">The position to select</param>
		/// <exception cref="ArgumentOutOfRangeException">is thrown if the position is invalid</exception>
		public void SelectObjective(int position) {
			if ( !m_objectiveRange.Contains(position) ) { throw new ArgumentOutOfRangeException(String.Format("The specified objective index {0} is out of range {1}.", position, m_objectiveRange)); }

			SetParameter(ObjectiveKey, position + 1);
			m_objective = position;
		}
		#endregion
		#region ShutterBehavior
		/// <summary>
		/// Opens or closes the fluorescence shutter.
		/// </summary>
		/// <param name="open"></param>
		private void SetFlShutterInternally(bool open) {
			// The shutter is opened by sending 0 and closed by sending 1.
			SetParameter(ShutterKey, open ? 0 : 1);
		}
		#endregion
		#region Imaging Mode
		/// <summary>
		/// Sets the imaging mode on the controller
		/// </summary>
		private void SetImagingMode(EImagingMode mode) {
			// Widefield fluorescence maps to 4 and every other mode maps to 1.
			int modeIndex = mode == EImagingMode.im_Fluorescence ? 4 : 1;
			SetParameterOnlyIfDifferent("AM1", "ctlr3", modeIndex.ToString(), "what");
			Log.TraceInformation("Imaging mode set to {0} ({1}).", modeIndex, MsiProperNames.PublicName(mode));
		}

		/// <summary>
		/// Sets the exposure time channel amount on the controller
		/// </summary>
		private void SetExposureTimeChAmount(int amount) {
			SetParameterOnlyIfDifferent(ExposureTimeChAmountKey, ExposureTimeChAmountKey, amount.ToString(), "exposure time channel amount");
			Log.TraceInformation("Exposure time channel amount set to {0}.", amount);
		}
		#endregion
		#region Serialization

		/// <summary>
		/// Serializes this object to persistent storage using the provided serializer
		/// </summary>
		/// <param name="ser"></param>
		public void Serialize(Serializer ser) {
            ser.Serialize(1, Keys.VersionIdKey);  // Version = 1
            ser.Serialize(EpiWheelPosition, Keys.PositionKey);
            ser.Serialize(NosepiecePosition, Keys.ObjectiveKey);
            ser.Serialize(ShutterState, Keys.ShutterKey);
		}

		/// <summary>
		/// Deserializes this object from persistent storage using the provided deserializer
		/// </summary>
		/// <param name="ser"></param>
		public void Deserialize(Serializer ser) {
            int version = ser.Deserialize<int>(Keys.VersionIdKey);
            if (version==1) {
                // Restored positions and shutter state only update the fields; nothing is sent to
                // the controller.
                m_position = ser.Deserialize<int>(Keys.PositionKey);
                m_objective = ser.Deserialize<int>(Keys.ObjectiveKey);
                m_flShutterState = ser.Deserialize<ShutterState>(Keys.ShutterKey);
				return;
			}
			throw SerializerUtilities.MakeBadVersionException(this, version, FusionScanner.Resources.GlobalResources.Mechanisms_Serialization);
		}
		#endregion
	}
}
