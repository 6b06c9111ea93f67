namespace Mango.Data
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.IO;
    using System.Text;

    using Tiff;

    public partial class ImageFileInfo
    {
        /// <summary>
        /// Type tags written to ImageType; the BMP tags may carry a "-W" or "2" suffix added by
        /// CheckBMP, so compare with StartsWith or the exact built string.
        /// </summary>
        public const string TypePNG = "PNG";
        public const string TypeJPG = "JPG";
        public const string TypeTIF = "TIF";
        public const string TypeBMPW = "BMPw";
        public const string TypeBMP2 = "BMP2";

        private Encoding enc = Encoding.ASCII;
        private byte[] _2bytearray = new byte[2];
        private byte[] _2bytearray2 = new byte[2];
        private byte[] _4bytearray = new byte[4];
        private byte[] _4bytearray2 = new byte[4];
        private byte[] _6bytearray = new byte[6];
        private byte[] _8bytearray = new byte[8];

        private FileStream fileStream;
        private string _fileType;
        private string _path;

        private LongSize _exifSize;
        public LongSize ImageSize;
        public string ImageType;

        /// <summary>
        /// Reads the header once to classify the file by content, then reopens it in
        /// HandleFileTypes to read the size. Throws for an unlisted extension or when the content
        /// does not match the extension's check.
        /// </summary>
        public ImageFileInfo(string path)
        {
            this._path = path;

            // set the filetype to the file extension without the leading dot, eg JPG, TIF, BMP, PNG
            this._fileType = Path.GetExtension(path).ToUpper().TrimStart('.');

            using (this.fileStream = File.OpenRead(this._path))
            {
                // Matching is case-insensitive, so "photo.JPEG" and "photo.jpg" both take the JPEG
                // branch.
                var type = this._fileType.ToLowerInvariant();

                bool success = false;
                if (type == "jpg" || type == "jpeg")
                {
                    success = this.CheckJPG();
                }
                else if (type == "tif" || type == "tiff")
                {
                    success = this.CheckTIF();
                }
                else if (type == "bmp")
                {
                    // A .bmp file that turns out to be PNG is accepted here and classified as PNG;
                    // ImageFileStats rejects that case afterwards.
                    success = this.CheckBMP() || this.CheckPNG();
                }
                else if (type == "png")
                {
                    success = this.CheckPNG();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("_fileType");
                }

                if (!success)
                {
                    throw new Exception("File as of unknown filetype " + path + ". Think about using one of JPG, PNG, BMP, TIFF");
                }
            }

            this.HandleFileTypes();
            // The stream was disposed by the using block; clearing the field keeps a disposed
            // stream from being reused later.
            this.fileStream = null;
        }

        /// <summary>
        /// method returns the integer of the hex input
        /// </summary>
        /// <param name="type">endian</param>
        /// <param name="buffer">byte [] of hex</param>
        /// <returns>int</returns>
        private static long GetCoordinates(EndianType type, byte[] buffer)
        {
            long value = 0;

            if (type == EndianType.little)
            {
                if (buffer[3] > 0)
                {
                    // The byte is promoted to int, and 255 * 16777216 would overflow int; the sum
                    // stays positive only because buffer[3] is below 128 for real sizes. Larger
                    // values wrap before being added to the long.
                    value += buffer[3] * 16777216;
                }

                if (buffer[2] > 0)
                {
                    value += buffer[2] * 65536;
                }

                if (buffer[1] > 0)
                {
                    value += buffer[1] * 256;
                }

                return value + buffer[0];
            }

            if (buffer[0] > 0)
            {
                value += buffer[0] * 16777216;
            }

            if (buffer[1] > 0)
            {
                value += buffer[1] * 65536;
            }

            if (buffer[2] > 0)
            {
                value += buffer[2] * 256;
            }

            return value + buffer[3];
        }

        /// <summary>
        /// This scans the EXIF info of jpg files for their dimensions
        /// </summary>
        /// <param name="readStream">FileStream object</param>
        /// <returns>the size found in the EXIF info, or LongSize.Empty</returns>
        private static LongSize FindEXIFinfo(FileStream readStream)
        {
            // Room for a 12-byte directory entry plus one spare byte.
            var buf = new byte[13];

            // move to position 2, after the start of the image, aka skip init 2 bytes
            readStream.Seek(2, SeekOrigin.Begin);

            // read the first 8 bytes from the stream after moving from the start of the image
            readStream.Read(buf, 0, 8);

            // loop for each jpg segment
            while (buf[0] == 0xFF)
            {
                // Check for EXIF header (these are the ascii references to EXIF
                if (buf[1] == 0xE1 && buf[4] == 0x45 && buf[5] == 0x78 && buf[6] == 0x69 && buf[7] == 0x66)
                {
                    // The four bytes spell "Exif" in ASCII, following the 2-byte segment length.
                    if (buf[4] == 0x45 && buf[5] == 0x78 && buf[6] == 0x69 && buf[7] == 0x66)
                    {
                        // go to the position after the beginning of the exif header
                        readStream.Seek(2, SeekOrigin.Current);

                        ExifInfo currentExif;

                        // beginning of the exif data. Note that the exif data is always 2 bytes after the header.
                        long exifStart = readStream.Position;

                        // get the first 8 bytes of the data
                        readStream.Read(buf, 0, 8);

                        // set type
                        var type = EndianType.big;
                        // Multipliers for the 2-byte tag count: with the "II" marker the low byte
                        // comes first. The names of type and the multipliers are swapped relative
                        // to ExifInfo, which reads "big" as low-byte-first, so the two must be
                        // changed together.
                        ushort value = 1, value2 = 256;
                        if (buf[0] == 0x4d)
                        {
                            type = EndianType.little;
                            value = 256;
                            value2 = 1;
                        }

                        // the Exif info may be longer than 8 bytes, this reads the remaining = enderdian type offset
                        long remainder = GetCoordinates(type, new[] { buf[7], buf[6], buf[5], buf[4] });

                        // because the first 8 bytes have to be read due to the EXIF info, for the first scan we use another 8 but it is possible the header is > 8 bytes
                        if (remainder != 0x08)
                        {
                            // The stream is already 8 bytes past exifStart, so skip only what lies
                            // beyond those 8.
                            readStream.Seek(remainder - 8, SeekOrigin.Current);
                        }

                        // number of tags in the directory - 2 bytes
                        readStream.Read(buf, 0, 2);

                        // number of tags in the dir
                        int nextAfterEXIFheader = (ushort)((ushort)(buf[0] * value) + (ushort)(buf[1] * value2));

                        // -1 marks "not yet seen"; the search returns as soon as both are found,
                        // whether they come from the TIFF tags or the EXIF tags.
                        int height = -1, width = -1;

                        /* LOOP */
                        do
                        {
                            // read enough for single tag plus first 4 bytes of next
                            readStream.Read(buf, 0, 12);

                            // currentExif is a struct of unsigned short (EXIF tag number), ExifTagTypes (EXIF tag type) and offset (Exif value offset from beginning of the header)
                            currentExif = new ExifInfo(type, buf);

                            // reduce by tag (12 bytes) which we've read
                            nextAfterEXIFheader--;

                            // Normally web cam photos and other digital camera photos contain thumbnail images stored within a Tiff file. The thumbail image contains independent image dimension from the primary photo
                            // In the Tiff header you will find the following tags:
                            // Tiff tag 256 image width
                            // Tiff tag 257 image height
                            // In the EXIF header you will find the actual picture parameters:
                            // EXIF tag 40962 image width
                            // EXIF tag 40963 image height
                            switch (currentExif.ExifTag)
                            {
                                // ExifIFD pointer. Jump to that directory and replace the
                                // remaining count with its entry count, so the scan continues
                                // there instead of in the current directory.
                                case 0x8769:
                                    // This tag is a pointer to a secondary EXIF, set the position to the offset address value and continue loop
                                    readStream.Seek(exifStart + currentExif.ExifOffset, SeekOrigin.Begin);
                                    readStream.Read(buf, 0, 2);

                                    nextAfterEXIFheader = (ushort)((ushort)(buf[0] * value) + (ushort)(buf[1] * value2));
                                    break;

                                case 40962:
                                    width = (int)currentExif.ExifOffset;
                                    break;
                                case 40963:
                                    height = (int)currentExif.ExifOffset;
                                    break;

                                case 256:
                                    width = (int)currentExif.ExifOffset;
                                    break;
                                case 257:
                                    height = (int)currentExif.ExifOffset;
                                    break;
                            }

                            // A non-short-circuit &; both sides are cheap comparisons, so the
                            // result matches &&.
                            if (height > -1 & width > -1)
                            {
                                return new LongSize(width, height);
                            }
                        }
                        while (nextAfterEXIFheader > 0);

                        return LongSize.Empty;
                    }
                }
                else
                {
                    // Otherwise skip this segment using its big-endian length. The length covers
                    // its own 2 bytes, and 6 of the 8 bytes just read lie past the marker and
                    // length, hence -6.
                    if (readStream.Position > (buf[2] * 256) + buf[3] - 6)
                    {
                        readStream.Seek((buf[2] * 256) + buf[3] - 6, SeekOrigin.Current);
                        readStream.Read(buf, 0, 8);
                    }
                    else
                    {
                        return LongSize.Empty;
                    }
                }
            }

            return LongSize.Empty;
        }

        /// <summary>
        /// Second pass: reads the dimensions for the type set by the Check methods. TIFF goes
        /// through the Tiff library; every other type reopens the raw stream.
        /// </summary>
        private void HandleFileTypes()
        {
            if (this.ImageType == "TIF" || this.ImageType == "TIFSLIDE")
            {
                using (var tiffReader = Tiff.Open(this._path, "r"))
                {
                    this.ImageSize = new LongSize(tiffReader.ImageWidth, tiffReader.ImageLength);
                }
            }
            else
            {
                using (this.fileStream = File.OpenRead(this._path))
                {
                    if (this.ImageType == "JPG")
                    {
                        this.ImageSize = FindRealSizeOfJPG(this.fileStream);
                        // The EXIF size is always stored for ToString, but it is used for
                        // ImageSize only when the frame search found nothing.
                        this._exifSize = FindEXIFinfo(this.fileStream);
                        if (this.ImageSize.isEmpty)
                        {
                            this.ImageSize = this._exifSize;
                        }

                        return;
                    }

                    // If it's a BMP at least lets check if the filetyp suggested it is
                    if (this.ImageType.StartsWith(TypeBMPW) || this.ImageType == "BMP2")
                    {
                        // 18 is where the with begins
                        this.fileStream.Seek(18, SeekOrigin.Begin);

                        this.fileStream.Read(this._2bytearray, 0, 2);
                        // A BITMAPCOREHEADER (header size 12) holds 2-byte width and height; a
                        // larger header holds 4-byte values, so skip the high half of the width.
                        // Only the low 16 bits of each value are read.
                        if (!this.ImageType.EndsWith("-W")) // the old -W header holds 2-byte dimensions, the others 4-byte ones
                        {
                            this.fileStream.Seek(2, SeekOrigin.Current);
                        }

                        this.fileStream.Read(this._2bytearray2, 0, 2);

                        // Little-endian 16-bit values: bytes {0x20,0x03} give 800.
                        this.ImageSize = new LongSize(this._2bytearray[0] + (this._2bytearray[1] * 256), this._2bytearray2[0] + (this._2bytearray2[1] * 256));
                        return;
                    }

                    if (this.ImageType == "PNG")
                    {
                        // width and height follow the IHDR chunk type
                        if (AlignTo(this.fileStream, "IHDR", 8, SeekOrigin.Begin))
                        {
                            this.fileStream.Read(this._4bytearray, 0, 4);
                            this.fileStream.Read(this._4bytearray2, 0, 4);

                            this.ImageSize = new LongSize(GetCoordinates(EndianType.big, this._4bytearray), GetCoordinates(EndianType.big, this._4bytearray2));
                            return;
                        }
                    }
                    else if (this.ImageType != null && this.ImageType.StartsWith("PNUM"))
                    {
                        this.fileStream.Seek(4, SeekOrigin.Begin);
                        this.fileStream.Read(this._8bytearray, 0, 8);

                        // Four little-endian 16-bit bounds; the size is high minus low, so 0..640
                        // gives width 640. Reversed bounds give a negative size.
                        int sxlo = this._8bytearray[0] + (this._8bytearray[1] * 256);
                        int sylo = this._8bytearray[2] + (this._8bytearray[3] * 256);
                        int sxhi = this._8bytearray[4] + (this._8bytearray[5] * 256);
                        int syhi = this._8bytearray[6] + (this._8bytearray[7] * 256);
                        this.ImageSize = new LongSize(sxhi - sxlo, syhi - sylo);
                        return;
                    }
                    else
                    {
                        throw new ArgumentException("ImageType -" + this.ImageType);
                    }
                }
            }
        }

        /// <summary>
        /// Classifies by the "BM" magic and the DIB header size at offset 14. The size selects
        /// "BMPw-W" for 12, "BMPw2" for 40, and plain "BMPw" for any other size.
        /// </summary>
        private bool CheckBMP()
        {
            this.fileStream.Seek(0, SeekOrigin.Begin);
            this.fileStream.Read(this._2bytearray, 0, 2);

            // 66 = B, 77 = M
            if (this._2bytearray[0] == 'B' && this._2bytearray[1] == 'M')
            {
                // Its BMP
                this.ImageType = TypeBMPW;

                // get the datatype with seek
                this.fileStream.Seek(14, SeekOrigin.Begin);

                int val = this.fileStream.ReadByte();

                if (val == 12)
                {
                    this.ImageType += "-W";
                }
                else if (val != 40)
                {
                    // 40 = BMP2, 12 = old BMP-W - if its neither of these the type is left as it is
                }
                else
                {
                    this.ImageType += "2";
                }

                return true;
            }

            return false;
        }

        private bool CheckJPG()
        {
            this.fileStream.Seek(0, SeekOrigin.Begin);

            this.fileStream.Read(this._2bytearray, 0, 2);

            // SOI is FF D8 the first two bytes then the range of JIFs or EXIFs follows
            if (this._2bytearray[0] == 255 && this._2bytearray[1] == 216)
            {
                this.ImageType = "JPG";
                return true;
            }

            return false;
        }

        private bool CheckTIF()
        {
            this.fileStream.Seek(0, SeekOrigin.Begin);
            this.fileStream.Read(this._4bytearray, 0, 4);

            // "II*\0" marks little-endian TIFF and "MM\0*" big-endian; both map to the same type,
            // because the Tiff library handles byte order itself.
            if (this._4bytearray[0] == 0x49) // I for Intel-style align 2a 00)
            {
                if (this._4bytearray[1] == 0x49 && this._4bytearray[2] == 0x2a && this._4bytearray[3] == 0)
                {
                    this.ImageType = "TIF";
                    return true;
                }
            }
            else if (this._4bytearray[0] == 0x4d && this._4bytearray[1] == 0x4d && this._4bytearray[2] == 0 && this._4bytearray[3] == 0x2a)
            {
                this.ImageType = "TIF";
                return true;
            }

            return false;
        }

        private bool CheckPNUM()
        {
            this.fileStream.Seek(0, SeekOrigin.Begin);
            this.fileStream.Read(this._2bytearray, 0, 2);

            // HEX == 0x0A == decimal == 10
            if (this._2bytearray[0] == 10)
            {
                this.ImageType = "PNUM" + this._2bytearray[1];
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool CheckPNG()
        {
            this.fileStream.Seek(0, SeekOrigin.Begin);
            this.fileStream.Read(this._8bytearray, 0, 8);

            // Checks the 8-byte signature by byte relations: bytes 4..7 must be CR LF SUB LF, and
            // bytes 2 and 3 must differ by 7.
            if (this._8bytearray[7] == this._8bytearray[5] && this._8bytearray[6] == this._8bytearray[4] * 2 &&

                this._8bytearray[0] == 137 && this._8bytearray[1] == 80 &&

                (byte)(this._8bytearray[2] - this._8bytearray[3]) == 7)
            {
                // PNG signature
                this.ImageType = TypePNG;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks the segments from the first one after SOI when APP0 is JFIF, and returns the size
        /// from the first SOF0 or SOF2 frame header. Returns Empty for non-JFIF files, a broken
        /// marker, or reaching end of file.
        /// </summary>
        private static LongSize FindRealSizeOfJPG(FileStream readStream)
        {
            int position = 4;
            byte[] buf = new byte[9];
            readStream.Seek(4, SeekOrigin.Begin); // begin seeking after the JPG start of file char
            readStream.Read(buf, 0, 9); // read sufficient bytes into the buffer to check for JFI
            if (buf[2] == 'J' && buf[3] == 'F' && buf[4] == 'I' && buf[5] == 'F' && buf[6] == 0)
            {
                // get the block length
                var fshort = buf[0] * 256;
                fshort += buf[1];

                while (position < readStream.Length)
                {
                    // Moves past the current segment, whose length includes its own 2 length
                    // bytes.
                    position += fshort;

                    // We nearly read the end of file so return an empty size
                    if (position >= readStream.Length)
                    {
                        return LongSize.Empty;
                    }

                    readStream.Seek(position, SeekOrigin.Begin);
                    readStream.Read(buf, 0, 9);

                    if (buf[0] != 0xFF)
                    {
                        return LongSize.Empty;
                    }

                    switch ((byte)(buf[1] - 0xC0))
                    {
                        case 0:
                        case 0x02:
                            // The frame header layout is marker(2), length(2), precision(1),
                            // height(2), width(2), all big-endian; the result is built as (width,
                            // height).
                            return new LongSize((buf[7] * 256) + buf[8], (buf[5] * 256) + buf[6]);

                        case 0x01:
                        case 0x03:
                            // For 0xC1 and 0xC3, fshort and position are left unchanged, so the
                            // walk advances by the previous segment length.
                            break;

                        default:
                            // Steps over the marker, then uses this segment's length for the next
                            // step.
                            position += 2;
                            fshort = (buf[2] * 256) + buf[3];
                            break;
                    }
                }
            }

            // if the jpg search for JFIF returns nothing, perhaps this is E-XIF jpg?
            return LongSize.Empty;
        }

        /// <summary>
        /// Scans one byte at a time for stopAt, keeping only the last stopAt.Length characters.
        /// Returns true with the stream just after the match, or false at end of file.
        /// </summary>
        private static bool AlignTo(FileStream stream, string stopAt, int offset, SeekOrigin startSeekfrom)
        {
            // Had to use this as fileStream.Find(stopAt) or fileStream.ReadLine(stopAt) from whats available wasnt doing what I thought it would
            Encoding ascii = Encoding.ASCII;
            stream.Seek(offset, startSeekfrom);

            int searchSize = stopAt.Length;

            string bufferedChars = null;
            var oneByte = new byte[1]; // read a byte from the file into a mini byte-array buffer

            while (stream.Position < stream.Length)
            {
                oneByte[0] = (byte)stream.ReadByte();

                // catenate the read byte to the existing buffer
                bufferedChars += new string(ascii.GetChars(oneByte));

                // if the buffer has become > stopstring plus offset, then we drop the first character
                if (bufferedChars.Length > searchSize)
                {
                    // shift the buffer by one letter to begin the search as close to this location as possible
                    bufferedChars = Tail(bufferedChars, searchSize);
                }

                // if the buffer equals the stopAt string, break with true
                if (bufferedChars == stopAt)
                {
                    return true;
                }
            }

            // EOF cannot find
            return false;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return this.ImageType + "|" + this.ImageSize + "|" + this._exifSize;
        }

        private static string Tail(string s, int count)
        {
            if (count < 0)
            {
                throw new ArgumentException("Count cannot be less than zero.");
            }

            if (count == 0 || s == null)
            {
                return string.Empty;
            }

            int length = s.Length;
            // Returns the last count characters, or all of s when it is shorter.
            return count < length ? s.Substring(length - count, count) : s;
        }

        /// <summary>
        /// Decodes one 12-byte directory entry: tag(2), type(2), count(4), value or offset(4).
        /// </summary>
        private struct ExifInfo
        {
            public int ExifTag; // tag number
            public ExifTagTypes ExifType;
            public long ExifOffset;
            public int TypeIndex;
            public long ExifValue;

            public ExifInfo(EndianType type, byte[] bytes)
                : this()
            {
                if (type == EndianType.big)
                {
                    this.ExifTag = bytes[0] + (bytes[1] * 256);
                    this.TypeIndex = bytes[2] + (bytes[3] * 256);
                }
                else
                {
                    this.ExifTag = (bytes[0] * 256) + bytes[1];
                    this.TypeIndex = (bytes[2] * 256) + bytes[3];
                }

                // ExifType is set only for known type codes; any other code leaves it at 0.
                if (Array.IndexOf(Enum.GetValues(typeof(ExifTagTypes)), this.TypeIndex) > -1)
                {
                    this.ExifType = (ExifTagTypes)(byte)this.TypeIndex;
                }

                this.ExifValue = GetCoordinates(type, new[] { bytes[7], bytes[6], bytes[5], bytes[4] });
                this.ExifOffset = GetCoordinates(type, new[] { bytes[11], bytes[10], bytes[9], bytes[8] });

                // A SHORT value occupies only the first 2 bytes of the value field.
                if (this.ExifType == ExifTagTypes.TShort)
                {
                    this.ExifOffset = type == EndianType.big ? bytes[8] + (bytes[9] * 256) : (bytes[8] * 256) + bytes[9];
                }
            }

            public enum ExifTagTypes : byte
            {
                TASCII = 2,
                TByte = 1,
                TLong = 4,
                TRational = 5,
                TShort = 3,
                TSLong = 9,
                TSRational = 10,
                TUndefined = 7
            }
        }

        public struct LongSize
        {
            private long _width, _height;

            public static LongSize Empty
            {
                get { return default(LongSize); }
            }

            public LongSize(int i_width, int i_height)
            {
                this._width = i_width;
                this._height = i_height;
            }

            public LongSize(long l_width, long l_height)
            {
                this._width = l_width;
                this._height = l_height;
            }

            public LongSize(Point pt)
            {
                this._width = pt.X;
                this._height = pt.Y;
            }

            public LongSize(PointF pt)
            {
                this._width = (long)Math.Round(pt.X);
                this._height = (long)Math.Round(pt.Y);
            }

            public int IsGreater(Size than)
            {
                return this._width < than.Width || this._height < than.Height ? 0 : 1;
            }

            public long Width
            {
                get
                {
                    return this._width;
                }

                set
                {
                    this._width = value;
                }
            }

            public long Height
            {
                get
                {
                    return this._height;
                }

                set
                {
                    this._height = value;
                }
            }

            public bool isEmpty
            {
                // Empty only when both dimensions are zero; a single zero side does not count as
                // empty.
                get { return (this._width | this._height) == 0; }
            }

            public Size toSize()
            {
                // The cast truncates values outside the int range; check CanConvertToSize first.
                return new Size((int)this._width, (int)this._height);
            }

            public bool CanConvertToSize
            {
                get
                {
                    return
                        this._width <= int.MaxValue && this._width >= int.MinValue &&
                        this._height <= int.MaxValue && this._height >= int.MinValue;
                }
            }

            public override string ToString()
            {
                return "Width: " + this._width + ", Height: " + this._height;
            }
        }
    }
}
