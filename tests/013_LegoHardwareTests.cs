using System;
using System.IO;
using Dralaren.Acquisition;
using Lego.Hardware;
using Lego.Hardware.Communication;
using Mango.Data;
using Scanner.Data;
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

        // Both scanner factories open the DSP board first; with no FTDI device attached they fail
        // with the no-device error before any hardware file is read.
        [Fact]
        public void ScannerFactoriesReportNoDspBoard()
        {
            var dir = Path.GetTempPath();
            var info = new Instrument.ConnectionInformation("Lego", new[] { 1 }, new[] { new FenteRia.Range<int>(0, 1000) }, 0);
            Assert.Throws<FTDIDeviceNotFoundException>(() => SlideScannerUtils.FromConfigFile(dir, dir, info, true, false));
            Assert.Throws<FTDIDeviceNotFoundException>(() => LegoServiceSlideScannerUtils.FromConfigFile(dir, dir, info, true, false));
        }

        // The LCTF centre is kept 10 nm inside the nearest excited emission band (570-600 or 690-740)
        // and snapped to the 10 nm tuning grid.
        [Fact]
        public void LctfWavelengthStaysInsideNearestEmissionBand()
        {
            var pair = FilterFileMakerHelper.SemrockCALI0361;
            Assert.Equal(590f, LegoServiceSlideScannerUtils.LCTFWavelengthNearestTarget(pair, 600f, 10f, 10));
            Assert.Equal(700f, LegoServiceSlideScannerUtils.LCTFWavelengthNearestTarget(pair, 650f, 10f, 10));
        }
    }
}
