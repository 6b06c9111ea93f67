using System;
using System.Collections.Generic;
using System.Linq;
using Scanner.Hardware;
using Scanner.Hardware.Communication;
using Xunit;

namespace Tests
{
    public class ScannerHardwareTests
    {
        // Plays the board's side of the USB link: keeps what was sent and answers each command with
        // its header word, the given reply words and the end-of-message byte.
        private class BoardLink : IUsbConnection
        {
            public readonly List<byte[]> Sent = new List<byte[]>();
            public ushort[] ReplyWords = new ushort[0];
            public event Action<byte> ByteReceivedEvent;
            public bool IsConnected => true;

            public void Send(IEnumerable<byte> b)
            {
                var bytes = b.ToArray();
                Sent.Add(bytes);
                var reply = new List<byte> { bytes[0], bytes[1] };
                foreach (var w in ReplyWords) { reply.Add((byte)(w >> 8)); reply.Add((byte)w); }
                reply.Add(CommandProcessor.END_OF_MESSAGE_CHAR);
                foreach (var x in reply) ByteReceivedEvent?.Invoke(x);
            }

            public void Send(byte b) => Send(new[] { b });
            public void Disconnect() { }
            public void Reset() { }
            public void Dispose() { }
        }

        [Fact]
        public void DspCommandGoesOnTheWireAsHeaderOpcodeAndBigEndianParameters()
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var dsp = new DspController(cp);

                dsp.SetAcquisitionParameters(3, AcquisitionStageMotion.ZStageMoveIncrementOnTrigger, AcquisitionOptions.TriggerLCTF, 0x00012345, -2);
                // Header: chip 0, no reply words, five parameter words plus the opcode word.
                Assert.Equal(new byte[] { 0x00, 0x06, 0x00, 0x23, 0x00, 0x03, 0x00, 0x0A, 0xFF, 0xFE, 0x00, 0x01, 0x23, 0x45 }, link.Sent[0]);

