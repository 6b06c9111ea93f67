namespace Scanner.Hardware.Communication
{
    public partial class DspOpCode
    {
        /// <summary>
        /// For subclasses with their own opcode enum (they set m_opCodeValue and m_blockSize).
        /// </summary>
        protected DspOpCode()
        {
        }

        /// <summary>
        /// Words sent and words replied for each opcode, as the enum's comments describe them (the
        /// alarm status is not a data word). Where a comment lists more arguments than DspController
        /// sends, the count follows what DspController sends. Null for the table commands, whose
        /// size is given per call, and for a code with no entry.
        /// </summary>
        internal static DataBlockSize? DetermineBlockSizeFromOpCode(DspOpCodes opCode)
        {
            switch (opCode)
            {
                // No arguments, nothing back.
                case DspOpCodes.PushProgressLEDDriveArray:
                case DspOpCodes.EnableSpiMemoryOperations:
                case DspOpCodes.DisableSpiMemoryOperations:
                case DspOpCodes.SendTriggerToCamera:
                case DspOpCodes.ClearAcquisitionState:
                case DspOpCodes.EnableSpiMemoryWrite:
                case DspOpCodes.DisableSpiMemoryWrite:
                    return new DataBlockSize(0, 0);

                // One word out (a current, mask, flag or mode), nothing back.
                case DspOpCodes.SetAllegroDriveCurrent:
                case DspOpCodes.SetAllegroHoldCurrent:
                case DspOpCodes.SetAllegroParameters:
                case DspOpCodes.SetProgressLEDCircuitConfiguration:
                case DspOpCodes.SetIlluminationSources:
                case DspOpCodes.SetIlluminationMask:
                case DspOpCodes.ClearStatusRegister:
                case DspOpCodes.SetIlluminationIsContinuous:
                case DspOpCodes.SetLCTFTriggerForTest:
                    return new DataBlockSize(1, 0);

                // Two words out (two levels, or one 32-bit duration), nothing back.
                case DspOpCodes.SetFluorescenceLEDIntensity:
                case DspOpCodes.SetIlluminationDuration:
                case DspOpCodes.SetPostIlluminationTriggerDelay:
                case DspOpCodes.SetReadoutAndLctfSettleTime:
                case DspOpCodes.WriteSpiMemoryByte:
                    return new DataBlockSize(2, 0);

                // LED element, level, blink.
                case DspOpCodes.SetProgressLEDElementDrive:
                    return new DataBlockSize(3, 0);

                // Image count, motion/options word, Z increment, 32-bit Z start.
                case DspOpCodes.SetAcquisitionParameters:
                    return new DataBlockSize(5, 0);

                // Band count, two packed Z-offset words, two packed LED words, four 32-bit exposures.
                case DspOpCodes.SetMultiBandParameters:
                    return new DataBlockSize(13, 0);

                // Segment number and one 128-byte block.
                case DspOpCodes.WriteSpiMemoryBlock:
                    return new DataBlockSize(1 + 64, 0);

                // One word back.
                case DspOpCodes.GetIlluminationMask:
                case DspOpCodes.GetIlluminationSources:
                case DspOpCodes.GetIlluminationIsContinuous:
                case DspOpCodes.GetCameraReadyForTest:
                    return new DataBlockSize(0, 1);

                // Two words back: the two Allegro currents, or one 32-bit value.
                case DspOpCodes.GetAllegroDriveCurrent:
                case DspOpCodes.GetAllegroHoldCurrent:
                case DspOpCodes.GetAcquisitionState:
                case DspOpCodes.GetIlluminationDuration:
                case DspOpCodes.GetPostIlluminationTriggerDelay:
                    return new DataBlockSize(0, 2);

                // The modal characters (one word), the current, the elapsed time.
                case DspOpCodes.GetAllegroParameters:
                // The status register's three fields.
                case DspOpCodes.GetStatusRegister:
                    return new DataBlockSize(0, 3);

                // The acquisition block TriggeredAcquisitionState reads.
                case DspOpCodes.GetAcquisitionBlockContents:
                    return new DataBlockSize(0, 13);

                // Two firmware words, two FPGA words; or two 32-bit settle times.
                case DspOpCodes.GetVersion:
                case DspOpCodes.GetReadoutAndLctfSettleTime:
                    return new DataBlockSize(0, 4);

                // Everything set with SetMultiBandParameters, unpacked: count, four offsets, four
                // LED words, four 32-bit exposures.
                case DspOpCodes.GetMultiBandParameters:
                    return new DataBlockSize(0, 17);

                // An axis or index word out, a 32-bit position back.
                case DspOpCodes.GetLocalPMDPosition:
                case DspOpCodes.GetRecordedXPosition:
                    return new DataBlockSize(1, 2);

                // A 32-bit argument out, a 32-bit value back.
                case DspOpCodes.GetInterpolatedZForNextX:
                case DspOpCodes.ReadSpiMemoryByte:
                    return new DataBlockSize(2, 2);

                // Segment number out, one 128-byte block back.
                case DspOpCodes.ReadSpiMemoryBlock:
                    return new DataBlockSize(1, 64);

                // The site and Z tables vary in length: callers give the size.
                case DspOpCodes.WritePositionTable:
                case DspOpCodes.WriteZTable:
                case DspOpCodes.ReadSiteTable:
                case DspOpCodes.ReadZTable:
                default:
                    return null;
            }
        }
    }
}
