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
                // The same pixels as rows of bytes, two bytes a sample: three pixels a row.
                var bytes = new byte[2, 6];
                Buffer.BlockCopy(image, 0, bytes, 0, 12);
                TiffUtil.WriteTiff(bytes, 1, 2, SampleFormatType.UINT, path);
                Support.Read(path, out ushort[,] fromBytes);
                Assert.Equal(image, fromBytes);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RgbPageWrittenWithSwapReadsBackWithRedAndBlueExchanged()
        {
            var image = new byte[1, 2, 3] { { { 1, 2, 3 }, { 4, 5, 6 } } };
            var path = TempTif();
            try
            {
                Support.WriteRgb(image, path, true);
                Support.ReadRgb(path, out byte[,,] read);
                Assert.Equal(new byte[1, 2, 3] { { { 3, 2, 1 }, { 6, 5, 4 } } }, read);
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

        static string WriteSlide(int width = SlideWidth, int length = SlideLength, Func<int, int, ushort> pixel = null)
        {
            pixel = pixel ?? Pixel;
            var info = new PelbeTorInfo
            {
                Width = width,
                Length = length,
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
            for (int y = 0; y < length; y += 20)
            {
                var image = new byte[width * 20 * 2];
                for (int i = 0; i < width * 20; i++)
                {
                    BitConverter.GetBytes(pixel(i % width, y + i / width)).CopyTo(image, 2 * i);
                }
                var extent = new Rectangle(0, y, width, 20);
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
                    // The brightest corner shows the band's colour, one channel lit, not black.
                    byte b = thumbnail[4, 261, 0], g = thumbnail[4, 261, 1], r = thumbnail[4, 261, 2];
                    Assert.True(g == 0 && Math.Min(b, r) == 0 && Math.Max(b, r) > 200, $"{b},{g},{r}");
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SlideWhoseThumbnailEndsInAShortStripIsWritten()
        {
            // 2100 x 160: the thumbnail is 262 x 20, a 16-row strip and a 4-row one.
            var path = WriteSlide(2100, 160);
            try
            {
                using (var reader = new PelbeTorReader(path))
                {
                    var thumbnail = reader.GetThumbnail();
                    Assert.Equal(new[] { 20, 262 }, new[] { thumbnail.GetLength(0), thumbnail.GetLength(1) });
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EachReducedLevelOfASlideWiderThan4096IsTheTwoByTwoMeanOfTheLevelAbove()
        {
            // 4200 x 20 makes levels 0 and 1 tiled and level 2 striped; even slopes keep the means whole.
            var path = WriteSlide(4200, 20, (x, y) => (ushort)(x * 2 + y * 6));
            try
            {
                using (var reader = new PelbeTorReader(path))
                {
                    for (int level = 1; level <= 2; level++)
                    {
                        var above = reader.SlideInfo.FrameInfoForFirstBand(level - 1);
                        var below = reader.SlideInfo.FrameInfoForFirstBand(level);
                        byte[] a = reader.GetRawImage(level - 1, 0), b = reader.GetRawImage(level, 0);
                        Func<byte[], int, int, int, int> at = (img, w, x, y) => BitConverter.ToUInt16(img, (y * w + x) * 2);
                        for (int y = 0; y < below.Length; y++)
                            for (int x = 0; x < below.Width; x++)
                                Assert.Equal((at(a, above.Width, 2 * x, 2 * y) + at(a, above.Width, 2 * x + 1, 2 * y)
                                    + at(a, above.Width, 2 * x, 2 * y + 1) + at(a, above.Width, 2 * x + 1, 2 * y + 1)) / 4,
                                    at(b, below.Width, x, y));
                    }
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ColumnBuiltSlideWiderThan2048WritesItsTiledLevel()
        {
            // 2600 x 20 in 512-wide columns: level 0 is tiled, level 1 striped.
            var columns = new List<FieldColumn>();
            for (int x = 0; x < 2600; x += 512)
            {
                var image = new byte[512 * 20 * 2];
                for (int i = 0; i < 512 * 20; i++)
                    BitConverter.GetBytes(Pixel(x + i % 512, i / 512)).CopyTo(image, 2 * i);
                columns.Add(new FieldColumn(new List<Field> { new Field(image, new Rectangle(x, 0, 512, 20), new Rectangle(x, 0, Math.Min(512, 2600 - x), 20), 1, 2, TypeCode.UInt16) }));
            }
            var info = new PelbeTorInfo { Width = 2600, Length = 20, BitsPerSample = 16, SamplesPerPixel = 1, SampleFormat = SampleFormatType.UINT,
                Photometric = PhotometricType.MINISBLACK, PlanarConfig = PlanarConfigType.CONTIG, Compression = CompressionType.Uncompressed,
                IsTiled = true, Software = "GalleVan test", ResolutionUnit = 3, Resolution = 20000, DateTime = new DateTime(2020, 1, 2), Name = "DAPI", Color = Color.Blue, ScanProfile = "<Name>test</Name>", IsUnmixedComponent = true };
            var path = TempTif();
            try
            {
                using (var assembler = new PelbeTorDirectToFileAssembler())
                {
                    assembler.Initialize(new List<IPelbeTorBuilder> { new PelbeTorColBuilder(info, columns) }, (byte[])null, null, null, null, path);
                    assembler.Start();
                    assembler.Finish()?.Wait();
                }
                using (var reader = new PelbeTorReader(path))
                {
                    Assert.Equal(Pixel(1027, 19), BitConverter.ToUInt16(reader.GetTile(0, 2, 0), (19 * 512 + 3) * 2));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(0, 0, 2100, 40)]     // the whole slide
        [InlineData(600, 5, 1300, 30)]   // a region away from the origin
        public void ExtractedRegionIsAValidSlideHoldingThatRegionsPixels(int x, int y, int width, int length)
        {
            var path = WriteSlide();
            var extracted = TempTif();
            try
            {
                using (var reader = new PelbeTorReader(path))
                {
                    reader.ExtractImage(0, new Rectangle(x, y, width, length), extracted);
                }
                PelbeTorHash.ValidateHash(extracted);
                using (var reader = new PelbeTorReader(extracted))
                {
                    var image = reader.GetRawImage(0, 0);
                    Assert.Equal(width * length * 2, image.Length);
                    Assert.Equal(Pixel(x, y), BitConverter.ToUInt16(image, 0));
                    Assert.Equal(Pixel(x + width - 1, y + length - 1), BitConverter.ToUInt16(image, image.Length - 2));
                }
            }
            finally
            {
                File.Delete(path);
                File.Delete(extracted);
            }
        }

        static void FlipAByteOfTheFirstTile(string path)
        {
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
        }

        [Fact]
        public void HashAcceptsTheWrittenSlideAndRejectsAChangedPixel()
        {
            var path = WriteSlide();
            try
            {
                PelbeTorHash.ValidateHash(path);
                FlipAByteOfTheFirstTile(path);
                Assert.Throws<HashValidationError>(() => PelbeTorHash.ValidateHash(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void HashRejectsAChangedPixelOnASinglePageSlide()
        {
            var path = WriteSlide();
            var single = TempTif();
            try
            {
                // Level 0 alone: its one page is also the last page.
                using (var source = Mango.Tiff.Tiff.Open(path, "r"))
                using (var dest = Mango.Tiff.Tiff.Open(single, "w"))
                {
                    PelbeTorAssembler.Copy(source, dest, false, true);
                }
                PelbeTorHash.AddHash(single);
                PelbeTorHash.ValidateHash(single);
                FlipAByteOfTheFirstTile(single);
                Assert.Throws<HashValidationError>(() => PelbeTorHash.ValidateHash(single));
            }
            finally
            {
                File.Delete(path);
                File.Delete(single);
            }
        }

        [Fact]
        public void HashStampedHereValidatesUnderACultureWithOtherTimeSeparators()
        {
            var path = WriteSlide();
            var saved = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
                PelbeTorHash.ValidateHash(path);
                // The TIFF date keeps its colons whatever the culture's time separator.
                Assert.Equal("2020:01:02 03:04:05.00000", TiffInfo.FormatDateTime(new DateTime(2020, 1, 2, 3, 4, 5)));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = saved;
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

        [Fact]
        public void WrittenSlideReadsBackItsBandMetadataAndTileLayout()
        {
            var path = WriteSlide();
            try
            {
                using (var reader = new PelbeTorReader(path))
                {
                    var band = reader.SlideInfo.FrameInfo[0];
                    Assert.Equal(new object[] { "DAPI", Color.Blue.ToArgb(), true, "<Name>test</Name>", 20000.0, new DateTime(2020, 1, 2, 3, 4, 5) },
                        new object[] { band.Name, band.Color.ToArgb(), band.IsUnmixedComponent, band.ScanProfile, (double)band.Resolution, band.DateTime });
                    // Partial tiles at the edges still count: 2100 x 40 in 512-pixel tiles is 5 x 1.
                    Assert.Equal(new[] { 5, 1, 5 }, new[] { band.TileAcross, band.TileDown, band.TileCount });
                    Assert.Equal(DRALARENFileType.pft_unmixedMSI, reader.SlideInfo.Type);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PixelAndVirtualTileRequestsMapOntoTheSlidesTileGrid()
        {
            var path = WriteSlide();
            try
            {
                using (var reader = new PelbeTorReader(path))
                {
                    var grid = reader.SlideInfo.MakeTileGridInfo(0);
                    Assert.Equal(new Size(5, 1), grid.ImageGrid);
                    // Floor at the top-left, ceiling at the corner, clamped into the 5 x 1 grid.
                    Assert.Equal(new Rectangle(0, 0, 2, 1), grid.TileGridExtentForPixels(new Rectangle(300, 0, 400, 40)));
                    Assert.Equal(new Rectangle(3, 0, 2, 1), grid.TileGridExtentForPixels(new Rectangle(2000, 0, 500, 600)));
                    // 5 tiles across pad to 8, a virtual world of 4096 pixels, split 4 x 4 at zoom 2.
                    var locator = new VirtualTileLocator(reader.SlideInfo);
                    Assert.Equal(new Rectangle(1024, 3072, 1024, 1024), locator.CalculateExtentFromXYZ(new Size(512, 512), 1, 3, 2));
                    // A whole-world tile asks for the most reduced layer; a 512-pixel one for the base layer.
                    Assert.Equal(reader.SlideInfo.NumberOfReductions, locator.GetTileLocation(0, 0, 0).PyramidLayer);
                    var baseTile = locator.GetTileLocation(1, 0, 3);
                    Assert.Equal(new[] { 0, 1 }, new[] { baseTile.PyramidLayer, baseTile.TileIndex });
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TileCacheEvictsTheLeastRecentlyUsedEntryAndAZeroDepthCacheKeepsNothing()
        {
            var cache = new TileCache(2);
            byte[] a = { 1 }, b = { 2 }, c = { 3 };
            cache.Store(1, 23, 4, a);
            cache.Store(12, 3, 4, b);
            Assert.Same(a, cache.Retrieve(1, 23, 4));   // a read makes (1, 23, 4) the most recent
            cache.Store(0, 0, 0, c);
            Assert.Null(cache.Retrieve(12, 3, 4));
            cache.Store(0, 0, 0, c);                     // a re-store evicts nothing
            Assert.Same(a, cache.Retrieve(1, 23, 4));
            Assert.Same(c, cache.Retrieve(0, 0, 0));
            var off = new TileCache(0);
            off.Store(0, 0, 0, c);
            Assert.Null(off.Retrieve(0, 0, 0));
        }

        [Fact]
        public void RowExtractsEachFieldsValidPixelsIntoTheWindow()
        {
            // Field a covers x 0..3 but only 0..2 is valid; field b covers x 3..6.
            var a = new Field(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 }, new Rectangle(0, 0, 4, 2), new Rectangle(0, 0, 3, 2), 1, 1, TypeCode.Byte);
            var b = new Field(new byte[] { 100, 101, 102, 103, 104, 105, 106, 107 }, new Rectangle(3, 0, 4, 2), new Rectangle(3, 0, 4, 2), 1, 1, TypeCode.Byte);
            var row = new FieldRow(new List<Field> { a, b });
            var dest = new byte[8];
            Assert.Equal(new Rectangle(2, 0, 4, 2), row.ExtractTo(dest, new Rectangle(2, 0, 4, 2)));
            Assert.Equal(new byte[] { 2, 100, 101, 102, 6, 104, 105, 106 }, dest);
            Assert.Equal(Rectangle.Empty, row.ExtractTo(new byte[4], new Rectangle(10, 0, 2, 2)));
            Assert.ThrowsAny<Exception>(() => row.ExtractTo(new byte[7], new Rectangle(2, 0, 4, 2)));
            Assert.Throws<ArgumentException>(() => new FieldRow(new List<Field> { a, new Field(new byte[8], new Rectangle(3, 1, 4, 2), new Rectangle(3, 1, 4, 2), 1, 1, TypeCode.Byte) }));
        }

        [Theory]
        [InlineData(8, SampleFormatType.UINT, TypeCode.Byte)]
        [InlineData(16, SampleFormatType.UINT, TypeCode.UInt16)]
        [InlineData(16, SampleFormatType.Int, TypeCode.Int16)]
        [InlineData(32, SampleFormatType.IEEEFP, TypeCode.Single)]
        [InlineData(32, SampleFormatType.UINT, TypeCode.UInt32)]
        [InlineData(12, SampleFormatType.UINT, TypeCode.Empty)]   // other depths are rejected
        public void PixelTypeFollowsBitsPerSampleAndSampleFormat(int bits, SampleFormatType format, TypeCode expected)
        {
            var info = new PelbeTorInfo { BitsPerSample = bits, SampleFormat = format };
            if (expected == TypeCode.Empty)
            {
                Assert.Throws<ArgumentException>(() => Utilities.GetTypeCode(info));
            }
            else
            {
                Assert.Equal(expected, Utilities.GetTypeCode(info));
            }
        }

        [Fact]
        public void FieldReadsAFloatTiffAsSinglesAndDownsamplesIt()
        {
            var path = TempTif();
            try
            {
                Support.Write(new float[,] { { 1f, 3f }, { 5f, 7f } }, path);
                using (var field = new Field(path, Point.Empty))
                {
                    Assert.Equal(TypeCode.Single, field.TypeCode);
                    Assert.Equal(7f, BitConverter.ToSingle(field.Image, 12));
                    field.Downsample(2);
                    Assert.Equal(new Size(1, 1), field.FullExtent.Size);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }    

        // Descriptions write these numbers in the invariant culture; a comma-decimal culture must read them back.
        static PelbeTorInfo DescriptionReadBackUnderGermanCulture(PelbeTorInfo info)
        {
            var saved = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                return new PelbeTorInfo { Description = info.Description };
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void CalibrationResponseReadsBackUnderACommaDecimalCulture()
        {
            var info = new PelbeTorInfo { Name = "DAPI", CalibrationResponse = new List<PelbeTorInfo.ResponseData>
                { new PelbeTorInfo.ResponseData { Name = "r", FilterID = "f", Response = 0.5, Date = new DateTime(2020, 1, 2) } } };
            Assert.Equal(0.5, DescriptionReadBackUnderGermanCulture(info).CalibrationResponse[0].Response);
        }

        [Fact]
        public void FilterBandRangeReadsBackUnderACommaDecimalCulture()
        {
            var filter = new PelbeTorInfo.FilterInfo<PelbeTorInfo.EmissionBandInfo> { Name = "f", Manufacturer = "m", PartNumber = "p" };
            filter.AddBand(new PelbeTorInfo.EmissionBandInfo { TransmissionRange = new FenteRia.Range<float>(500.5f, 550.25f) });
            var range = DescriptionReadBackUnderGermanCulture(new PelbeTorInfo { Name = "DAPI", EmissionFilter = filter }).EmissionFilter.Bands[0].TransmissionRange;
            Assert.Equal(new[] { 500.5f, 550.25f }, new[] { range.Min, range.Max });
        }

        [Fact]
        public void ScaleFactorsWrittenUnderACommaDecimalCultureReadBackElsewhere()
        {
            var saved = System.Threading.Thread.CurrentThread.CurrentCulture;
            string description;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                description = new PelbeTorInfo { Name = "DAPI", ScaleFactor = 0.25f, NormalizedUnitsFactor = 1.5 }.Description;
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = saved;
            }
            var info = new PelbeTorInfo { Description = description };
            Assert.Equal(new[] { 0.25, 1.5 }, new[] { info.ScaleFactor, info.NormalizedUnitsFactor });
        }
    }
}
