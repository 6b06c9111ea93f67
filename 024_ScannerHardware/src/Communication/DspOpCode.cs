using System;
using System.Linq;

namespace Scanner.Hardware.Communication
{
    public partial class DspOpCode : IAmADspOpCode, IAmAnOpCode
    {
        /// <summary>
        /// Each member's numeric value is the code sent to the board and is cast straight to a
        /// ushort by the constructor, so changing a value changes what the hardware receives. The
        /// members share one numbering space and each value must stay unique, since the block size
        /// is looked up by code.
        /// </summary>
        public enum DspOpCodes
        {
            // 0x01 Subop code.
            //
            // Args: The first argument is the current for Allego 1 to push to PMD 2.  The second argument
            //       is the current for Allegro 2 to push to the PMD.
            // Returns: Unspecified alarm status.
            //
            // Regurgitates the two input arguments.  
            SetAllegroDriveCurrent = 0x01,

            // 0x02 Subop code.
            //
            // Args: None
            //
            // Returns Unspecified alarm status, one word with the Allegro 1 current, one
            // word with the Allegro 2 current.
            //
            // Gets the drive currents
            GetAllegroDriveCurrent = 0x02,

            // 0x03 Subop code.
            //
            // Args: The first argument is the current for Allego 1 to push to PMD 2.  The second argument
            //       is the current for Allegro 2 to push to the PMD.  The currents are undefined when the
            //       hold_mode is off and the pmd position is changing.
            //
            // Returns: Unspecified alarm status.
            //
            // Regurgitates the input arguments.
            SetAllegroHoldCurrent = 0x03,

            // 0x04 Subop code.
            //
            // Args: None
            //
            // Returns Unspecified alarm status, one word with the Allegro 1 current, one
            // word with the Allegro 2 current.
            //
            // Gets the hold currents
            GetAllegroHoldCurrent = 0x04,
            
            // 0x05 Subop code.
            //
            // Args: The first argument is the high current level (holding the PMD position against a PMD 
            //       force or accelerating the PMD away from rest); the second argument is the low current level
            //       (decelerating the PMD into a new position to decouple objective shake).  The duration of the 
            //       motor control functions are generated inside the DSP code, based on how large a movement is
            //       required.
            //
            // Returns: Unspecified alarm status.  
            //
            // Regurgitates the input arguments.
            SetAllegroParameters = 5,
            
            // 0x06 Subop code.
            //
            // Args: None
            //
            // Returns Unspecified alarm status, two modal characters, one  
            // word with the current, one word with the elapsed time. 
            //
            // Gets the Allegro parameters that are pushed at the appropriate time before motion
            // (high and low current levels, durations).
            GetAllegroParameters = 6,
            
            // 0x07 subopcode.
            //
            // Args: None
            //
            // Returns Unspecified alarm status, two words describing the firmware version, two words
            // describing the FPGA version.
            GetVersion = 7,

            // 0x08 subopcode.
            //
            // Args: Word argument 0 is the LED to write to, Word argument 1 is the wavelength register 
            // for the LED, which here is restricted to 0 (red), 1, (green) or 2 (blue) for the TL4 light engine.
            // WordArgument 2 is the LED current level (0-255 for 12 bit register).
            //
            // Returns Unspecified alarm status 
            //
            // Sets a single new progress LED's drive level.
            SetProgressLEDElementDrive = 8,

            // 0x09 As command 8, but the DSP is interrupted before the commands start to be executed.  This
            //      is most useful for uploading a sequence of intensity values to the progress LED that must execute
            //      without delay.  It could certainly be used in other cases.
            //
            // Args: Two arguments - first is the number of identical LED drive arrays.  The second is the LED wavelength to set.  
            //
            // Returns Unspecified alarm status 
            //
            // Sets a single new progress LED's drive level.
            PushProgressLEDDriveArray = 9,
            
            // 0x0a 
            //
            // Args: Words are in this order: "Mask" of LEDs enabled (3 bit mask), mask of LEDs connected to R, G and B current 
            // supplies.
            //
            // Returns Unspecified alarm status 
            //
            // Determines whether or not the various IlluminationSources are enabled.  The progress LED circuit is enabled
            // based on the "Enabled" flag.
            SetProgressLEDCircuitConfiguration = 0x0a,

