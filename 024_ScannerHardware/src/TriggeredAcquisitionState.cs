/*
 * Decodes a block of 16-bit controller words into a snapshot of triggered acquisition. Each field
 * is read from a fixed index. Flags are words compared against zero, and 32-bit counts are two
 * words with the high word first. Word 10 is read as a signed step, so the block must hold at
 * least 13 words.
 */
using Scanner.Acquisition;
using Scanner.Hardware.Communication;

namespace Scanner.Hardware
{
    public class TriggeredAcquisitionState
    {
        /// <summary>
        /// A block shorter than 13 words throws when the last Z start word is read.
        /// </summary>
        public TriggeredAcquisitionState(ushort[] vectorizedAcquisitionState)
        {
            ImageCount = vectorizedAcquisitionState[0];
            ImageIndex = vectorizedAcquisitionState[1];
            State = (VectorizedAcquisitionState)vectorizedAcquisitionState[2];
            BrightfieldFilterSynced = GetBoolValue(vectorizedAcquisitionState, 3);
            TriggerLCTF = GetBoolValue(vectorizedAcquisitionState, 4);
            UpdateXStage = GetBoolValue(vectorizedAcquisitionState, 5);
            CaptureXPositionUponTrigger = GetBoolValue(vectorizedAcquisitionState, 6);
            MotionType = (AcquisitionStageMotion) vectorizedAcquisitionState[7];
            ZCurrentPositionCounts = GetIntValue(vectorizedAcquisitionState, 8);
            // The cast to short lets 0xFFFF read as a step of -1.
            ZStepCounts = (short)vectorizedAcquisitionState[10];
            ZStartPositionCounts = GetIntValue(vectorizedAcquisitionState, 11);
        }

        private int GetIntValue(ushort[] vectorizedAcquisitionState, int index)
        {
            // For example, {0x0001, 0x0000} gives 65536.
            return (vectorizedAcquisitionState[index] << 16) | vectorizedAcquisitionState[index + 1];
        }

        private bool GetBoolValue(ushort[] vectorizedAcquisitionState, int index)
        {
            // Any nonzero word counts as true.
            return vectorizedAcquisitionState[index] != 0;
        }



        public int ImageCount { get; private set; }
        public int ImageIndex { get; private set; }
        public VectorizedAcquisitionState State { get; private set; }
        public bool BrightfieldFilterSynced { get; private set; }
        public uint ExposureTicks { get; private set;}
        public uint PostExposureTicks { get; private set; }
        public uint ReadoutAndLctfTicks { get; private set; }
        public bool TriggerLCTF { get; private set; }
        public bool UpdateXStage { get; private set; }
        public bool CaptureXPositionUponTrigger { get; private set; }
        public AcquisitionStageMotion MotionType { get; private set; }
        public int ZCurrentPositionCounts { get; private set; }
        public short ZStepCounts { get; private set; } // use a short because positive or negative values are possible.
        public int ZStartPositionCounts { get; private set; }
    }
}
