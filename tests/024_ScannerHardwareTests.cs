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
    }
}
