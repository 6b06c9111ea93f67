using System;
using System.Diagnostics.CodeAnalysis;
using Scanner.Hardware.Communication;

namespace Lego.Hardware.Communication
{
    /// <summary>
    /// Represents a DSP Opcode that is legal to use in a LE scanner.
    /// </summary>
    //LSI Data Books representation of DSP ops for LSI 21163 DSP
    public partial class DspOpCode : Scanner.Hardware.Communication.DspOpCode
    {
        /// <summary>
        /// An enumeration contaning all the Lego functions available
        /// </summary>
        public enum LegoDspOpCodes
        {
            /// <summary>
            /// These values must not match the base DspOpCodes values, because both are sent
            /// through the same command channel.
            /// </summary>
            SetBFIntensity = 0x42,
            GetBFIntensity = 0x43,
            //BF Shutter and Truck op Codes
            SetEnableFilterTruckOpto = 0xD0,
            GetEnableFilterTruckOpto = 0xD1,
            //Used to send raw commands Fo Shovel Support
            UCBMShovelCommand = 0xD2, //Pass 14 Words, get 10
            GetBFShutterOptoState = 0xD3,
            GetBFShutterOptoEnable = 0xD4,
            SetBFShutterOptoEnable = 0xD5,
            StartBFShutterMotion = 0xD6,
            WriteBillBoardLEDarray = 0xD7,
            IlluminateBillBoardLEDs = 0xD8,
            WriteBillBoardConfigReg = 0xD9,
            SetUCBMTimeout = 0xDA, //used to control the timeout
            GetUCBMTimeout = 0xDB,
            SetSpaceMouseCommand = 0xDC,
            /// <summary>
            /// The sensor fills only the first three of the six returned words.
            /// </summary>
            GetSpaceMouseData = 0xDD, //returns 6 bytes, only first three will have data
            /// <summary>
            /// The extra lookup-table opcodes have no fixed size, because the size depends on the
            /// table length.
            /// </summary>
            SendExtraPositionEntries = 0xDE, //DS Has non standard large lookup tables
            SendExtraZEntries = 0xDF, //DS Has non standard large lookup tables
            GetShutterMotionStatus = 0xE3,
            GetSlideCarrierStatus = 0xE4,
            ReadExtraPositionTableEntries = 0xE5, //DS Has non standard large lookup tables, though command codes can't overlap with base implementation
            ReadExtraZTableEntries = 0xE6, //DS Has non standard large lookup tables, though command codes can't overlap with base implementation
        }

        /// <summary>
        /// Constructor that sets the operation code value and data block size. Every new command
        /// needs to be registered here for proper functioning of the DSP controller.
        /// </summary>
        /// <param name="dspOpCode">
        /// the op code of the command to launch
        /// </param>
        public DspOpCode(LegoDspOpCodes dspOpCode)
        {
            // The block size is looked up when the opcode is built, so an unregistered opcode
            // throws here before anything is sent.
            m_opCodeValue = (UInt16)dspOpCode;
            m_blockSize = FindDataBlockSize(dspOpCode);
        }

        /// <summary>
        /// Helper method that finds the correct data block size based on the DSP op code provided
        /// </summary>
        /// <param name="opCode">the opcode to launch</param>
        /// <returns>the datablocksize for the command specified</returns>
        internal static DataBlockSize? FindDataBlockSize(LegoDspOpCodes opCode)
        {
            switch (opCode)
            {
                // SetBFIntensity falls through to the one-parameter case.
                case LegoDspOpCodes.SetBFIntensity:
                //has one parameter
                case LegoDspOpCodes.SetEnableFilterTruckOpto:
                case LegoDspOpCodes.SetBFShutterOptoEnable:
                case LegoDspOpCodes.WriteBillBoardConfigReg:
                case LegoDspOpCodes.SetUCBMTimeout:
                case LegoDspOpCodes.SetSpaceMouseCommand:
                    return new DataBlockSize(1, 0);
                //has no parameters
                case LegoDspOpCodes.GetBFIntensity:
                case LegoDspOpCodes.GetEnableFilterTruckOpto:
                case LegoDspOpCodes.GetBFShutterOptoState:
                case LegoDspOpCodes.GetBFShutterOptoEnable:
                case LegoDspOpCodes.GetUCBMTimeout:
                case LegoDspOpCodes.GetShutterMotionStatus:
                case LegoDspOpCodes.GetSlideCarrierStatus:
                    // A query sends nothing and gets one word back.
                    return new DataBlockSize(0, 1);
                case LegoDspOpCodes.StartBFShutterMotion:
                case LegoDspOpCodes.WriteBillBoardLEDarray:
                    return new DataBlockSize(2, 0);

                //returns 6 bytes, only first three will have data
                case LegoDspOpCodes.GetSpaceMouseData:
                    return new DataBlockSize(0, 6);
                // The DataBlockSize for the Shovel command has 14 Bytes and Returns 10 Bytes
                case LegoDspOpCodes.UCBMShovelCommand:
                    return new DataBlockSize(14, 10);
                case LegoDspOpCodes.SendExtraPositionEntries:
                case LegoDspOpCodes.SendExtraZEntries:
                case LegoDspOpCodes.ReadExtraPositionTableEntries:
                case LegoDspOpCodes.ReadExtraZTableEntries:
                    // Null marks a variable-length command, which must be sent with an explicit
                    // DataBlockSize through ProcessVariableLengthCommand.
                    return null;
                case LegoDspOpCodes.IlluminateBillBoardLEDs:
                    // IlluminateBillBoardLEDs sends no data and gets none back; this is different
                    // from null, which means the size is variable.
                    return new DataBlockSize(0, 0);
                //Any other command is not registered here, so if we hit
                //this exception we've missed something
                default:
                    // Any opcode that is added to the enum but not listed in this switch fails
                    // here at run time.
                    throw new Exception("LE does not have commands with no params, but this call did. Check it or chage is.");

            }
        }
    }
}
