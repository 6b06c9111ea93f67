
namespace Prinera.Fluidics.Hardware
{
    /// <summary>
    /// Command format used for the syringe pump
    /// Assumes Unit 1 at address zero and is not chained with other units.  
    /// Wait until a final newline and carriage return to execute command
    /// </summary>
    internal static class CavroPumpCommands
    {
        /// <summary>
        /// A command is built as StartCommand, the address, the command letters and operand, then
        /// Execute, and only runs once EndCommand arrives.
        /// </summary>
        internal const string StartCommand = "/";    //< Start of Control Message
        internal const string Execute = "R";          //< Execute command
        /// <summary>
        /// The pump waits for this two-character terminator before it acts, so a frame sent without
        /// it is held unexecuted.
        /// </summary>
        internal const string EndCommand = "\r\n";   //< Execute command on newline and carriage return

        //  others 	ADDRESS
        //  /1 	Unit one (address zero)
        //  /2 	Unit two (address one)
        //  /3 	Unit three (address two)
        //  /4 	Unit four (address three)

        //	VALVE COMMANDS	
        #region VALVE COMMANDS	

        /// <summary>
        /// Moves the valve CW to the requested port position. Calculates the shortest path.
        /// /1Input2R  Moves the valve CW to input position 2.
        /// </summary>
        internal const string MoveValveToPortCW = @"/{0}I{1}R";

        /// <summary>
        /// Moves the valve CCW to the requested port position. Calculates the shortest path.
        /// /1Output3R Moves the valve CCW to output position 3.
        /// </summary>
        internal const string MoveValveToPortCCW = @"/{0}O{1}R";

        #endregion

        //	PISTON COMMANDS
        #region	PISTON COMMANDS

        /// <summary>
        /// Moves the piston to the requested absolute position. Command must be specified with a valid syringe size. This command only specifies the algorithm to calculate the step move profile. This function uses the default behaviors for the manifold type (I or Y). 
        /// "R"Cavro Iea /1A1000R Moves the piston to position 1000
        /// </summary>
        internal const string SetAbsolutePos = @"/{0}A{1}R";

        /// <summary>
        /// Determines the set speef of the device in full step intervals.  The basic time unit is one millisecond, so a value of 125 equates to 125 steps per second. 
        /// "R"Cavro Iea /1S1000R
        /// </summary>
        internal const string SetSpeed = @"/{0}S{1}R";

        //Draw a specified volume at the current valve position and speed
        internal const string Draw = @"/{0}P{1}R";

        //Dispenses a specified volume at the current valve position and speed
        internal const string Dispense = @"/{0}D{1}R";

        /// <summary>
        /// Initializes the syringe to the nominal sensor location.  Uses default drive speed
        /// The pump will be moved to it’s upper limit, then lowered past the input/output sensor 
        /// by the amount set in firmware. Sets the position counter to 0, if the pumpHomeSensitivity 
        /// is not adjusted correctly or the sensors fail this command will not work.
        /// "R"Cavro IEA 	/1Z1000R
        /// Set Desired option values to 255 to use the default settings in firmware
        /// e.g.  /1Z255R to use default values
        /// z[StartVelocity],[Cutoff Velocity],[Velocity]R (z is the only valid lower case command)
        /// </summary>
        internal const string HomeInput = @"/{0}Z{1},{2},{2}R"; //192,200,200

        /// <summary>
        /// Initializes the syringe using the secondary input/output sensor. 
        /// </summary>
        internal const string HomeOutput = @"/{0}Y{1},{2},{2}R";

        #endregion

        //	GROUP COMMANDS	
        #region	GROUP COMMANDS	

        /// <summary>
        /// Moves the valve counter clockwise by seven ports (which is the same as one port clockwise). 
        /// This command must be used with a ML-Star Microlab .
        /// </summary>
        internal const string MoveValveToInputPos = @"/IR";

        /// <summary>
        /// Moves the valve clockwise by seven ports (which is the same as one port counter-clockwise). 
        /// This command must be used with a ML-Star Microlab .
        /// </summary>
        internal const string MoveValveToOutputPos = @"/OR";
        #endregion

        //	SYSTEM COMMANDS	
        #region	SYSTEM COMMANDS	

        /// <summary>
        /// Runs the initialization routine on all drive axes. All external devices that are 
        /// controlled by other outputs must be configured before initializing to ensure proper system start up.
        /// "R"Cavro IEA 	/1ZR Initializes all axes
        /// </summary>
        internal const string Init = @"/{0}ZR";

        /// <summary>
        /// The first placeholder is the unit address, the second the operand. For example, unit 1
        /// with operand 2 formats to "/1N2R".
        /// </summary>
        internal const string SetMicrostepMode = @"/{0}N{1}R";

        /// <summary>
        /// The operand letter is lower case, unlike the other commands here, so the format string
        /// has to keep the case exactly as written.
        /// </summary>
        internal const string SetSyringeDeadVolume = @"/{0}k{1}R";
        #endregion

        //	STATUS COMMANDS	
        #region	STATUS COMMANDS	

        //Query the device and check the last status bit
        //bit 0 1 1 1   Busy. Command buffer contains at least one command
        //bit 0 1 1 0   Ready. Done with all commands
        //bit 1 0 0 0   Error. Full scale back EMF or valve overload stall 
        internal const string QueryDeviceStatus = @"/{0}QR";

        //Query the position of a device
        internal const string QueryPosition = @"/{0}?";

        #endregion

        #region Extended Status
        // 2 	23 	Syringe #1 Left potentiometer adjustment (3-5V)
        // 3 	22 	Syringe #1 Right potentiometer adjustment (3-5V)

        // starting with a forward slash denotes a control message
        // followed by forward slash, 2 is the address of the device (address 2 is device number 3)
        // ? followed by 23 (decimal) requests firmware version. It returns something like this:
        // CAVRO OEM XP 3000 E 20.052
        internal const string GetFirmwareVersion = "/{0}?23";

        #endregion
    }

    /// <summary>
    /// These values are the error codes the pump reports in its status reply. 0x08, 0x0C, 0x0D and
    /// 0x0E are not defined here, so a cast from a raw reply can give a value that matches no
    /// member.
    /// </summary>
    public enum CavroErrorCode : int
    {
        NoError = 0x00,
        Initialization = 0x01,
        InvalidCommand = 0x02,
        InvalidOperand = 0x03,
        InvalidCommandSeq = 0x04,
        Unused = 0x05,
        EEPROMFailure = 0x06,
        /// <summary>
        /// Any move sent before an initialization command succeeds is expected to come back with
        /// this code.
        /// </summary>
        DeviceNotInitialized = 0x07,   
        PlungerOverload = 0x09,  
        ValveOverload = 0x0A, 
        PlungerMoveNotAllowed = 0x0B, 
        /// <summary>
        /// This code means commands were sent faster than the pump's command buffer could take
        /// them.
        /// </summary>
        CommandOverflow = 0x0F
    }
}
