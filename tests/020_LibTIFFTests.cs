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

        static IntPtr NewPage(IntPtr tif, int width, int height, ushort bits, ushort samples)
        {
            LibTiff.SetField(tif, TiffTag.IMAGEWIDTH, (uint)width);
            LibTiff.SetField(tif, TiffTag.IMAGELENGTH, (uint)height);
            LibTiff.SetField(tif, TiffTag.BITSPERSAMPLE, bits);
            LibTiff.SetField(tif, TiffTag.SAMPLESPERPIXEL, samples);
            LibTiff.SetField(tif, TiffTag.PLANARCONFIG, (ushort)TiffTag.PLANARCONFIG_CONTIG);
            LibTiff.SetField(tif, TiffTag.PHOTOMETRIC, (ushort)(samples == 3 ? TiffTag.PHOTOMETRIC_RGB : TiffTag.PHOTOMETRIC_MINISBLACK));
            return tif;
        }

        [Fact]
        public void PerSampleArraysAndOffsetTablesReadBackAndOtherTagsAreRefused()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tif");
            var tif = NewPage(LibTiff.Open(path, "w"), 2, 1, 16, 3);
            LibTiff.SetField(tif, TiffTag.ROWSPERSTRIP, 1u);
            Assert.True(LibTiff.SetField(tif, TiffTag.SMINSAMPLEVALUE, new double[] { 1, 2, 3 }));
            Assert.True(LibTiff.SetField(tif, TiffTag.SMAXSAMPLEVALUE, new double[] { 400, 500, 600 }));
            Assert.Throws<NotImplementedException>(() => LibTiff.SetField(tif, TiffTag.IMAGEWIDTH, new double[] { 1 }));
            LibTiff.WriteEncodedStrip(tif, 0, new byte[12], 12);
            LibTiff.Close(tif);
            tif = LibTiff.Open(path, "r");
            try
            {
                Assert.True(LibTiff.GetField(tif, TiffTag.SMAXSAMPLEVALUE, out double[] max));
                Assert.Equal(new double[] { 400, 500, 600 }, max);
                // per-sample mode is switched off again: the single-value read gives the largest
                Assert.True(LibTiff.GetField(tif, TiffTag.SMAXSAMPLEVALUE, out double single));
                Assert.Equal(600, single);
                Assert.True(LibTiff.GetField(tif, TiffTag.STRIPBYTECOUNTS, 1, out long[] counts));
                Assert.Equal(new long[] { 12 }, counts);
                var ex = Assert.Throws<TiffException>(() => LibTiff.GetField(tif, TiffTag.IMAGEWIDTH, out double[] _));
                Assert.Equal("Error parsing query type: Tag Type 256 is not Supported", ex.Message);
                Assert.Throws<TiffException>(() => LibTiff.GetField(tif, TiffTag.IMAGEWIDTH, 1, out long[] _));
                // tags the page lacks read as false with no value
                Assert.False(LibTiff.GetField(tif, TiffTag.SOFTWARE, out string software));
                Assert.Equal(string.Empty, software);
            }
            finally
            {
                LibTiff.Close(tif);
                File.Delete(path);
            }
        }

        [Fact]
        public void TiledPageReadsBackAndBadTileRequestsAreRefused()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tif");
            var tile = new byte[16 * 16];
            for (int i = 0; i < tile.Length; i++) tile[i] = (byte)i;
            var tif = NewPage(LibTiff.Open(path, "w"), 16, 16, 8, 1);
            LibTiff.SetField(tif, TiffTag.TILEWIDTH, 16u);
            LibTiff.SetField(tif, TiffTag.TILELENGTH, 16u);
            LibTiff.WriteTile(tif, tile, 0, 0, 0, 0);
            LibTiff.Close(tif);
            tif = LibTiff.Open(path, "r");
            try
            {
                Assert.True(LibTiff.IsTiled(tif));
                var back = new byte[tile.Length];
                LibTiff.ReadTile(tif, back, 0, 0, 0, 0);
                Assert.Equal(tile, back);
                Assert.True(LibTiff.CheckTile(tif, 15, 15, 0, 0));
                Assert.False(LibTiff.CheckTile(tif, 16, 0, 0, 0));
                Assert.Throws<ArgumentException>(() => LibTiff.ReadTile(tif, new byte[10], 0, 0, 0, 0));
                Assert.Throws<TiffException>(() => LibTiff.ReadTile(tif, back, 16, 0, 0, 0));
            }
            finally
            {
                LibTiff.Close(tif);
                File.Delete(path);
            }
        }

        [Fact]
        public void ScanlinePagesStackAndShortRowBuffersAreRefused()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tif");
            var tif = LibTiff.Open(path, "w");
            for (byte page = 0; page < 2; page++)
            {
                NewPage(tif, 3, 2, 8, 1);
                for (uint row = 0; row < 2; row++)
                    Assert.True(LibTiff.WriteScanline(tif, new byte[] { page, (byte)row, 9 }, row));
                Assert.True(LibTiff.WriteDirectory(tif));
            }
            LibTiff.Close(tif);
            tif = LibTiff.Open(path, "r");
            try
            {
                Assert.Equal(2, LibTiff.NumberOfDirectories(tif));
                Assert.True(LibTiff.SetDirectory(tif, 1));
                var line = new byte[3];
                Assert.True(LibTiff.ReadScanline(tif, line, 1));
                Assert.Equal(new byte[] { 1, 1, 9 }, line);
                Assert.Throws<ArgumentException>(() => LibTiff.ReadScanline(tif, new byte[2], 0));
            }
            finally
            {
                LibTiff.Close(tif);
                File.Delete(path);
            }
        }

        [Fact]
        public void LibtiffErrorsAndWarningsReachTheLogAtTheirOwnLevels()
        {
            // A log of its own, so rules other tests left behind play no part.
            var memory = new NLog.Targets.MemoryTarget("libtiff-test") { Layout = "${level}|${message}" };
            var config = new NLog.Config.LoggingConfiguration();
            config.AddRuleForAllLevels(memory);
            var previous = NLog.LogManager.Configuration;
            NLog.LogManager.Configuration = config;
            try
            {
                LibTiff.SetDefaultErrorHandlers();
                // A per cent sign is text, not a format for libtiff.
                LibTiff.Error("mod", "disk 100% broken");
                LibTiff.Warning("mod", "at 5% odd");
                Assert.Contains("Error|mod, disk 100% broken", memory.Logs);
                Assert.Contains("Warn|mod, at 5% odd", memory.Logs);
            }
            finally
            {
                NLog.LogManager.Configuration = previous;
            }
        }
    }
}
