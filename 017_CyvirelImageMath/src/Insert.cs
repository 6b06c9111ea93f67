/*
 * Copies a smaller image into a larger one at an offset through native InsertRegion routines, one
 * entry point per sample type: byte, ushort, short, float, int and uint. Each public overload
 * checks its arrays for null and, where the shapes allow it, that sizes or layer counts agree,
 * then pins both buffers with fixed and hands raw pointers, the output size and layer count, the
 * block size and the target origin to the matching routine. Region passes a false insert-only flag
 * with a zero background value, while RegionToBackground passes true with the caller's background
 * value; every call passes a null mask. The output is written in place, and no overload assigns a
 * new array to it, even where it is passed by ref.
 */
using Cyvirel.ImageMath.Impl;
using System.Drawing;
using System;
using Cyvirel.ImageMath.Interop;
using System.Runtime.InteropServices;

namespace Cyvirel.ImageMath {
    /// <summary>
    /// This class inserts part of an image to another preexisting image at a given point.
    /// </summary>
    public static class Insert {
        /// <summary>
        /// Two-dimensional overload: the layer count sent is whatever outIm.Layers() returns, and
        /// no layer comparison with the input is made. Both arrays must be non-empty, because
        /// taking the address of element [0, 0] of an empty array throws IndexOutOfRangeException
        /// before the native call.
        /// </summary>
        public static void Region(ref byte[,] outIm, byte[,] inIm, Point toOrigin) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            unsafe {
                // fixed pins both arrays so the garbage collector cannot move them while native
                // code holds the pointers; a rectangular array is one contiguous row-major block,
                // so the address of its first element reaches every sample.
                fixed (byte* im = &inIm[0, 0], oim = &outIm[0, 0]) {
                    // The whole of inIm is the inserted block and toOrigin, converted by
                    // ToPointPI, is where its first pixel lands in outIm; toOrigin is not
                    // range-checked here, so an origin outside outIm reaches the native routine
                    // unchanged.
                    InsertRegionB_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(false), 0);
                }
            }
        }

        public static void Region(ref byte[,,] outIm, byte[,,] inIm, Point toOrigin) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            unsafe {
                // The third dimension holds the layers, and the native routine receives only
                // outIm's layer count, so an input with a different count is rejected before any
                // pointer is taken.
                if (inIm.Layers() != outIm.Layers()) throw new ArgumentException(Messages.br(141380567));
                fixed (byte* im = &inIm[0, 0, 0], oim = &outIm[0, 0, 0]) {
                    InsertRegionB_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(false), 0);
                }
            }
        }

        public static void Region(ref ushort[,] outIm, ushort[,] inIm, Point toOrigin) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            unsafe {
                fixed (ushort* im = &inIm[0, 0], oim = &outIm[0, 0]) {
                    InsertRegionW_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(false), 0);
                }
            }
        }

        public static void Region(ref short[,] outIm, short[,] inIm, Point toOrigin) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            unsafe {
                fixed (short* im = &inIm[0, 0], oim = &outIm[0, 0]) {
                    InsertRegionS_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(false), 0);
                }
            }
        }

        public static void Region(ref ushort[,,] outIm, ushort[,,] inIm, Point toOrigin) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            unsafe {
                if (inIm.Layers() != outIm.Layers()) throw new ArgumentException(Messages.br(141380567));
                fixed (ushort* im = &inIm[0, 0, 0], oim = &outIm[0, 0, 0]) {
                    InsertRegionW_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(false), 0);
                }
            }
        }

        public static void Region(ref short[,,] outIm, short[,,] inIm, Point toOrigin) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            unsafe {
                if (inIm.Layers() != outIm.Layers()) throw new ArgumentException(Messages.br(141380567));
                fixed (short* im = &inIm[0, 0, 0], oim = &outIm[0, 0, 0]) {
                    InsertRegionS_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(false), 0);
                }
            }
        }

        public static void Region(ref float[,] outIm, float[,] inIm, Point toOrigin) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            unsafe {
                fixed (float* im = &inIm[0, 0], oim = &outIm[0, 0]) {
                    InsertRegionF_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(false), 0f);
                }
            }
        }

        public static void Region(ref float[,,] outIm, float[,,] inIm, Point toOrigin) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            unsafe {
                if (inIm.Layers() != outIm.Layers()) throw new ArgumentException(Messages.br(141380567));
                fixed (float* im = &inIm[0, 0, 0], oim = &outIm[0, 0, 0]) {
                    InsertRegionF_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(false), 0f);
                }
            }
        }

        /// <summary>
        /// Only two-dimensional int and uint images have Region overloads; there is no
        /// three-dimensional variant for either type.
        /// </summary>
        public static void Region(ref int[,] outIm, int[,] inIm, Point toOrigin) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            unsafe {
                fixed (int* im = &inIm[0, 0], oim = &outIm[0, 0]) {
                    InsertRegionI_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(false), 0);
                }
            }
        }

        public static void Region(ref uint[,] outIm, uint[,] inIm, Point toOrigin) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            unsafe {
                fixed (uint* im = &inIm[0, 0], oim = &outIm[0, 0]) {
                    InsertRegionU_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(false), 0);
                }
            }
        }

        public static void Region(byte[] outIm, byte[] inIm, Size outImSize, int layers, Rectangle insertRect) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            // A layer count of zero or less is rejected before the length check, which would
            // otherwise pass any buffer: with layers = 0 both required lengths are 0.
            if (layers < 1) throw new ArgumentException(Messages.br(141380579));
            // Buffers may be longer than needed but not shorter. For a 100×50 output with 3 layers
            // and a 10×4 rectangle, outIm needs at least 15000 bytes and inIm at least 120. The
            // (long) operand makes the final multiply 64-bit.
            if (outIm.Length < outImSize.Width * outImSize.Height * (long)layers || inIm.Length < insertRect.Width * insertRect.Height * (long)layers)
                throw new ArgumentException(Messages.br(141380567));
            unsafe {
                fixed (byte* im = &inIm[0], oim = &outIm[0]) {
                    // For raw buffers the caller supplies the output size and layer count, because
                    // a flat array carries no shape. Only the rectangle's size and origin reach
                    // the native routine. The lengths of outIm and inIm are checked against
                    // these sizes above.
                    InsertRegionB_Native(oim, im, outImSize.ToSizePI(), (uint)layers, insertRect.Size.ToSizePI(), new PointPI(insertRect.X, insertRect.Y), null, InteropUtils.ToBoolPI(false), 0);
                }
            }
        }

        /// <summary>
        /// Inserts a flat byte buffer into a 2D byte image; the rectangle gives both the block's
        /// size and its top-left position in outIm, while the output's shape is read from the array
        /// itself.
        /// </summary>
        public static void Region(byte[,] outIm, byte[] inIm, Rectangle insertRect) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            // Unlike the raw-buffer overload, the length must match exactly, so trailing bytes are
            // rejected: a 4×3 rectangle with outIm.Layers() equal to 1 needs exactly 12 bytes.
            if (inIm.Length != insertRect.Width * insertRect.Height * (long)outIm.Layers())
                throw new ArgumentException(Messages.br(141380567));
            unsafe {
                fixed (byte* im = &inIm[0], oim = &outIm[0, 0]) {
                    InsertRegionB_Native(oim, im, outIm.Size(), outIm.Layers(), insertRect.Size.ToSizePI(), new PointPI(insertRect.X, insertRect.Y), null, InteropUtils.ToBoolPI(false), 0);
                }
            }
        }

        /// <summary>
        /// The output holds 16-bit samples while the input arrives as bytes, so the element types
        /// of the two buffers differ.
        /// </summary>
        public static void Region(ushort[,] outIm, byte[] inIm, Rectangle insertRect) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            // Each 16-bit sample takes two bytes, hence the factor 2: a 4×3 rectangle with one
            // layer needs exactly 24 bytes, and 23 or 25 throws.
            if (inIm.Length != insertRect.Width * insertRect.Height * (long)outIm.Layers() * 2)
                throw new ArgumentException(Messages.br(141380567));
            unsafe {
                // A fixed statement declares pointers of a single type, so the byte and ushort
                // buffers are pinned in two nested statements.
                fixed (byte* im = &inIm[0]) {
                    fixed (ushort *oim = &outIm[0,0]) {
                        // The byte pointer is reinterpreted as ushort*, so each pair of bytes is
                        // read as one sample in the machine's native byte order; no byte swapping
                        // is done here.
                        InsertRegionW_Native(oim, (ushort*)im, outIm.Size(), outIm.Layers(), insertRect.Size.ToSizePI(), new PointPI(insertRect.X, insertRect.Y), null, InteropUtils.ToBoolPI(false), 0);
                    }
                }
            }
        }

        public static void Region(short[,] outIm, byte[] inIm, Rectangle insertRect) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            if (inIm.Length != insertRect.Width * insertRect.Height * (long)outIm.Layers() * 2)
                throw new ArgumentException(Messages.br(141380567));
            unsafe {
                fixed (byte* im = &inIm[0]) {
                    fixed (short* oim = &outIm[0, 0]) {
                        // Same reinterpretation as the ushort overload, except that the byte pairs
                        // are read as signed 16-bit samples.
                        InsertRegionS_Native(oim, (short*)im, outIm.Size(), outIm.Layers(), insertRect.Size.ToSizePI(), new PointPI(insertRect.X, insertRect.Y), null, InteropUtils.ToBoolPI(false), 0);
                    }
                }
            }
        }

        /// <summary>
        /// For 3D outputs the layer count comes from outIm's third dimension, so the flat buffer
        /// must hold every layer of every pixel in the rectangle: a 4×3 rectangle over a 3-layer
        /// image needs exactly 36 bytes.
        /// </summary>
        public static void Region(byte[,,] outIm, byte[] inIm, Rectangle insertRect) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            if (inIm.Length != insertRect.Width * insertRect.Height * (long)outIm.Layers())
                throw new ArgumentException(Messages.br(141380567));
            unsafe {
                fixed (byte* im = &inIm[0], oim = &outIm[0, 0, 0]) {
                    InsertRegionB_Native(oim, im, outIm.Size(), outIm.Layers(), insertRect.Size.ToSizePI(), new PointPI(insertRect.X, insertRect.Y), null, InteropUtils.ToBoolPI(false), 0);
                }
            }
        }

        public static void Region(ushort[,,] outIm, byte[] inIm, Rectangle insertRect) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            // Both factors apply here: a 4×3 rectangle over a 3-layer ushort image needs 4 × 3 × 3
            // × 2 = 72 bytes.
            if (inIm.Length != insertRect.Width * insertRect.Height * (long)outIm.Layers() * 2)
                throw new ArgumentException(Messages.br(141380567));
            unsafe {
                fixed (byte* im = &inIm[0]) {
                    fixed (ushort* oim = &outIm[0, 0, 0]) {
                        InsertRegionW_Native(oim, (ushort*)im, outIm.Size(), outIm.Layers(), insertRect.Size.ToSizePI(), new PointPI(insertRect.X, insertRect.Y), null, InteropUtils.ToBoolPI(false), 0);
                    }
                }
            }
        }

        public static void Region(short[,,] outIm, byte[] inIm, Rectangle insertRect) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380355));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380355));
            if (inIm.Length != insertRect.Width * insertRect.Height * (long)outIm.Layers() * 2)
                throw new ArgumentException(Messages.br(141380567));
            unsafe {
                fixed (byte* im = &inIm[0]) {
                    fixed (short* oim = &outIm[0, 0, 0]) {
                        InsertRegionS_Native(oim, (short*)im, outIm.Size(), outIm.Layers(), insertRect.Size.ToSizePI(), new PointPI(insertRect.X, insertRect.Y), null, InteropUtils.ToBoolPI(false), 0);
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the 2D byte Region overload except for the last two arguments: true for
        /// the insert-only flag and the caller's bkgVal, whose effect on the copy is decided by the
        /// native routine.
        /// </summary>
        public static void RegionToBackground(ref byte[,] outIm, byte[,] inIm, Point toOrigin, byte bkgVal) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380492));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380492));
            unsafe {
                fixed (byte* im = &inIm[0, 0], oim = &outIm[0, 0]) {
                    // ToBoolPI turns the flag into the int the native insertOnly parameter
                    // expects.
                    InsertRegionB_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(true), bkgVal);
                }
            }
        }

        public static void RegionToBackground(ref ushort[,] outIm, ushort[,] inIm, Point toOrigin, ushort bkgVal) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380492));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380492));
            unsafe {
                fixed (ushort* im = &inIm[0, 0], oim = &outIm[0, 0]) {
                    InsertRegionW_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(true), bkgVal);
                }
            }
        }

        /// <summary>
        /// Only byte, ushort and uint 2D images have a background variant.
        /// </summary>
        public static void RegionToBackground(ref uint[,] outIm, uint[,] inIm, Point toOrigin, uint bkgVal) {
            InteropUtils.ValidateNotNull(inIm, "inIm", Messages.br(141380492));
            InteropUtils.ValidateNotNull(outIm, "outIm", Messages.br(141380492));
            unsafe {
                fixed (uint*im=&inIm[0,0]) {
                    fixed (uint* oim = &outIm[0, 0]) {
                        InsertRegionU_Native(oim, im, outIm.Size(), outIm.Layers(), inIm.Size(), toOrigin.ToPointPI(), null, InteropUtils.ToBoolPI(true), bkgVal);
                    }
                }
            }
        }

        /// <summary>
        /// Binds to the InsertRegionB export of the ImageMathNative library with the C calling
        /// convention; interop does not check argument layout, so the order and sizes of these
        /// parameters must match the native signature. SizePI and PointPI travel by value, and mask
        /// is a byte pointer for every sample type.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "InsertRegionB", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern void InsertRegionB_Native(
            byte* outIm, byte* im, SizePI outImSize, uint outLayers, SizePI inImSize, PointPI toOrigin,
            byte* mask, int insertOnly, byte bkgVal);

        /// <summary>
        /// Same parameter order as InsertRegionB; only the sample pointer type and the background
        /// value's type change.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "InsertRegionW", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern void InsertRegionW_Native(
            ushort* outIm, ushort* im, SizePI outImSize, uint layers, SizePI inImSize, PointPI toOrigin,
            byte* mask, int insertOnly, ushort bkgVal);

        /// <summary>
        /// InsertRegionS takes short sample pointers but a ushort background value, so callers pass
        /// 0 for it.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "InsertRegionS", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern void InsertRegionS_Native(
            short* outIm, short* im, SizePI outImSize, uint layers, SizePI inImSize, PointPI toOrigin,
            byte* mask, int insertOnly, ushort bkgVal);

        [DllImport("ImageMathNative", EntryPoint = "InsertRegionF", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern void InsertRegionF_Native(
            float* outIm, float* im, SizePI outImSize, uint layers, SizePI inImSize, PointPI toOrigin,
            byte* mask, int insertOnly, float bkgVal);

        [DllImport("ImageMathNative", EntryPoint = "InsertRegionI", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern void InsertRegionI_Native(
            int* outIm, int* im, SizePI outImSize, uint layers, SizePI inImSize, PointPI toOrigin,
            byte* mask, int insertOnly, int bkgVal);

        [DllImport("ImageMathNative", EntryPoint = "InsertRegionU", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern void InsertRegionU_Native(
            uint* outIm, uint* im, SizePI outImSize, uint layers, SizePI inImSize, PointPI toOrigin,
            byte* mask, int insertOnly, uint bkgVal);
    }
}
