namespace Prinera.Fluidics.Hardware
{
    internal partial class CavroPump
    {
        /// <summary>
        /// Frames are sent with WriteLine, which appends this; the pump executes on it.
        /// </summary>
        private const string NewLine = CavroPumpCommands.EndCommand;

        // Pump command frames; {0} is the unit address.
        private const string PUMP_COMMAND_QUERY_VERSION = CavroPumpCommands.GetFirmwareVersion;
        private const string PUMP_COMMAND_QUERY_BUSY_STATUS = CavroPumpCommands.QueryDeviceStatus;
        private const string PUMP_COMMAND_GET_ABSOLUTE_POSITION = CavroPumpCommands.QueryPosition;
        /// <summary>{1}: initialization force code.</summary>
        private const string PUMP_COMMAND_INITIALIZE_FAST_CAM_UP = @"/{0}Z{1}R";
        /// <summary>{1}: start velocity.</summary>
        private const string PUMP_COMMAND_SET_START_VELOCITY = @"/{0}v{1}R";
        /// <summary>{1}: syringe speed code (0-40).</summary>
        private const string PUMP_COMMAND_START_VELOCITY_FAST_CAM_DOWN_INTO_SYRINGE = CavroPumpCommands.SetSpeed;
        /// <summary>{1}: absolute syringe position in steps.</summary>
        private const string PUMP_COMMAND_MOVE_TO_ABSOLUTE_POSITION = CavroPumpCommands.SetAbsolutePos;
        /// <summary>{1}: steps drawn into the syringe.</summary>
        private const string PUMP_COMMAND_UP_VOLUME_NO_CAM_RETURN = CavroPumpCommands.Draw;
        /// <summary>{1}: steps pushed out of the syringe.</summary>
        private const string PUMP_COMMAND_DOWN_VOLUME_NO_CAM = CavroPumpCommands.Dispense;
        /// <summary>{1}: port, reached clockwise / counter-clockwise.</summary>
        private const string PUMP_COMMAND_VALVE_OFFSET_UP = CavroPumpCommands.MoveValveToPortCW;
        private const string PUMP_COMMAND_VALVE_OFFSET_DOWN = CavroPumpCommands.MoveValveToPortCCW;
        /// <summary>{1}: syringe speed code, {2}: port.</summary>
        private const string PUMP_COMMAND_MOVE_VALVE_TO_PORT = @"/{0}S{1}I{2}R";

        /// <summary>{0}: the channel.</summary>
        private const string CavroIncorrectPortMessage = "Pump channel {0} has no valid valve port (0-9).";
        /// <summary>{0}: the speed code.</summary>
        private const string CavroSpeedOutOfRangeMessage = "Pump speed code {0} is outside 0-40.";
    }
}
