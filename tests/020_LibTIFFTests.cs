using System;
using System.IO;
using LibTIFF;
using Xunit;

namespace Tests
{
    public class LibTIFFTests
    {
        static string WritePage(ushort[] pixels, int width, int height, string description)
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tif");
            var tif = LibTiff.Open(path, "w");
            Assert.NotEqual(IntPtr.Zero, tif);
            LibTiff.SetField(tif, TiffTag.IMAGEWIDTH, (uint)width);
            LibTiff.SetField(tif, TiffTag.IMAGELENGTH, (uint)height);
            LibTiff.SetField(tif, TiffTag.BITSPERSAMPLE, (ushort)16);
            LibTiff.SetField(tif, TiffTag.SAMPLESPERPIXEL, (ushort)1);
            LibTiff.SetField(tif, TiffTag.ROWSPERSTRIP, (uint)height);
            LibTiff.SetField(tif, TiffTag.PHOTOMETRIC, (ushort)TiffTag.PHOTOMETRIC_MINISBLACK);
            LibTiff.SetField(tif, TiffTag.XRESOLUTION, 2.5f);
            LibTiff.SetField(tif, TiffTag.IMAGEDESCRIPTION, description);
            var bytes = new byte[pixels.Length * 2];
            Buffer.BlockCopy(pixels, 0, bytes, 0, bytes.Length);
            LibTiff.WriteEncodedStrip(tif, 0, bytes, bytes.Length);
            LibTiff.Close(tif);
            return path;
        }

        [Fact]
        public void PageWrittenThroughLibtiffReadsBack()
        {
            var pixels = new ushort[] { 0, 1, 300, 65535, 42, 7 };
            var path = WritePage(pixels, 3, 2, "größe µm");
            var tif = LibTiff.Open(path, "r");
            try
            {
                Assert.True(LibTiff.GetField(tif, TiffTag.IMAGEWIDTH, out uint width));
                Assert.Equal(3u, width);
                Assert.True(LibTiff.GetField(tif, TiffTag.IMAGEDESCRIPTION, out string description));
                Assert.Equal("größe µm", description);
                Assert.True(LibTiff.GetField(tif, TiffTag.XRESOLUTION, out float xres));
                Assert.Equal(2.5f, xres);
                var bytes = new byte[pixels.Length * 2];
                LibTiff.ReadEncodedStrip(tif, 0, bytes, bytes.Length);
                var read = new ushort[pixels.Length];
                Buffer.BlockCopy(bytes, 0, read, 0, bytes.Length);
                Assert.Equal(pixels, read);
            }
            finally
            {
                LibTiff.Close(tif);
                File.Delete(path);
            }
        }

        [Fact]
        public void LibtiffErrorArrivesAsTiffException()
        {
            var path = WritePage(new ushort[4], 2, 2, "x");
            var tif = LibTiff.Open(path, "r");
            try
            {
                // The page has one strip; libtiff reports strip 5 as out of range.
                Assert.Throws<TiffException>(() => LibTiff.ReadEncodedStrip(tif, 5, new byte[8], 8));
            }
            finally
            {
                LibTiff.Close(tif);
                File.Delete(path);
            }
        }

        [Fact]
        public void OpeningAFileThatIsNotATiffGivesNoHandle()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "not a tiff");
            try
            {
                Assert.Equal(IntPtr.Zero, LibTiff.Open(path, "r"));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