            // 0x10
            //
            // Args: Single word with a set bit wherever any of the three illumination sources are enabled.  
            //
            // Returns - Unspecified alarm status 
            //
            // Sets the current values that are asserted when the illumination strobe input rises to a high value.
            SetIlluminationSources = 0x10,

            // 0x11 
            //
            // Args: Two words with drive levels.  The progress LED drive (0-4095) first, the level of the fluorescence LED (0-4095) second.
            //
            // Returns - Unspecified alarm status 
            //
            // Sets the current values that are asserted when the illumination strobe input rises to a high value.
            SetFluorescenceLEDIntensity = 0x11,
            
            // 0x14
            //
            // Args: No parameters.
            //
            // Returns - Unspecified alarm status 
            EnableSpiMemoryOperations = 0x14,
            
            // 0x15
            //
            // Args: No parameters.
            //
            // Returns - Unspecified alarm status 
            DisableSpiMemoryOperations = 0x15,

            // 0x16 
            //
            // Args: Two words with durations.  The F587 illumination duration (0 - 600000 us) first, the
            // progress LED duration (0-1000 us) is second.
            //
            // Returns - Unspecified alarm status 
            //
            // Sets the value of the duration of time that the illumination strobe and the varioussources are enabled.
            SetIlluminationDuration = 0x16,
            
            // 0x17 
            //
            // Args: Single word 
            //
            // Returns - Unspecified alarm status 
            //
            // Sets the value of a 16 bit mask that determines which of Illumination sources are to be turned on when the 
            // illumination strobe signal goes high.  
            SetIlluminationMask = 0x17,

            // 0x18 
            //
            // Args: Two words with OTF to set as post illumination trigger delay (0-600000, such that it can not complete
            // the move before the extended acq window ends), see is_        
            //
            // Returns - Unspecified alarm status 
            //
            // Sets the number of DSP cycles in between when the illumination strobe turns off and the display signal is sent  
            // (20 OTFs).
            SetPostIlluminationTriggerDelay = 0x18,

            // 0x19 Sends trigger to the DSP
            //
            // Args: None
            //
            // Returns - Unspecified alarm status 
            //
            // Sends a trigger to the camera via the is_Frame_Request signal.  Done by pulsing PA6.  WE can even check the
            // camera is actually receiving this (does the MT digital camera receive frame requests at the incorrect time
            // by generating an alarm?).  This should keep track of the DSP position.  
            SendTriggerToCamera = 0x19,
            
            // 0x1a Get local PMD position
            //
            // Args: None
            //
            // Returns: Unspecified alarm status, hi, lo words
            //
            // Gets the local position of the DSP X, Y, Z PMD.
            GetLocalPMDPosition = 0x1a,

            // 0x1b 
            //
            // Args: None.
            //
            // Returns - Unspecified alarm status 
            GetStatusRegister = 0x1b,

            // 0x1c 
            //
            // Args: Arguments are the mask to clear (Xfill Bit number 0, Alarms are writable, everything else is writable
            //
            // Returns - Unspecified alarm status 
            ClearStatusRegister = 0x1c,

            // 0x1d 
            //
            // Args: None.
            //
            // Returns Two words with the Last and Future positions (Low in MSW, result in argument 1.
            //
            // Polls the DSP acquisition state (besides the guess it is making on position).
            GetAcquisitionState = 0x1d,

            // 0x1e - Clears the acquisition state.  This gets called if a separate opcode is going to
            // be taking samples and the DSP state has needed to be reset so that any calls to GetInterpolatedZPosition
            // get sane results.  Usually, those results are not completely sane, but after this call they will
            // be "sensical".
            // Args:
            // Returns - Unspecified alarm status
            ClearAcquisitionState = 0x1e,
            
            // 0x20 sets is_continous to the illumination control.
            //
            // Args: Continuous setting 0/1
            //
            // Returns: Unspecified alarm status 
            //
            // Tells the DSP to set the next answer for is_continous to something new.
            SetIlluminationIsContinuous = 0x20,

