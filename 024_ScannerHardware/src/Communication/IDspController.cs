using FenteRia;
using Scanner.Acquisition;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Scanner.Hardware.Communication
{
    /// <summary>
    /// Interface defining the DSP communication protocol over USB
    /// </summary>
    public interface IDspController
    {
        /// <summary>
        /// Set the drive current for one Allegro EndPoint
        /// </summary>
        void SetAllegroDriveCurrent(EndPoint ep, UInt16 value);

        /// <summary>
        /// Set the hold current for one Allegro EndPoint
        /// </summary>
        void SetAllegroHoldCurrent(EndPoint ep, UInt16 value);

        /// <summary>
        /// Get the drive current for one Allegro EndPoint.  Call after Set()
        /// to confirm the value was successfully set.
        /// </summary>
        UInt16 GetAllegroDriveCurrent(EndPoint ep);

        /// <summary>
        /// Get the hold current for one Allegro EndPoint
        /// </summary>
        UInt16 GetAllegroHoldCurrent(EndPoint ep);

        /// <summary>
        /// Get the microstep and enable parameters for one Allegro EntPoint
        /// </summary>
        void GetAllegroParameters(EndPoint ep, out byte microstepping, out byte enable);

        /// <summary>
        /// Set the microstep and enable parameters for one Allegro EndPoint and
        /// WriteAllegro(EndPoint) if the specified parameters are different than
        /// those already contained in this.AllegroMicrostepping[EndPoint] or
        /// this.AllegroEnable[EndPoint].  If the given parameters are the same as the
        /// existing parameters then no transmission is done
        /// </summary>
        void SetAllegroParameters(EndPoint ep, byte microstepping, byte enable);

        /// <summary>
        /// Get the version from the DSP.  Validation is not done to ensure a supported version.
        /// Call after Connect() to determine if the fir may need to be reloaded
        /// </summary>
        FirmwareVersion GetVersion();

        /// <summary>
        /// Set the fluorescent excitation LED intensity for one of the bits returned by
        /// FLExcitationBit(LED)
        /// </summary>
        void SetFluorescentLEDIntensity(byte ledBit, UInt16 intensity);

        /// <summary>
        /// Select the illumination source.  Only valid values are IlluminationSourceFL, 
        /// IlluminationSourceLabel, IlluminationSourceHSO, IlluminationSourceCarrier.  This MUST 
        /// be called to select the source to be used in the next acquisition.
        /// </summary>
        /// <param name="source"></param>
        void SelectIlluminationSources(IlluminationSource source);

        /// <summary>
        /// Set the illumination mask.  Only 1 source may be unmasked (the source that was selected
        /// via SelectIlluminationSource(IlluminationSourceModel).  The setting is two-fold:
        /// a)	Specify the mechanical shutter to use
        /// b)	Prevent the camera from assembling a multi-band frame if all illumination components are not pointed in the correct locations / or to assemble the appropritate multi-band frame
        /// </summary>
        void SetIlluminationMask(IlluminationMask mask);

        /// <summary>
        /// Control the duration of the illumination sequence.  
        /// </summary>
        void SetIlluminationDuration(int duration);

        /// <summary>
        /// Specify whether illumination is continuous or pulsed. 
        /// </summary>
        void SetIlluminationIsContinuous(bool enable);

        /// <summary>
        ///Specify the delay from sending the camera a trigger to the start of the shutter. 
        /// </summary>
        void SetPostIlluminationTriggerDelay(int duration);

        /// <summary>
        /// Get the illumination source to use via SelectIlluminationsources
        /// </summary>
        IlluminationSource GetSelectedIlluminationSources();

        /// <summary>
        /// Specify the mechanical shutter to use:
        /// 0 – Open the FL shutter
        /// 1 – Open the Label shutter
        ///	2 – Open the HSO shutter
        ///	3 – Open the Barcode carrier shutter
        ///	4 – Open the Brightfield shutter
        ///	
        /// Prevent the camera from assembling a multi-band frame if all illumination components are not pointed in the correct locations / or to assemble the appropritate multi-band frame
        /// 0 – Assemble the multi-band frame 
        /// </summary>
        IlluminationMask GetIlluminationMask();

        /// <summary>
        /// Determines whether illumination is continuous or pulsed.
        /// </summary>
        bool GetIlluminationIsContinuous();

        /// <summary>
        /// Get the measured illumination period.  Call after Connect().
        /// </summary>
        int GetIlluminationDuration();

        /// <summary>
        /// Get the measured Post-Illumination Trigger Delay.  Call after Connect().
        /// </summary>
        int GetPostIlluminationTriggerDelay();

        /// <summary>
        /// Performs a software camera trigger
        /// </summary>
        void SendTriggerToCamera();

        /// <summary>
        /// Block until at least one item is obtained out of the acquisition queue.  The returned
        /// block may contain multiple queue items if multiple trigger acquisition
        /// </summary>
        ushort[] GetAcquisitionBlock();

        /// <summary>
        /// Get the acquisition state from the DSP.  Also see IsAcquisitionRunning (IAcquisitionHardware interface)
        /// </summary>
        VectorizedAcquisitionState GetAcquisitionState();

        /// <summary>
        /// Communicates parameters for the acquisition
        /// </summary>
        void SetAcquisitionParameters(ushort nImages, AcquisitionStageMotion motion, AcquisitionOptions options, int zStartLocationCounts, short zStepCounts);

        /// <summary>
        /// Communicates the time spanning from before the LCTF is changed to after
        /// the first image is exposed for current band.
        /// </summary>
        void SetMultiBandParameters(List<MultiBandSettingsItem> items);

        /// <summary>
        /// Bulk loads the site lookup table.
        /// </summary>
        void SetSiteLookupTable(List<Pair<int, int>> xzTable);

        /// <summary>
        /// Retrieves a z location in the current site lookup table for the given x position.
        /// </summary>
        int GetInterpolatedZPosition(int xPosition);

        /// <summary>
        /// Gets back the x position at which a single image was assembled.  The returned value may be
        /// negative.  The index value should be in [0..39]
        /// </summary>
        /// <param name="index"></param>
        int GetRecordedXPosition(ushort index);

        /// <summary>
        /// Specify the timing between reading the out-of-band pixels for determining labe/hso state and switching the LCTF filter.  
        /// Typically there is a tradeoff, where the greater the exposure time the longer this end-of-readout and lctf settle time.
        /// If in-band and out-of-band sections need to have different optical integration times, the in-band regions need to shift 
        /// according to start the HSO and label illumination relative to the LCTF transition.  This *may* be addressed by
        /// changing what is communicated to the DSP outside of the function.
        /// </summary>
        void SetReadoutAndLctfSettleTime (int durationMicroseconds);

        /// <summary>
        /// Gets the current readout and lctf settle time.
        /// </summary>
        int GetReadoutAndLctfSettleTime();

        /// <summary>
        /// Get the DSP's current notification events.  Events are stored in a flag
        /// variable with Hardware events as the bits
        /// </summary>
        DspEventStatus GetDspEvents();

        /// <summary>
        /// Clear the given DSP event bits, described by the flag variable clearMask
        /// </summary>
        void ClearDspEvents(DspEventStatus clearMask);

        /// <summary>
        /// Gets the axis position as stored in the DSP
        /// </summary>
        int GetPMDLocalPosition(StageAxis axis);

        /// <summary>
        /// Writes an image of the memory to the USB device.
        /// </summary>
        /// <param name="memoryImage"></param>
        void WriteMemory(byte[] memoryImage);

        /// <summary>
        /// Reads an image of the memory from the USB device.
        /// </summary>
        /// <param name="sizeBytes"></param>
        byte[] ReadMemory(int sizeBytes);

        /// <summary>
        /// Has no summary; stops an acquisition set up with SetAcquisitionParameters.
        /// </summary>
        void CancelAcquisition();
    }


    /// <summary>
    /// Values 0 to 2 are passed as integer axis numbers.
    /// </summary>
    public enum StageAxis : int
    {
        X = 0,
        Y = 1,
        Z = 2,
        /// <summary>The barcode reader's axis shares axis number 2.</summary>
        BarCode = Z
    }

    [Flags]
    public enum IlluminationSource : int
    {
        None = 0x0000,
        FLExcitationBand0 = 1 << 0x0,
        FLExcitationBand1 = 1 << 0x1,
        FLExcitationBand2 = 1 << 0x2,
        FLExcitationBand3 = 1 << 0x3,
        FLExcitationBand4 = 1 << 0x4,
        FLExcitationBand5 = 1 << 0x5,

        LabelRed = 1 << 0x8,
        LabelGreen = 1 << 0x9,
        LabelBlue = 1 << 0xA,

        HSO = 1 << 0xB,

        CarrierBarcode = 1 << 0xC,

        Brightfield = 1 << 0xD,
        /// <summary>
        /// Composite masks; since the enum is [Flags], test membership with a bitwise AND rather
        /// than equality.
        /// </summary>
        AlwaysOn = HSO | CarrierBarcode | Brightfield,
        AllLabels = LabelRed | LabelGreen | LabelBlue,
        AllFlBands = FLExcitationBand0 | FLExcitationBand1 | FLExcitationBand2 | FLExcitationBand3 | FLExcitationBand4 | FLExcitationBand5,
        /// <summary>
        /// 0x3f3f covers bits 0 to 5 and 8 to 13, which is every named source, so XOR with
        /// AllFlBands (0x003F) leaves 0x3F00: the label, HSO, carrier and brightfield bits.
        /// </summary>
        ExceptFlExcitation = AllFlBands ^ 0x3f3f,
        /// <summary>
        /// AllLabels is 0x0700, so the XOR gives 0x383F: all FL bands plus HSO, carrier and
        /// brightfield.
        /// </summary>
        ExceptLabel = AllLabels ^ 0x3f3f
    }
    /// <summary>
    /// Not marked [Flags], though the values are single bits; the DSP interface takes a mask with
    /// only the selected source left unmasked.
    /// </summary>
    public enum IlluminationMask
    {
        None = 0,
        FL = 1 << 0,
        LABEL = 1 << 1,
        HSO = 1 << 2,
        CARRIER = 1 << 3,
        BF = 1 << 4,
        /// <summary>Source 3, counting from FL as source 0.</summary>
        IllumSource3 = CARRIER
    }

    [Flags]
    public enum AcquisitionOptions : int
    {
        None = 0,
        ReservedBit0 = 1 << 0,
        ReservedBit1 = 1 << 1,
        ReservedBit2 = 1 << 2,
        /// <summary>
        /// Bits 0 to 2 are reserved; the named options start at bit 3.
        /// </summary>
        TriggerLCTF = 1 << 3,
        XStageUpdateOnLastTrigger = 1 << 4,
        XPositionCaptureOnTrigger = 1 << 5,
        BrightfieldFilterWheelSync = 1 << 6
    }

    /// <summary>
    /// Plain values, not flags: exactly one motion mode applies to an acquisition.
    /// </summary>
    public enum AcquisitionStageMotion : int
    {
        None = 0,
        ZStageMoveLookupOnTrigger = 1,
        ZStageMoveIncrementOnTrigger = 2,
        XZTableIteration = 3,
        XZTableIterationMultiband = 4,
        YZTableIteration = 5,
        YZTableIterationMultiband = 6
    }

    [Flags]
    public enum DspEventStatus : int
    {
        None = 0,
        Clear = None,
        /// <summary>
        /// The DSP reports events as one bit each; a status can hold several at once, and
        /// ClearDspEvents takes the same bit layout.
        /// </summary>
        CarrierChangedEvent = 1 << 0x0,
        DoorButtonEvent = 1 << 0x1,
        AccelerometerEvent = 1 << 0x2
    }

    [Flags]
    public enum DisplayLEDDriveSettings : int
    {
        /// <summary>
        /// Low six bits, giving values 0 to 63; combine a gain with the other fields by bitwise OR.
        /// </summary>
        CurrentGain = (1 << 6) - 1,        // range is 0-63
        HighCurrentGainRange = 1 << 6,
        ErrorDetected = 1 << 7,
        DriveVoltageLsBit = 1 << 8,
        DriveVoltageMsBit = 1 << 9,
        AutoOff = 1 << 10,
        DutyCycleLsBit = 1 << 11,
        DutyCycleMsBit = 1 << 12,
        SDODelaySyncOn = 1 << 13,
        OutputProgressiveDelay = 1 << 14,
        PWMUses12BitResolution = 1 << 15,

        /// <summary>
        /// Two-bit fields share one bit pair, so the zero member of a field (Drive1Point8V,
        /// Cycle20On30Off, None) carries the same value 0 as the others and cannot be told apart
        /// once set.
        /// </summary>
        Drive1Point8V = 0,
        Drive2Point5V = DriveVoltageLsBit,
        Drive3V = DriveVoltageMsBit,
        /// <summary>
        /// Both voltage bits set: 0x0300.
        /// </summary>
        Drive3Point5 = DriveVoltageLsBit | DriveVoltageMsBit,

        Cycle20On30Off = 0,
        Cycle100On40Off = DutyCycleLsBit,
        Cycle140On80Off = DutyCycleMsBit,
        /// <summary>
        /// Both duty-cycle bits set: 0x1800.
        /// </summary>
        Cycle180On150Off = DutyCycleLsBit | DutyCycleMsBit,

        None = 0,
        All = 0xFFFF,
        /// <summary>
        /// All is 0xFFFF; XOR clears one field, e.g. 0xFFFF ^ 0x3F gives 0xFFC0, which keeps every
        /// bit but the current gain.
        /// </summary>
        AllButCurrentGain = All ^ CurrentGain,
        AllButDutyCycle = All ^ (DutyCycleLsBit | DutyCycleMsBit),
        AllButDriveVoltage = All ^ (DriveVoltageLsBit | DriveVoltageMsBit),
    };

	/// <summary>
	/// Addresses one driver axis by chip and axis number; default value is chip 0, axis 0.
	/// </summary>
	public struct EndPoint
	{
		public byte ChipID;
		public byte AxisID;
	}
}