                link.ReplyWords = new ushort[] { 0x0001, 0x86A0 };
                Assert.Equal(100000, dsp.GetIlluminationDuration());
                Assert.Equal(new byte[] { 0x00, 0x21, 0x00, 0x29 }, link.Sent[1]);
            }
        }

        [Fact]
        public void DspOpcodesCarryTheDocumentedWordCounts()
        {
            Assert.Equal(new DataBlockSize(0, 4), DspOpCode.DetermineBlockSizeFromOpCode(DspOpCode.DspOpCodes.GetVersion).Value);
            Assert.Equal(new DataBlockSize(3, 0), DspOpCode.DetermineBlockSizeFromOpCode(DspOpCode.DspOpCodes.SetProgressLEDElementDrive).Value);
            Assert.Equal(new DataBlockSize(13, 0), DspOpCode.DetermineBlockSizeFromOpCode(DspOpCode.DspOpCodes.SetMultiBandParameters).Value);
            Assert.Equal(new DataBlockSize(0, 17), DspOpCode.DetermineBlockSizeFromOpCode(DspOpCode.DspOpCodes.GetMultiBandParameters).Value);

            // The tables vary in length: no fixed size, so the opcode alone cannot be sent.
            Assert.Null(DspOpCode.DetermineBlockSizeFromOpCode(DspOpCode.DspOpCodes.ReadSiteTable));
            Assert.Throws<ArgumentNullException>(() => new DspOpCode(DspOpCode.DspOpCodes.ReadSiteTable).BlockSize);
        }

        [Fact]
        public void LongBlocksMoveTheirCountsToTheOperationWordAndWrongParameterCountsAreRefused()
        {
            var builder = new CommandBuilder(1);

            // 64 reply words: the header says 0xF plus the send count, the opcode word carries the reply count.
            var read = builder.MakeCommand(new DspOpCode(DspOpCode.DspOpCodes.ReadSpiMemoryBlock), default(EndPoint), (ushort)7);
            Assert.Equal(new ushort[] { 0x01F2, 0x40E0, 0x0007 }, read.Contents);

            // 65 parameter words: the header says 0xF, the opcode word carries the data word count.
            var write = builder.MakeCommand(new DspOpCode(DspOpCode.DspOpCodes.WriteSpiMemoryBlock), default(EndPoint), new ushort[65]);
            Assert.Equal(new ushort[] { 0x010F, 0x42C0 }, write.Contents.Take(2));

            // A parameter count other than the opcode's is refused.
            Assert.Throws<ArgumentException>(() => builder.MakeCommand(new DspOpCode(DspOpCode.DspOpCodes.SetIlluminationMask), default(EndPoint), 1, 2));
        }
            [Fact]
        public void PmdAxisCommandsCarryChipAndAxisAndTheVersionReplyIsSplitIntoFields()
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var axis = new MotionAxisController(new EndPoint { ChipID = 1, AxisID = 2 }, cp);

                axis.ActualPosition = -2;
                Assert.Equal(new byte[] { 0x01, 0x03, 0x02, 77, 0xFF, 0xFF, 0xFF, 0xFE }, link.Sent[0]);
                // Clearing an event sends every other bit set.
                axis.ResetEventStatus(PMDEventMask.MotionComplete);
                Assert.Equal(new byte[] { 0x01, 0x02, 0x02, 52, 0xFF, 0xFE }, link.Sent[1]);

                link.ReplyWords = new ushort[] { 0x1334, 0x5678 };
                Assert.EndsWith(": 1.BrushlessServo.3.4.86.7.8", axis.GetVersionString());
            }
        }

        [Fact]
        public void MultiBandSettingsArePackedIntoThirteenWordsAndTheReplyIsScaledBack()
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var dsp = new DspController(cp);
                var bands = new List<MultiBandSettingsItem>
                {
                    new MultiBandSettingsItem { ZOffsetCountsX2 = -2, ExposureMicroseconds = 0x00012345, LEDSelectionBits = IlluminationSource.FLExcitationBand1 },
                    new MultiBandSettingsItem { ZOffsetCountsX2 = 5, ExposureMicroseconds = 500, LEDSelectionBits = IlluminationSource.LabelRed | IlluminationSource.FLExcitationBand2 },
                };

                dsp.SetMultiBandParameters(bands);
                // Count, offsets as bytes two to a word, LED low bytes two to a word, then four exposures
                // high word first; the two unused slots are zero.
                var words = link.Sent[0].Skip(4).ToArray().AsWordArray();
                Assert.Equal(new ushort[] { 2, 0xFE05, 0x0000, 0x0204, 0x0000, 0x0001, 0x2345, 0x0000, 500, 0, 0, 0, 0 }, words);
                Assert.Throws<ArgumentOutOfRangeException>(() => dsp.SetMultiBandParameters(Enumerable.Repeat(new MultiBandSettingsItem(), 5).ToList()));

                // The reply gives offsets at twice the scale and exposures in ticks of 1/50 microsecond.
                link.ReplyWords = new ushort[] { 2, 7, unchecked((ushort)-7), 0, 0, 0x0104, 0x0001, 0, 0, 0, 25000, 0x0001, 0x0000, 0, 0, 0, 0 };
                var read = dsp.GetMultiBandParameters();
                Assert.Equal(new sbyte[] { 3, -3 }, read.Select(b => b.ZOffsetCountsX2));
                Assert.Equal(new[] { 500, 65536 / 50 }, read.Select(b => b.ExposureMicroseconds));
                Assert.Equal(IlluminationSource.LabelRed | IlluminationSource.FLExcitationBand2, read[0].LEDSelectionBits);

                link.ReplyWords[0] = 5;
                Assert.Throws<ArgumentException>(() => dsp.GetMultiBandParameters());
            }
        }

        [Fact]
        public void DspMemoryIsWrittenInPaddedNumberedBlocksAndReadBackToTheAskedSize()
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var dsp = new DspController(cp);
                var image = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

                dsp.WriteMemory(image);
                // Enable operations and writes, three blocks, then disable both.
                var blocks = link.Sent.Skip(2).Take(3).Select(b => b.Skip(4).ToArray()).ToList();
                Assert.Equal(7, link.Sent.Count);
                Assert.Equal(new[] { 0, 1, 2 }, blocks.Select(b => (b[0] << 8) | b[1]));
                Assert.Equal(image.Skip(256), blocks[2].Skip(2).Take(44));
                Assert.All(blocks[2].Skip(2 + 44), b => Assert.Equal(0xFF, b));
                Assert.Equal(128, blocks[2].Length - 2);

                // Each read returns a whole block of 64 words; the last is cut to the remaining bytes.
                link.Sent.Clear();
                link.ReplyWords = Enumerable.Range(0, 64).Select(i => (ushort)(i * 0x0202 + 0x0001)).ToArray();
                var read = dsp.ReadMemory(300);
                Assert.Equal(300, read.Length);
                Assert.Equal(new[] { 0, 1, 2 }, link.Sent.Select(b => (b[4] << 8) | b[5]));
                Assert.Equal(link.ReplyWords.AsByteArray().Take(44), read.Skip(256));
            }
        }

        [Theory]
        [InlineData(15625, 262144, 67, 1125)]
        [InlineData(3906, 65531, 16, 281)]
        public void PmdUnitsAreScaledByTheChipCycleTime(long value, int velocity, uint acceleration, uint jerk)
        {
            Assert.Equal(velocity, PMDUtils.PMDConvertVelocity(value));
            Assert.Equal(acceleration, PMDUtils.PMDConvertAcceleration(value));
            Assert.Equal(jerk, PMDUtils.PMDConvertJerk(value));
        }

        [Theory]
        [InlineData(PMDEventMask.CurrentFoldback | PMDEventMask.MotionComplete, true)]
        [InlineData(PMDEventMask.CommutationError, true)]
        [InlineData(PMDEventMask.MotionComplete | PMDEventMask.InPositiveLimit | PMDEventMask.MotionError, false)]
        public void OnlyDriveAndInstructionFaultsStopAnAxis(PMDEventMask mask, bool throws)
        {
            var ex = Record.Exception(() => PMDUtils.HandleErrors(null, mask));
            Assert.Equal(throws, ex is MotionAxisException);
            Assert.Equal(throws, ex != null);
        }
    }
}
