using System.Drawing;
using System.IO;
using FenteRia;
using Lego.UnsafeUtil;
using Mango.Tiff;
using Xunit;

namespace Tests
{
    public class LegoUnsafeUtilTests
    {
        [Fact]
        public void WordImageLoadsWithItsFixedExtent()
        {
            var pixels = new ushort[,] { { 0, 1, 2, 3 }, { 400, 65535, 7, 12 } };
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tif");
            try
            {
                Support.Write(pixels, path);
                var image = SampleValidationUtils.LoadWordImageWithExtent(path);
                Assert.Equal(pixels, image.Image);
                // 4 columns by 2 rows at 12.5 units a pixel, placed at (3000, 28000).
                Assert.Equal(new RectangleD(new PointD(3000, 28000), new SizeD(50, 25)), image.Extent);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PaletteLeavesZeroClearAndRampsOrFlattensTheRest()
        {
            var grey = PaletteUtils.MakeLut(Color.Red, 3f, maxAlpha: 200, makeBinary: false);
            Assert.Equal(256, grey.Count);
            Assert.Equal(0, grey[0].A);
            Assert.Equal(Color.FromArgb(200, 30, 30, 30), grey[10]);
            // 100 * 3 is clamped to 255.
            Assert.Equal(Color.FromArgb(200, 255, 255, 255), grey[100]);

            var binary = PaletteUtils.MakeLut(Color.Red, 3f, maxAlpha: 200, makeBinary: true);
            Assert.Equal(0, binary[0].A);
            Assert.Equal(Color.FromArgb(200, 255, 0, 0), binary[1]);
        }
    }
}
