using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

using FenteRia;

namespace Cyvirel.ImageMath {
    public static partial class Inspect {

        /// <summary>
        /// Number of doubles every Statistics overload needs in its output array; the native call
        /// fills that many entries.
        /// </summary>
        public const int STAT_ITEM_COUNT = 8;

#region Count The Number Of Pixels Above Threshold
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int AnyPixelsAboveThreshB( byte* p0, SizePI p1, uint p2, byte p3 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int AnyPixelsAboveThreshW( ushort* p0, SizePI p1, uint p2, ushort p3 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int AnyPixelsAboveThreshS( short* p0, SizePI p1, uint p2, short p3 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int AnyPixelsAboveThreshI( int* p0, SizePI p1, uint p2, int p3 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int AnyPixelsAboveThreshF( float* p0, SizePI p1, uint p2, float p3 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int AnyPixelsAboveThreshU( uint* p0, SizePI p1, uint p2, uint p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int PixelsAboveThreshB( byte* p0, SizePI p1, uint p2, byte p3 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int PixelsAboveThreshW( ushort* p0, SizePI p1, uint p2, ushort p3 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int PixelsAboveThreshS( short* p0, SizePI p1, uint p2, short p3 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int PixelsAboveThreshI( int* p0, SizePI p1, uint p2, int p3 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int PixelsAboveThreshF( float* p0, SizePI p1, uint p2, float p3 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int PixelsAboveThreshU( uint* p0, SizePI p1, uint p2, uint p3 );

        /// <summary>
        /// Counts the pixels of a 2D image whose value is above thresh and returns that count from
        /// the native call.
        /// </summary>
        public static unsafe int PixelsAboveThresh( byte[,] mask, byte thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            // Taking the address of element [0, 0] throws IndexOutOfRangeException for an array
            // with no elements, so an empty mask never reaches the native code.
            fixed ( byte* p_mask = &mask[0, 0] )
                return PixelsAboveThreshB( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh );
        }

        public static unsafe int PixelsAboveThresh( ushort[,] mask, ushort thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( ushort* p_mask = &mask[0, 0] )
                return PixelsAboveThreshW( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh );
        }

        public static unsafe int PixelsAboveThresh( short[,] mask, short thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( short* p_mask = &mask[0, 0] )
                return PixelsAboveThreshS( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh );
        }

        public static unsafe int PixelsAboveThresh( int[,] mask, int thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( int* p_mask = &mask[0, 0] )
                return PixelsAboveThreshI( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh );
        }

        public static unsafe int PixelsAboveThresh( float[,] mask, float thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( float* p_mask = &mask[0, 0] )
                return PixelsAboveThreshF( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh );
        }

        public static unsafe int PixelsAboveThresh( uint[,] mask, uint thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( uint* p_mask = &mask[0, 0] )
                return PixelsAboveThreshU( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh );
        }

        /// <summary>
        /// Counts 16-bit pixels above thresh in a caller-owned buffer. The memory is treated as one
        /// layer of imSize pixels and must stay valid for the whole call, because nothing here pins
        /// it.
        /// </summary>
        public static unsafe int PixelsAboveThreshWord( IntPtr ipMask, Size imSize, ushort thresh )
        {
            if ( ipMask == IntPtr.Zero )
                throw new ArgumentNullException( nameof( ipMask ) );
            // Layer count is fixed at 1, so a multi-layer buffer would only be read for its first
            // imSize pixels.
            return PixelsAboveThreshW( (ushort*)ipMask.ToPointer(), imSize.ToSizePI(), 1, thresh );
        }

        /// <summary>
        /// Returns true if at least one pixel is above thresh; the native int result is turned into
        /// a bool.
        /// </summary>
        public static unsafe bool AnyPixelsAboveThresh( byte[,] mask, byte thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( byte* p_mask = &mask[0, 0] )
                return AnyPixelsAboveThreshB( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh ).ToBool();
        }

        public static unsafe bool AnyPixelsAboveThresh( ushort[,] mask, ushort thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( ushort* p_mask = &mask[0, 0] )
                return AnyPixelsAboveThreshW( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh ).ToBool();
        }

        public static unsafe bool AnyPixelsAboveThresh( short[,] mask, short thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( short* p_mask = &mask[0, 0] )
                return AnyPixelsAboveThreshS( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh ).ToBool();
        }

        public static unsafe bool AnyPixelsAboveThresh( int[,] mask, int thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( int* p_mask = &mask[0, 0] )
                return AnyPixelsAboveThreshI( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh ).ToBool();
        }

        public static unsafe bool AnyPixelsAboveThresh( float[,] mask, float thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( float* p_mask = &mask[0, 0] )
                return AnyPixelsAboveThreshF( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh ).ToBool();
        }

        public static unsafe bool AnyPixelsAboveThresh( uint[,] mask, uint thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( uint* p_mask = &mask[0, 0] )
                return AnyPixelsAboveThreshU( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh ).ToBool();
        }

        /// <summary>
        /// Multi-layer form: all layers are passed together, so a pixel above thresh in any layer
        /// gives true.
        /// </summary>
        public static unsafe bool AnyPixelsAboveThresh( byte[,,] mask, byte thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( byte* p_mask = &mask[0, 0, 0] )
                return AnyPixelsAboveThreshB( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh ).ToBool();
        }

        public static unsafe bool AnyPixelsAboveThresh( ushort[,,] mask, ushort thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( ushort* p_mask = &mask[0, 0, 0] )
                return AnyPixelsAboveThreshW( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh ).ToBool();
        }

        public static unsafe bool AnyPixelsAboveThresh( int[,,] mask, int thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( int* p_mask = &mask[0, 0, 0] )
                return AnyPixelsAboveThreshI( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh ).ToBool();
        }

        public static unsafe bool AnyPixelsAboveThresh( float[,,] mask, float thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( float* p_mask = &mask[0, 0, 0] )
                return AnyPixelsAboveThreshF( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh ).ToBool();
        }

        public static unsafe bool AnyPixelsAboveThresh( uint[,,] mask, uint thresh )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            fixed ( uint* p_mask = &mask[0, 0, 0] )
                return AnyPixelsAboveThreshU( p_mask, InteropUtils.Size( mask ),
                    InteropUtils.Layers( mask ), thresh ).ToBool();
        }
#endregion Count The Number Of Pixels Above Threshold

#region Histogram
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void HistogramB( int* p0, byte* p1, byte* p2, SizePI p3,
            uint p4, byte* p5, byte* p6, int p7 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void HistogramW( int* p0, ushort* p1, byte* p2, SizePI p3,
            uint p4, ushort* p5, ushort* p6, int p7 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void HistogramF( int* p0, float* p1, byte* p2, SizePI p3,
            uint p4, float* p5, float* p6, int p7 );

        /// <summary>
        /// Uses 0 as the lower edge of the histogram range.
        /// </summary>
        public static unsafe void Histogram( ref int[] hist, byte[,] im, byte maxVal )
        {
            Histogram( ref hist, im, 0, maxVal );
        }

        public static unsafe void Histogram( ref int[] hist, byte[,] im,
            byte minVal, byte maxVal )
        {
            // A null mask pointer makes every pixel count.
            HistogramMask_Impl( ref hist, im, null, minVal, maxVal );
        }

        public static void HistogramMask( ref int[] hist, byte[,] im, byte[,] mask, byte maxVal )
        {
            HistogramMask( ref hist, im, mask, 0, maxVal );
        }

        public static unsafe void HistogramMask( ref int[] hist, byte[,] im, byte[,] mask,
            byte minVal, byte maxVal )
        {
            // With no mask there is nothing to compare sizes against, so the size check runs only
            // when a mask is given.
            if ( mask == null )
            {
                HistogramMask_Impl( ref hist, im, null, minVal, maxVal );
                return;
            }
            // The mask must have the image's size; the native side reads it pixel for pixel
            // alongside im.
            InteropUtils.ValidateSizeMatches( im, mask, nameof( im ), nameof( mask ) );
            // The mask stays pinned only inside this statement, so the pointer must not be kept
            // after the call.
            fixed ( byte* p_mask = &mask[0, 0] )
                HistogramMask_Impl( ref hist, im, p_mask, minVal, maxVal );
        }

        public static unsafe void Histogram( ref int[] hist, ushort[,] im, ushort maxVal )
        {
            HistogramMask_Impl( ref hist, im, null, 0, maxVal );
            return;
        }

        public static unsafe void Histogram( ref int[] hist, ushort[,] im, ushort minVal, ushort maxVal )
        {
            HistogramMask_Impl( ref hist, im, null, minVal, maxVal );
            return;
        }

        public static void HistogramMask( ref int[] hist, ushort[,] im, byte[,] mask, ushort maxVal )
        {
            HistogramMask( ref hist, im, mask, 0, maxVal );
        }

        public static unsafe void HistogramMask( ref int[] hist, ushort[,] im, byte[,] mask,
            ushort minVal, ushort maxVal )
        {
            if ( mask == null )
            {
                HistogramMask_Impl( ref hist, im, null, minVal, maxVal );
                return;
            }
            InteropUtils.ValidateSizeMatches( im, mask, nameof( im ), nameof( mask ) );
            fixed ( byte* p_mask = &mask[0, 0] )
                HistogramMask_Impl( ref hist, im, p_mask, minVal, maxVal );
        }

        /// <summary>
        /// The lower bounds are a new array, which .NET fills with zeros, so every layer's range
        /// starts at 0.
        /// </summary>
        public static unsafe void Histogram( ref int[,] hist, byte[,,] im, byte[] maxArr )
        {
            // maxArr is checked first because its length sets how many zero lower bounds are made.
            InteropUtils.ValidateNotNull( maxArr, nameof( maxArr ) );
            Histogram( ref hist, im, new byte[maxArr.Length], maxArr );
        }

        public static unsafe void Histogram( ref int[,] hist, byte[,,] im,
            byte[] minArr, byte[] maxArr )
        {
            HistogramMask_Impl( ref hist, im, null, minArr, maxArr );
        }

        public static void HistogramMask( ref int[,] hist, byte[,,] im, byte[,] mask, byte[] maxArr )
        {
            InteropUtils.ValidateNotNull( maxArr, nameof( maxArr ) );
            HistogramMask( ref hist, im, mask, new byte[maxArr.Length], maxArr );
        }

        public static unsafe void HistogramMask( ref int[,] hist, byte[,,] im, byte[,] mask,
            byte[] minArr, byte[] maxArr )
        {
            if ( mask == null )
            {
                HistogramMask_Impl( ref hist, im, null, minArr, maxArr );
                return;
            }
            // One 2D mask serves all layers of the 3D image, so only its width and height are
            // compared.
            InteropUtils.ValidateSizesMatch( im, mask, nameof( im ), nameof( mask ) );
            fixed ( byte* p_mask = &mask[0, 0] )
                HistogramMask_Impl( ref hist, im, p_mask, minArr, maxArr );
        }

        public static unsafe void Histogram( ref int[,] hist, ushort[,,] im, ushort[] maxArr )
        {
            InteropUtils.ValidateNotNull( maxArr, nameof( maxArr ) );
            Histogram( ref hist, im, new ushort[maxArr.Length], maxArr );
        }

        public static unsafe void Histogram( ref int[,] hist, ushort[,,] im,
            ushort[] minArr, ushort[] maxArr )
        {
            HistogramMask_Impl( ref hist, im, null, minArr, maxArr );
        }

        public static void HistogramMask( ref int[,] hist, ushort[,,] im, byte[,] mask, ushort[] maxArr )
        {
            InteropUtils.ValidateNotNull( maxArr, nameof( maxArr ) );
            HistogramMask( ref hist, im, mask, new ushort[maxArr.Length], maxArr );
        }

        public static unsafe void HistogramMask( ref int[,] hist, ushort[,,] im, byte[,] mask,
            ushort[] minArr, ushort[] maxArr )
        {
            if ( mask == null )
            {
                HistogramMask_Impl( ref hist, im, null, minArr, maxArr );
                return;
            }
            InteropUtils.ValidateSizesMatch( im, mask, nameof( im ), nameof( mask ) );
            fixed ( byte* p_mask = &mask[0, 0] )
                HistogramMask_Impl( ref hist, im, p_mask, minArr, maxArr );
        }
#endregion Histogram

#region Histogram Regions
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern void HistogramRegionB( int* p0, byte* p1, SizePI p2,
            RectanglePI p3, byte p4, byte p5, int p6 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern void HistogramRegionW( int* p0, ushort* p1, SizePI p2,
            RectanglePI p3, ushort p4, ushort p5, int p6 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern void HistogramRegionF( int* p0, float* p1, SizePI p2,
            RectanglePI p3, float p4, float p5, int p6 );

        /// <summary>
        /// Uses 0 as the lower edge of the range for the region.
        /// </summary>
        public static void HistogramRegion( ref int[] hist, byte[,] im,
            Rectangle region, byte maxVal )
        {
            HistogramRegion( ref hist, im, region, 0, maxVal );
        }

        public static void HistogramRegion( ref int[] hist, ushort[,] im,
            Rectangle region, ushort maxVal )
        {
            HistogramRegion( ref hist, im, region, 0, maxVal );
        }

        /// <summary>
        /// The region must start inside the image and must not reach past its right or bottom edge.
        /// For a 100-pixel-wide image, X = 90 with Width = 10 passes, but Width = 11 throws. Width
        /// or Height of 0 passes, yet X and Y must still be inside the image.
        /// </summary>
        static void ValidateRegion( SizePI imSize, RectanglePI region )
        {
            if ( region.X < 0 || region.X >= imSize.Width
                || region.Y < 0 || region.Y >= imSize.Height
                || region.Width < 0 || region.Height < 0
                || region.X + region.Width > imSize.Width
                || region.Y + region.Height > imSize.Height )
                throw new ArgumentOutOfRangeException( nameof( region ) );
        }
#endregion Histogram Regions

#region Histogram Select Bin
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void HistogramSelectBinB( int* p0, byte* p1, byte* p2, SizePI p3,
            uint p4, byte* p5, byte* p6, byte* p7, int p8 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void HistogramSelectBinW( int* p0, ushort* p1, byte* p2, SizePI p3,
            uint p4, ushort* p5, ushort* p6, ushort* p7, int p8 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void HistogramSelectBinF( int* p0, float* p1, byte* p2, SizePI p3,
            uint p4, float* p5, float* p6, float* p7, int p8 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void HistogramRegionSelectBinB( int* p0, byte* p1, SizePI p2, uint p3,
            RectanglePI p4, byte p5, byte p6, byte p7, int p8 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void HistogramRegionSelectBinW( int* p0, ushort* p1, SizePI p2, uint p3,
            RectanglePI p4, ushort p5, ushort p6, ushort p7, int p8 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void HistogramRegionSelectBinF( int* p0, float* p1, SizePI p2, uint p3,
            RectanglePI p4, float p5, float p6, float p7, int p8 );

        /// <summary>Compute the histogram of an 8-bit grayscale image, with bins of defined size.</summary>
        /// <param name="hist">Output array preallocated to the proper size.</param>
        /// <param name="im">2D byte image for which the histogram will be computed.</param>
        /// <param name="minVal">The minimum value in the image, for the first
        /// bin in the histogram.</param>
        /// <param name="maxVal">The mamimum value in the image, for the last
        /// bin in the histogram.</param>
        public static unsafe void HistogramSelectBin( ref int[] hist, byte[,] im,
            byte minVal, byte maxVal, byte binSize )
        {
            // A null mask pointer makes every pixel count.
            HistogramMaskSelectBin_Impl( ref hist, im, null, minVal, maxVal, binSize );
        }

        /// <summary>Compute the histogram of an 8-bit grayscale image, with bins of defined size,
        /// considering only pixels in the image for which the corresponding value in
        /// <paramref name="mask"/> is nonzero.</summary>
        /// <param name="hist">Output array preallocated to the proper size.</param>
        /// <param name="im">2D byte image for which the histogram will be computed.</param>
        /// <param name="mask">Mask in which zero-valued pixels indicate that the corresponding
        /// pixel in <paramref name="im"/> will be excluded from the histogram.</param>
        /// <param name="minVal">The minimum value in the image, for the first
        /// bin in the histogram.</param>
        /// <param name="maxVal">The mamimum value in the image, for the last
        /// bin in the histogram.</param>
        public static unsafe void HistogramMaskSelectBin( ref int[] hist, byte[,] im, byte[,] mask,
            byte minVal, byte maxVal, byte binSize )
        {
            // The size check and the pinning only make sense with a mask, so the unmasked case
            // returns straight away.
            if ( mask == null )
            {
                HistogramMaskSelectBin_Impl( ref hist, im, null, minVal, maxVal, binSize );
                return;
            }
            InteropUtils.ValidateSizeMatches( im, mask, nameof( im ), nameof( mask ) );
            fixed ( byte* p_mask = &mask[0, 0] )
                HistogramMaskSelectBin_Impl( ref hist, im, p_mask, minVal, maxVal, binSize );
        }

        /// <summary>Compute the histogram of an 16-bit grayscale image.</summary>
        /// <param name="hist">Output array preallocated to the proper size.</param>
        /// <param name="im">2D 16bpp image for which the histogram will be computed.</param>
        /// <param name="minVal">The minimum value in the image, for the first
        /// bin in the histogram.</param>
        /// <param name="maxVal">The mamimum value in the image, for the last
        /// bin in the histogram.</param>
        public static unsafe void HistogramSelectBin( ref int[] hist, ushort[,] im,
            ushort minVal, ushort maxVal, ushort binSize )
        {
            HistogramMaskSelectBin_Impl( ref hist, im, null, minVal, maxVal, binSize );
        }

        /// <summary>Compute the histogram of an 16-bit grayscale image, with bins of defined size,
        /// considering only pixels in the image for which the corresponding value in
        /// <paramref name="mask"/> is nonzero.</summary>
        /// <param name="hist">Output array preallocated to the proper size.</param>
        /// <param name="im">2D 16bpp image for which the histogram will be computed.</param>
        /// <param name="mask">Mask in which zero-valued pixels indicate that the corresponding
        /// pixel in <paramref name="im"/> will be excluded from the histogram.</param>
        /// <param name="minVal">The minimum value in the image, for the first
        /// bin in the histogram.</param>
        /// <param name="maxVal">The mamimum value in the image, for the last
        /// bin in the histogram.</param>
        public static unsafe void HistogramMaskSelectBin( ref int[] hist, ushort[,] im, byte[,] mask,
            ushort minVal, ushort maxVal, ushort binSize )
        {
            if ( mask == null )
            {
                HistogramMaskSelectBin_Impl( ref hist, im, null, minVal, maxVal, binSize );
                return;
            }
            InteropUtils.ValidateSizeMatches( im, mask, nameof( im ), nameof( mask ) );
            fixed ( byte* p_mask = &mask[0, 0] )
                HistogramMaskSelectBin_Impl( ref hist, im, p_mask, minVal, maxVal, binSize );
        }

        /// <summary>Compute the histogram of an 32-bit grayscale image, with bins of defined size.</summary>
        /// <param name="hist">Output array preallocated to the proper size.</param>
        /// <param name="im">2D 32bpp image for which the histogram will be computed.</param>
        /// <param name="minVal">The minimum value in the image, for the first
        /// bin in the histogram.</param>
        /// <param name="maxVal">The mamimum value in the image, for the last
        /// bin in the histogram.</param>
        public static unsafe void HistogramSelectBin( ref int[] hist, float[,] im,
            float minVal, float maxVal, float binSize )
        {
            HistogramMaskSelectBin_Impl( ref hist, im, null, minVal, maxVal, binSize );
        }

        /// <summary>Compute the histogram of an 32-bit grayscale image, with bins of defined size,
        /// considering only pixels in the image for which the corresponding value in
        /// <paramref name="mask"/> is nonzero.</summary>
        /// <param name="hist">Output array preallocated to the proper size.</param>
        /// <param name="im">2D 32bpp image for which the histogram will be computed.</param>
        /// <param name="mask">Mask in which zero-valued pixels indicate that the corresponding
        /// pixel in <paramref name="im"/> will be excluded from the histogram.</param>
        /// <param name="minVal">The minimum value in the image, for the first
        /// bin in the histogram.</param>
        /// <param name="maxVal">The mamimum value in the image, for the last
        /// bin in the histogram.</param>
        public static unsafe void HistogramMaskSelectBin( ref int[] hist, float[,] im, byte[,] mask,
            float minVal, float maxVal, float binSize )
        {
            if ( mask == null )
            {
                HistogramMaskSelectBin_Impl( ref hist, im, null, minVal, maxVal, binSize );
                return;
            }
            InteropUtils.ValidateSizeMatches( im, mask, nameof( im ), nameof( mask ) );
            fixed ( byte* p_mask = &mask[0, 0] )
                HistogramMaskSelectBin_Impl( ref hist, im, p_mask, minVal, maxVal, binSize );
        }

        /// <summary>Compute the histogram of an 32-bit grayscale image, over a range
        /// subdivided into <paramref name="binCount"/> equally sized bins.</summary>
        /// <param name="hist">Output array having length = <paramref name="binCount"/> + 1.</param>
        /// <param name="im">2D 32bpp image for which the histogram will be computed.</param>
        /// <param name="minVal">The minimum value in the image, for the leftmost edge
        /// of the first bin in the histogram.</param>
        /// <param name="maxVal">The mamimum value in the image, for the rightmost edge
        /// of the last bin in the histogram.</param>
        /// <param name="binCount">The number of bins in the histogram.</param>
        public static unsafe void HistogramSelectBinCount( ref int[] hist, float[,] im,
            float minVal, float maxVal, int binCount)
        {
            // Below 2 bins the divisor binCount - 1 would be zero or negative.
            if ( binCount < 2 )
                throw new ArgumentException( nameof( binCount ) );
            // Spacing is chosen so the first bin starts at minVal and the last one at maxVal. For
            // minVal 0, maxVal 10 and binCount 5, binSize is 2.5. The float bin count is then
            // ceil(10 / 2.5) + 1 = 5, which matches binCount apart from float rounding.
            var binSize = ( maxVal - minVal ) / (binCount - 1);
            HistogramSelectBin( ref hist, im, minVal, maxVal, binSize );
        }

        /// <summary>Compute the histogram of multi-layer 32-bit grayscale image, over a range
        /// subdivided into <paramref name="binCount"/> equally sized bins in each layer.</summary>
        /// <param name="hist">Output array having shape: (number of image layers , binCount + 1).</param>
        /// <param name="im">3D 32bpp image for which the histogram will be computed.</param>
        /// <param name="minArr">Array holding the minimum value of each layer in the image,
        /// for the leftmost edge of the first bin in the histogram of that layer.</param>
        /// <param name="maxArr">Array holding the mamimum value of each layer in the image,
        /// for the rightmost edge of the last bin in the histogram of that layer.</param>
        /// <param name="binCount">The number of bins in the histogram for each layer of the image.</param>
        public static unsafe void HistogramSelectBinCount( ref int[,] hist, float[,,] im,
            float[] minArr, float[] maxArr, int binCount )
        {
            // Below 2 bins the divisor binCount - 1 would be zero or negative.
            if ( binCount < 2 )
                throw new ArgumentException( nameof( binCount ) );
            // Per-layer bin width, taken from the same layer's max and min. Zip stops at the
            // shorter array, so the length checks in the implementation catch any mismatch.
            var binSize = maxArr
                .Zip( minArr, ( mx, mn ) => ( mx - mn ) / (binCount - 1) )
                .ToArray();
            HistogramMaskSelectBin_Impl( ref hist, im, null, minArr, maxArr, binSize );
        }

        /// <summary>Compute the histogram of a multi-layer 8-bit grayscale image, with bins of defined size.</summary>
        /// <param name="hist">Output array preallocated to the proper size.</param>
        /// <param name="im">3D byte image for which the histogram will be computed.</param>
        /// <param name="minArr">The minimum value in each layer of the image, for the first
        /// bin in the histogram of that layer.</param>
        /// <param name="maxArr">The mamimum value in each layer of the image, for the last
        /// bin in the histogram of that layer.</param>
        public static unsafe void HistogramSelectBin( ref int[,] hist, byte[,,] im,
            byte[] minArr, byte[] maxArr, byte[] binSizeArr )
        {
            HistogramMaskSelectBin_Impl( ref hist, im, null, minArr, maxArr, binSizeArr );
        }

        /// <summary>Compute the histogram of a multi-layer 8-bit grayscale image, with bins of defined size,
        /// considering only pixels in the image for which the corresponding value in
        /// <paramref name="mask"/> is nonzero.</summary>
        /// <param name="hist">Output array preallocated to the proper size.</param>
        /// <param name="im">3D byte image for which the histogram will be computed.</param>
        /// <param name="mask">Mask in which zero-valued pixels indicate that the corresponding
        /// pixel in <paramref name="im"/> will be excluded from the histogram.</param>
        /// <param name="minArr">The minimum value in each layer of the image, for the first
        /// bin in the histogram of that layer.</param>
        /// <param name="maxArr">The mamimum value in each layer of the image, for the last
        /// bin in the histogram of that layer.</param>
        public static unsafe void HistogramMaskSelectBin( ref int[,] hist, byte[,,] im, byte[,] mask,
            byte[] minArr, byte[] maxArr, byte[] binSizeArr )
        {
            if ( mask == null )
            {
                HistogramMaskSelectBin_Impl( ref hist, im, null, minArr, maxArr, binSizeArr );
                return;
            }
            InteropUtils.ValidateSizesMatch( im, mask, nameof( im ), nameof( mask ) );
            fixed ( byte* p_mask = &mask[0, 0] )
                HistogramMaskSelectBin_Impl( ref hist, im, p_mask, minArr, maxArr, binSizeArr );
        }

        /// <summary>Compute the histogram of a multi-layer 16-bit grayscale image.</summary>
        /// <param name="hist">Output array preallocated to the proper size.</param>
        /// <param name="im">3D 16bpp image for which the histogram will be computed.</param>
        public static unsafe void HistogramSelectBin( ref int[,] hist, ushort[,,] im,
            ushort[] minArr, ushort[] maxArr, ushort[] binSizeArr )
        {
            HistogramMaskSelectBin_Impl( ref hist, im, null, minArr, maxArr, binSizeArr );
        }

        /// <summary>Compute the histogram of a multi-layer 16-bit grayscale image, with bins of defined size,
        /// considering only pixels in the image for which the corresponding value in
        /// <paramref name="mask"/> is nonzero.</summary>
        /// <param name="hist">Output array preallocated to the proper size.</param>
        /// <param name="im">3D 16bpp image for which the histogram will be computed.</param>
        /// <param name="mask">Mask in which zero-valued pixels indicate that the corresponding
        /// pixel in <paramref name="im"/> will be excluded from the histogram.</param>
        public static unsafe void HistogramMaskSelectBin( ref int[,] hist, ushort[,,] im, byte[,] mask,
            ushort[] minArr, ushort[] maxArr, ushort[] binSizeArr )
        {
            if ( mask == null )
            {
                HistogramMaskSelectBin_Impl( ref hist, im, null, minArr, maxArr, binSizeArr );
                return;
            }
            InteropUtils.ValidateSizesMatch( im, mask, nameof( im ), nameof( mask ) );
            fixed ( byte* p_mask = &mask[0, 0] )
                HistogramMaskSelectBin_Impl( ref hist, im, p_mask, minArr, maxArr, binSizeArr );
        }

        /// <summary>Compute the histogram of a multi-layer 32-bit grayscale image, with bins of defined size.</summary>
        /// <param name="hist">Output array preallocated to the proper size.</param>
        /// <param name="im">3D 32bpp image for which the histogram will be computed.</param>
        public static unsafe void HistogramSelectBin( ref int[,] hist, float[,,] im,
            float[] minArr, float[] maxArr, float[] binSizeArr )
        {
            HistogramMaskSelectBin_Impl( ref hist, im, null, minArr, maxArr, binSizeArr );
        }

        /// <summary>Compute the histogram of a multi-layer 32-bit grayscale image, with bins of defined size,
        /// considering only pixels in the image for which the corresponding value in
        /// <paramref name="mask"/> is nonzero.</summary>
        /// <param name="hist">Output array preallocated to the proper size.</param>
        /// <param name="im">3D 32bpp image for which the histogram will be computed.</param>
        /// <param name="mask">Mask in which zero-valued pixels indicate that the corresponding
        /// pixel in <paramref name="im"/> will be excluded from the histogram.</param>
        public static unsafe void HistogramMaskSelectBin( ref int[,] hist, float[,,] im, byte[,] mask,
            float[] minArr, float[] maxArr, float[] binSizeArr )
        {
            if ( mask == null )
            {
                HistogramMaskSelectBin_Impl( ref hist, im, null, minArr, maxArr, binSizeArr );
                return;
            }
            InteropUtils.ValidateSizesMatch( im, mask, nameof( im ), nameof( mask ) );
            fixed ( byte* p_mask = &mask[0, 0] )
                HistogramMaskSelectBin_Impl( ref hist, im, p_mask, minArr, maxArr, binSizeArr );
        }

        /// <summary>
        /// Shared body of the multi-layer 8-bit histograms. It checks the per-layer vectors, sizes
        /// the output and pins every buffer for one native call.
        /// </summary>
        static unsafe void HistogramMaskSelectBin_Impl( ref int[,] hist, byte[,,] im, byte* p_mask,
            byte[] minArr, byte[] maxArr, byte[] binSizeArr )
        {
            // im is checked first because the layer count, and with it every vector-length check,
            // depends on it.
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var layers = (int)InteropUtils.Layers( im );
            // The min, max and bin-size arrays need exactly one entry per layer, because the
            // native side indexes them by layer.
            InteropUtils.ValidateVectorLength( minArr, layers, nameof( minArr ), nameof( im ) );
            InteropUtils.ValidateVectorLength( maxArr, layers, nameof( maxArr ), nameof( im ) );
            InteropUtils.ValidateVectorLength( binSizeArr, layers, nameof( binSizeArr ), nameof( im ) );

            // Each layer can span a different range, so each one gets its own bin count.
            List<int> lengths = new List<int>();
            for ( int i = 0; i < minArr.Length; ++i )
                lengths.Add( GetBinCountForHistogram( minArr[i], maxArr[i], binSizeArr[i] ) );
            // All layers share one output row width, so the width is the largest per-layer bin
            // count. With zero layers, Max throws InvalidOperationException on the empty list.
            var outLength = lengths.Max();

            // The output is shaped by bins and layers. An existing array of the wrong shape is
            // handled by ValidateOutArray before it is pinned.
            Impl.Util.ValidateOutArray( ref hist, new Size( outLength, layers ) );
            // Every buffer is pinned at once because the native call reads and writes them all
            // together.
            fixed ( byte* p_im = &im[0, 0, 0] )
            fixed ( byte* p_minArr = &minArr[0] )
            fixed ( byte* p_maxArr = &maxArr[0] )
            fixed ( byte* p_binSizeArr = &binSizeArr[0] )
            fixed ( int* p_out = &hist[0, 0] )
                HistogramSelectBinB( p_out, p_im, p_mask, InteropUtils.Size( im ),
                    (uint)layers, p_minArr, p_maxArr, p_binSizeArr, outLength ); //loop internally
        }

        /// <summary>
        /// Shared body of the multi-layer 16-bit histograms. It follows the same steps and rules as
        /// the 8-bit form.
        /// </summary>
        static unsafe void HistogramMaskSelectBin_Impl( ref int[,] hist, ushort[,,] im, byte* p_mask,
            ushort[] minArr, ushort[] maxArr, ushort[] binSizeArr )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var layers = (int)InteropUtils.Layers( im );
            InteropUtils.ValidateVectorLength( minArr, layers, nameof( minArr ), nameof( im ) );
            InteropUtils.ValidateVectorLength( maxArr, layers, nameof( maxArr ), nameof( im ) );
            InteropUtils.ValidateVectorLength( binSizeArr, layers, nameof( binSizeArr ), nameof( im ) );

            List<int> lengths = new List<int>();
            for ( int i = 0; i < minArr.Length; ++i )
                lengths.Add( GetBinCountForHistogram( minArr[i], maxArr[i], binSizeArr[i] ) );
            // Output width is the widest layer's bin count.
            var outLength = lengths.Max();

            Impl.Util.ValidateOutArray( ref hist, new Size( outLength, layers ) );
            fixed ( ushort* p_im = &im[0, 0, 0] )
            fixed ( ushort* p_minArr = &minArr[0] )
            fixed ( ushort* p_maxArr = &maxArr[0] )
            fixed ( ushort* p_binSizeArr = &binSizeArr[0] )
            fixed ( int* p_out = &hist[0, 0] )
                HistogramSelectBinW( p_out, p_im, p_mask, InteropUtils.Size( im ),
                    (uint)layers, p_minArr, p_maxArr, p_binSizeArr, outLength ); //loop internally
        }

        /// <summary>
        /// Shared body of the multi-layer float histograms. Its bin counts come from the float
        /// formula, which adds one extra bin.
        /// </summary>
        static unsafe void HistogramMaskSelectBin_Impl( ref int[,] hist, float[,,] im, byte* p_mask,
            float[] minArr, float[] maxArr, float[] binSizeArr )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var layers = (int)InteropUtils.Layers( im );
            InteropUtils.ValidateVectorLength( minArr, layers, nameof( minArr ), nameof( im ) );
            InteropUtils.ValidateVectorLength( maxArr, layers, nameof( maxArr ), nameof( im ) );
            InteropUtils.ValidateVectorLength( binSizeArr, layers, nameof( binSizeArr ), nameof( im ) );

            List<int> lengths = new List<int>();
            for ( int i = 0; i < minArr.Length; ++i )
                lengths.Add( GetBinCountForHistogram( minArr[i], maxArr[i], binSizeArr[i] ) );
            // Output width is the widest layer's bin count.
            var outLength = lengths.Max();

            Impl.Util.ValidateOutArray( ref hist, new Size( outLength, layers ) );
            fixed ( float* p_im = &im[0, 0, 0] )
            fixed ( float* p_minArr = &minArr[0] )
            fixed ( float* p_maxArr = &maxArr[0] )
            fixed ( float* p_binSizeArr = &binSizeArr[0] )
            fixed ( int* p_out = &hist[0, 0] )
                HistogramSelectBinF( p_out, p_im, p_mask, InteropUtils.Size( im ),
                    (uint)layers, p_minArr, p_maxArr, p_binSizeArr, outLength ); //loop internally
        }

        /// <summary>
        /// Integer bin count, rounded up so the whole range is covered, and never fewer than 2. For
        /// min 0, max 255 and bin size 16: (255 + 15) / 16 = 16 bins. For min equal to max the
        /// division gives 0, which is raised to 2.
        /// </summary>
        static int GetBinCountForHistogram( int minVal, int maxVal, int binSize )
        {
            // Reversed bounds would give a negative count.
            if ( maxVal < minVal )
                throw new ArgumentOutOfRangeException( $"Argument '{nameof(maxVal)}' must be >= '{nameof(minVal)}'." );
            // A bin size of zero would divide by zero, and a negative size would give a negative
            // count.
            if ( binSize <= 0 )
                throw new ArgumentOutOfRangeException( $"Argument '{nameof( binSize )}' must be > 0." );
            // Bins start at minVal and every binSize after it up to maxVal, so the last bin starts
            // at maxVal when the range is a whole number of bins (0 to 30 by 10 gives 4 bins).
            return Math.Max(2, ( maxVal - minVal + binSize ) / binSize);
        }

        /// <summary>
        /// Float bin count: the range rounded up to whole bins, plus one so maxVal gets a bin of
        /// its own. For min 0, max 1 and bin size 0.25: ceil(4) + 1 = 5. This differs from the
        /// integer form, which has no + 1.
        /// </summary>
        static int GetBinCountForHistogram( float minVal, float maxVal, float binSize )
        {
            if ( maxVal < minVal )
                throw new ArgumentOutOfRangeException( $"Argument '{nameof( maxVal )}' must be >= '{nameof( minVal )}'." );
            if ( binSize <= 0d )
                throw new ArgumentOutOfRangeException( $"Argument '{nameof( binSize )}' must be > 0." );
            // Min equal to max gives 0 + 1 = 1 bin, and no minimum of 2 applies here.
            return (int)Math.Ceiling( (maxVal - minVal) / binSize) + 1;
        }
#endregion Histogram Select Bin

#region Region Bounding Rectangles
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int RegionBoundingRectsMaskB( byte* p0, Rectangle* p1, uint p2,
            byte* p3, byte* p4, SizePI p5 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int RegionBoundingRectsMaskW( ushort* p0, Rectangle* p1, uint p2,
            ushort* p3, byte* p4, SizePI p5 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int RegionBoundingRectsMaskI( int* p0, Rectangle* p1, uint p2,
            int* p3, byte* p4, SizePI p5 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int RegionBoundingRectsMaskU( uint* p0, Rectangle* p1, uint p2,
            uint* p3, byte* p4, SizePI p5 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern RectanglePI BoundingRectB( byte* p0, RectanglePI p1, SizePI p2 );
#endregion Region Bounding Rectangles

#region Distinct Label Count
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern uint DistinctLabelCountB( byte* p0, byte* p1, SizePI p2, int p3, byte p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern uint DistinctLabelCountW( ushort* p0, byte* p1, SizePI p2, int p3, ushort p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern uint DistinctLabelCountI( int* p0, byte* p1, SizePI p2, int p3, int p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern uint DistinctLabelCountU( uint* p0, byte* p1, SizePI p2, int p3, uint p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern RectanglePI LabelBoundingRectW( ushort* p0, SizePI p1, ushort p2 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern RectanglePI LabelBoundingRectI( int* p0, SizePI p1, int p2 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern RectanglePI LabelBoundingRectU( uint* p0, SizePI p1, uint p2 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int LabelAreaB( byte* p0, int* p1, byte* p2, byte* p3, SizePI p4,
                        int p5, byte p6 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int LabelAreaW( ushort* p0, int* p1, ushort* p2, byte* p3, SizePI p4,
                        int p5, ushort p6 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int LabelAreaI( int* p0, int* p1, int* p2, byte* p3, SizePI p4,
                        int p5, int p6 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern int LabelAreaU( uint* p0, int* p1, uint* p2, byte* p3, SizePI p4,
                        int p5, uint p6 );
#endregion Distinct Label Count

#region Object Children Count
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void ObjectChildrenCountU(uint* p0, uint* p1, SizePI p2, uint* p3, int* p4, uint p5, int p6);
#endregion Object Children Count
#region Specialized
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern PointPI BrightestPixelB( byte* p0, SizePI p1 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern PointPI BrightestPixelW( ushort* p0, SizePI p1 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern PointPI BrightestPixelF( float* p0, SizePI p1 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SelectChannelB( byte* p0, byte* p1, SizePI p2, uint p3,
            CHANNELSELECTIONTYPES p4 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SelectChannelW( ushort* p0, ushort* p1, SizePI p2, uint p3,
            CHANNELSELECTIONTYPES p4 );
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SelectChannelF( float* p0, float* p1, SizePI p2, uint p3,
            CHANNELSELECTIONTYPES p4 );
#endregion Specialized


// ---------- Wrapper ---------- //
#region Min Max Value Of Image
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMaxB( byte* p0, byte* p1, byte* p2, SizePI p3, uint p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMaxW( ushort* p0, ushort* p1, byte* p2, SizePI p3, uint p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMaxS( short* p0, short* p1, byte* p2, SizePI p3, uint p4 );

        [DllImport( "ImageMathNative", CallingConvention = CallingConvention.Cdecl )]
        unsafe static extern void MinMaxI( int* p0, int* p1, byte* p2, SizePI p3, uint p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMaxU( uint* p0, uint* p1, byte* p2, SizePI p3, uint p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMaxF( float* p0, float* p1, byte* p2, SizePI p3, uint p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMaxForRegionB( byte* p0, byte* p1, SizePI p2,
            uint p3, RectanglePI p4, byte* p5 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMaxForRegionW( ushort* p0, ushort* p1, SizePI p2,
            uint p3, RectanglePI p4, byte* p5 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMaxForRegionS( short* p0, short* p1, SizePI p2,
            uint p3, RectanglePI p4, byte* p5 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMaxForRegionF( float* p0, float* p1, SizePI p2,
            uint p3, RectanglePI p4, byte* p5 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMeanMaxB( byte* p0, byte* p1, byte* p2, SizePI p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMeanMaxW( ushort* p0, ushort* p1, byte* p2, SizePI p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMeanMaxI( int* p0, int* p1, byte* p2, SizePI p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMeanMaxF( float* p0, float* p1, byte* p2, SizePI p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMeanMaxForRegionB( float* p0, byte* p1, SizePI p2,
            RectanglePI p3, byte* p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMeanMaxForRegionW( float* p0, ushort* p1, SizePI p2,
            RectanglePI p3, byte* p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMeanMaxForRegionF( float* p0, float* p1, SizePI p2,
            RectanglePI p3, byte* p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MeanByLayerForRegionB( float* p0, byte* p1, SizePI p2,
            uint p3, RectanglePI p4, byte* p5 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MeanByLayerForRegionW( float* p0, ushort* p1, SizePI p2,
            uint p3, RectanglePI p4, byte* p5 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MeanByLayerForRegionF( float* p0, float* p1, SizePI p2,
            uint p3, RectanglePI p4, byte* p5 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMeanMaxByLabelFI( float* p0, float* p1, int* p2, byte* p3,
            SizePI p4, uint p5 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MinMeanMaxByLabelBW( float* p0, byte* p1, ushort* p2, byte* p3,
            SizePI p4, uint p5 );

        /// <summary>
        /// Output holds two entries, filled by the native call; the null pointer means no mask.
        /// </summary>
        public static unsafe void MinMax( ref byte[] minMax, byte[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            Impl.Util.ValidateOutArray( ref minMax, 2 );
            fixed ( byte* p_im = &im[0, 0] )
            fixed ( byte* p_minMax = &minMax[0] )
                MinMaxB( p_minMax, p_im, null, InteropUtils.Size( im ), InteropUtils.Layers( im ) );
        }

        /// <summary>
        /// Output holds two entries per layer, so the native call returns a min and a max for each
        /// layer.
        /// </summary>
        public static unsafe void MinMaxCube( ref byte[,] minMax, byte[,,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            // Size(2, layers): width 2 for min and max, height one row per layer.
            var outSize = new Size( 2, (int)InteropUtils.Layers( im ) );
            Impl.Util.ValidateOutArray( ref minMax, outSize );
            fixed ( byte* p_im = &im[0, 0, 0] )
            fixed ( byte* p_minMax = &minMax[0, 0] )
                MinMaxB( p_minMax, p_im, null, InteropUtils.Size( im ), InteropUtils.Layers( im ) );
        }

        public static unsafe void MinMax( ref ushort[] minMax, ushort[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            Impl.Util.ValidateOutArray( ref minMax, 2 );
            fixed ( ushort* p_im = &im[0, 0] )
            fixed ( ushort* p_minMax = &minMax[0] )
                MinMaxW( p_minMax, p_im, null, InteropUtils.Size( im ), InteropUtils.Layers( im ) );
        }

        public static unsafe void MinMax( ref short[] minMax, short[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            Impl.Util.ValidateOutArray( ref minMax, 2 );
            fixed ( short* p_im = &im[0, 0] )
            fixed ( short* p_minMax = &minMax[0] )
                MinMaxS( p_minMax, p_im, null, InteropUtils.Size( im ), InteropUtils.Layers( im ) );
        }

        public static unsafe void MinMaxCube( ref ushort[,] minMax, ushort[,,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var outSize = new Size( 2, (int)InteropUtils.Layers( im ) );
            Impl.Util.ValidateOutArray( ref minMax, outSize );
            fixed ( ushort* p_im = &im[0, 0, 0] )
            fixed ( ushort* p_minMax = &minMax[0, 0] )
                MinMaxW( p_minMax, p_im, null, InteropUtils.Size( im ), InteropUtils.Layers( im ) );
        }

        public static unsafe void MinMax( ref int[] minMax, int[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            Impl.Util.ValidateOutArray( ref minMax, 2 );
            fixed ( int* p_im = &im[0, 0] )
            fixed ( int* p_minMax = &minMax[0] )
                MinMaxI( p_minMax, p_im, null, InteropUtils.Size( im ), InteropUtils.Layers( im ) );
        }

        public static unsafe void MinMax( ref uint[] minMax, uint[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            Impl.Util.ValidateOutArray( ref minMax, 2 );
            fixed ( uint* p_im = &im[0, 0] )
            fixed ( uint* p_minMax = &minMax[0] )
                MinMaxU( p_minMax, p_im, null, InteropUtils.Size( im ), InteropUtils.Layers( im ) );
        }

        public static unsafe void MinMax( ref float[] minMax, float[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            Impl.Util.ValidateOutArray( ref minMax, 2 );
            fixed ( float* p_im = &im[0, 0] )
            fixed ( float* p_minMax = &minMax[0] )
                MinMaxF( p_minMax, p_im, null, InteropUtils.Size( im ), InteropUtils.Layers( im ) );
        }

        public static unsafe void MinMaxCube( ref float[,] minMax, float[,,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var outSize = new Size( 2, (int)InteropUtils.Layers( im ) );
            Impl.Util.ValidateOutArray( ref minMax, outSize );
            fixed ( float* p_im = &im[0, 0, 0] )
            fixed ( float* p_minMax = &minMax[0, 0] )
                MinMaxF( p_minMax, p_im, null, InteropUtils.Size( im ), InteropUtils.Layers( im ) );
        }

        /// <summary>
        /// Output holds three entries, and for byte images the middle one is stored as a byte too.
        /// </summary>
        public static unsafe void MinMeanMax( ref byte[] mmmArray, byte[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            Impl.Util.ValidateOutArray( ref mmmArray, 3 );
            fixed ( byte* p_mmm = &mmmArray[0] )
            fixed ( byte* p_im = &im[0, 0] )
                MinMeanMaxB( p_mmm, p_im, null, InteropUtils.Size( im ) );
        }

        public static unsafe void MinMeanMax( ref ushort[] mmmArray, ushort[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            Impl.Util.ValidateOutArray( ref mmmArray, 3 );
            fixed ( ushort* p_mmm = &mmmArray[0] )
            fixed ( ushort* p_im = &im[0, 0] )
                MinMeanMaxW( p_mmm, p_im, null, InteropUtils.Size( im ) );
        }
#endregion Min Max Value Of Image

#region Statistics
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void StatisticsB( double* p0, byte* p1, byte* p2, SizePI p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void StatisticsW( double* p0, ushort* p1, byte* p2, SizePI p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void StatisticsF( double* p0, float* p1, byte* p2, SizePI p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void StatisticsForRegionB( double* p0, byte* p1, SizePI p2,
            RectanglePI p3, byte* p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void StatisticsForRegionW( double* p0, ushort* p1, SizePI p2,
            RectanglePI p3, byte* p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void StatisticsForRegionF( double* p0, float* p1, SizePI p2,
            RectanglePI p3, byte* p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void StatisticsForRegionG( float* p0, float* p1, SizePI p2,
            RectanglePI p3, byte* p4 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void StatisticsByLabelWU( uint* p0, double* p1, ushort* p2, uint* p3,
            SizePI p4, uint p5 );

        /// <summary>
        /// Whole image, no mask; the native call writes STAT_ITEM_COUNT doubles.
        /// </summary>
        public static unsafe void Statistics( ref double[] stats, byte[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            Impl.Util.ValidateOutArray( ref stats, STAT_ITEM_COUNT );
            fixed ( double* p_stats = &stats[0] )
            fixed ( byte* p_im = &im[0, 0] )
                StatisticsB( p_stats, p_im, null, InteropUtils.Size( im ) );
        }

        public static unsafe void Statistics( ref double[] stats, ushort[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            Impl.Util.ValidateOutArray( ref stats, STAT_ITEM_COUNT );
            fixed ( double* p_stats = &stats[0] )
            fixed ( ushort* p_im = &im[0, 0] )
                StatisticsW( p_stats, p_im, null, InteropUtils.Size( im ) );
        }

        public static unsafe void Statistics( ref double[] stats, float[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            Impl.Util.ValidateOutArray( ref stats, STAT_ITEM_COUNT );
            fixed ( double* p_stats = &stats[0] )
            fixed ( float* p_im = &im[0, 0] )
                StatisticsF( p_stats, p_im, null, InteropUtils.Size( im ) );
        }
#endregion Statistics

#region Population Limits
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void PopulationLimitsB( byte* p0, byte* p1, byte* p2, SizePI p3,
            uint p4, float p5, float p6 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void PopulationLimitsW( ushort* p0, ushort* p1, byte* p2, SizePI p3,
            uint p4, float p5, float p6 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void PopulationLimitsF( float* p0, float* p1, byte* p2, SizePI p3,
            uint p4, float p5, float p6 );

        /// <summary>
        /// No mask, so every pixel takes part.
        /// </summary>
        public static void PopulationLimits( ref byte[] lims, byte[,] im, float lowerPop = 0.01f, float upperPop = 0.99f )
        {
            PopulationLimitsImpl( ref lims, im, null, lowerPop, upperPop );
        }

        /// <summary>
        /// The public mask form insists on a mask; the shared implementation also accepts null, for
        /// the unmasked overloads.
        /// </summary>
        public static void PopulationLimitsMask( ref byte[] lims, byte[,] im, byte[,] mask,
            float lowerPop, float upperPop )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            PopulationLimitsImpl( ref lims, im, mask, lowerPop, upperPop );
        }

        public static void PopulationLimits( ref ushort[] lims, ushort[,] im, float lowerPop, float upperPop )
        {
            PopulationLimitsImpl( ref lims, im, null, lowerPop, upperPop );
        }

        public static void PopulationLimitsMask( ref ushort[] lims, ushort[,] im, byte[,] mask,
            float lowerPop, float upperPop )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            PopulationLimitsImpl( ref lims, im, mask, lowerPop, upperPop );
        }

        public static void PopulationLimits( ref float[] lims, float[,] im, float lowerPop, float upperPop )
        {
            PopulationLimitsImpl( ref lims, im, null, lowerPop, upperPop );
        }

        public static void PopulationLimitsMask( ref float[] lims, float[,] im, byte[,] mask,
            float lowerPop, float upperPop )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            PopulationLimitsImpl( ref lims, im, mask, lowerPop, upperPop );
        }

        /// <summary>
        /// Single-layer 16-bit limits over a caller-owned buffer of imSize pixels, which must stay
        /// valid for the whole call. Unlike the array forms, this one does not validate the
        /// population fractions.
        /// </summary>
        public static unsafe void PopulationLimits( ref ushort[] lims, IntPtr ipIm, Size imSize,
            float lowerPop, float upperPop )
        {
            // Output holds two entries, the lower and the upper limit.
            Impl.Util.ValidateOutArray( ref lims, 2 );
            fixed ( ushort* p_lims = &lims[0] )
                PopulationLimitsW( p_lims, (ushort*)ipIm.ToPointer(), null, imSize.ToSizePI(), 1,
                    lowerPop, upperPop );
        }

        /// <summary>
        /// Per-layer limits: the output holds two entries for every layer.
        /// </summary>
        public static unsafe void PopulationLimits( ref byte[,] lims, byte[,,] im, float lowerPop, float upperPop )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            // Fractions are checked before the output is sized, so bad input leaves lims
            // untouched.
            ValidatePopulationLimits( lowerPop, upperPop );
            var outSize = new Size( 2, (int)InteropUtils.Layers( im ) );
            Impl.Util.ValidateOutArray( ref lims, outSize );
            fixed ( byte* p_lims = &lims[0, 0] )
            fixed ( byte* p_im = &im[0, 0, 0] )
                PopulationLimitsB( p_lims, p_im, null, InteropUtils.Size( im ),
                    InteropUtils.Layers( im ), lowerPop, upperPop );
        }

        public static unsafe void PopulationLimits( ref ushort[,] lims, ushort[,,] im, float lowerPop, float upperPop )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            ValidatePopulationLimits( lowerPop, upperPop );
            var outSize = new Size( 2, (int)InteropUtils.Layers( im ) );
            Impl.Util.ValidateOutArray( ref lims, outSize );
            fixed ( ushort* p_lims = &lims[0, 0] )
            fixed ( ushort* p_im = &im[0, 0, 0] )
                PopulationLimitsW( p_lims, p_im, null, InteropUtils.Size( im ),
                    InteropUtils.Layers( im ), lowerPop, upperPop );
        }

        public static unsafe void PopulationLimits( ref float[,] lims, float[,,] im, float lowerPop, float upperPop )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            ValidatePopulationLimits( lowerPop, upperPop );
            var outSize = new Size( 2, (int)InteropUtils.Layers( im ) );
            Impl.Util.ValidateOutArray( ref lims, outSize );
            fixed ( float* p_lims = &lims[0, 0] )
            fixed ( float* p_im = &im[0, 0, 0] )
                PopulationLimitsF( p_lims, p_im, null, InteropUtils.Size( im ),
                    InteropUtils.Layers( im ), lowerPop, upperPop );
        }

        /// <summary>
        /// Shared body of the 2D byte forms. With a mask, that mask must have the image's size.
        /// </summary>
        static unsafe void PopulationLimitsImpl( ref byte[] lims, byte[,] im, byte[,] mask,
            float lowerPop, float upperPop )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            ValidatePopulationLimits( lowerPop, upperPop );
            if ( mask != null )
                InteropUtils.ValidateSizeMatches( mask, im, nameof( mask ), nameof( im ) );
            Impl.Util.ValidateOutArray( ref lims, 2 );
            fixed ( byte* p_lims = &lims[0] )
            fixed ( byte* p_im = &im[0, 0] )
            {
                // A null array cannot be pinned with &mask[0, 0], so the unmasked case calls the
                // native code with a null pointer on its own branch.
                if ( mask == null )
                    PopulationLimitsB( p_lims, p_im, null, InteropUtils.Size( im ),
                        InteropUtils.Layers( im ), lowerPop, upperPop );
                else
                    fixed ( byte* p_mask = &mask[0, 0] )
                        PopulationLimitsB( p_lims, p_im, p_mask, InteropUtils.Size( im ),
                            InteropUtils.Layers( im ), lowerPop, upperPop );
            }
        }

        static unsafe void PopulationLimitsImpl( ref ushort[] lims, ushort[,] im, byte[,] mask,
            float lowerPop, float upperPop )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            ValidatePopulationLimits( lowerPop, upperPop );
            if ( mask != null )
                InteropUtils.ValidateSizeMatches( mask, im, nameof( mask ), nameof( im ) );
            Impl.Util.ValidateOutArray( ref lims, 2 );
            fixed ( ushort* p_lims = &lims[0] )
            fixed ( ushort* p_im = &im[0, 0] )
            {
                if ( mask == null )
                    PopulationLimitsW( p_lims, p_im, null, InteropUtils.Size( im ),
                        InteropUtils.Layers( im ), lowerPop, upperPop );
                else
                    fixed ( byte* p_mask = &mask[0, 0] )
                        PopulationLimitsW( p_lims, p_im, p_mask, InteropUtils.Size( im ),
                            InteropUtils.Layers( im ), lowerPop, upperPop );
            }
        }

        static unsafe void PopulationLimitsImpl( ref float[] lims, float[,] im, byte[,] mask,
            float lowerPop, float upperPop )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            ValidatePopulationLimits( lowerPop, upperPop );
            if ( mask != null )
                InteropUtils.ValidateSizeMatches( mask, im, nameof( mask ), nameof( im ) );
            Impl.Util.ValidateOutArray( ref lims, 2 );
            fixed ( float* p_lims = &lims[0] )
            fixed ( float* p_im = &im[0, 0] )
            {
                if ( mask == null )
                    PopulationLimitsF( p_lims, p_im, null, InteropUtils.Size( im ),
                        InteropUtils.Layers( im ), lowerPop, upperPop );
                else
                    fixed ( byte* p_mask = &mask[0, 0] )
                        PopulationLimitsF( p_lims, p_im, p_mask, InteropUtils.Size( im ),
                            InteropUtils.Layers( im ), lowerPop, upperPop );
            }
        }

        /// <summary>
        /// Both fractions must lie in [0, 1] with upperPop &gt;= lowerPop. Equal values pass, for
        /// example 0.5 and 0.5.
        /// </summary>
        static void ValidatePopulationLimits( float lowerPop, float upperPop )
        {
            if ( lowerPop < 0f || lowerPop > 1f )
                throw new ArgumentOutOfRangeException( nameof( lowerPop ) );
            if ( upperPop < 0f || upperPop > 1f )
                throw new ArgumentOutOfRangeException( nameof( upperPop ) );
            if ( upperPop < lowerPop )
                throw new ArgumentOutOfRangeException( $"Argument '{nameof( upperPop )}' must be >= '{nameof( lowerPop )}'." );
        }
#endregion Population Limits

#region Optimum Threshold
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern byte OptimumThresholdMaskB( byte* p0, byte* p1, SizePI p2, THRESHOLDTYPE p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern ushort OptimumThresholdMaskW( ushort* p0, byte* p1, SizePI p2, THRESHOLDTYPE p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern float OptimumThresholdMaskF( float* p0, byte* p1, SizePI p2, THRESHOLDTYPE p3 );

        /// <summary>
        /// Whole image is used; type selects the method, which the native side carries out.
        /// </summary>
        public static byte OptimumThreshold( byte[,] im, THRESHOLDTYPE type )
        {
            return OptimumThresholdImpl( im, null, type );
        }

        public static byte OptimumThresholdMask( byte[,] im, byte[,] mask, THRESHOLDTYPE type )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            return OptimumThresholdImpl( im, mask, type );
        }

        public static ushort OptimumThreshold( ushort[,] im, THRESHOLDTYPE type )
        {
            return OptimumThresholdImpl( im, null, type );
        }

        public static ushort OptimumThresholdMask( ushort[,] im, byte[,] mask, THRESHOLDTYPE type )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            return OptimumThresholdImpl( im, mask, type );
        }

        public static float OptimumThreshold( float[,] im, THRESHOLDTYPE type )
        {
            return OptimumThresholdImpl( im, null, type );
        }

        public static float OptimumThresholdMask( float[,] im, byte[,] mask, THRESHOLDTYPE type )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            return OptimumThresholdImpl( im, mask, type );
        }

        /// <summary>
        /// The mask size is checked only when a mask is present. Pinning happens after that, so a
        /// mismatch throws before any native call.
        /// </summary>
        static unsafe byte OptimumThresholdImpl( byte[,] im, byte[,] mask, THRESHOLDTYPE type )
        {
            if ( mask != null )
                InteropUtils.ValidateSizeMatches( mask, im, nameof( mask ), nameof( im ) );
            fixed ( byte* p_im = &im[0, 0] )
            {
                // Pinning a null mask would throw, so the unmasked case passes null directly.
                if ( mask == null )
                    return OptimumThresholdMaskB( p_im, null, InteropUtils.Size( im ), type );
                fixed ( byte* p_mask = &mask[0, 0] )
                    return OptimumThresholdMaskB( p_im, p_mask, InteropUtils.Size( im ), type );
            }
        }

        static unsafe ushort OptimumThresholdImpl( ushort[,] im, byte[,] mask, THRESHOLDTYPE type )
        {
            if ( mask != null )
                InteropUtils.ValidateSizeMatches( mask, im, nameof( mask ), nameof( im ) );
            fixed ( ushort* p_im = &im[0, 0] )
            {
                if ( mask == null )
                    return OptimumThresholdMaskW( p_im, null, InteropUtils.Size( im ), type );
                fixed ( byte* p_mask = &mask[0, 0] )
                    return OptimumThresholdMaskW( p_im, p_mask, InteropUtils.Size( im ), type );
            }
        }

        static unsafe float OptimumThresholdImpl( float[,] im, byte[,] mask, THRESHOLDTYPE type )
        {
            if ( mask != null )
                InteropUtils.ValidateSizeMatches( mask, im, nameof( mask ), nameof( im ) );
            fixed ( float* p_im = &im[0, 0] )
            {
                if ( mask == null )
                    return OptimumThresholdMaskF( p_im, null, InteropUtils.Size( im ), type );
                fixed ( byte* p_mask = &mask[0, 0] )
                    return OptimumThresholdMaskF( p_im, p_mask, InteropUtils.Size( im ), type );
            }
        }
#endregion Optimum Threshold

#region Pixel Sum
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern double PixelSumMaskB( byte* p0, byte* p1, SizePI p2 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern double PixelSumMaskW( ushort* p0, byte* p1, SizePI p2 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern double PixelSumMaskF( float* p0, byte* p1, SizePI p2 );

        /// <summary>
        /// Sum over every pixel, returned as a double.
        /// </summary>
        public static unsafe double PixelSum( byte[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            fixed ( byte* p_im = &im[0, 0] )
                return PixelSumMaskB( p_im, null, InteropUtils.Size( im ) );
        }

        public static unsafe double PixelSum( ushort[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            fixed ( ushort* p_im = &im[0, 0] )
                return PixelSumMaskW( p_im, null, InteropUtils.Size( im ) );
        }

        public static unsafe double PixelSum( float[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            fixed ( float* p_im = &im[0, 0] )
                return PixelSumMaskF( p_im, null, InteropUtils.Size( im ) );
        }

        /// <summary>
        /// The cube is handed to the native side as one flat 2D plane. Width is dim0 * dim2 and
        /// height is dim1, so the plane covers every element. A 4×5×3 cube becomes 12×5 = 60
        /// values.
        /// </summary>
        public static unsafe double PixelSum( byte[,,] cube )
        {
            InteropUtils.ValidateNotNull( cube, nameof( cube ) );
            fixed ( byte* p_cube = &cube[0, 0, 0] )
                return PixelSumMaskB( p_cube, null,
                    new SizePI( cube.GetLength( 0 ) * cube.GetLength( 2 ), cube.GetLength( 1 ) ) );
        }

        public static unsafe double PixelSum( ushort[,,] cube )
        {
            InteropUtils.ValidateNotNull( cube, nameof( cube ) );
            fixed ( ushort* p_cube = &cube[0, 0, 0] )
                return PixelSumMaskW( p_cube, null,
                    new SizePI( cube.GetLength( 0 ) * cube.GetLength( 2 ), cube.GetLength( 1 ) ) );
        }

        public static unsafe double PixelSum( float[,,] cube )
        {
            InteropUtils.ValidateNotNull( cube, nameof( cube ) );
            fixed ( float* p_cube = &cube[0, 0, 0] )
                return PixelSumMaskF( p_cube, null,
                    new SizePI( cube.GetLength( 0 ) * cube.GetLength( 2 ), cube.GetLength( 1 ) ) );
        }
#endregion Pixel Sum

#region Column And Row Sum
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void RowColumnSumB( double* p0, byte* p1, SizePI p2, PROJECTION p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void RowColumnSumW( double* p0, ushort* p1, SizePI p2, PROJECTION p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void RowColumnSumF( double* p0, float* p1, SizePI p2, PROJECTION p3 );

        /// <summary>Perform column row summation of a single component 8-bit grayscale image.</summary>
        /// <param name="sum">Preallocated output array with length equal to the number of columns.</param>
        /// <param name="im">Source 8-bit image.</param>
        public static unsafe void ColumnSum( ref double[] sum, byte[,] im )
        {
            RowOrColumnSum( ref sum, im, PROJECTION.Column );
        }

        /// <summary>Perform column row summation of a single component 16-bit grayscale image.</summary>
        /// <param name="sum">Preallocated output array with length equal to the number of columns.</param>
        /// <param name="im">Source 16-bit image.</param>
        public static unsafe void ColumnSum( ref double[] sum, ushort[,] im )
        {
            RowOrColumnSum( ref sum, im, PROJECTION.Column );
        }

        /// <summary>Perform column row summation of a single component 32-bit grayscale image.</summary>
        /// <param name="sum">Preallocated output array with length equal to the number of columns.</param>
        /// <param name="im">Source 32-bit image.</param>
        public static unsafe void ColumnSum( ref double[] sum, float[,] im )
        {
            RowOrColumnSum( ref sum, im, PROJECTION.Column );
        }

        /// <summary>Perform row column summation of a single component 8-bit grayscale image.</summary>
        /// <param name="sum">Preallocated output array with length equal to the number of rows.</param>
        /// <param name="im">Source 8-bit image.</param>
        public static unsafe void RowSum( ref double[] sum, byte[,] im )
        {
            RowOrColumnSum( ref sum, im, PROJECTION.Row );
        }

        /// <summary>Perform row column summation of a single component 16-bit grayscale image.</summary>
        /// <param name="sum">Preallocated output array with length equal to the number of rows.</param>
        /// <param name="im">Source 16-bit image.</param>
        public static unsafe void RowSum( ref double[] sum, ushort[,] im )
        {
            RowOrColumnSum( ref sum, im, PROJECTION.Row );
        }

        /// <summary>Perform row column summation of a single component 32-bit grayscale image.</summary>
        /// <param name="sum">Preallocated output array with length equal to the number of rows.</param>
        /// <param name="im">Source 32-bit image.</param>
        public static unsafe void RowSum( ref double[] sum, float[,] im )
        {
            RowOrColumnSum( ref sum, im, PROJECTION.Row );
        }

        /// <summary>
        /// Output length follows the projection: dimension 1 (the column count) for column sums,
        /// dimension 0 (the row count) for row sums. A 480×640 image gives 640 column sums or 480
        /// row sums.
        /// </summary>
        static unsafe void RowOrColumnSum( ref double[] sum, byte[,] im, PROJECTION projection )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            int length = projection == PROJECTION.Column ? im.GetLength( 1 ) : im.GetLength( 0 );
            Impl.Util.ValidateOutArray( ref sum, length );
            fixed ( byte* p_im = &im[0, 0] )
            fixed ( double* p_sum = &sum[0] )
                RowColumnSumB( p_sum, p_im, InteropUtils.Size( im ), projection );
        }

        static unsafe void RowOrColumnSum( ref double[] sum, ushort[,] im, PROJECTION projection )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            int length = projection == PROJECTION.Column ? im.GetLength( 1 ) : im.GetLength( 0 );
            Impl.Util.ValidateOutArray( ref sum, length );
            fixed ( ushort* p_im = &im[0, 0] )
            fixed ( double* p_sum = &sum[0] )
                RowColumnSumW( p_sum, p_im, InteropUtils.Size( im ), projection );
        }

        static unsafe void RowOrColumnSum( ref double[] sum, float[,] im, PROJECTION projection )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            int length = projection == PROJECTION.Column ? im.GetLength( 1 ) : im.GetLength( 0 );
            Impl.Util.ValidateOutArray( ref sum, length );
            fixed ( float* p_im = &im[0, 0] )
            fixed ( double* p_sum = &sum[0] )
                RowColumnSumF( p_sum, p_im, InteropUtils.Size( im ), projection );
        }
#endregion Column And Row Sum

#region Absolute Neighbor Difference
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern double AbsoluteNeighborDifferenceB( byte* p0, byte* p1, SizePI p2, uint p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern double AbsoluteNeighborDifferenceW( ushort* p0, byte* p1, SizePI p2, uint p3 );

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern double AbsoluteNeighborDifferenceF( float* p0, byte* p1, SizePI p2, uint p3 );

        /// <summary>Computes the sum of absolute values of neighbor differences
        /// in 8-bit grayscale image.</summary>
        /// <param name="cube">3D 8-bit grayscale image.</param>
        public static unsafe double AbsoluteNeighborDifference( byte[,,] cube )
        {
            InteropUtils.ValidateNotNull( cube, nameof( cube ) );
            fixed ( byte* p_cube = &cube[0, 0, 0] )
                return AbsoluteNeighborDifferenceB( p_cube, null,
                    InteropUtils.Size( cube ), InteropUtils.Layers( cube ) );
        }

        /// <summary>Computes the sum of absolute values of neighbor differences
        /// in 16-bit grayscale image.</summary>
        /// <param name="cube">3D 16-bit grayscale image.</param>
        public static unsafe double AbsoluteNeighborDifference( ushort[,,] cube )
        {
            InteropUtils.ValidateNotNull( cube, nameof( cube ) );
            fixed ( ushort* p_cube = &cube[0, 0, 0] )
                return AbsoluteNeighborDifferenceW( p_cube, null,
                    InteropUtils.Size( cube ), InteropUtils.Layers( cube ) );
        }

        /// <summary>Computes the sum of absolute values of neighbor differences
        /// in 32-bit grayscale image.</summary>
        /// <param name="cube">3D 32-bit grayscale image.</param>
        public static unsafe double AbsoluteNeighborDifference( float[,,] cube )
        {
            InteropUtils.ValidateNotNull( cube, nameof( cube ) );
            fixed ( float* p_cube = &cube[0, 0, 0] )
                return AbsoluteNeighborDifferenceF( p_cube, null,
                    InteropUtils.Size( cube ), InteropUtils.Layers( cube ) );
        }
#endregion Absolute Neighbor Difference

#region Bounding Rectangle
        /// <summary>Determines the smallest rectangle containing all nonzero mask elements.</summary>
        /// <param name="mask">2D byte array.</param>
        public static Rectangle BoundingRect( this byte[,] mask )
        {
            // The region spans the whole mask, with width taken from dimension 1 and height from
            // dimension 0.
            return BoundingRect( mask, new Rectangle( 0, 0, mask.GetLength(1), mask.GetLength(0)));
        }

        /// <summary>Determines the smallest rectangle containing all nonzero mask elements,
        /// within the specified region.</summary>
        /// <param name="mask">2D byte array.</param>
        /// <param name="region">The region in which a bounding rectangle will be computed.</param>
        public static unsafe Rectangle BoundingRect( byte[,] mask, Rectangle region )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            // The region must lie fully inside the mask; an empty region inside it passes
            // Contains.
            if( !new Rectangle(Point.Empty, new Size(mask.GetLength(1), mask.GetLength(0))).Contains(region) )
                throw new ArgumentOutOfRangeException( nameof( region ) );
            fixed ( byte* mp = &mask[0, 0] )
            {
                var pRes = BoundingRectB( mp, region.ToRectPI(), InteropUtils.Size( mask ) );
                // The native rectangle is copied field by field into a System.Drawing Rectangle.
                return new Rectangle( pRes.X, pRes.Y, pRes.Width, pRes.Height );
            }
        }
#endregion Bounding Rectangle

#region Distinct Label Counting
        /// <summary>Counts total number of distinct, nonzero labels
        /// (in 8-bit labeled image).</summary>
        /// <param name="labelIm">Labeled 8-bit image.</param>
        /// <param name="mask">Inclusion mask. Can be null.</param>
        /// <param name="ignoreBkg">True iff pixels with value equal to <paramref name="bkgVal"/>
        /// should be ignored.</param>
        /// <param name="bkgVal">Background value. Ignored if <paramref name="ignoreBkg"/>
        /// is set to false.</param>
        public static unsafe uint DistinctLabelCount( byte[,] labelIm, byte[,] mask,
            bool ignoreBkg = false, byte bkgVal = 0 )
        {
            InteropUtils.ValidateNotNull( labelIm, nameof( labelIm ) );
            fixed ( byte* p_im = &labelIm[0, 0] )
            {
                // A null mask cannot be pinned, so it gets its own call with a null pointer; a
                // given mask is not size-checked here.
                if ( mask == null )
                    return DistinctLabelCountB( p_im, null,
                        InteropUtils.Size( labelIm ), ignoreBkg.ToBoolPI(), bkgVal );
                fixed ( byte* p_mask = &mask[0, 0] )
                    return DistinctLabelCountB( p_im, p_mask,
                        InteropUtils.Size( labelIm ), ignoreBkg.ToBoolPI(), bkgVal );
            }
        }

        /// <summary>Counts total number of distinct, nonzero labels
        /// (in 16-bit labeled image).</summary>
        /// <param name="labelIm">Labeled 16-bit image.</param>
        /// <param name="mask">Inclusion mask. Can be null.</param>
        /// <param name="ignoreBkg">True iff pixels with value equal to <paramref name="bkgVal"/>
        /// should be ignored.</param>
        /// <param name="bkgVal">Background value. Ignored if <paramref name="ignoreBkg"/>
        /// is set to false.</param>
        public static unsafe uint DistinctLabelCount( ushort[,] labelIm, byte[,] mask,
            bool ignoreBkg = false, ushort bkgVal = 0 )
        {
            InteropUtils.ValidateNotNull( labelIm, nameof( labelIm ) );
            fixed ( ushort* p_im = &labelIm[0, 0] )
            {
                if ( mask == null )
                    return DistinctLabelCountW( p_im, null,
                        InteropUtils.Size( labelIm ), ignoreBkg.ToBoolPI(), bkgVal );
                fixed ( byte* p_mask = &mask[0, 0] )
                    return DistinctLabelCountW( p_im, p_mask,
                        InteropUtils.Size( labelIm ), ignoreBkg.ToBoolPI(), bkgVal );
            }
        }

        /// <summary>Counts total number of distinct, nonzero labels
        /// (in 32-bit labeled image).</summary>
        /// <param name="labelIm">Labeled 32-bit image.</param>
        /// <param name="mask">Inclusion mask. Can be null.</param>
        /// <param name="ignoreBkg">True iff pixels with value equal to <paramref name="bkgVal"/>
        /// should be ignored.</param>
        /// <param name="bkgVal">Background value. Ignored if <paramref name="ignoreBkg"/>
        /// is set to false.</param>
        public static unsafe uint DistinctLabelCount( int[,] labelIm, byte[,] mask,
            bool ignoreBkg = false, int bkgVal = 0 )
        {
            InteropUtils.ValidateNotNull( labelIm, nameof( labelIm ) );
            fixed ( int* p_im = &labelIm[0, 0] )
            {
                if ( mask == null )
                    return DistinctLabelCountI( p_im, null,
                        InteropUtils.Size( labelIm ), ignoreBkg.ToBoolPI(), bkgVal );
                fixed ( byte* p_mask = &mask[0, 0] )
                    return DistinctLabelCountI( p_im, p_mask,
                        InteropUtils.Size( labelIm ), ignoreBkg.ToBoolPI(), bkgVal );
            }
        }

        /// <summary>Counts total number of distinct, nonzero labels
        /// (in 32-bit labeled image).</summary>
        /// <param name="labelIm">Labeled 32-bit image.</param>
        /// <param name="mask">Inclusion mask. Can be null.</param>
        /// <param name="ignoreBkg">True iff pixels with value equal to <paramref name="bkgVal"/>
        /// should be ignored.</param>
        /// <param name="bkgVal">Background value. Ignored if <paramref name="ignoreBkg"/>
        /// is set to false.</param>
        public static unsafe uint DistinctLabelCount( uint[,] labelIm, byte[,] mask,
            bool ignoreBkg = false, uint bkgVal = 0 )
        {
            InteropUtils.ValidateNotNull( labelIm, nameof( labelIm ) );
            fixed ( uint* p_im = &labelIm[0, 0] )
            {
                if ( mask == null )
                    return DistinctLabelCountU( p_im, null,
                        InteropUtils.Size( labelIm ), ignoreBkg.ToBoolPI(), bkgVal );
                fixed ( byte* p_mask = &mask[0, 0] )
                    return DistinctLabelCountU( p_im, p_mask,
                        InteropUtils.Size( labelIm ), ignoreBkg.ToBoolPI(), bkgVal );
            }
        }
#endregion

#region Per Label Bounding Rectangle
        /// <summary>Compute the bounding rectangle of all pixels represented by
        /// a specific label in a 16bit labeled image.</summary>
        /// <param name="im">Labeled image represented as a 2D array.</param>
        /// <param name="labelValue">The label for which to compute the bounding box.</param>
        public static unsafe Rectangle LabelBoundingRect( ushort[,] im, ushort labelValue )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            fixed ( ushort* p_im = &im[0, 0] )        
            {
                var pRes = LabelBoundingRectW( p_im, InteropUtils.Size( im ), labelValue );
                return new Rectangle( pRes.X, pRes.Y, pRes.Width, pRes.Height );
            }              
        }

        /// <summary>Compute the bounding rectangle of all pixels represented by
        /// a specific label in a 32bit labeled image.</summary>
        /// <param name="im">Labeled image represented as a 2D array.</param>
        /// <param name="labelValue">The label for which to compute the bounding box.</param>
        public static unsafe Rectangle LabelBoundingRect( int[,] im, int labelValue )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            fixed ( int* p_im = &im[0, 0] )
            {
                var pRes = LabelBoundingRectI( p_im, InteropUtils.Size( im ), labelValue );
                return new Rectangle( pRes.X, pRes.Y, pRes.Width, pRes.Height );
            }
        }

        /// <summary>Compute the bounding rectangle of all pixels represented by
        /// a specific label in a 32bit labeled image.</summary>
        /// <param name="im">Labeled image represented as a 2D array.</param>
        /// <param name="labelValue">The label for which to compute the bounding box.</param>
        public static unsafe Rectangle LabelBoundingRect( uint[,] im, uint labelValue )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            fixed ( uint* p_im = &im[0, 0] )
            {
                var pRes = LabelBoundingRectU( p_im, InteropUtils.Size( im ), labelValue );
                return new Rectangle( pRes.X, pRes.Y, pRes.Width, pRes.Height );
            }
        }

        /// <summary>Compute the bounding rectangles of each region defined by a label in a 8bit image.
        /// Assumes that 0 is not a label value, and ignores it.</summary>
        /// <param name="rects">Preallocated dictionary in which to add the label-rectangle
        /// mapping or resultant regions. Can nonempty (but not all entries can conflict
        /// with newly computed regions).</param>
        /// <param name="labelIm">Labeled image represented as a 2D array.</param>
        public static unsafe void RegionBoundingRects( ref Dictionary<byte, Rectangle> rects,
            byte[,] labelIm )
        {
            // No mask pointer, so every pixel is read.
            RegionBoundingRectsMask_Impl( ref rects, labelIm, null );        
        }

        /// <summary>Compute the bounding rectangles of each region defined by a label in a 8bit image.
        /// Values in <paramref name="mask"/> must be nonzero for <paramref name="labelIm"/>
        /// pixels corresponding to regions that are to be ignored.</summary>
        /// <param name="rects">Preallocated dictionary in which to add the label-rectangle
        /// mapping or resultant regions. Can nonempty (but not all entries can conflict
        /// with newly computed regions).</param>
        /// <param name="labelIm">Labeled image represented as a 2D array.</param>
        /// <param name="mask">8bit pixel inclusion mask corresponding to
        /// <paramref name="labelIm"/>.</param>
        public static unsafe void RegionBoundingRectsMask( ref Dictionary<byte, Rectangle> rects, 
            byte[,] labelIm, byte[,] mask )
        {
            // The mask must exist and match the label image, because the native side reads both
            // per pixel.
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            InteropUtils.ValidateSizeMatches( mask, labelIm, nameof( mask ), nameof( labelIm ) );
            fixed ( byte* mp = &mask[0, 0] )     
                RegionBoundingRectsMask_Impl( ref rects, labelIm, mp );                                        
        }

        /// <summary>Compute the bounding rectangles of each region defined by a label in a 16bit image.
        /// Assumes that 0 is not a label value, and ignores it.</summary>
        /// <param name="rects">Preallocated dictionary in which to add the label-rectangle
        /// mapping or resultant regions. Can nonempty (but not all entries can conflict
        /// with newly computed regions).</param>
        /// <param name="labelIm">Labeled image represented as a 2D array.</param>
        public static unsafe void RegionBoundingRects( ref Dictionary<ushort, Rectangle> rects,
            ushort[,] labelIm )
        {
            RegionBoundingRectsMask_Impl( ref rects, labelIm, null );
        }

        /// <summary>Compute the bounding rectangles of each region defined by a label in a 16bit image.
        /// Values in <paramref name="mask"/> must be nonzero for <paramref name="labelIm"/>
        /// pixels corresponding to regions that are to be ignored.</summary>
        /// <param name="rects">Preallocated dictionary in which to add the label-rectangle
        /// mapping or resultant regions. Can nonempty (but not all entries can conflict
        /// with newly computed regions).</param>
        /// <param name="labelIm">Labeled image represented as a 2D array.</param>
        /// <param name="mask">8bit pixel inclusion mask corresponding to
        /// <paramref name="labelIm"/>.</param>
        public static unsafe void RegionBoundingRectsMask( ref Dictionary<ushort, Rectangle> rects,
            ushort[,] labelIm, byte[,] mask )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            InteropUtils.ValidateSizeMatches( mask, labelIm, nameof( mask ), nameof( labelIm ) );
            fixed ( byte* mp = &mask[0, 0] )            
                RegionBoundingRectsMask_Impl( ref rects, labelIm, mp );                                            
        }

        /// <summary>Compute the bounding rectangles of each region defined by a label in a 32bit image.
        /// Assumes that 0 is not a label value, and ignores it.</summary>
        /// <param name="rects">Preallocated dictionary in which to add the label-rectangle
        /// mapping or resultant regions. Can nonempty (but not all entries can conflict
        /// with newly computed regions).</param>
        /// <param name="labelIm">Labeled image represented as a 2D array.</param>
        public static unsafe void RegionBoundingRects( ref Dictionary<int, Rectangle> rects,
            int[,] labelIm )
        {
            RegionBoundingRectsMask_Impl( ref rects, labelIm, null );
        }

        /// <summary>Compute the bounding rectangles of each region defined by a label in a 32bit image.</summary>
        /// <param name="rects">Preallocated dictionary in which to add the label-rectangle
        /// mapping or resultant regions. Can nonempty (but not all entries can conflict
        /// with newly computed regions).</param>
        /// <param name="labelIm">Labeled image represented as a 2D array.</param>
        /// <param name="mask">8bit pixel inclusion mask corresponding to
        /// <paramref name="labelIm"/>.</param>
        public static unsafe void RegionBoundingRectsMask( ref Dictionary<int, Rectangle> rects,
            int[,] labelIm, byte[,] mask )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            InteropUtils.ValidateSizeMatches( mask, labelIm, nameof( mask ), nameof( labelIm ) );
            fixed ( byte* mp = &mask[0, 0] )                          
                RegionBoundingRectsMask_Impl( ref rects, labelIm, mp );                    
        }

        /// <summary>Compute the bounding rectangles of each region defined by a label in a 32bit image.
        /// Assumes that 0 is not a label value, and ignores it.</summary>
        /// <param name="rects">Preallocated dictionary in which to add the label-rectangle
        /// mapping or resultant regions. Can nonempty (but not all entries can conflict
        /// with newly computed regions).</param>
        /// <param name="labelIm">Labeled image represented as a 2D array.</param>
        public static unsafe void RegionBoundingRects( ref Dictionary<uint, Rectangle> rects,
            uint[,] labelIm )
        {
            RegionBoundingRectsMask_Impl( ref rects, labelIm, null );
        }

        /// <summary>Compute the bounding rectangles of each region defined by a label in a 32bit image.</summary>
        /// <param name="rects">Preallocated dictionary in which to add the label-rectangle
        /// mapping or resultant regions. Can nonempty (but not all entries can conflict
        /// with newly computed regions).</param>
        /// <param name="labelIm">Labeled image represented as a 2D array.</param>
        /// <param name="mask">8bit pixel inclusion mask corresponding to
        /// <paramref name="labelIm"/>.</param>
        public static unsafe void RegionBoundingRectsMask( ref Dictionary<uint, Rectangle> rects,
            uint[,] labelIm, byte[,] mask )
        {
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            InteropUtils.ValidateSizeMatches( mask, labelIm, nameof( mask ), nameof( labelIm ) );
            fixed ( byte* mp = &mask[0, 0] )        
                RegionBoundingRectsMask_Impl( ref rects, labelIm, mp );                        
        }

#endregion Per Label Bounding Rectangle

#region Variance
        /// <summary>Computes variance of all pixels in 8-bit single layer image.</summary>
        /// <param name="im">8-bit single layer image.</param>
        public static unsafe double Variance( byte[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            // An empty array returns 0 here, because the pinning below would throw on it.
            if ( im.Length == 0 )
                return 0;
            fixed ( byte* p_im = &im[0, 0] )
                return Variance( new IntPtr( p_im ), ArrayUtil.Size( im ), TypeCode.Byte, out var _ );
        }

        /// <summary>Computes variance of all pixels in 16-bit single layer image.</summary>
        /// <param name="im">16-bit single layer image.</param>
        public static unsafe double Variance( ushort[,] im )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            if ( im.Length == 0 )
                return 0;
            fixed ( ushort* p_im = &im[0, 0] )
                return Variance( new IntPtr( p_im ), ArrayUtil.Size( im ), TypeCode.UInt16, out var _ );
        }
#endregion Variance
#region Normalized Variance
        /// <summary>
        /// Weighted spread of a histogram: each index i is a value and im[i] is its count. Returns
        /// the square root of the count-weighted mean squared distance from the weighted mean.
        /// Example: counts {0, 2, 0, 2} give mean (1·2 + 3·2) / 4 = 2, squared distances 2·1 + 2·1
        /// = 4, 4 / 4 = 1, result 1.
        /// </summary>
        static double Variance(int[] im, out double mean)
        {
            //Following approach is taken from ISO 12233 standard.
            mean = 0d;
            // A total count below 2 returns 0 for both the spread and the mean; this also avoids
            // dividing by a zero total.
            if ( im.Sum( x => (double)x ) < 2d )
            {
                mean = 0d;
                return 0d;
            }
            for ( int i = 0; i < im.Length; ++i )
                mean += (double)i * im[i];
            mean /= im.Sum( x => (double)x );
            double var = 0d;
            for ( int i = 0; i < im.Length; ++i )
                var += im[i] * Math.Pow( i - mean, 2d );
            return Math.Sqrt( var/im.Sum(x => (double)x) );
        }

        /// <summary>Computes normalized variance of all pixels in 8-bit single layer image.</summary>
        /// <param name="im">8-bit single layer image.</param>
        /// <param name="darkOffset">Dark signal.</param>
        public static unsafe double NormalizedVariance( byte[,] im, double darkOffset )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            // An empty array returns 0 here, because the pinning below would throw on it.
            if ( im.Length == 0 )
                return 0;
            fixed ( byte* p_im = &im[0, 0] )
                return NormalizedVariance( new IntPtr( p_im ), ArrayUtil.Size( im ),
                    TypeCode.Byte, darkOffset );
        }

        /// <summary>Computes normalized variance of all pixels in 16-bit single layer image.</summary>
        /// <param name="im">16-bit single layer image.</param>
        /// <param name="darkOffset">Dark signal.</param>
        public static unsafe double NormalizedVariance( ushort[,] im, double darkOffset )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            if ( im.Length == 0 )
                return 0;
            fixed ( ushort* p_im = &im[0, 0] )
                return NormalizedVariance( new IntPtr( p_im ), ArrayUtil.Size( im ),
                    TypeCode.UInt16, darkOffset );
        }

        /// <summary>Computes normalized pixel variance with knowledge of guard bands (i.e., excess dark pixels).</summary>
        /// <param name="pIm">Pointer to start of image.</param>
        /// <param name="imSize">Size of the image to compute the variance for.</param>
        /// <param name="type">Type of pixel to compute for.</param>
        /// <param name="darkSignal">Average dark signal (if guard band pixels are
        /// used pass in zero here.</param>
        public static double NormalizedVariance( IntPtr pIm, Size imSize,
            TypeCode type, double darkSignal )
        {
            // darkSignal is subtracted from the mean only, not from the spread.
            var variance = Variance( pIm, imSize, type, out var mean );
            var scaledMean = mean - darkSignal;
            // The negated comparison also returns 0 when scaledMean is NaN, not just when it is
            // zero or negative. Example: variance 5, mean 110, dark 10 gives 5 / 100 = 0.05.
            return !( scaledMean > 0d ) ? 0d : variance / scaledMean;
        }
#endregion Normalized Variance


#region Label Area
        /// <summary>Computes the area of each label represented in
        /// <paramref name="labelIm"/>.</summary>
        /// <param name="labelSizes">The output map from label value to number of
        /// pixels covered by that label.</param>
        /// <param name="labelIm">Source 8bit label image.</param>
        /// <param name="ignoreBkg">True iff background pixels, i.e., pixels of value
        /// <paramref name="bkgVal"/>, should be ignored; can be left false if there are
        /// no background pixels.</param>
        public static void RegionSizes( ref Dictionary<byte, int> labelSizes, byte[,] labelIm,
            bool ignoreBkg, byte bkgVal = 0 )
        {
            RegionSizesMask( ref labelSizes, labelIm, null, ignoreBkg, bkgVal );
        }

        /// <summary>Computes the area of each label represented in
        /// <paramref name="labelIm"/>.</summary>
        /// <param name="labelSizes">The output map from label value to number of
        /// pixels covered by that label.</param>
        /// <param name="labelIm">Source 16bit label image.</param>
        /// <param name="ignoreBkg">True iff background pixels, i.e., pixels of value
        /// <paramref name="bkgVal"/>, should be ignored; can be left false if there are
        /// no background pixels.</param>
        public static void RegionSizes( ref Dictionary<ushort, int> labelSizes, ushort[,] labelIm,
            bool ignoreBkg = true, ushort bkgVal = 0 )
        {
            RegionSizesMask( ref labelSizes, labelIm, null, ignoreBkg, bkgVal );
        }

        /// <summary>Computes the area of each label represented in
        /// <paramref name="labelIm"/>.</summary>
        /// <param name="labelSizes">The output map from label value to number of
        /// pixels covered by that label.</param>
        /// <param name="labelIm">Source 32bit label image.</param>
        /// <param name="ignoreBkg">True iff background pixels, i.e., pixels of value
        /// <paramref name="bkgVal"/>, should be ignored; can be left false if there are
        /// no background pixels.</param>
        public static void RegionSizes( ref Dictionary<int, int> labelSizes, int[,] labelIm,
            bool ignoreBkg, int bkgVal )
        {
            RegionSizesMask( ref labelSizes, labelIm, null, ignoreBkg, bkgVal );
        }

        /// <summary>Computes the area of each label represented in
        /// <paramref name="labelIm"/>.</summary>
        /// <param name="labelSizes">The output map from label value to number of
        /// pixels covered by that label.</param>
        /// <param name="labelIm">Source 32bit label image.</param>
        /// <param name="ignoreBkg">True iff background pixels, i.e., pixels of value
        /// <paramref name="bkgVal"/>, should be ignored; can be left false if there are
        /// no background pixels.</param>
        public static void RegionSizes( ref Dictionary<uint, int> labelSizes, uint[,] labelIm,
            bool ignoreBkg, uint bkgVal = 0 )
        {
            RegionSizesMask( ref labelSizes, labelIm, null, ignoreBkg, bkgVal );
        }

        /// <summary>Computes the area of each label represented in
        /// <paramref name="labelIm"/>, considering only pixels included by
        /// <paramref name="maskIm"/>.</summary>
        /// <param name="labelSizes">The output map from label value to number of
        /// pixels covered by that label.</param>
        /// <param name="labelIm">Source 32bit label image.</param>
        /// <param name="maskIm">Inclusion mask for pixels in <paramref name="labelIm"/>.</param>
        /// <param name="ignoreBkg">True iff background pixels, i.e., pixels of value
        /// <paramref name="bkgVal"/>, should be ignored; can be left false if there are
        /// no background pixels.</param>
        public static unsafe void RegionSizesMask( ref Dictionary<int, int> labelSizes,
            int[,] labelIm, byte[,] maskIm,
            bool ignoreBkg, int bkgVal )
        {
            InteropUtils.ValidateNotNull( labelIm, nameof( labelIm ) );
            // The dictionary is checked before any work, so results are only written into a
            // dictionary ValidateEmptyDictionary accepts.
            Impl.Util.ValidateEmptyDictionary( ref labelSizes );
            if ( maskIm != null )
                InteropUtils.ValidateSize( maskIm, InteropUtils.Size( labelIm ),
                    nameof( maskIm ), nameof( labelIm ) );
            // Counting first sizes the arrays that the native call fills: one label value and one
            // area per distinct label.
            uint count = DistinctLabelCount( labelIm, maskIm, ignoreBkg, bkgVal );
            // With no labels there is nothing to add. Pinning &labels[0] on a zero-length array
            // would also throw.
            if ( count == 0 )
                return;
            int[] labels = new int[count];
            // keys receives the per-label areas, which go to p_areas; labels receives the label
            // values.
            int[] keys = new int[count];
            fixed ( int* p_im = &labelIm[ 0, 0 ] )
            fixed ( int* p_labels = &labels[0] )
            fixed ( int* p_areas = &keys[0] )
            if ( maskIm == null )
                LabelAreaI( p_labels, p_areas, p_im, null, InteropUtils.Size( labelIm ),
                    ignoreBkg.ToBoolPI(), bkgVal );
            else 
                fixed ( byte* p_mask = &maskIm[0, 0] )
                    LabelAreaI( p_labels, p_areas, p_im, p_mask, InteropUtils.Size( labelIm ),
                        ignoreBkg.ToBoolPI(), bkgVal );                
            // Entry i of labels is paired with entry i of keys, so the native call must fill both
            // in the same order.
            InteropUtils.AddEntries( labelSizes, labels, keys );
        }

        /// <summary>Computes the area of each label represented in
        /// <paramref name="labelIm"/>, considering only pixels included by
        /// <paramref name="maskIm"/>.</summary>
        /// <param name="labelSizes">The output map from label value to number of
        /// pixels covered by that label.</param>
        /// <param name="labelIm">Source 32bit label image.</param>
        /// <param name="maskIm">Inclusion mask for pixels in <paramref name="labelIm"/>.</param>
        /// <param name="ignoreBkg">True iff background pixels, i.e., pixels of value
        /// <paramref name="bkgVal"/>, should be ignored; can be left false if there are
        /// no background pixels.</param>
        public static unsafe void RegionSizesMask( ref Dictionary<uint, int> labelSizes,
            uint[,] labelIm, byte[,] maskIm,
            bool ignoreBkg, uint bkgVal )
        {
            InteropUtils.ValidateNotNull( labelIm, nameof( labelIm ) );
            Impl.Util.ValidateEmptyDictionary( ref labelSizes );
            if ( maskIm != null )
                InteropUtils.ValidateSize( maskIm, InteropUtils.Size( labelIm ),
                    nameof( maskIm ), nameof( labelIm ) );

            // Counting first sizes the arrays that the native call fills; the same mask and
            // background settings are used so the counts agree.
            uint count = DistinctLabelCount( labelIm, maskIm, ignoreBkg, bkgVal );
            if ( count == 0 )
                return;
            uint[] labels = new uint[count];
            int[] keys = new int[count];
            fixed ( uint* p_im = &labelIm[ 0, 0 ] )
            fixed ( uint* p_labels = &labels[0] )
            fixed ( int* p_areas = &keys[0] )
            if ( maskIm == null )
                LabelAreaU( p_labels, p_areas, p_im, null, InteropUtils.Size( labelIm ),
                    ignoreBkg.ToBoolPI(), bkgVal );
            else
                fixed ( byte* p_mask = &maskIm[0, 0] )
                    LabelAreaU( p_labels, p_areas, p_im, p_mask, InteropUtils.Size( labelIm ),
                        ignoreBkg.ToBoolPI(), bkgVal );
            InteropUtils.AddEntries( labelSizes, labels, keys );
        }

        /// <summary>Computes the area of each label represented in
        /// <paramref name="labelIm"/>, considering only pixels included by
        /// <paramref name="maskIm"/>.</summary>
        /// <param name="labelSizes">The output map from label value to number of
        /// pixels covered by that label.</param>
        /// <param name="labelIm">Source 16bit label image.</param>
        /// <param name="maskIm">Inclusion mask for pixels in <paramref name="labelIm"/>.</param>
        /// <param name="ignoreBkg">True iff background pixels, i.e., pixels of value
        /// <paramref name="bkgVal"/>, should be ignored; can be left false if there are
        /// no background pixels.</param>
        public static unsafe void RegionSizesMask( ref Dictionary<ushort, int> labelSizes,
            ushort[,] labelIm, byte[,] maskIm,
            bool ignoreBkg = true, ushort bkgVal = 0 )
        {
            InteropUtils.ValidateNotNull( labelIm, nameof( labelIm ) );
            Impl.Util.ValidateEmptyDictionary( ref labelSizes );
            if ( maskIm != null )
                InteropUtils.ValidateSize( maskIm, InteropUtils.Size( labelIm ),
                    nameof( maskIm ), nameof( labelIm ) );
            // Counting first sizes the arrays that the native call fills; the same mask and
            // background settings are used so the counts agree.
            uint count = DistinctLabelCount( labelIm, maskIm, ignoreBkg, bkgVal );
            if ( count == 0 )
                return;
            ushort[] labels = new ushort[count];
            int[] keys = new int[count];
            fixed ( ushort* p_im = &labelIm[ 0, 0 ] )
            fixed ( ushort* p_labels = &labels[0] )
            fixed ( int* p_areas = &keys[0] )
            if ( maskIm == null )
                LabelAreaW( p_labels, p_areas, p_im, null, InteropUtils.Size( labelIm ),
                    ignoreBkg.ToBoolPI(), bkgVal );              
            else
                fixed ( byte* p_mask = &maskIm[0, 0] )
                    LabelAreaW( p_labels, p_areas, p_im, p_mask, InteropUtils.Size( labelIm ),
                        ignoreBkg.ToBoolPI(), bkgVal );                   
            InteropUtils.AddEntries( labelSizes, labels, keys );
        }

        /// <summary>Computes the area of each label represented in
        /// <paramref name="labelIm"/>, considering only pixels included by
        /// <paramref name="maskIm"/>.</summary>
        /// <param name="labelSizes">The output map from label value to number of
        /// pixels covered by that label.</param>
        /// <param name="labelIm">Source 8bit label image.</param>
        /// <param name="maskIm">Inclusion mask for pixels in <paramref name="labelIm"/>.</param>
        /// <param name="ignoreBkg">True iff background pixels, i.e., pixels of value
        /// <paramref name="bkgVal"/>, should be ignored; can be left false if there are
        /// no background pixels.</param>
        public static unsafe void RegionSizesMask( ref Dictionary<byte, int> labelSizes,
            byte[,] labelIm, byte[,] maskIm,
            bool ignoreBkg, byte bkgVal = 0 )
        {
            InteropUtils.ValidateNotNull( labelIm, nameof( labelIm ) );
            Impl.Util.ValidateEmptyDictionary( ref labelSizes );
            if ( maskIm != null )
                InteropUtils.ValidateSize( maskIm, InteropUtils.Size( labelIm ),
                    nameof( maskIm ), nameof( labelIm ) );
            // Counting first sizes the arrays that the native call fills; the same mask and
            // background settings are used so the counts agree.
            uint count = DistinctLabelCount( labelIm, maskIm, ignoreBkg, bkgVal );
            if ( count == 0 )
                return;
            byte[] labels = new byte[count];
            int[] keys = new int[count];
            fixed ( byte* p_im = &labelIm[ 0, 0 ] )
            fixed ( byte* p_labels = &labels[0] )
            fixed ( int* p_areas = &keys[0] )
            if ( maskIm == null )
                LabelAreaB( p_labels, p_areas, p_im, null, InteropUtils.Size( labelIm ),
                    ignoreBkg.ToBoolPI(), bkgVal );            
            else
                fixed ( byte* p_mask = &maskIm[0, 0] )
                    LabelAreaB( p_labels, p_areas, p_im, p_mask, InteropUtils.Size( labelIm ),
                        ignoreBkg.ToBoolPI(), bkgVal );                
            InteropUtils.AddEntries( labelSizes, labels, keys );
        }
#endregion Label Area

#region Specialized
        /// <summary>Find the brightest pixel in the image (the first one, row-major, that
        /// has the global max value). If more than one pixel has the same value, which one
        /// is chosen is undefined.</summary>
        /// <param name="image">The 8bit image for which the bright pixel is to be found.</param>
        public static unsafe Point BrightestPixel(byte[,] image)
        {
            InteropUtils.ValidateNotNull( image, nameof( image ) );
            fixed ( byte* p_image = &image[0, 0] )
            {
                // The native point is copied into a System.Drawing Point.
                var tmp = BrightestPixelB( p_image, InteropUtils.Size( image ) );
                return new Point( tmp.X, tmp.Y );
            }
        }

        /// <summary>Find the brightest pixel in the image (the first one, row-major, that
        /// has the global max value). If more than one pixel has the same value, which one
        /// is chosen is undefined.</summary>
        /// <param name="image">The 16bit image for which the bright pixel is to be found.</param>
        public static unsafe Point BrightestPixel(ushort[,] image)
        {
            InteropUtils.ValidateNotNull( image, nameof( image ) );
            fixed ( ushort* p_image = &image[0, 0] )
            {
                var tmp = BrightestPixelW( p_image, InteropUtils.Size( image ) );
                return new Point( tmp.X, tmp.Y );
            }
        }

        /// <summary>Find the brightest pixel in the image (the first one, row-major, that
        /// has the global max value). If more than one pixel has the same value, which one
        /// is chosen is undefined.</summary>
        /// <param name="image">The 32bit image for which the bright pixel is to be found.</param>
        public static unsafe Point BrightestPixel(float[,] image)
        {
            InteropUtils.ValidateNotNull( image, nameof( image ) );
            fixed ( float* p_image = &image[0, 0] )
            {
                var tmp = BrightestPixelF( p_image, InteropUtils.Size( image ) );
                return new Point( tmp.X, tmp.Y );
            }
        }
#endregion Specialized
    }
}
