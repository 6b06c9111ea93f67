using System;
using Lego.Hardware.Communication;
using Xunit;
using Op = Lego.Hardware.Communication.DspOpCode.LegoDspOpCodes;

namespace Tests
{
    public class LegoHardwareTests
    {
        // The Lego opcodes carry the word counts the board expects: the Olympus shovel command 14 out
        // and 10 back, queries one word back, setters one word out, the shutter move two words out.
        [Fact]
        public void LegoOpcodesCarryTheBoardsWordCounts()
        {
            void Check(Op op, ushort send, ushort reply)
            {
                var size = new DspOpCode(op).BlockSize;
                Assert.Equal(send, size.SendWordCount);
                Assert.Equal(reply, size.ReplyWordCount);
            }
            Check(Op.UCBMShovelCommand, 14, 10);
            Check(Op.GetSlideCarrierStatus, 0, 1);
            Check(Op.SetBFIntensity, 1, 0);
            Check(Op.StartBFShutterMotion, 2, 0);
            Check(Op.GetSpaceMouseData, 0, 6);
            Check(Op.IlluminateBillBoardLEDs, 0, 0);
        }

        // The extra lookup-table opcodes vary in length: they have no fixed size, so sending one
        // without an explicit size fails before anything goes on the wire.
        [Fact]
        public void ExtraTableOpcodesHaveNoFixedSize()
        {
            Assert.Throws<ArgumentNullException>(() => new DspOpCode(Op.SendExtraZEntries).BlockSize);
            Assert.Throws<ArgumentNullException>(() => new DspOpCode(Op.ReadExtraPositionTableEntries).BlockSize);
        }
    }
}
