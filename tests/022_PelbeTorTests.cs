using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using LibTIFF;
using Mango.Serialization;
using Mango.Tiff;
using PelbeTor;
using Xunit;

namespace Tests
{
    public class PelbeTorTests
    {
        static string TempTif()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tif");
        }

        [Fact]
        public void SixteenBitImageWrittenBySupportReadsBack()
        {
            var image = new ushort[,] { { 0, 1, 2 }, { 300, 65535, 7 } };
            var path = TempTif();
            try
            {
                Support.Write(image, path, "two rows");
                var description = Support.Read(path, out ushort[,] read);
                Assert.Equal(image, read);
                Assert.Equal("two rows", description);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RgbPageWrittenBySupportReadsBack()
        {
            var image = new byte[2, 3, 3];
            for (int i = 0; i < image.Length; i++)
            {
                image[i / 9, i / 3 % 3, i % 3] = (byte)(i * 9);
            }
            var path = TempTif();
            try
            {
                Support.WriteRgb(image, path, false);
                Support.ReadRgb(path, out byte[,,] read);
                Assert.Equal(image, read);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // A one-band 16-bit slide 2100 x 40: level 0 is tiled (512 x 512), level 1 is striped.
        const int SlideWidth = 2100, SlideLength = 40;

        static ushort Pixel(int x, int y)
        {
            return (ushort)(x * 7 + y * 1000);
        }

        static string WriteSlide()
        {
            var info = new PelbeTorInfo
            {
                Width = SlideWidth,
                Length = SlideLength,
                BitsPerSample = 16,
                SamplesPerPixel = 1,
                SampleFormat = SampleFormatType.UINT,
                Photometric = PhotometricType.MINISBLACK,
                PlanarConfig = PlanarConfigType.CONTIG,
                Compression = CompressionType.Uncompressed,
                IsTiled = true,
                Software = "GalleVan test",
                ResolutionUnit = 3,
                Resolution = 20000,
                DateTime = new DateTime(2020, 1, 2, 3, 4, 5),
                Identifier = Guid.NewGuid(),
                Name = "DAPI",
                Color = Color.Blue,
                ScanProfile = "<Name>test</Name>",
                IsUnmixedComponent = true,
            };
            var rows = new List<FieldRow>();
            for (int y = 0; y < SlideLength; y += 20)
            {
                var image = new byte[SlideWidth * 20 * 2];
                for (int i = 0; i < SlideWidth * 20; i++)
                {
                    BitConverter.GetBytes(Pixel(i % SlideWidth, y + i / SlideWidth)).CopyTo(image, 2 * i);
                }
                var extent = new Rectangle(0, y, SlideWidth, 20);
                rows.Add(new FieldRow(new List<Field> { new Field(image, extent, extent, 1, 2, TypeCode.UInt16) }));
            }
            var path = TempTif();
            using (var assembler = new PelbeTorDirectToFileAssembler())
            {
                assembler.Initialize(new List<IPelbeTorBuilder> { new PelbeTorBuilder(info, rows) }, (byte[])null, null, null, null, path);
                assembler.Start();
                assembler.Finish()?.Wait();
            }
            return path;
        }

        [Fact]
        public void PyramidWrittenByBuilderReadsBackTileAndThumbnail()
        {
            var path = WriteSlide();
            try
            {
                using (var reader = new PelbeTorReader(path))
                {
                    // Tile 1 of level 0 starts at x = 512.
                    var tile = reader.GetTile(0, 1, 0);
                    Assert.Equal(512 * 512 * 2, tile.Length);
                    Assert.Equal(Pixel(512, 0), BitConverter.ToUInt16(tile, 0));
                    Assert.Equal(Pixel(515, 39), BitConverter.ToUInt16(tile, (39 * 512 + 3) * 2));
                    var thumbnail = reader.GetThumbnail();
                    Assert.Equal(new[] { SlideLength / 8, SlideWidth / 8, 3 }, new[] { thumbnail.GetLength(0), thumbnail.GetLength(1), thumbnail.GetLength(2) });
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void HashAcceptsTheWrittenSlideAndRejectsAChangedPixel()
        {
            var path = WriteSlide();
            try
            {
                PelbeTorHash.ValidateHash(path);
                long offset;
                using (var tiff = Mango.Tiff.Tiff.Open(path, "r"))
                {
                    offset = new TiffInfo(tiff).TileOffsets[0];
                }
                using (var file = File.Open(path, FileMode.Open))
                {
                    file.Position = offset + 10;
                    int b = file.ReadByte();
                    file.Position = offset + 10;
                    file.WriteByte((byte)(b ^ 1));
                }
                Assert.Throws<HashValidationError>(() => PelbeTorHash.ValidateHash(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void OpeningAFileThatIsNotATiffThrowsTiffException()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "not a tiff");
            try
            {
                Assert.Throws<TiffException>(() => Mango.Tiff.Tiff.Open(path, "r"));
            }
            finally
            {
                File.Delete(path);
            }
        }
            // Frames of a slide from a layout: F band, f band at another resolution, T thumbnail, t grey
        // thumbnail, R reduced at half resolution, r reduced at a wrong resolution, O overview, L label.
        static List<PelbeTorInfo> Frames(string layout, bool rgb = false, bool unmixed = false)
        {
            var frames = new List<PelbeTorInfo>();
            foreach (char c in layout)
            {
                bool colour = "TOL".IndexOf(c) >= 0 || (rgb && "FR".IndexOf(c) >= 0);
                frames.Add(new PelbeTorInfo
                {
                    ImageType = "Ff".IndexOf(c) >= 0 ? ImageType.FullResolution : "Rr".IndexOf(c) >= 0 ? ImageType.ReducedResolution
                        : "Tt".IndexOf(c) >= 0 ? ImageType.Thumbnail : c == 'O' ? ImageType.Overview : ImageType.Label,
                    Photometric = colour ? PhotometricType.RGB : PhotometricType.MINISBLACK,
                    Resolution = c == 'R' ? 10000 : c == 'r' ? 9000 : c == 'f' ? 10000 : 20000,
                    ScanProfile = frames.Count == 0 ? "<Name>p</Name>" : null,
                    IsUnmixedComponent = unmixed,
                    Width = 2000,
                    Length = 1000,
                });
            }
            return frames;
        }

        [Theory]
        [InlineData("FFTRROL", false, false, DRALARENFileType.pft_wholeSlideFL)]
        [InlineData("FFTRRO", false, true, DRALARENFileType.pft_unmixedMSI)]
        [InlineData("FTRO", true, false, DRALARENFileType.pft_wholeSlideBF)]
        [InlineData("FTR", true, false, DRALARENFileType.pft_simpleRGB)]
        [InlineData("FFRR", false, false, DRALARENFileType.pft_wholeSlideMemMask)]
        public void SlideInfoTakesItsTypeAndFrameLayoutFromTheFrames(string layout, bool rgb, bool unmixed, DRALARENFileType type)
        {
            var info = new DRALARENSlideInfo(Frames(layout, rgb, unmixed));
            int bands = layout.Split('T', 'R')[0].Length;
            Assert.Equal(type, info.Type);
            Assert.Equal(bands, info.NumberOfBands);
            Assert.Equal(1, info.NumberOfReductions);
            Assert.Equal(layout.IndexOf('O'), info.OverviewFrameIndex);
            // Reduced frames follow the bands and the thumbnail, if there is one.
            Assert.Equal(layout.IndexOf('R') + bands - 1, info.GetFrameIndex(1, bands - 1));
            Assert.Equal(1.0, info.GetPixelScale(1), 6);
            Assert.Throws<InvalidDataException>(() => info.GetFrameIndex(2, 0));
            Assert.Throws<InvalidDataException>(() => info.GetFrameIndex(0, bands));
        }

        [Theory]
        [InlineData("")]          // no frames
        [InlineData("FRTR")]      // thumbnail after a reduced frame
        [InlineData("FFTRRR")]    // reduced frames not a whole number of layers
        [InlineData("FTr")]       // reduced frame not at half resolution
        [InlineData("FfTRR")]     // band at another resolution
        [InlineData("FTTR")]      // second thumbnail
        [InlineData("FtR")]       // grey thumbnail
        [InlineData("FRO")]       // no thumbnail on a slide that is not a mask
        public void SlideInfoRejectsAMalformedFrameList(string layout)
        {
            Assert.Throws<FileFormatException>(() => new DRALARENSlideInfo(Frames(layout)));
        }

        [Theory]
        [InlineData(20, 150, 20, 71, 91, 60)]
        [InlineData(90, 179, 90, 1, 91, 89)]   // the first tile is nearest only at the first column kept
        public void OverlappingTilesEachKeepTheColumnsNearestTheirCentre(int min, int max, int aX, int aWidth, int bX, int bWidth)
        {
            var resolved = FieldRowResolveOverlaps.ResolveOverlaps(
                new List<Rectangle> { new Rectangle(0, 5, 100, 10), new Rectangle(80, 5, 100, 10) }, new FenteRia.Range<int>(min, max));
            Assert.Equal(new[] { new Rectangle(aX, 5, aWidth, 10), new Rectangle(bX, 5, bWidth, 10) }, resolved);
        }
    }
}
