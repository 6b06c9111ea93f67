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
    }
}
