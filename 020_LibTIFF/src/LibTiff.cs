using System;
using System.Text;
using System.Runtime.InteropServices;

using FenteRia;

namespace LibTIFF {
    public class LibTiff {
       
        /// <summary>
        /// The managed callbacks the shims forward to; each is replaced as a whole by the matching
        /// setter.
        /// </summary>
        private static System.Action<string, string> errorHandler;
        private static System.Action<string, string> warningHandler;
        /// <summary>
        /// Kept in static fields so the delegates handed to native code stay reachable; if only the
        /// native side held them, the garbage collector could free them while the library still
        /// calls through the pointer.
        /// </summary>
        private static NativeLogCallback errorHandlerShim;
        private static NativeLogCallback warningHandlerShim;
        ////////////////////////////////////////////////////////////////////////////
        /* Open a TIFF */

        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TIFFFileName(IntPtr p0);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TIFFOpen(String p0, String p1);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TIFFOpenW(IntPtr p0, IntPtr p1);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TIFFClose(IntPtr p0);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFFlush(IntPtr p0);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFFlushData(IntPtr p0);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TIFFGetVersion();


        ////////////////////////////////////////////////////////////////////////////
        /* Tag Get/Set Routines */
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFGetField(IntPtr p0, TiffTag p1, out short p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFGetField(IntPtr p0, TiffTag p1, out int p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFGetField(IntPtr p0, TiffTag p1, out ushort p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFGetField(IntPtr p0, TiffTag p1, out uint p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFGetField(IntPtr p0, TiffTag p1, out ulong p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFGetField(IntPtr p0, TiffTag p1, out float p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFGetField(IntPtr p0, TiffTag p1, out double p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFGetField(IntPtr p0, TiffTag p1, out IntPtr p2);

        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFSetField(IntPtr p0, TiffTag p1, short p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFSetField(IntPtr p0, TiffTag p1, int p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFSetField(IntPtr p0, TiffTag p1, long p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFSetField(IntPtr p0, TiffTag p1, ushort p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFSetField(IntPtr p0, TiffTag p1, uint p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFSetField(IntPtr p0, TiffTag p1, ulong p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFSetField(IntPtr p0, TiffTag p1, double p2);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int TIFFSetField(IntPtr p0, TiffTag p1, IntPtr p2);


        [DllImport("LibTiffHelper", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFGetStringField(IntPtr tif, TiffTag tag, out IntPtr ptr, out int count);
        [DllImport("LibTiffHelper", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFSetFloatField(IntPtr tif, TiffTag tag, float[] values);

        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFDataWidth(int dataType);


        ////////////////////////////////////////////////////////////////////////////
        /* Directory Read/Write Routines */
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFWriteDirectory(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFReadDirectory(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt16 TIFFCurrentDirectory(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFSetDirectory(IntPtr tif, UInt16 dirnum);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 TIFFCurrentDirOffset(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFSetSubDirectory(IntPtr tif, UInt64 diroff);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFCheckpointDirectory(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFRewriteDirectory(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFLastDirectory(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt16 TIFFNumberOfDirectories(IntPtr tif);


        ////////////////////////////////////////////////////////////////////////////
        /* Tile/strip Query Routines */
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 TIFFDefaultStripSize(IntPtr tif, UInt32 request);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFStripSize(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 TIFFStripSize64(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFRawStripSize(IntPtr tif, UInt32 strip);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 TIFFRawStripSize64(IntPtr tif, UInt32 strip);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 TIFFVStripSize64(IntPtr tif, UInt32 nrows);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 TIFFNumberOfStrips(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 TIFFCurrentStrip(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 TIFFComputeStrip(IntPtr tif, uint row, UInt16 sample);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFReadRawStrip(IntPtr tif, UInt32 strip, IntPtr buf, Int64 size);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFWriteRawStrip(IntPtr tif, UInt32 strip, IntPtr buf, Int64 size);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFReadEncodedStrip(IntPtr tif, UInt32 strip, IntPtr buf, Int64 size);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFWriteEncodedStrip(IntPtr tif, UInt32 strip, IntPtr buf, Int64 size);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TIFFDefaultTileSize(IntPtr tif, ref UInt32 tw, ref UInt32 th);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFIsTiled(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFTileSize(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 TIFFTileSize64(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFTileRowSize(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 TIFFTileRowSize64(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFVTileSize(IntPtr tif, UInt32 nrows);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 TIFFVTileSize64(IntPtr tif, UInt32 nrows);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 TIFFNumberOfTiles(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 TIFFComputeTile(IntPtr tif, UInt32 x, UInt32 y, UInt32 z, Int16 sample);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFCheckTile(IntPtr tif, UInt32 x, UInt32 y, UInt32 z, Int16 sample);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 TIFFCurrentTile(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFReadTile(IntPtr tif, IntPtr buf, UInt32 x, UInt32 y, UInt32 z, UInt16 sample);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFWriteTile(IntPtr tif, IntPtr buf, UInt32 x, UInt32 y, UInt32 z, UInt16 sample);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFReadRawTile(IntPtr tif, UInt32 tile, IntPtr buf, Int64 size);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFWriteRawTile(IntPtr tif, UInt32 tile, IntPtr buf, Int64 size);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFReadEncodedTile(IntPtr tif, UInt32 tile, IntPtr buf, Int64 size);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFWriteEncodedTile(IntPtr tif, UInt32 tile, IntPtr buf, Int64 size);


        ////////////////////////////////////////////////////////////////////////////
        /* Scanline-oriented Read/Write Routines */
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 TIFFScanlineSize(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 TIFFScanlineSize64(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 TIFFCurrentRow(IntPtr tif);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFReadScanline(IntPtr tif, IntPtr buf, UInt32 row);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFReadScanline(IntPtr tif, IntPtr buf, UInt32 row, UInt16 sample);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFWriteScanline(IntPtr tif, IntPtr buf, UInt32 row);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TIFFWriteScanline(IntPtr tif, IntPtr buf, UInt32 row, UInt16 sample);

        [DllImport("LibTiffHelper", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TIFFSetErrorManagedHandler([MarshalAs(UnmanagedType.FunctionPtr)]NativeLogCallback callback);

        [DllImport("LibTiffHelper", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TIFFSetWarningManagedHandler([MarshalAs(UnmanagedType.FunctionPtr)]NativeLogCallback callback);
        /// <summary>
        /// Registers the logging handlers before any other member of the class runs, so messages
        /// raised by the first native call already reach the application log.
        /// </summary>
        static LibTiff() {
            SetDefaultErrorHandlers();
        }

        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TIFFError(IntPtr module, IntPtr msg);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TIFFWarning(IntPtr module, IntPtr msg);
        /* Miscellaneous functions */
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr _TIFFmalloc(Int64 size);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _TIFFfree(IntPtr p);
        [DllImport("libtiff-5", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _TIFFmemset(IntPtr p, int val, Int64 size);

        /// <summary>
        /// Returns the UTF-8 bytes of the string plus one trailing zero byte, ready to copy into
        /// native memory as a C string. For "w" the result is 2 bytes: 0x77 then 0.
        /// </summary>
        static byte[] EncodeString(string x) {
            var resultByteCount = Encoding.UTF8.GetByteCount(x);
            // The array is one byte longer than the encoded text; that last byte holds the
            // terminator.
            var result = new byte[resultByteCount + 1];
            Encoding.UTF8.GetBytes(x, 0, x.Length, result, 0);
            result[resultByteCount] = 0;
            return result;
        }

        public static string FileName(IntPtr tif) {
            IntPtr ip = TIFFFileName(tif);
            return Marshal.PtrToStringAnsi(ip);
        }

        ////////////////////////////////////////////////////////////////////////////
        /* Open a TIFF file for read/writing. */

        public static IntPtr Open(string filename, string mode) {
            if (Environment.OSVersion.Platform == PlatformID.Unix) return TIFFOpen(filename, mode); // TIFFOpenW exists only on Windows
            IntPtr pfilename = IntPtr.Zero;
            IntPtr pmode = IntPtr.Zero;
            try
            {
                /*
                 * TIFFOpenW wants a pointer to a zero terminated UTF16 string.
                 * 
                 * Here we just copy the characters of the file name into a native buffer
                 * and add a terminating zero character (two zero bytes).
                 */
                char[] szBase = filename.ToCharArray();
                
                //We want two extra zeros not just one.
                char[] sz = new char[szBase.Length + 1];
                // The name's characters go first; the one extra slot stays zero and ends the
                // string.
                System.Array.Copy(szBase, sz, szBase.Length);
                System.Array.Clear(sz, szBase.Length, 1);
                    
                // .NET chars are UTF-16 code units, so the buffer holds two bytes per char. For
                // "a.tif" that is 6 chars, or 12 bytes, terminator included.
                pfilename = Malloc(sz.Length * sizeof(char)); // Encode as UTF16
                Marshal.Copy(sz, 0, pfilename, sz.Length);

                var modeBytes = EncodeString(mode);  //ASCII mode function, so use UTF8 encoding
                pmode = Malloc(modeBytes.Length);
                Marshal.Copy(modeBytes, 0, pmode, modeBytes.Length);


                // The buffers are freed right after this returns, so the open must not keep either
                // pointer.
                return TIFFOpenW(pfilename, pmode);
            } finally {
                // Free is also reached when Malloc threw before a buffer was assigned; in that
                // case it gets IntPtr.Zero.
                Free(pfilename);
                Free(pmode);
            }

        }

        ////////////////////////////////////////////////////////////////////////////
        /* Close a previously Opened TIFF file. */

        public static void Close(IntPtr tif) {
            TIFFClose(tif);
        }

        ////////////////////////////////////////////////////////////////////////////
        /* Flush buffered data to the file. */


        public static bool Flush(IntPtr tif) {
            // Only a native result of exactly 1 counts as success.
            return TIFFFlush(tif) == 1;
        }

        ////////////////////////////////////////////////////////////////////////////
        /* Flush buffered raw data to the file. */

        public static bool FlushData(IntPtr tif) {
            return TIFFFlushData(tif) == 1;
        }

        /// <summary>
        /// The native size in bytes of one value of the given type.
        /// </summary>
        public static int DataWidth(DataType type) {
            return TIFFDataWidth((int)type);
        }

        public static String GetVersion() {
            return Marshal.PtrToStringAnsi(TIFFGetVersion());
        }

        /// <summary>
        /// Reads a string tag through the helper library, which returns a pointer and a byte count.
        /// Returns false and an empty string both when the tag is missing and when the pointer is
        /// null.
        /// </summary>
        public static bool GetField(IntPtr tif, TiffTag tag, out string strVal) {
            var result = TIFFGetStringField(tif, tag, out var p, out int count);
            if (result == 1) {
                if (p != IntPtr.Zero) {
                    // One spare zero byte at the end, and TrimEnd then strips any zero bytes,
                    // including a terminator that count may already cover.
                    var x = new byte[count + 1];
                    Marshal.Copy(p, x, 0, count);
                    strVal = Encoding.UTF8.GetString(x).TrimEnd('\0');
                } else {
                    strVal = string.Empty;
                    // A success code with a null pointer is reported as failure, so callers never
                    // see true with no data.
                    result = 0;
                }


            } else {
                strVal = string.Empty;
            }
            return result == 1;
        }

        /// <summary>
        /// Get the short field value for the specified short tag.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag">The TIFF tag to query.</param> 
        /// <param name="val">Address of the variable to get the value.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool GetField(IntPtr tif, TiffTag tag, out short val) {
            return (TIFFGetField(tif, tag, out val) == 1);
        }

        /// <summary>
        /// Get the int32 field value for the specified tag.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag">The TIFF tag to query.</param> 
        /// <param name="val">Address of the variable to get the value.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool GetField(IntPtr tif, TiffTag tag, out int val) {
            return (TIFFGetField(tif, tag, out val) == 1);
        }

        /// <summary>
        /// Get the ushort field value for the specified tag.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag">The TIFF tag to query.</param> 
        /// <param name="val">Address of the variable to get the value.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool GetField(IntPtr tif, TiffTag tag, out ushort val) {
            return (TIFFGetField(tif, tag, out val) == 1);
        }

        /// <summary>
        /// Get the uint32 field value for the specified tag.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag">The TIFF tag to query.</param> 
        /// <param name="val">Address of the variable to get the value.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool GetField(IntPtr tif, TiffTag tag, out uint val) {
            return (TIFFGetField(tif, tag, out val) == 1);
        }

        /// <summary>
        /// Get the uint64 field value for the specified tag.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag">The TIFF tag to query.</param> 
        /// <param name="val">Address of the variable to get the value.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool GetField(IntPtr tif, TiffTag tag, out ulong val) {
            return (TIFFGetField(tif, tag, out val) == 1);
        }

        /// <summary>
        /// Get the float field value for the specified tag.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag">The TIFF tag to query.</param> 
        /// <param name="val">Address of the variable to get the value.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool GetField(IntPtr tif, TiffTag tag, out float val) {
            return (TIFFGetField(tif, tag, out val) == 1);
        }

        /// <summary>
        /// Get the double field value for the specified tag.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag">The TIFF tag to query.</param> 
        /// <param name="val">Address of the variable to get the value.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool GetField(IntPtr tif, TiffTag tag, out Double val) {
            return (TIFFGetField(tif, tag, out val) == 1);  
        }


        /// <summary>
        /// Only the sample-value min and max tags are accepted; any other tag throws before native
        /// code is called. The array length comes from SamplesPerPixel, so the native array must
        /// hold at least that many doubles.
        /// </summary>
        public static bool GetField(IntPtr tif, TiffTag tag, out double[] arrayArg) {
            arrayArg = null;
            int ret = 0;
            ushort arrayLenth = 0; // max arrayLength is 65535
            if (tag == TiffTag.SMINSAMPLEVALUE || tag == TiffTag.SMAXSAMPLEVALUE) {

                // Switches the library to per-sample values so these tags come back as arrays, not
                // single values.
                ret = TIFFSetField(tif, TiffTag.PerSample, 1);
                if (ret == 1) {
                    ret = GetField(tif, TiffTag.SAMPLESPERPIXEL, out arrayLenth) ? 1 : 0;
                }
            } else {
                throw new TiffException("Error parsing query type", $"Tag Type {(int)tag} is not Supported");
            }
            IntPtr ptr = IntPtr.Zero;
            if (ret == 1) {
                ret = TIFFGetField(tif, tag, out ptr);
            }

            // Reset on every path, including failure, so later reads of these tags are not left in
            // per-sample mode.
            TIFFSetField(tif, TiffTag.PerSample, 0);

            if (ret == 1 && ptr != IntPtr.Zero) {
                arrayArg = new double[arrayLenth];
                // Copies SamplesPerPixel doubles; for 3 samples that is 24 bytes read from the
                // native pointer.
                Marshal.Copy(ptr, arrayArg, 0, arrayLenth);
            } else {
                arrayArg = null;
            }

            return ret == 1;
        }

        /// <summary>
        /// Only the four offset and byte-count tags are accepted. The caller supplies the element
        /// count, normally the number of strips or tiles, and that many 64-bit values are copied
        /// from the native array.
        /// </summary>
        public static bool GetField(IntPtr tif, TiffTag tag, int arrayLength, out long[] arrayArg) {
            switch (tag) {
                case TiffTag.STRIPOFFSETS:
                case TiffTag.STRIPBYTECOUNTS:
                case TiffTag.TILEBYTECOUNTS:
                case TiffTag.TILEOFFSETS:
                    break;
                default:
                    throw new TiffException("Error parsing query type", $"Tag Type {(int)tag} is not Supported");
            }

            // The count is not checked against the native array; arrayLength has to match what the
            // library holds.
            var ret = TIFFGetField(tif, tag, out IntPtr ptr);
            if (ret == 1 && ptr != IntPtr.Zero) {
                arrayArg = new long[arrayLength];
                Marshal.Copy(ptr, arrayArg, 0, arrayLength);
            } else {
                arrayArg = null;
            }

            return ret == 1;
        }

        /// <summary>
        /// Sets the field value of the null terminated c string value.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag"> The tag name.</param> 
        /// <param name="val">the value to be set.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool SetField(IntPtr tif, TiffTag tag, String val) {
            // The string is copied into a temporary native buffer that is freed once the call
            // returns, so this relies on the library copying the value before then.
            byte[] valBytes;
            IntPtr ptrVal = IntPtr.Zero;
            try {
                valBytes = EncodeString(val);  //ASCII mode function, so use UTF8 encoding
                ptrVal = Malloc(valBytes.Length);
                Marshal.Copy(valBytes, 0, ptrVal, valBytes.Length);
                return TIFFSetField(tif, tag, ptrVal) == 1;
            } finally {
                if (ptrVal != IntPtr.Zero) {
                    Free(ptrVal);
                }
            }
            
        }

        /// <summary>
        /// Sets the field value of the short value.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag"> The tag name.</param> 
        /// <param name="val">The value to be set.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool SetField(IntPtr tif, TiffTag tag, short val) {
            return (TIFFSetField(tif, tag, val) == 1);
        }

        /// <summary>
        /// Sets the field value of the int32 value.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag"> The tag name.</param> 
        /// <param name="val">The value to be set.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool SetField(IntPtr tif, TiffTag tag, int val) {
            return (TIFFSetField(tif, tag, val) == 1);
        }
        /// <summary>
        /// Sets the field value of the ushort value.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag"> The tag name.</param> 
        /// <param name="val">The value to be set.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool SetField(IntPtr tif, TiffTag tag, ushort val) {
            return (TIFFSetField(tif, tag, val) == 1);
        }

        /// <summary>
        /// Sets the field value of the uint value.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag"> The tag name.</param> 
        /// <param name="val">The value to be set.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool SetField(IntPtr tif, TiffTag tag, uint val) {
            return (TIFFSetField(tif, tag, val) == 1);
        }

        /// <summary>
        /// Sets the field value of the TIFF Tag value.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag"> The tag name.</param> 
        /// <param name="val">The value to be set.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool SetField(IntPtr tif, TiffTag tag, TiffTag val) {
            // The enum value is passed as a 32-bit unsigned int, not as the enum type.
            return (TIFFSetField(tif, tag, (uint)val) == 1);
        }

        /// <summary>
        /// Sets the field value of the float value.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag"> The tag name.</param> 
        /// <param name="val">The value to be set.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool SetField(IntPtr tif, TiffTag tag, float val) {
            // Goes through the helper as a one-element array; this variadic setter gets no float
            // overload of its own.
            var data = new float[1];
            data[0] = val;
            return (TIFFSetFloatField(tif, tag, data) == 1);
        }

        /// <summary>
        /// Sets the field value of the double value.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag"> The tag name.</param> 
        /// <param name="val">The value to be set.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool SetField(IntPtr tif, TiffTag tag, double val) {
            return (TIFFSetField(tif, tag, val) == 1);
        }

        /// <summary>
        /// Sets the field value of the int64 value.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag"> The tag name.</param> 
        /// <param name="val">The value to be set.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool SetField(IntPtr tif, TiffTag tag, long val) {
            return (TIFFSetField(tif, tag, val) == 1);
        }

        /// <summary>
        /// Sets the field value of the unit64 value.
        /// </summary> 
        /// <param name="tif"> The memory pointer of a TIFF image.</param> 
        /// <param name="tag"> The tag name.</param> 
        /// <param name="val">The value to be set.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns> 
        public static bool SetField(IntPtr tif, TiffTag tag, ulong val) {
            return (TIFFSetField(tif, tag, val) == 1);
        }

        /// <summary>
        /// Sets the per-sample min or max for every sample at once. data should hold one value per
        /// sample; the library decides how many values it reads.
        /// </summary>
        public static bool SetField(IntPtr tif, TiffTag tag, Double[] data) {
            /*
				The values are copied into a native buffer whose pointer is passed
				to the library, one value per sample.
			*/
            if (tag != TiffTag.SMINSAMPLEVALUE && tag != TiffTag.SMAXSAMPLEVALUE) {
                throw new NotImplementedException("tag type not implemented");
            }

            // Per-sample mode must be on before the set call, and the finally block turns it off
            // again on every path.
            int resultCode = TIFFSetField(tif, TiffTag.PerSample, 1);
            IntPtr ptrVal = IntPtr.Zero;

            try {
                if (resultCode == 1) {
                    // Eight bytes per double, so 3 samples need 24 bytes.
                    ptrVal = Malloc(data.Length * 8);
                    Marshal.Copy(data, 0, ptrVal, data.Length);
                    resultCode = TIFFSetField(tif, tag, ptrVal);
                }
            } finally {
                // Runs even when Malloc or the copy throws, so per-sample mode is never left on.
                TIFFSetField(tif, TiffTag.PerSample, 0);
                if (ptrVal != IntPtr.Zero) {
                    Free(ptrVal);
                }
            }
            return (resultCode == 1);
        }

        /// <summary>
        /// Writes a new directory for the TIFF file..
        /// </summary> 
        public static bool WriteDirectory(IntPtr tif) {
            return (TIFFWriteDirectory(tif) == 1);
        }

        /// <summary>
        /// Set up for reading a directory.
        /// </summary>
        /// <param name="tif">The memory pointer of the TIFF file.</param> 
        /// <returns>
        /// true, on success; false otherwise.
        /// </returns>
        public static bool ReadDirectory(IntPtr tif) {
            return (TIFFReadDirectory(tif) == 1);
        }

        ////////////////////////////////////////////////////////////////////////////
        /* Return index of the current directory. */

        public static ushort CurrentDirectory(IntPtr tif) {
            return TIFFCurrentDirectory(tif);
        }

        ////////////////////////////////////////////////////////////////////////////
        /* Setup the TIFF image reader to go to a particular directory. */

        public static bool SetDirectory(IntPtr tif, ushort dirnum) {
            return TIFFSetDirectory(tif, dirnum) == 1;
        }

        ////////////////////////////////////////////////////////////////////////////
        /* Return the file offset of the current directory */

        public static UInt64 CurrentDirOffset(IntPtr tif) {
            return TIFFCurrentDirOffset(tif);
        }

        ////////////////////////////////////////////////////////////////////////////
        /* Setup the TIFF image reader to go to a sub directory. */

        public static bool SetSubDirectory(IntPtr tif, UInt64 diroff) {
            return TIFFSetSubDirectory(tif, diroff) == 1;
        }

        ////////////////////////////////////////////////////////////////////////////
        /* Save the current directory into the file if it is different from the
         * previous one
         */

        public static bool CheckpointDirectory(IntPtr tif) {
            return TIFFCheckpointDirectory(tif) == 1;
        }

        ////////////////////////////////////////////////////////////////////////////
        /* Rewrite the current directory into the file if it is different from the
         * previous one. The next flush or close will not generate a new directory,
         * but will overwrite the previous one.
         */

        public static bool RewriteDirectory(IntPtr tif) {
            return TIFFRewriteDirectory(tif) == 1;
        }

        ////////////////////////////////////////////////////////////////////////////
        /* Determine if the current page is the last */

        public static bool LastDirectory(IntPtr tif) {
            return TIFFLastDirectory(tif) == 1;
        }

        ////////////////////////////////////////////////////////////////////////////
        /* Gets the total number of pages */

        public static UInt16 NumberOfDirectories(IntPtr tif) {
            return TIFFNumberOfDirectories(tif);
        }

        /// <summary>
        /// Default Tile Size
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="width">The default tile width.</param>
        /// <param name="height">The default tile height.</param>
        public static void DefaultTileSize(IntPtr tif, out uint width, out uint height) {
            // Zero inputs let the library pick its own defaults for both dimensions.
            width = 0;
            height = 0;
            TIFFDefaultTileSize(tif, ref width, ref height);
        }


        /// <summary>
        /// Read and return the size of a tile.
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <returns>The size.</returns>
        public static long TileSize(IntPtr tif) {
            return TIFFTileSize(tif);
        }

        public static UInt64 TileSize64(IntPtr tif) {
            return TIFFTileSize64(tif);
        }

        public static long TileRowSize(IntPtr tif) {
            return TIFFTileRowSize(tif);
        }

        public static UInt64 TileRowSize64(IntPtr tif) {
            return TIFFTileRowSize64(tif);
        }

        public static long VTileSize(IntPtr tif, uint nRows) {
            return TIFFVTileSize(tif, nRows);
        }

        public static UInt64 VTileSize64(IntPtr tif, uint nRows) {
            return TIFFVTileSize64(tif, nRows);
        }

        /// <summary>
        /// Read and return the number of tiles. 
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file</param>
        /// <returns>the number of tiles</returns>
        public static uint NumberOfTiles(IntPtr tif) {
            return TIFFNumberOfTiles(tif);
        }

        /// <summary>
        /// Compute which tile a (x,y,z,s) value is in.
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="z">The z coordinate.</param>
        /// <param name="sample">The sample.</param>
        /// <returns>The tile index.</returns>
        public static uint ComputeTile(IntPtr tif, uint x, uint y, uint z, short sample) {
            return TIFFComputeTile(tif, x, y, z, sample);
        }

        /// <summary>
        /// Check the validity of the tile.
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="x">x value for validity check.</param>
        /// <param name="y">y value for validity check.</param>
        /// <param name="z">z value for validity check.</param>
        /// <param name="sample">sample value for validity check.</param>
        /// <returns>true if valid, false otherwise.</returns>
        public static bool CheckTile(IntPtr tif, uint x, uint y, uint z, short sample) {
            // A TiffException thrown while the check runs becomes false, so callers only get a yes
            // or no.
            try {
                return TIFFCheckTile(tif, x, y, z, sample) == 1;
            } catch (TiffException) {
                return false;
            }
        }

        public static uint CurrentTile(IntPtr tif) {
            return TIFFCurrentTile(tif);
        }

        /// <summary>
        /// managedBuf must hold at least one full decoded tile. The whole array is copied back, so
        /// any bytes past the tile size come from the uninitialised native buffer.
        /// </summary>
        public static Int64 ReadTile(IntPtr tif, byte[] managedBuf, uint x, uint y, uint z, UInt16 sample) {
            // TileSize is negative or zero on error, so this check then lets any array through.
            if (managedBuf.Length < TileSize(tif)) {
                throw new ArgumentException($"The arg out byte array managedBuf has a length of {managedBuf.Length}, but expecting length {TileSize(tif)}");
            }

            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(managedBuf.Length);
                long result = ReadTile(tif, ptr, x, y, z, sample);
                Marshal.Copy(ptr, managedBuf, 0, managedBuf.Length);
                return result;
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        /// <summary>
        /// A return of -1 becomes a TiffException; any other value is the byte count and is
        /// returned as is.
        /// </summary>
        public static Int64 ReadTile(IntPtr tif, IntPtr buf, uint x, uint y, uint z, UInt16 sample) {
            var result = TIFFReadTile(tif, buf, x, y, z, sample);
            if (result == -1) {
                throw new TiffException($"Failed to read tile at x = {x}, y = {y}, z = {z}, sample = {sample}");
            }
            return result;
        }

        /// <summary>
        /// Copies the array to native memory and writes all of it as one tile; the buffer is freed
        /// after the call.
        /// </summary>
        public static Int64 WriteTile(IntPtr tif, byte[] managedBuf, uint x, uint y, uint z, UInt16 sample) {
            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(managedBuf.Length);
                Marshal.Copy(managedBuf, 0, ptr, managedBuf.Length);
                return WriteTile(tif, ptr, x, y, z, sample);
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        public static Int64 WriteTile(IntPtr tif, IntPtr buf, uint x, uint y, uint z, UInt16 sample) {
            var result = TIFFWriteTile(tif, buf, x, y, z, sample);
            if (result == -1) {
                throw new TiffException($"Failed to write tile at x = {x}, y = {y}, z = {z}, sample = {sample}");
            }
            return result;
        }
         

        
        /* Read the raw data from a strip or tile to a buffer */


        /// <summary>
        /// Read the raw data of a tile.
        /// </summary>
        /// <remarks>
        /// Allocates an unmanaged buffer, reads into it and then copies
        /// the data to the byte array.
        /// </remarks>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="tile">The tile to read.</param>
        /// <param name="buf">The buffer to read into.</param>
        /// <param name="size">The number of bytes to read.</param>
        /// <returns>The number of bytes read.</returns>
        public static Int64 ReadRawTile(IntPtr tif, UInt32 tile, byte[] buf, Int64 size) {
            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(size);
                long result = ReadRawTile(tif, tile, ptr, size);
                // Copies size bytes even when fewer were read, so the tail of buf may hold
                // leftover native memory.
                Marshal.Copy(ptr, buf, 0, (int)size);

                return result;
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        /// <summary>
        /// Read the raw data of a tile.
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="tile">The tile to read.</param>
        /// <param name="buf">The native buffer to read into.</param>
        /// <param name="size">The number of bytes to read.</param>
        /// <returns>The number of bytes read.</returns>
        public static Int64 ReadRawTile(IntPtr tif, UInt32 tile, IntPtr buf, Int64 size) {
            long val = TIFFReadRawTile(tif, tile, buf, size);
            if (val == -1) {
                throw new TiffException($"Failed to Read Raw Tile: {tile}");
            };
            return val;
        }


        /// <summary>
        /// size must be at most buf.Length, or Marshal.Copy throws before anything is written.
        /// </summary>
        public static Int64 WriteRawTile(IntPtr tif, UInt32 tile, byte[] buf, Int64 size) {
            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(size);
                Marshal.Copy(buf, 0, ptr, (int)size);
                return WriteRawTile(tif, tile, ptr, size);
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        /* Write the raw data of the specified tile. */
        public static Int64 WriteRawTile(IntPtr tif, UInt32 tile, IntPtr buf, Int64 size) {
            long val = TIFFWriteRawTile(tif, tile, buf, size);
            if (val == -1) {
                throw new TiffException($"Failed to Write Raw Tile: {tile}");
            };
            return val;
        }

        /* Read and decompress a tile of data */

        /// <summary>
        /// Read and decompress a tile of data
        /// </summary>
        /// <remarks>
        /// Allocates an unmanaged buffer, reads into it and then copies
        /// the data to the byte array.
        /// </remarks>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="tile">The tile to read.</param>
        /// <param name="buf">The buffer to read into.</param>
        /// <param name="size">The number of bytes to read.</param>
        /// <returns>The number of bytes read.</returns>
        public static Int64 ReadEncodedTile(IntPtr tif, UInt32 tile, byte[] buf, Int64 size) {
            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(size);

                long result = ReadEncodedTile(tif, tile, ptr, size);
                Marshal.Copy(ptr, buf, 0, (int)size);
                return result;
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
            
        }

        /// <summary>
        /// Read and decompress a tile of data
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="tile">The tile to read.</param>
        /// <param name="buf">The native buffer to read into.</param>
        /// <param name="size">The number of bytes to read.</param>
        /// <returns>The number of bytes read.</returns>
        public static Int64 ReadEncodedTile(IntPtr tif, UInt32 tile, IntPtr buf, Int64 size) {
            long val = TIFFReadEncodedTile(tif, tile, buf, size);
            if (val == -1) {
                throw new TiffException("Failed to read Encoded Tile: " + tile.ToString());
            };
            return val;
        }

        /// <summary>
        /// Copies size bytes from buf into native memory, then encodes and writes them.
        /// </summary>
        public static Int64 WriteEncodedTile(IntPtr tif, UInt32 tile, byte[] buf, Int64 size) {
            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(size);
                Marshal.Copy(buf, 0, ptr, (int)size);
                return WriteEncodedTile(tif, tile, ptr, size);
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        public static Int64 WriteEncodedTile(IntPtr tif, UInt32 tile, IntPtr buf, Int64 size) {
            long val = TIFFWriteEncodedTile(tif, tile, buf, size);
            if (val == -1) {
                throw new TiffException($"Failed to Write Encoded Tile: {tile}");
            };
            return val;
        }

        /// <summary>
        /// Any nonzero native result counts as tiled.
        /// </summary>
        public static bool IsTiled(IntPtr tif) {
            return TIFFIsTiled(tif) != 0;
        }

        ////////////////////////////////////////////////////////////////////////////
        /* Return the size, in bytes, of a scanline. */

        public static Int64 ScanLineSize(IntPtr tif) {
            return TIFFScanlineSize(tif);
        }

        public static UInt64 ScanLineSize64(IntPtr tif) {
            return TIFFScanlineSize64(tif);
        }

        /* Read a scanline from a file into a buffer. */
        /// <summary>
        /// Read a scan line.
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="buf">The buffer to read into.</param>
        /// <param name="row">The row to read.</param>
        /// <param name="sample">The sample to read.</param>
        public static bool ReadScanline(IntPtr tif, byte[] buf, UInt32 row, UInt16 sample) {
            // Computes the scanline size through the alias below, once here and again in the
            // message.
            if (buf.Length < ScanlineSize(tif)) {
                throw new ArgumentException($"The out byte buffer has a length of {buf.Length} but expecting minimum length of { ScanlineSize(tif) }");
            }

            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(buf.Length);
                bool result = ReadScanline(tif, ptr, row, sample);
                Marshal.Copy(ptr, buf, 0, buf.Length);
                return result;
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        /* Read a scanline from a file into a buffer. */
        /// <summary>
        /// Read a scan line.
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="buf">The buffer to read into.</param>
        /// <param name="row">The row to read.</param>
        /// <param name="sample">The sample to read.</param>
        public static bool ReadScanline(IntPtr tif, IntPtr buf, UInt32 row, UInt16 sample) {
            return TIFFReadScanline(tif, buf, row, sample) == 1;
        }


        /// <summary>
        /// Read a scan line without a sample argument.
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="buf">The buffer to read into.</param>
        /// <param name="row">The row to read.</param>
        public static bool ReadScanline(IntPtr tif, byte[] buf, UInt32 row) {
            if (buf.Length < ScanlineSize(tif)) {
                throw new ArgumentException($"The out byte buffer has a length of {buf.Length} but expecting minimum length of { ScanlineSize(tif) }");
            }

            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(buf.Length);
                bool result = ReadScanline(tif, ptr, row);
                Marshal.Copy(ptr, buf, 0, buf.Length);
                return result;
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        /* Read a scanline from a file into a buffer. */
        /// <summary>
        /// Read a scan line without a sample argument.
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="buf">The buffer to read into.</param>
        /// <param name="row">The row to read.</param>
        public static bool ReadScanline(IntPtr tif, IntPtr buf, UInt32 row) {
            return TIFFReadScanline(tif, buf, row) == 1;
        }

        /// <summary>
        /// Copies the array into a temporary native buffer and writes it as one row of the given
        /// sample; the buffer is freed before returning.
        /// </summary>
        public static bool WriteScanline(IntPtr tif, byte[] buf, UInt32 row, UInt16 sample) {
            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(buf.Length);
                Marshal.Copy(buf, 0, ptr, buf.Length);
                return WriteScanline(tif, ptr, row, sample);
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        /* Write a scanline from a buffer into the file. */
        /// <summary>
        /// Write a scan line.
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="buf">The buffer to write.</param>
        /// <param name="row">The row to write.</param>
        /// <param name="sample">The sample to write.</param>
        public static bool WriteScanline(IntPtr tif, IntPtr buf, UInt32 row, UInt16 sample) {
            return TIFFWriteScanline(tif, buf, row, sample) == 1;
        }

        /// <summary>
        /// Write a scan line without a sample argument.
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="buf">The buffer to write.</param>
        /// <param name="row">The row to write.</param>
        public static bool WriteScanline(IntPtr tif, byte[] buf, UInt32 row) {
            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(buf.Length);
                Marshal.Copy(buf, 0, ptr, buf.Length);
                return WriteScanline(tif, ptr, row);
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        /* Write a scanline from a buffer into the file without a sample argument */
        /// <summary>
        /// Write a scan line without a sample argument.
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="buf">The buffer to write.</param>
        /// <param name="row">The row to write.</param>
        public static bool WriteScanline(IntPtr tif, IntPtr buf, UInt32 row) {
            return TIFFWriteScanline(tif, buf, row) == 1;
        }

        public static UInt32 CurrentRow(IntPtr tif) {
            return TIFFCurrentRow(tif);
        }

        /// <summary>
        /// A negative sample wraps around: -1 becomes 65535.
        /// </summary>
        public static bool WriteScanline(IntPtr tif, byte[] buf, UInt32 row, Int16 sample) {
            return WriteScanline(tif, buf, row, (UInt16)sample);
        }

        /// <summary>
        /// Same wrap-around as the write overload.
        /// </summary>
        public static bool ReadScanline(IntPtr tif, byte[] buf, UInt32 row, Int16 sample) {
            return ReadScanline(tif, buf, row, (UInt16)sample);
        }

        /// <summary>
        /// Alias kept for the differently capitalised name.
        /// </summary>
        public static Int64 ScanlineSize(IntPtr tif) {
            return ScanLineSize(tif);
        }

        ///<summary>Fill a buffer with a value.</summary>
        public static void Memset(IntPtr buff, int value, Int64 numberOfBytes) {
            _TIFFmemset(buff, value, numberOfBytes);
        }



        ///<summary>Allocate memory on the native side.</summary>
        ///<param name="size">The number of bytes to allocate</param>
        ///<returns>A pointer to provide to the library</returns>
        public static IntPtr Malloc(Int64 size) {
            // A null result becomes OutOfMemoryException, so each finally block can treat a
            // non-zero pointer as one it owns.
            var result = _TIFFmalloc(size);
            if (result == IntPtr.Zero) {
                throw new OutOfMemoryException();
            }
            return result;
        }

        ///<summary>Free the memory allocated on the native side.</summary>
        ///<param name="buffer">The pointer to free, may be NULL.</param>
        public static void Free(IntPtr buffer) {
            _TIFFfree(buffer);
        }

        public static uint DefaultStripSize(IntPtr tif, uint hint) {
            return TIFFDefaultStripSize(tif, hint);
        }

        public static Int64 StripSize(IntPtr tif) {
            return TIFFStripSize(tif);
        }

        public static UInt64 StripSize64(IntPtr tif) {
            return TIFFStripSize64(tif);
        }

        public static Int64 RawStripSize(IntPtr tif, uint strip) {
            return TIFFRawStripSize(tif, strip);
        }

        public static UInt64 RawStripSize64(IntPtr tif, uint strip) {
            return TIFFRawStripSize64(tif, strip);
        }

        /// <summary>
        /// Despite the name, this calls the 64-bit native variant.
        /// </summary>
        public static UInt64 VStripSize(IntPtr tif, uint nRows) {
            return TIFFVStripSize64(tif, nRows);
        }

        public static uint NumberOfStrips(IntPtr tif) {
            return TIFFNumberOfStrips(tif);
        }

        public static uint CurrentStrip(IntPtr tif) {
            return TIFFCurrentStrip(tif);
        }

        public static uint ComputeStrip(IntPtr tif, uint row, UInt16 sample) {
            return TIFFComputeStrip(tif, row, sample);
        }

        /// <summary>
        /// size must fit in an int and not exceed buf.Length; the whole size is copied back no
        /// matter how many bytes were read.
        /// </summary>
        public static Int64 ReadRawStrip(IntPtr tif, uint strip, byte[] buf, Int64 size) {
            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(size);
                long result = ReadRawStrip(tif, strip, ptr, size);
                Marshal.Copy(ptr, buf, 0, (int)size);
                return result;
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        public static Int64 ReadRawStrip(IntPtr tif, uint strip, IntPtr buf, Int64 size) {
            long val = TIFFReadRawStrip(tif, strip, buf, size);
            if (val == -1) {
                throw new TiffException($"Failed to Read Raw Strip: {strip}");
            };
            return val;
        }

        /// <summary>
        /// Copies size bytes from buf and writes them without encoding.
        /// </summary>
        public static Int64 WriteRawStrip(IntPtr tif, uint strip, byte[] buf, Int64 size) {
            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(size);
                Marshal.Copy(buf, 0, ptr, (int)size);
                return WriteRawStrip(tif, strip, ptr, size);
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        /* Write the raw data of the specified strip. */
        public static Int64 WriteRawStrip(IntPtr tif, uint strip, IntPtr buf, Int64 size) {
            long val = TIFFWriteRawStrip(tif, strip, buf, size);
            if (val == -1) {
                throw new TiffException($"Failed to Write Raw Strip: {strip}");
            };
            return val;
        }


        /// <summary>
        /// Read and decompress a strip of data.
        /// </summary>
        /// <remarks>
        /// Allocates an unmanaged buffer, reads into it and then copies
        /// the data to the byte array.
        /// </remarks>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="strip">The strip to read.</param>
        /// <param name="buf">The buffer to read into.</param>
        /// <param name="size">The number of bytes to read.</param>
        /// <returns>The number of bytes read.</returns>
        public static Int64 ReadEncodedStrip(IntPtr tif, uint strip, byte[] buf, Int64 size) {
            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(size);
                long result = ReadEncodedStrip(tif, strip, ptr, size);
                Marshal.Copy(ptr, buf, 0, (int)size);
                return result;
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        /// <summary>
        /// Read and decompress a strip of data.
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="strip">The strip to read.</param>
        /// <param name="buf">The native buffer to read into.</param>
        /// <param name="size">The number of bytes to read.</param>
        /// <returns>The number of bytes read.</returns>
        public static Int64 ReadEncodedStrip(IntPtr tif, uint strip, IntPtr buf, Int64 size) {
            long val = TIFFReadEncodedStrip(tif, strip, buf, size);
            if (val == -1) {
                throw new TiffException($"Failed to Read strip: {strip}");
            };
            return val;
        }

        /// <summary>
        /// Copies size bytes from buf, then the library compresses and writes them.
        /// </summary>
        public static Int64 WriteEncodedStrip(IntPtr tif, uint strip, byte[] buf, Int64 size) {
            IntPtr ptr = IntPtr.Zero;
            try {
                ptr = Malloc(size);
                Marshal.Copy(buf, 0, ptr, (int)size);
                return WriteEncodedStrip(tif, strip, ptr, size);
            } finally {
                if (ptr != IntPtr.Zero) {
                    Free(ptr);
                }
            }
        }

        /// <summary>
        /// Compresses and writes the encoded strip
        /// </summary>
        /// <param name="tif">A pointer to the TIFF file.</param>
        /// <param name="strip">The strip to write.</param>
        /// <param name="buf">The buffer to write.</param>
        /// <param name="size">The number of bytes to write.</param>
        public static Int64 WriteEncodedStrip(IntPtr tif, uint strip, IntPtr buf, Int64 size) {
            long val = TIFFWriteEncodedStrip(tif, strip, buf, size);
            if (val == -1) {
                throw new TiffException($"Failed open to write encoded strip: {strip}");
            };
            return val;
        }



        /* Set up native library function handlers */
        public static void SetDefaultErrorHandlers() {
            SetErrorHandler((module, message) => {
                FenteRia.Log.TraceError($"{module}, {message}");
            });
            SetWarningHandler((module, message) => {
                FenteRia.Log.TraceWarning($"{module}, {message}");
            });
        }


        /// <summary>
        /// Replaces the error callback and returns the previous one. A null callback also passes a
        /// null shim to native code.
        /// </summary>
        private static System.Action<string, string> SetErrorHandler(System.Action<string, string> callback) {
            var oldCallback = errorHandler;
            errorHandler = callback;
            NativeLogCallback shim;
            if (callback != null) {
                shim = (module, messagePtr) => _ErrorFunc(module, messagePtr);
            } else {
                shim = null;
            }
            // The shim is stored before it is registered, so from the moment native code holds the
            // pointer a static field also references the delegate.
            errorHandlerShim = shim;
            TIFFSetErrorManagedHandler(errorHandlerShim);
            return oldCallback;
        }

        /// <summary>
        /// Same as SetErrorHandler, but for warnings.
        /// </summary>
        private static System.Action<string, string> SetWarningHandler(System.Action<string, string> callback) {
            var oldCallback = warningHandler;
            warningHandler = callback;
            NativeLogCallback shim;
            if (callback != null) {
                shim = (module, messagePtr) => _WarningFunc(module, messagePtr);
            } else {
                shim = null;
            }
            // Stored before registration so the delegate is never only reachable from native code.
            warningHandlerShim = shim;
            TIFFSetWarningManagedHandler(warningHandlerShim);
            return oldCallback;
        }

        /// <summary>
        /// Runs on the native library's call path. Both pointers are read as ANSI strings, so bytes
        /// outside that code page may come out garbled.
        /// </summary>
        private static void _ErrorFunc(IntPtr module, IntPtr messagePtr) {
            var ModuleStr = Marshal.PtrToStringAnsi(module);
            var MessageStr = Marshal.PtrToStringAnsi(messagePtr);
            // Uses the field as it is at call time, so a handler swapped after registration still
            // gets later messages.
            errorHandler(@ModuleStr, @MessageStr);
        }
        /// <summary>
        /// Warning counterpart of _ErrorFunc, with the same string decoding.
        /// </summary>
        private static void _WarningFunc(IntPtr module, IntPtr messagePtr) {
            var ModuleStr = Marshal.PtrToStringAnsi(module);
            var MessageStr = Marshal.PtrToStringAnsi(messagePtr);
            warningHandler(@ModuleStr, @MessageStr);
        }
        /// <summary>
        /// Raises an error through the native library, so it reaches whatever handler is
        /// registered, by default the application log. Both strings go out as UTF-8 but come back
        /// in through ANSI decoding.
        /// </summary>
        public static void Error(string module, string msg) {
            var mBytes = EncodeString(module);
            var msgBytes = EncodeString(msg.Replace("%", "%%")); // libtiff reads msg as a format
            var moduleMem = IntPtr.Zero;
            var msgMem = IntPtr.Zero;
            try {
                moduleMem = Malloc(mBytes.Length);
                msgMem = Malloc(msgBytes.Length);
                Marshal.Copy(mBytes,0,moduleMem,mBytes.Length);
                Marshal.Copy(msgBytes,0,msgMem,msgBytes.Length);
                TIFFError(moduleMem, msgMem);
            } finally {
                // Both frees run even if the second Malloc threw; the buffer that was never
                // assigned is still IntPtr.Zero.
                Free(moduleMem);
                Free(msgMem);
            }
        }

        /// <summary>
        /// Warning counterpart of Error, with the same encoding and cleanup.
        /// </summary>
        public static void Warning(string module, string msg) {
            var mBytes = EncodeString(module);
            var msgBytes = EncodeString(msg.Replace("%", "%%")); // libtiff reads msg as a format
            var moduleMem = IntPtr.Zero;
            var msgMem = IntPtr.Zero;
            try {
                moduleMem = Malloc(mBytes.Length);
                msgMem = Malloc(msgBytes.Length);
                Marshal.Copy(mBytes,0,moduleMem,mBytes.Length);
                Marshal.Copy(msgBytes,0,msgMem,msgBytes.Length);
                TIFFWarning(moduleMem, msgMem);
            } finally {
                // Both buffers are freed on every path, including when allocation fails partway.
                Free(moduleMem);
                Free(msgMem);
            }
        }

        /// <summary>
        /// Matches the native logging hook: two pointers to zero-terminated strings, the module
        /// name and the message.
        /// </summary>
        private delegate void NativeLogCallback(IntPtr module, IntPtr message);
    }
}
