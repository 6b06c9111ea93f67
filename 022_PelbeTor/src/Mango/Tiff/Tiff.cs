namespace Mango.Tiff
{
    using System;
    using LibTIFF;

    /// <summary>
    /// Encapsulates access to an open Tiff library file with C#-style
    /// IDisposable interface.
    /// </summary>
    /// <remarks>
    /// Porting notes:
    /// <para>
    /// The error functions were moved to LibTiff because it is useful for
    /// this wrapper code to be able to call error handlers.</para>
    /// </remarks>
    public class Tiff : IDisposable
    {
        /// <summary>
        /// Prototype for a method that gets called after setting
        /// a directory.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This can be useful for folks who would like to do some post-processing
        /// on a tiff after switching directories.  For example, you could fix
        /// up the tiff user data.
        /// </para>
        /// <para>
        /// Porting note:
        /// In the original TIFF wrapper, the post action receives a TIFF pointer.
        /// In this wrapper, we pass on the loaded Tif object itself.
        /// </para>
        /// </remarks>
        private Action<Tiff> setDirectoryPostAction;

        /// <summary>
        /// This instance of LibTiff.TIFF being wrapped.
        /// </summary>
        private IntPtr tif;

        /// <summary>
        /// Wraps an existing open LibTiff.TIFF object.
        /// </summary>
        private Tiff(IntPtr tif)
        {
            // The handle is owned by this instance from here on; Close releases it and resets it
            // to zero, which is what IsOpen checks.
            this.tif = tif;
            // No post action is set initially, so SetDirectory does nothing extra until a caller
            // assigns one.
            this.SetDirectoryPostAction = null;
        }

        /// <summary>
        /// Returns the tags string if available otherwise string is empty
        /// </summary>
        public string ImageDescription
        {
            get
            {
                // A missing description is reported as an empty string rather than an exception,
                // so readers need not test for the tag first. Setting the value still throws if
                // the library rejects it.
                try
                {
                    return GetFieldAsString(TiffTag.IMAGEDESCRIPTION);
                }
                catch (TiffException)
                {
                    return string.Empty;
                }
            }
            set
            {
                SetField(TiffTag.IMAGEDESCRIPTION, value);
            }
        }

        /// <summary>
        /// Returns the file name assocated with the opened tiff.
        /// </summary>
        public string FileName => LibTiff.FileName(this.tif);

        /// <summary>
        /// Returns the image width
        /// </summary>
        public int ImageWidth
        {
            get
            {
                // The tag is read as 32 bits unsigned and narrowed with ToInt, so widths above
                // int.MaxValue raise InvalidCastException rather than turning negative.
                return ToInt(this.GetFieldAsUInt32(TiffTag.IMAGEWIDTH));
            }

            set
            {
                // Negative widths are rejected by ToUInt32 before reaching the library.
                this.SetField(TiffTag.IMAGEWIDTH, ToUInt32(value));
            }
        }

        /// <summary>
        /// Returns the image length.
        /// </summary>
        public int ImageLength
        {
            get
            {
                return ToInt(this.GetFieldAsUInt32(TiffTag.IMAGELENGTH));
            }

            set
            {
                this.SetField(TiffTag.IMAGELENGTH, ToUInt32(value));
            }
        }

        /// <summary>
        /// Returns the count of bits per sample.
        /// </summary>
        public int BitsPerSample
        {
            get
            {
                return this.GetFieldAsUInt16(TiffTag.BITSPERSAMPLE);
            }

            set
            {
                // Values outside 0 to 65535 throw before the tag is written, because the tag is
                // stored as 16 bits.
                this.SetField(TiffTag.BITSPERSAMPLE, ToUInt16(value));
            }
        }

        /// <summary>
        /// Returns the count of samples per pixel.
        /// </summary>
        public int SamplesPerPixel
        {
            get
            {
                return this.GetFieldAsUInt16(TiffTag.SAMPLESPERPIXEL);
            }

            set
            {
                this.SetField(TiffTag.SAMPLESPERPIXEL, ToUInt16(value));
            }
        }

        /// <summary>
        /// Returns the enumerated sample format type.
        /// </summary>
        public SampleFormatType SampleFormat
        {
            get
            {
                return (SampleFormatType)this.GetFieldAsUInt16(TiffTag.SAMPLEFORMAT);
            }

            set
            {
                this.SetField(TiffTag.SAMPLEFORMAT, (ushort)value);
            }
        }

        /// <summary>
        /// Returns the enumerated compression type.
        /// </summary>
        public CompressionType Compression
        {
            get
            {
                // Compression is read and written as 32 bits here, while Photometric and
                // SampleFormat use 16 bits; the width passed must match the overload the library
                // expects for that tag.
                return (CompressionType)this.GetFieldAsUInt32(TiffTag.COMPRESSION);
            }

            set
            {
                this.SetField(TiffTag.COMPRESSION, (uint)value);
            }
        }

        /// <summary>
        /// Returns the enumerated photometric type.
        /// </summary>
        public PhotometricType Photometric
        {
            get
            {
                return (PhotometricType)this.GetFieldAsUInt16(TiffTag.PHOTOMETRIC);
            }

            set
            {
                this.SetField(TiffTag.PHOTOMETRIC, (ushort)value);
            }
        }

        /// <summary>
        /// Returns the enumerated planar config type.
        /// </summary>
        public PlanarConfigType PlanarConfig
        {
            get
            {
                // PlanarConfig is also read and written as 32 bits unsigned, unlike the other
                // 16-bit enumerated tags above.
                return (PlanarConfigType)this.GetFieldAsUInt32(TiffTag.PLANARCONFIG);
            }

            set
            {
                this.SetField(TiffTag.PLANARCONFIG, (uint)value);
            }
        }

        /// <summary>
        /// Returns the enumerated JPEG tables mode type.
        /// </summary>
        public JPEGTablesModeType JPEGTablesMode
        {
            get
            {
                // The JPEG pseudo-tags are read and written as signed 32-bit values, so the enum
                // values are cast to int in both directions.
                return (JPEGTablesModeType)this.GetFieldAsInt32(TiffTag.JPEGTABLESMODE);
            }

            set
            {
                this.SetField(TiffTag.JPEGTABLESMODE, (int)value);
            }
        }

        /// <summary>
        /// Returns the enumerated JPEG color mode type.
        /// </summary>
        public JPEGColorModeType JPEGColorMode
        {
            get
            {
                return (JPEGColorModeType)this.GetFieldAsInt32(TiffTag.JPEGCOLORMODE);
            }

            set
            {
                this.SetField(TiffTag.JPEGCOLORMODE, (int)value);
            }
        }

        /// <summary>
        /// Returns the JPEG quality.
        /// </summary>
        public int JPEGQuality
        {
            get
            {
                return this.GetFieldAsInt32(TiffTag.JPEGQUALITY);
            }

            set
            {
                this.SetField(TiffTag.JPEGQUALITY, value);
            }
        }

        /// <summary>
        /// Returns a value indicating whether the tiff in open.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.tif != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Provides access to the directory post action method.  This
        /// action is called after changing directories.
        /// </summary>
        public Action<Tiff> SetDirectoryPostAction
        {
            private get
            {
                return this.setDirectoryPostAction;
            }

            set
            {
                this.setDirectoryPostAction = value;
            }
        }

        #region General Tiff I/O operations

        /// <summary>
        /// Opens a file descriptor for reading/writing or accessing a TIFF file.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Mode argument strings are the same as for stdio(3) library with,
        /// notable exceptions, that modes "a" and "w" truncate the file as
        /// opposed to stdio semantics. Consult the stdio(3) manual pages for
        /// information on the flags interpretted in the mode argument: 
        /// </para>
        /// <para>
        /// The "b" modifier may also be supplied, but is silently ignored and has
        /// no effect. Note that TIFF files have the option to be either big or small
        /// endian, which is determined by byte values at the start of the file.  Since
        /// this is all handled inside of the libtiff library there is no need for a
        /// separate binary file indication.
        /// </para>
        /// </remarks>
        public static Tiff Open(string path, string mode)
        {
            // A zero handle means the library could not open the file with this mode; the wrapper
            // turns that into an exception so callers never hold a Tiff without a handle.
            IntPtr file = LibTiff.Open(path, mode);
            if (file == IntPtr.Zero)
            {
                // The original wrapper returned NULL, we'll throw an exception.
                throw new TiffException(
                    string.Format(
                        Strings.NotOpenException,
                        path,
                        mode));
            }

            // The constructor is private, so Open is the only way to obtain an instance and each
            // instance starts with a non-zero handle.
            return new Tiff(file);
        }

        /// <summary>
        /// Flushes data related to an open TIFF file out to the file.
        /// </summary>
        public void Flush()
        {
            if (!LibTiff.Flush(this.tif))
            {
                throw new TiffException(Strings.FlushException);
            }
        }

        /// <summary>
        /// Returns the width of a datatype in bits.
        /// </summary>
        public static int DataWidth(DataType type)
        {
            return LibTiff.DataWidth(type);
        }

        /// <summary>
        /// Close a previously opened TIFF file.
        /// </summary>
        public void Close()
        {
            // Close is safe to call more than once, since the second call sees a zero handle and
            // does nothing. Dispose relies on this.
            if (this.IsOpen)
            {
                LibTiff.Close(this.tif);
                // Resetting the handle after closing keeps IsOpen accurate and stops a second
                // Close from freeing the same native handle twice.
                this.tif = IntPtr.Zero;
            }
        }
        #endregion

        #region Field access and data I/O methods
        /// <summary>
        /// Determing if a tagged field is present.
        /// </summary>
        public bool HasFieldUInt16(TiffTag tag)
        {
            ushort value;
            // Presence is tested by reading the tag as 16 bits unsigned, so this fits tags of that
            // type; the value read is discarded.
            return LibTiff.GetField(this.tif, tag, out value);
        }

        /// <summary>
        /// Gets the value of a tag as a string.
        /// </summary>
        public string GetFieldAsString(TiffTag tag)
        {
            string value;
            if (LibTiff.GetField(this.tif, tag, out value))
            {
                return value;
            }

            // Every GetFieldAs method throws when the library reports the tag as absent, so
            // callers must catch TiffException or know the tag exists.
            throw new TiffException(
                string.Format(
                    Strings.FieldNotDefined,
                    tag));
        }

        /// <summary>
        /// Gets the value of a tag as an signed int16
        /// </summary>
        public short GetFieldAsInt16(TiffTag tag)
        {
            short value;
            if (LibTiff.GetField(this.tif, tag, out value))
            {
                return value;
            }

            throw new TiffException(
                string.Format(
                    Strings.FieldNotDefined,
                    tag));
        }

        /// <summary>
        /// Gets the value of a tag as an signed int32
        /// </summary>
        public int GetFieldAsInt32(TiffTag tag)
        {
            int value;
            if (LibTiff.GetField(this.tif, tag, out value))
            {
                return value;
            }

            throw new TiffException(
                string.Format(
                    Strings.FieldNotDefined,
                    tag));
        }

        /// <summary>
        /// Gets the value of a tag as an unsigned int16
        /// </summary>
        public ushort GetFieldAsUInt16(TiffTag tag)
        {
            ushort value;
            if (LibTiff.GetField(this.tif, tag, out value))
            {
                return value;
            }

            throw new TiffException(
                string.Format(
                    Strings.FieldNotDefined,
                    tag));
        }

        /// <summary>
        /// Gets the value of a tag as an unsigned int32
        /// </summary>
        public uint GetFieldAsUInt32(TiffTag tag)
        {
            uint value;
            if (LibTiff.GetField(this.tif, tag, out value))
            {
                return value;
            }

            throw new TiffException(
                string.Format(
                    Strings.FieldNotDefined,
                    tag));
        }

        /// <summary>
        /// Gets the value of a tag as an unsigned int64
        /// </summary>
        public ulong GetFieldAsUInt64(TiffTag tag)
        {
            ulong value;
            if (LibTiff.GetField(this.tif, tag, out value))
            {
                return value;
            }

            throw new TiffException(
                string.Format(
                    Strings.FieldNotDefined,
                    tag));
        }
        /// <summary>
        /// Gets the value of a tag as a float.
        /// </summary>
        public float GetFieldAsSingle(TiffTag tag)
        {
            float value;
            if (LibTiff.GetField(this.tif, tag, out value))
            {
                return value;
            }

            throw new TiffException(
                string.Format(
                    Strings.FieldNotDefined,
                    tag));
        }

        /// <summary>
        /// Gets the value of a tag as a double.
        /// </summary>
        public double GetFieldAsDouble(TiffTag tag)
        {
            double value;
            if (LibTiff.GetField(this.tif, tag, out value))
            {
                return value;
            }

            throw new TiffException(
                string.Format(
                    Strings.FieldNotDefined,
                    tag));
        }

        /// <summary>
        /// Gets the value of a tag as a double array.
        /// </summary>
        public double[] GetFieldAsDoubleArray(TiffTag tag)
        {
            double[] value;
            if (LibTiff.GetField(this.tif, tag, out value))
            {
                return value;
            }

            throw new TiffException(
                string.Format(
                    Strings.FieldNotDefined,
                    tag));
        }

        /// <summary>
        /// Gets the value of an unsigned 64-bit array of specified length.
        /// </summary>
        public long[] GetFieldAsLongArray(TiffTag tag, int arrayLength)
        {
            long[] value;
            // The caller supplies the expected array length, because the library call here does
            // not return one.
            if (LibTiff.GetField(this.tif, tag, arrayLength, out value))
            {
                return value;
            }

            throw new TiffException(
                string.Format(
                    Strings.FieldNotDefined,
                    tag));
        }

        /// <summary>
        /// Sets the value for a tag that takes a string as its value.
        /// </summary>
        public void SetField(TiffTag tag, string val)
        {
            if (!LibTiff.SetField(this.tif, tag, val))
            {
                throw new TiffException(
                    string.Format(
                        Strings.FieldNotSet,
                        tag));
            }
        }

        /// <summary>
        /// Sets the value of a tag that takes a signed 16-bit value as its value.
        /// </summary>
        public void SetField(TiffTag tag, short val)
        {
            if (!LibTiff.SetField(this.tif, tag, val))
            {
                throw new TiffException(
                    string.Format(
                        Strings.FieldNotSet,
                        tag));
            }
        }

        /// <summary>
        /// Sets the value of a tag that takes a signed 32-bit value as its value.
        /// </summary>
        public void SetField(TiffTag tag, int val)
        {
            if (!LibTiff.SetField(this.tif, tag, val))
            {
                throw new TiffException(
                    string.Format(
                        Strings.FieldNotSet,
                        tag));
            }
        }

        /// <summary>
        /// Sets the value of a tag that takes a unsigned 16-bit value as its value.
        /// </summary>
        public void SetField(TiffTag tag, ushort val)
        {
            if (!LibTiff.SetField(this.tif, tag, val))
            {
                throw new TiffException(
                    string.Format(
                        Strings.FieldNotSet,
                        tag));
            }
        }

        /// <summary>
        /// Sets the value of a tag that takes an unsigned 32-bit value as its value.
        /// </summary>
        public void SetField(TiffTag tag, uint val)
        {
            if (!LibTiff.SetField(this.tif, tag, val))
            {
                throw new TiffException(
                    string.Format(
                        Strings.FieldNotSet,
                        tag));
            }
        }

        /// <summary>
        /// Sets the value of a tag that takes a tag as its value.
        /// </summary>
        public void SetField(TiffTag tag, TiffTag val)
        {
            // The tag value is written as its 32-bit unsigned number.
            if (!LibTiff.SetField(this.tif, tag, (uint)val))
            {
                throw new TiffException(
                    string.Format(
                        Strings.FieldNotSet,
                        tag));
            }
        }

        /// <summary>
        /// Sets the value of a tag that takes a float as its value.
        /// </summary>
        public void SetField(TiffTag tag, float val)
        {
            if (!LibTiff.SetField(this.tif, tag, val))
            {
                throw new TiffException(
                    string.Format(
                        Strings.FieldNotSet,
                        tag));
            }
        }

        /// <summary>
        /// Sets the value of a tag that takes a double as its value.
        /// </summary>
        public void SetField(TiffTag tag, double val)
        {
            if (!LibTiff.SetField(this.tif, tag, val))
            {
                throw new TiffException(
                    string.Format(
                        Strings.FieldNotSet,
                        tag));
            }
        }

        /// <summary>
        /// Set the value of a tag that takes an array of doubles as its value.
        /// </summary>
        public void SetField(TiffTag tag, double[] val)
        {
            if (!LibTiff.SetField(this.tif, tag, val))
            {
                throw new TiffException(
                    string.Format(
                        Strings.FieldNotSet,
                        tag));
            }
        }

        /// <summary>
        /// Set the value of a tag that takes a signed 64-bit value as its value.
        /// </summary>
        public void SetField(TiffTag tag, long val)
        {
            if (!LibTiff.SetField(this.tif, tag, val))
            {
                throw new TiffException(
                    string.Format(
                        Strings.FieldNotSet,
                        tag));
            }
        }

        /// <summary>
        /// Set the value of a tag that takes an unsigned 64-bit value as its value.
        /// </summary>
        public void SetField(TiffTag tag, ulong val)
        {
            if (!LibTiff.SetField(this.tif, tag, val))
            {
                throw new TiffException(
                    string.Format(
                        Strings.FieldNotSet,
                        tag));
            }
        }
        #endregion

        #region Scanline-oriented access methods
        /// <summary>
        /// Returns the maximum number of bytes required to store a scanline.
        /// </summary>
        public int ScanlineSize
        {
            get
            {
                return ToInt(LibTiff.ScanlineSize(this.tif));
            }
        }

        /// <summary>
        /// Returns the number of bytes required to store an entire
        /// scanline.
        ///
        /// ScanLineSize64 computes, then returns, the number of bytes required
        /// to store one row or scanline of this TIFF file. If the file is
        /// opened in tiled mode, ScanLineSize returns the number of bytes
        /// required to store a complete tile row for this file.
        /// </summary>
        public ulong ScanLineSize64
        {
            get
            {
                return LibTiff.ScanLineSize64(this.tif);
            }
        }

        /// <summary>
        /// Reads information at once when we only have one set of data to read.
        /// Should be used for monochrame.
        /// </summary>
        public void ReadScanline(byte[] buf, int row)
        {
            // Sample 0 is passed, which is what single-sample or interleaved data uses.
            LibTiff.ReadScanline(this.tif, buf, ToUInt32(row), 0);
        }

        /// <summary>
        /// Reads information for reading when we have multiple results.
        /// </summary>
        public void ReadScanline(byte[] buf, int row, int sample)
        {
            LibTiff.ReadScanline(this.tif, buf, ToUInt32(row), ToInt16(sample));
        }

        /// <summary>
        /// Write a scanline to the tiff file.  The scanline is assumed to
        /// be the next scanline after the previous call to WriteScanLine and,
        /// in fact, when a new file is opened, this method assumes the first
        /// line is the first line of an image, even if you called
        /// SetField( LibTIFF.TAG_ROWSPERSTRIP, ... ) to set up for writing
        /// multiple strips.  Reading from the file is not affected this way.
        ///
        /// For TIFF files with more than one sample per pixel, call
        /// WriteScanline(buf, row, sample ).
        /// </summary>
        public void WriteScanline(byte[] buf, int row)
        {
            LibTiff.WriteScanline(this.tif, buf, ToUInt32(row), 0);
        }

        /// <summary>
        /// Write a scanline to the tiff file for a specific sample. The
        /// scanline is assumed to be the next scanline after the previous call
        /// to WriteScanLine and, in fact, when a new file is opened, this
        /// method assumes the first line is the first line of an image, even if
        /// you called
        /// SetField( LibTIFF.TAG_ROWSPERSTRIP, ... ) to set up for writing
        /// multiple strips.  Reading from the file is not affected this way.
        /// </summary>
        public void WriteScanline(byte[] buf, int row, int sample)
        {
            LibTiff.WriteScanline(this.tif, buf, ToUInt32(row), ToInt16(sample));
        }

        /// <summary>
        /// Returns the current row being read.
        /// </summary>
        public int CurrentRow
        {
            get
            {
                return ToInt(LibTiff.CurrentRow(this.tif));
            }
        }
        #endregion

        #region Strip-oriented functions
        /// <summary>
        /// Returns the default # of scanlines to use for strip size.
        /// </summary>
        public int DefaultStripSize(int hint = 0)
        {
            // A hint of 0 is passed through unchanged to the library.
            return ToInt(LibTiff.DefaultStripSize(this.tif, ToUInt32(hint)));
        }

        /// <summary>
        /// Returns the # of bytes in a strip.
        /// </summary>
        public int StripSize
        {
            get
            {
                return ToInt(LibTiff.StripSize(this.tif));
            }
        }

        /// <summary>
        /// Returns # of bytes in a strip (64-bit).
        /// </summary>
        public ulong StripSize64
        {
            get
            {
                return LibTiff.StripSize64(this.tif);
            }
        }

        /// <summary>
        /// Returns the number of strips in the image.
        /// </summary>
        public int NumberOfStrips
        {
            get
            {
                return ToInt(LibTiff.NumberOfStrips(this.tif));
            }
        }

        /// <summary>
        /// Returns # of rows in image.
        /// </summary>
        public int RowsPerStrip
        {
            get
            {
                return ToInt(GetFieldAsUInt32(TiffTag.ROWSPERSTRIP));
            }

            set
            {
                SetField(TiffTag.ROWSPERSTRIP, ToUInt32(value));
            }
        }

        /// <summary>
        /// Returns the raw size of the specified strip. This is the size of the data
        /// as it resides on disk.
        /// </summary>
        public int RawStripSize(int strip)
        {
            return ToInt(LibTiff.RawStripSize(this.tif, ToUInt32(strip)));
        }

#pragma warning disable 1591
        public ulong RawStripSize64(int strip)
        {
            return LibTiff.RawStripSize64(this.tif, ToUInt32(strip));
        }

        public int VStripSize(int nrows)
        {
            return ToInt(LibTiff.VStripSize(this.tif, ToUInt32(nrows)));
        }

        public int CurrentStrip
        {
            get
            {
                return ToInt(LibTiff.CurrentStrip(this.tif));
            }
        }

        /// <summary>
        /// Computes which strip the given row/sample falls in.
        /// </summary>
        public int ComputeStrip(int row, int sample = 0)
        {
            return ToInt(LibTiff.ComputeStrip(this.tif, ToUInt32(row), ToUInt16(sample)));
        }

        /// <summary>
        /// Reads one strip
        /// </summary>
        public int ReadRawStrip(int strip, byte[] buf, int size)
        {
            // These strip and tile read and write calls cast the native result directly rather
            // than using ToInt, so a negative result from the library passes through to the caller
            // unchanged instead of raising an exception.
            return (int)LibTiff.ReadRawStrip(this.tif, ToUInt32(strip), buf, size);
        }

        /// <summary>
        /// Writes to one strip.
        /// </summary>
        public int WriteRawStrip(int strip, byte[] buf, int size)
        {
            return (int)LibTiff.WriteRawStrip(this.tif, ToUInt32(strip), buf, size);
        }

        /// <summary>
        /// Reads one encoded strip.
        /// </summary>
        public int ReadEncodedStrip(int strip, byte[] buf, int size)
        {
            return (int)LibTiff.ReadEncodedStrip(this.tif, ToUInt32(strip), buf, size);
        }

        /// <summary>
        /// Writes one encoded strip.
        /// </summary>
        public int WriteEncodedStrip(int strip, byte[] buf, int size)
        {
            return (int)LibTiff.WriteEncodedStrip(this.tif, ToUInt32(strip), buf, size);
        }
        #endregion

        #region Tile-oriented functions
        /// <summary>
        /// Returns a value indicating whether the tiff is tiled.
        /// </summary>
        public bool IsTiled
        {
            get
            {
                return LibTiff.IsTiled(this.tif);
            }
        }

        /// <summary>
        /// # of pixels in a tile.
        /// </summary>
        public int TileWidth
        {
            get
            {
                return ToInt(GetFieldAsUInt32(TiffTag.TILEWIDTH));
            }

            set
            {
                SetField(TiffTag.TILEWIDTH, ToUInt32(value));
            }
        }

        public int TileLength
        {
            get
            {
                return ToInt(GetFieldAsUInt32(TiffTag.TILELENGTH));
            }

            set
            {
                SetField(TiffTag.TILELENGTH, ToUInt32(value));
            }
        }

        /// <summary>
        /// Returns the # of tiles in an image.
        /// </summary>
        public int NumberOfTiles
        {
            get
            {
                return ToInt(LibTiff.NumberOfTiles(this.tif));
            }
        }

        /// <summary>
        /// Returns # of bytes in a tile.
        /// </summary>
        public int TileSize
        {
            get
            {
                return ToInt(LibTiff.TileSize(this.tif));
            }
        }

        /// <summary>
        /// Returns # of bytes in a tile (64-bit).
        /// </summary>
        public ulong TileSize64
        {
            get
            {
                return LibTiff.TileSize64(this.tif);
            }
        }

        /// <summary>
        /// Returns # of bytes in a row assuming tiled.
        /// </summary>
        public int TileRowSize
        {
            get
            {
                return ToInt(LibTiff.TileRowSize(this.tif));
            }
        }

        /// <summary>
        /// Returns # of bytes in a row assuming tiled (64-bit).
        /// </summary>
        public ulong TileRowSize64
        {
            get
            {
                return LibTiff.TileRowSize64(this.tif);
            }
        }

        public int VTileSize(int nrows)
        {
            return ToInt(LibTiff.VTileSize(this.tif, ToUInt32(nrows)));
        }

        public ulong VTileSize64(int nrows)
        {
            return LibTiff.VTileSize64(this.tif, ToUInt32(nrows));
        }

        /// <summary>
        /// Returns the default size of tiles.
        /// </summary>
        public void DefaultTileSize(out int tw, out int th)
        {
            uint a;
            uint b;
            LibTiff.DefaultTileSize(this.tif, out a, out b);
            tw = ToInt(a);
            th = ToInt(b);
        }

        /// <summary>
        /// Sets the tile-width/length
        /// </summary>
        public void SetTileSize(int tileWidth, int tileLength)
        {
            // Width is set before length; if the width is rejected, the exception leaves the tile
            // length unchanged.
            this.TileWidth = tileWidth;
            this.TileLength = tileLength;
        }

        /// <summary>
        /// Computes which tile x/y/z/s falls in.
        /// </summary>
        public int ComputeTile(int x, int y, int z, int sample)
        {
            return ToInt(LibTiff.ComputeTile(this.tif, ToUInt32(x), ToUInt32(y), ToUInt32(z), ToInt16(sample)));
        }

        /// <summary>
        /// Returns a value indicating whether or not the coordinates given are either out
        /// of the tif or have had an error.
        /// </summary>
        public bool CheckTile(int x, int y, int z, int sample)
        {
            return LibTiff.CheckTile(this.tif, ToUInt32(x), ToUInt32(y), ToUInt32(z), ToInt16(sample));
        }

        /// <summary>
        /// Reads a tile into the provided buffer for the tile that contains the
        /// given coordinates.  Returns the value of the tile that the coordinates
        /// were on.
        /// </summary>
        public int ReadTile(byte[] buf, int x, int y, int z, int sample)
        {
            // Unlike the raw and encoded variants, this result goes through ToInt, so a value
            // outside the int range raises InvalidCastException.
            return ToInt(LibTiff.ReadTile(this.tif, buf, ToUInt32(x), ToUInt32(y), ToUInt32(z), ToUInt16(sample)));
        }

        /// <summary>
        /// Reads one raw tile.
        /// </summary>
        public int ReadRawTile(int tile, byte[] buf, int size)
        {
            return (int)LibTiff.ReadRawTile(this.tif, ToUInt32(tile), buf, size);
        }

        /// <summary>
        /// Reads one encoded tile.
        /// </summary>
        public int ReadEncodedTile(int tile, byte[] buf, int size)
        {
            return (int)LibTiff.ReadEncodedTile(this.tif, ToUInt32(tile), buf, size);
        }

        /// <summary>
        /// Writes a tile from the given coordinates to the provided buffer.
        /// </summary>
        public int WriteTile(byte[] buf, int x, int y, int z, int sample)
        {
            return ToInt(LibTiff.WriteTile(this.tif, buf, ToUInt32(x), ToUInt32(y), ToUInt32(z), ToUInt16(sample)));
        }

        /// <summary>
        /// Writes one raw tile.
        /// </summary>
        public int WriteRawTile(int tile, byte[] buf, int size)
        {
            return (int)LibTiff.WriteRawTile(this.tif, ToUInt32(tile), buf, size);
        }

        /// <summary>
        /// Writes one encoded tile.
        /// </summary>
        public int WriteEncodedTile(int tile, byte[] buf, int size)
        {
            return (int)LibTiff.WriteEncodedTile(this.tif, ToUInt32(tile), buf, size);
        }

        public int CurrentTile
        {
            get
            {
                return ToInt(LibTiff.CurrentTile(this.tif));
            }
        }
        #endregion

        #region Directory-related functions 
        /// <summary>
        /// Returns the current directory number.
        /// </summary>
        public int CurrentDirectory
        {
            get
            {
                // The native result is cast to int before ToInt, so the int overload is chosen and
                // no range check happens here; a value above int.MaxValue would already have
                // wrapped by the time ToInt sees it.
                return ToInt((int)LibTiff.CurrentDirectory(this.tif));
            }
        }

        /// <summary>
        /// Returns a value indicating whether the current directory is the
        /// last directory.
        /// </summary>
        public bool LastDirectory
        {
            get
            {
                return LibTiff.LastDirectory(this.tif);
            }
        }

        /// <summary>
        /// Returns the number of directories.
        /// </summary>
        public int NumberOfDirectories
        {
            get
            {
                return LibTiff.NumberOfDirectories(this.tif);
            }
        }

        /// <summary>
        /// Writes the current tiff directory.
        /// </summary>
        public void WriteDirectory()
        {
            if (!LibTiff.WriteDirectory(this.tif))
            {
                throw new TiffException(Strings.WriteError);
            }
        }

        /// <summary>
        /// Rewrites a tiff directory.
        /// </summary>
        public void RewriteDirectory()
        {
            if (!LibTiff.RewriteDirectory(this.tif))
            {
                throw new TiffException(Strings.RewriteError);
            }
        }

        /// <summary>
        /// Checkpoints current directory.
        /// </summary>
        public void CheckpointDirectory()
        {
            if (!LibTiff.CheckpointDirectory(this.tif))
            {
                throw new TiffException(Strings.CheckpointError);
            }
        }

        /// <summary>
        /// Reads a tiff directory.
        /// </summary>
        public void ReadDirectory()
        {
            if (!LibTiff.ReadDirectory(this.tif))
            {
                throw new TiffException(Strings.ReadError);
            }
        }

        /// <summary>
        /// Sets the directory to a specific directory number.
        /// </summary>
        public void SetDirectory(int directoryNumber)
        {
            // The directory number is narrowed to 16 bits, so numbers above 65535 throw
            // InvalidCastException before the library is called.
            if (!LibTiff.SetDirectory(this.tif, ToUInt16(directoryNumber)))
            {
                // Reading back was not possible
                throw new TiffException(
                    string.Format(
                        Strings.DirectoryNumberNotKnown,
                        directoryNumber));
            }

            // The post action runs only after a successful switch, so it always sees the newly
            // selected directory. It is not run when the switch fails, and ReadDirectory does not
            // run it.
            if (this.SetDirectoryPostAction != null)
            {
                // The wrapper passes itself, not the native handle, so the action can use any
                // member of this class on the new directory.
                this.SetDirectoryPostAction(this);
            }
        }

        /// <summary>
        /// Error wrapper to simplify error handling.
        /// </summary>
        public static void Error(string module, string msg)
        {
            LibTiff.Error(module, msg);
        }

        /// <summary>
        /// Warning wrapper to simplify error handling.
        /// </summary>
        public static void Warning(string module, string msg)
        {
            LibTiff.Warning(module, msg);
        }
        #endregion

        #region Integer Conversions

        /// <summary>
        /// Converts a long to an integer.  Throws an exception if value won't convert.
        /// </summary>
        public static int ToInt(long value)
        {
            // Casting to int and comparing with the original long detects truncation: 3000000000
            // cast to int is -1294967296, which differs from the long, so the conversion throws
            // instead of silently wrapping.
            if ((int)value != value)
            {
                throw new InvalidCastException();
            }

            return (int)value;
        }

        /// <summary>
        /// Returns an int from an int.
        /// </summary>
        public static int ToInt(int value)
        {
            return value;
        }

        /// <summary>
        /// Returns an int from an unsigned int.  Throws an exception if
        /// the conversion fails.
        /// </summary>
        public static int ToInt(uint value)
        {
            // Values above int.MaxValue would turn negative when cast; 2147483648 would become
            // -2147483648. Throwing here keeps every size and count returned by this class
            // non-negative.
            if (value > int.MaxValue)
            {
                throw new InvalidCastException();
            }
            return (int)value;
        }

        /// <summary>
        /// Returns an int from an unsigned 64-bit int.  Throws an exception
        /// if the conversion fails.
        /// </summary>
        public static int ToInt(ulong value)
        {
            // The range check runs before the unchecked cast, so the cast only ever sees values
            // from 0 to int.MaxValue and cannot wrap.
            if (value > int.MaxValue)
            {
                throw new InvalidCastException();
            }

            # pragma warning disable 1591
            // Unchecked is explicit so the cast behaves the same whether or not the project
            // compiles with overflow checking; the range test above is what guarantees
            // correctness.
            unchecked
            {
                return (int)value;
            }
            # pragma warning restore 1591
        }

        /// <summary>
        /// Returns a 16-bit signed value from an integer.
        /// </summary>
        public static short ToInt16(int value)
        {
            // Sample indices passed to the scanline and tile calls go through here; anything
            // outside -32768 to 32767 throws rather than being truncated to a different sample.
            if (value < short.MinValue || short.MaxValue < value)
            {
                throw new InvalidCastException();
            }

            # pragma warning disable 1591
            unchecked
            {
                return (short)value;
            }
            # pragma warning restore 1591
        }

        /// <summary>
        /// Returns a 16-bit unsigned value from an integer.
        /// </summary>
        public static ushort ToUInt16(int value)
        {
            // Negative values and values above 65535 throw, so a caller passing -1 as a sample or
            // directory number gets an exception instead of 65535.
            if (value < ushort.MinValue || ushort.MaxValue < value)
            {
                throw new InvalidCastException();
            }

            # pragma warning disable 1591
            unchecked
            {
                return (ushort)value;
            }
            #pragma warning restore 1591
        }

        /// <summary>
        /// Returns an unsigned integer from a signed integer.
        /// </summary>
        public static uint ToUInt32(int value)
        {
            // uint.MinValue is zero, so this rejects every negative int. Positive ints always fit
            // in a uint, so no upper bound is needed; -1 would otherwise become 4294967295.
            if (value < uint.MinValue)
            {
                throw new InvalidCastException();
            }

            # pragma warning disable 1591
            unchecked
            {
                return (uint)value;
            }
            # pragma warning restore 1591
        }


        #endregion
        #region IDisposable Members

        /// <summary>
        /// Alias for Close.
        /// </summary>
        public void Dispose()
        {
            // Dispose only closes the file, so a using block releases the native handle exactly
            // once even if Close was already called.
            this.Close();
        }
        #endregion
        #pragma warning restore 1591
    }
}