            // 0x23 Sets all the acquisition parameters in one opcode.  These parameters are the OperationalMode, the LateralFlag,
            // AcqDirection, IlluminationRequestMode (is_continuous), and the FancyFilterMode
            //
            // Args: Long of L_FULL_BAR (0 no windows, 1 is windows), Long lateral flag (0 or 1), Long Acq direction, Long is continuous (0 or 1), Long filter mode
            //
            // Returns: Unspecified alarm status
            SetAcquisitionParameters = 0x23,

            // 0x28
            // DEBUG ONLY. 
            //
            // Args: None
            //
            // Returns: Unspecified alarm status, (value of acq block)(a) high word(MSW), (value of cq block)(a) low word
            GetAcquisitionBlockContents = 0x28,

            // 0x29
            //
            // Args: None
            //
            // Returns: unspecified alarm
            //
            // Gets the Fluorescence illumination duration (intensity, lamp on time).
            GetIlluminationDuration = 0x29,

            // 0x2a
            //
            // Args: none
            //
            // Returns: Gets the value of the post illumination trigger to display signal delay.  Unspecified alarm.
            GetPostIlluminationTriggerDelay = 0x2a,

            // 0x2b - Returns the mask that describes which (if any) of the three illumination sources are to be turned
            // on when the illumination strobe goes high.
            //
            // Args: None
            //
            // Returns: 0xffrr, in which rr is the mask.
            GetIlluminationMask = 0x2b,
            
            // 0x2c Get illumination sources.
            //
            // Args: None
            //
            // Returns: One word in the MSB of the high word of the status register
            //
            // Tells the values of any of the Illumination Sources the DSP is waiting to come on when the illumination strobe 
            // is enabled.
            GetIlluminationSources = 0x2c,

            // 0x2d Gets the value of is_continuous
            //
            // Args: None
            //
            // Returns: Unspecified alarm status, continuous setting 0/1
            //
            // Returns zero if the present value of the source controller returns zero presently, one otherwise.
            GetIlluminationIsContinuous = 0x2d,

            // 0x2e
            //
            // Args: ReadoutSettleTime time into an unsigned 32 bit int, LCTFSettleTime time into unsigned 32 bit int.  The order
            // of arguments is MSW word 0, LSB word 0, MSW word 1, LSB word 1.  THe first 2 words of arguments are the LCTF settle time.
            //
            // Returns: Unspecified Alarm
            //
            // Sets the fall settling time
            SetReadoutAndLctfSettleTime = 0x2e,

            // 0x30 Gets the readout and lctf settling time.
            //
            // Args: None
            //
            // Returns: Unspecified alarm status, two integers - the number of OTFs that the Dsp will wait after an illumination
            // trigger before accepting a display trigger from the camera, and the other an integer with three bits, the LSB representative of
            // the readout direction (1 left to right, 0, right to left).  BiDir Lateral Bit is the next 
            GetReadoutAndLctfSettleTime = 0x30,

            // 0x31
            //
            // Args: None
            //
            // Returns - Unspecified alarm status, two word recorded position of the LXY rotary stage.
            GetRecordedXPosition = 0x31,
            
            // 0x32
            //
            // Args: Next X word argument from LSB to MSB, Scan direction argument.
            //
            // Returns : Unspecified alarm status, interpolated Z position for next X position word.  
            //
            // Returns the altimeter result interpolated linearly between the recorded X positions based on the X position argument.  If the X position argument is further away from the recorded X positions than the 
            // spacing between the recorded X  positions, the result is just the nearest altimeter result.  
            GetInterpolatedZForNextX = 0x32,

            // 0x34 Sets the polychrome acquisition parameters.
            //
            // Args: L_MULTIBAND_MODE (0 for non multiband mode, any other integer for multiband mode), L_BAND_COUNT (number of color bands), L_BAND_LAG (linescan lag between color bands), L_FOCUS_LAG (linescan lag between the first focus reference line ), L_LOOK_AHEAD (pixel lag between focusing/coloring)
            //          L_COLOR_TO_COLOR_FOCUS_LAG (line focus lag between color bands) 
            // 
            // Returns: Unspecified alarm status
            SetMultiBandParameters = 0x34,

            // 0x35 Gets the polychrome acquisition parameters.
            //
            // Args: None
            //
            // Returns: Unspecified alarm status, and all the acquisition parameters set with 0x34.
            GetMultiBandParameters = 0x35,

