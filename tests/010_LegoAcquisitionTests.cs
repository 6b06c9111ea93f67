using Lego.Acquisition;
using Xunit;

namespace Tests
{
    public class LegoAcquisitionTests
    {
        // Job: read the flow-cell carrier and tray barcodes into carrier ID, cell number, checksum and tray type.
        [Fact]
        public void FlowCellBarcodes_ValidLabels_AreSplitIntoTheirFields()
        {
            var codes = new FlowCellBarcodes(2, "UPGROMANIA", "123427");
            Assert.True(codes.ValidCarrierBarcode);
            Assert.Equal("1234", codes.CarrierID);
            Assert.Equal("2", codes.CellNumber);
            Assert.Equal("7", codes.Checksum);
            Assert.Equal(TrayType.SampleTray, codes.TrayTypeOf);
            Assert.Equal(TrayType.BlockingTray, new FlowCellBarcodes(1, "ANORMOG", "").TrayTypeOf);
        }

        [Theory]
        [InlineData("12341")]    // too short
        [InlineData("123437")]   // cell digit neither 1 nor 2
        [InlineData("12A417")]   // not all digits
        public void FlowCellBarcodes_InvalidCarrierCode_GivesNoFields(string carrier)
        {
            var codes = new FlowCellBarcodes(1, "upgromania", carrier);
            Assert.False(codes.ValidCarrierBarcode);
            Assert.Equal("", codes.CarrierID);
            Assert.Equal("", codes.CellNumber);
            Assert.Equal("", codes.Checksum);
            Assert.Equal(TrayType.Unknown, codes.TrayTypeOf);
        }
    }
}