            // Test and debug only

            // 0xa0 Set LCTF trigger as desired (signal tget for 1/2 settle time).  This opcode overrides any trigger, either to
            // set the trigger level high or low or to suppress the trigger.
            //
            // Args: The LCTF trigger mode (0 A low level suppresses the false trigger delay on PA4, A 1 level sets the trigger high,
            // a 2 level automatically initiates the true trigger, or -1 cancels any previous manual or automatic mode.
            //
            // Returns Unspecified alarm status 
            SetLCTFTriggerForTest = 0xa0,

            // 0xa2
            //
            // Args: None.
            //
            // Returns: Unspecified alarm status, integer with 0 if camera is not ready or 1 if camera is ready.
            GetCameraReadyForTest = 0xa2,

            // 0xb0 Write a byte  to the SPI memory.
            //
            // Args: low word has Address, high word has byte to write.
            //
            // Returns: Unspecified alarm 
            WriteSpiMemoryByte = 0xb0,

            // 0xb1 Read a byte from the SPI memory.
            //
            // Args: Address (high bits ignored) in the low word of the argument
            //
            // Returns: byte read in the low word
            ReadSpiMemoryByte = 0xb1,

            // 0xb4, Enable Write 
            //
            // Args: None
            EnableSpiMemoryWrite = 0xb4,
            
            // 0xb5, Disable Write 
            //
            // Args: None
            DisableSpiMemoryWrite = 0xb5,
            
            // 0xc0, Write a block to the SPI memory.  
            //
            // Args: High word address, low word first page.
            //
            // Returns: Unspecified alarm
            WriteSpiMemoryBlock = 0xc0,

            // 0xc1, Sets the site Table.  
            //
            // Args: High word address, low word first page.
            //
            // Returns: Unspecified alarm
            WritePositionTable = 0xc1,


            // 0xc2, Sets the Alignment Z Table.  
            //
            // Args: High word address, low word first page.
            //
            // Returns: Unspecified alarm
            WriteZTable = 0xc2,

            
            // 0xe0, Read a block from the SPI memory.  
            //
            // Args: High word address, low word first page.
            //
            // Returns: Unspecified alarm
            ReadSpiMemoryBlock = 0xe0,

            // 0xe1 Read Site Table
            //
            // Args: None
            //
            // Returns: Unspecified alarm
            ReadSiteTable= 0xe1,


            // 0xe2 Read Z Table
            //
            // Args: None
            //
            // Returns: Unspecified alarm
            ReadZTable= 0xe2
            
        }

        /// <summary>
        /// Stays null when DetermineBlockSizeFromOpCode has no size for the code; the BlockSize
        /// getter turns that into an exception at first use rather than at construction.
        /// </summary>
        protected DataBlockSize? m_blockSize;

        /// <summary>
        /// Holds the enum value narrowed to 16 bits; every code defined here is at most 0xe2, so
        /// the cast loses nothing.
        /// </summary>
        protected ushort m_opCodeValue;

        /// <summary>
        /// Throws instead of returning a default size, because sending or reading a block with the
        /// wrong word count would put the host and the board out of step on the link.
        /// </summary>
        public DataBlockSize BlockSize//get the size of this particular data block
        {
            get
            {
                if (null == m_blockSize)
                {
                    // The message shows the code as four hex digits, e.g. GetVersion gives
                    // "Command value 0x0007 has a null block size."
                    throw new ArgumentNullException(string.Format("Command value 0x{0:X4} has a null block size.", m_opCodeValue));
                }

                // The cast cannot fail here because the null case has already thrown above.
                return (DataBlockSize) m_blockSize;
            }
        }

        public ushort OpCodeValue
        {
            get
            {
                return m_opCodeValue;
            }
        }

        /// <summary>
        /// The block size is fixed once at construction from the code alone, so every instance made
        /// for the same code reports the same argument and return word counts.
        /// </summary>
        public DspOpCode(DspOpCodes dspOpCode)
        {
            m_opCodeValue = (ushort) dspOpCode;
            // A code with no known size does not fail here; it fails later when BlockSize is read.
            m_blockSize = DetermineBlockSizeFromOpCode(dspOpCode);
        }
    }
}
