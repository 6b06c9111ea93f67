using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath.Interop;

namespace Cyvirel.ImageMath
{
    // Shared bodies that Inspect's public methods call, and the region/label/channel wrappers other
    // parts call; each validates, pins and calls its native routine like the wrappers in Inspect.cs.
    public static partial class Inspect
    {
        /// <summary>
        /// One bin per value from minVal to maxVal.
        /// </summary>
        static unsafe void HistogramMask_Impl( ref int[] hist, byte[,] im, byte* p_mask, byte minVal, byte maxVal )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            if ( maxVal < minVal )
                throw new ArgumentOutOfRangeException( $"Argument '{nameof(maxVal)}' must be >= '{nameof(minVal)}'." );
            int bins = maxVal - minVal + 1;
            Impl.Util.ValidateOutArray( ref hist, bins );
            Array.Clear( hist, 0, hist.Length );
            if ( im.Length == 0 ) return;
            fixed ( byte* p_im = &im[0, 0] )
            fixed ( int* p_out = &hist[0] )
                HistogramB( p_out, p_im, p_mask, im.Size(), 1, &minVal, &maxVal, bins );
        }

        /// <summary>
        /// One row per layer, as wide as the widest layer's value range.
        /// </summary>
        static unsafe void HistogramMask_Impl( ref int[,] hist, byte[,,] im, byte* p_mask, byte[] minArr, byte[] maxArr )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var layers = (int)im.Layers();
            InteropUtils.ValidateVectorLength( minArr, layers, nameof( minArr ), nameof( im ) );
            InteropUtils.ValidateVectorLength( maxArr, layers, nameof( maxArr ), nameof( im ) );
            int bins = 0;
            for ( int i = 0; i < layers; ++i )
            {
                if ( maxArr[i] < minArr[i] )
                    throw new ArgumentOutOfRangeException( $"Argument '{nameof(maxArr)}' must be >= '{nameof(minArr)}'." );
                bins = Math.Max( bins, maxArr[i] - minArr[i] + 1 );
            }
            Impl.Util.ValidateOutArrayAndClear( ref hist, new Size( bins, layers ) );
            if ( im.Length == 0 ) return;
            fixed ( byte* p_im = &im[0, 0, 0] )
            fixed ( byte* p_min = &minArr[0], p_max = &maxArr[0] )
            fixed ( int* p_out = &hist[0, 0] )
                HistogramB( p_out, p_im, p_mask, im.Size(), (uint)layers, p_min, p_max, bins );
        }

        /// <summary>
        /// One bin per value from minVal to maxVal.
        /// </summary>
        static unsafe void HistogramMask_Impl( ref int[] hist, ushort[,] im, byte* p_mask, ushort minVal, ushort maxVal )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            if ( maxVal < minVal )
                throw new ArgumentOutOfRangeException( $"Argument '{nameof(maxVal)}' must be >= '{nameof(minVal)}'." );
            int bins = maxVal - minVal + 1;
            Impl.Util.ValidateOutArray( ref hist, bins );
            Array.Clear( hist, 0, hist.Length );
            if ( im.Length == 0 ) return;
            fixed ( ushort* p_im = &im[0, 0] )
            fixed ( int* p_out = &hist[0] )
                HistogramW( p_out, p_im, p_mask, im.Size(), 1, &minVal, &maxVal, bins );
        }

        /// <summary>
        /// One row per layer, as wide as the widest layer's value range.
        /// </summary>
        static unsafe void HistogramMask_Impl( ref int[,] hist, ushort[,,] im, byte* p_mask, ushort[] minArr, ushort[] maxArr )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var layers = (int)im.Layers();
            InteropUtils.ValidateVectorLength( minArr, layers, nameof( minArr ), nameof( im ) );
            InteropUtils.ValidateVectorLength( maxArr, layers, nameof( maxArr ), nameof( im ) );
            int bins = 0;
            for ( int i = 0; i < layers; ++i )
            {
                if ( maxArr[i] < minArr[i] )
                    throw new ArgumentOutOfRangeException( $"Argument '{nameof(maxArr)}' must be >= '{nameof(minArr)}'." );
                bins = Math.Max( bins, maxArr[i] - minArr[i] + 1 );
            }
            Impl.Util.ValidateOutArrayAndClear( ref hist, new Size( bins, layers ) );
            if ( im.Length == 0 ) return;
            fixed ( ushort* p_im = &im[0, 0, 0] )
            fixed ( ushort* p_min = &minArr[0], p_max = &maxArr[0] )
            fixed ( int* p_out = &hist[0, 0] )
                HistogramW( p_out, p_im, p_mask, im.Size(), (uint)layers, p_min, p_max, bins );
        }

        static unsafe void HistogramMaskSelectBin_Impl( ref int[] hist, byte[,] im, byte* p_mask, byte minVal, byte maxVal, byte binSize )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            int outLength = GetBinCountForHistogram( minVal, maxVal, binSize );
            Impl.Util.ValidateOutArray( ref hist, outLength );
            Array.Clear( hist, 0, hist.Length );
            if ( im.Length == 0 ) return;
            fixed ( byte* p_im = &im[0, 0] )
            fixed ( int* p_out = &hist[0] )
                HistogramSelectBinB( p_out, p_im, p_mask, im.Size(), 1, &minVal, &maxVal, &binSize, outLength );
        }

        public static unsafe void HistogramRegion( ref int[] hist, byte[,] im, Rectangle region, byte minVal, byte maxVal )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var rect = region.ToRectPI();
            ValidateRegion( im.Size(), rect );
            if ( maxVal < minVal )
                throw new ArgumentOutOfRangeException( $"Argument '{nameof(maxVal)}' must be >= '{nameof(minVal)}'." );
            int bins = maxVal - minVal + 1;
            Impl.Util.ValidateOutArray( ref hist, bins );
            Array.Clear( hist, 0, hist.Length );
            fixed ( byte* p_im = &im[0, 0] )
            fixed ( int* p_out = &hist[0] )
                HistogramRegionB( p_out, p_im, im.Size(), rect, minVal, maxVal, bins );
        }

        public static unsafe void HistogramRegionSelectBin( ref int[] hist, byte[,] im, Rectangle region, byte minVal, byte maxVal, byte binSize )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var rect = region.ToRectPI();
            ValidateRegion( im.Size(), rect );
            int outLength = GetBinCountForHistogram( minVal, maxVal, binSize );
            Impl.Util.ValidateOutArray( ref hist, outLength );
            Array.Clear( hist, 0, hist.Length );
            fixed ( byte* p_im = &im[0, 0] )
            fixed ( int* p_out = &hist[0] )
                HistogramRegionSelectBinB( p_out, p_im, im.Size(), 1, rect, minVal, maxVal, binSize, outLength );
        }

        static unsafe void HistogramMaskSelectBin_Impl( ref int[] hist, ushort[,] im, byte* p_mask, ushort minVal, ushort maxVal, ushort binSize )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            int outLength = GetBinCountForHistogram( minVal, maxVal, binSize );
            Impl.Util.ValidateOutArray( ref hist, outLength );
            Array.Clear( hist, 0, hist.Length );
            if ( im.Length == 0 ) return;
            fixed ( ushort* p_im = &im[0, 0] )
            fixed ( int* p_out = &hist[0] )
                HistogramSelectBinW( p_out, p_im, p_mask, im.Size(), 1, &minVal, &maxVal, &binSize, outLength );
        }

        public static unsafe void HistogramRegion( ref int[] hist, ushort[,] im, Rectangle region, ushort minVal, ushort maxVal )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var rect = region.ToRectPI();
            ValidateRegion( im.Size(), rect );
            if ( maxVal < minVal )
                throw new ArgumentOutOfRangeException( $"Argument '{nameof(maxVal)}' must be >= '{nameof(minVal)}'." );
            int bins = maxVal - minVal + 1;
            Impl.Util.ValidateOutArray( ref hist, bins );
            Array.Clear( hist, 0, hist.Length );
            fixed ( ushort* p_im = &im[0, 0] )
            fixed ( int* p_out = &hist[0] )
                HistogramRegionW( p_out, p_im, im.Size(), rect, minVal, maxVal, bins );
        }

        public static unsafe void HistogramRegionSelectBin( ref int[] hist, ushort[,] im, Rectangle region, ushort minVal, ushort maxVal, ushort binSize )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var rect = region.ToRectPI();
            ValidateRegion( im.Size(), rect );
            int outLength = GetBinCountForHistogram( minVal, maxVal, binSize );
            Impl.Util.ValidateOutArray( ref hist, outLength );
            Array.Clear( hist, 0, hist.Length );
            fixed ( ushort* p_im = &im[0, 0] )
            fixed ( int* p_out = &hist[0] )
                HistogramRegionSelectBinW( p_out, p_im, im.Size(), 1, rect, minVal, maxVal, binSize, outLength );
        }

        static unsafe void HistogramMaskSelectBin_Impl( ref int[] hist, float[,] im, byte* p_mask, float minVal, float maxVal, float binSize )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            int outLength = GetBinCountForHistogram( minVal, maxVal, binSize );
            Impl.Util.ValidateOutArray( ref hist, outLength );
            Array.Clear( hist, 0, hist.Length );
            if ( im.Length == 0 ) return;
            fixed ( float* p_im = &im[0, 0] )
            fixed ( int* p_out = &hist[0] )
                HistogramSelectBinF( p_out, p_im, p_mask, im.Size(), 1, &minVal, &maxVal, &binSize, outLength );
        }

        public static unsafe void HistogramRegion( ref int[] hist, float[,] im, Rectangle region, float minVal, float maxVal )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var rect = region.ToRectPI();
            ValidateRegion( im.Size(), rect );
            if ( maxVal < minVal )
                throw new ArgumentOutOfRangeException( $"Argument '{nameof(maxVal)}' must be >= '{nameof(minVal)}'." );
            int bins = (int)Math.Ceiling( maxVal - minVal ) + 1;
            Impl.Util.ValidateOutArray( ref hist, bins );
            Array.Clear( hist, 0, hist.Length );
            fixed ( float* p_im = &im[0, 0] )
            fixed ( int* p_out = &hist[0] )
                HistogramRegionF( p_out, p_im, im.Size(), rect, minVal, maxVal, bins );
        }

        public static unsafe void HistogramRegionSelectBin( ref int[] hist, float[,] im, Rectangle region, float minVal, float maxVal, float binSize )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var rect = region.ToRectPI();
            ValidateRegion( im.Size(), rect );
            int outLength = GetBinCountForHistogram( minVal, maxVal, binSize );
            Impl.Util.ValidateOutArray( ref hist, outLength );
            Array.Clear( hist, 0, hist.Length );
            fixed ( float* p_im = &im[0, 0] )
            fixed ( int* p_out = &hist[0] )
                HistogramRegionSelectBinF( p_out, p_im, im.Size(), 1, rect, minVal, maxVal, binSize, outLength );
        }

        /// <summary>
        /// Adds (or replaces) one entry per nonzero label; p_mask, when given, marks pixels to leave out.
        /// </summary>
        static unsafe void RegionBoundingRectsMask_Impl( ref Dictionary<byte, Rectangle> rects, byte[,] labelIm, byte* p_mask )
        {
            InteropUtils.ValidateNotNull( labelIm, nameof( labelIm ) );
            if ( rects == null ) rects = new Dictionary<byte, Rectangle>();
            if ( labelIm.Length == 0 ) return;
            var distinct = new HashSet<byte>();
            foreach ( byte v in labelIm ) if ( v != 0 ) distinct.Add( v );
            int capacity = Math.Max( 1, distinct.Count );
            var labels = new byte[capacity];
            var boxes = new Rectangle[capacity];
            int count;
            fixed ( byte* p_labels = &labels[0], p_im = &labelIm[0, 0] )
            fixed ( Rectangle* p_rects = &boxes[0] )
                count = RegionBoundingRectsMaskB( p_labels, p_rects, (uint)capacity, p_im, p_mask, labelIm.Size() );
            for ( int i = 0; i < count && i < capacity; ++i )
                rects[labels[i]] = boxes[i];
        }

        /// <summary>
        /// Adds (or replaces) one entry per nonzero label; p_mask, when given, marks pixels to leave out.
        /// </summary>
        static unsafe void RegionBoundingRectsMask_Impl( ref Dictionary<ushort, Rectangle> rects, ushort[,] labelIm, byte* p_mask )
        {
            InteropUtils.ValidateNotNull( labelIm, nameof( labelIm ) );
            if ( rects == null ) rects = new Dictionary<ushort, Rectangle>();
            if ( labelIm.Length == 0 ) return;
            var distinct = new HashSet<ushort>();
            foreach ( ushort v in labelIm ) if ( v != 0 ) distinct.Add( v );
            int capacity = Math.Max( 1, distinct.Count );
            var labels = new ushort[capacity];
            var boxes = new Rectangle[capacity];
            int count;
            fixed ( ushort* p_labels = &labels[0], p_im = &labelIm[0, 0] )
            fixed ( Rectangle* p_rects = &boxes[0] )
                count = RegionBoundingRectsMaskW( p_labels, p_rects, (uint)capacity, p_im, p_mask, labelIm.Size() );
            for ( int i = 0; i < count && i < capacity; ++i )
                rects[labels[i]] = boxes[i];
        }

        /// <summary>
        /// Adds (or replaces) one entry per nonzero label; p_mask, when given, marks pixels to leave out.
        /// </summary>
        static unsafe void RegionBoundingRectsMask_Impl( ref Dictionary<int, Rectangle> rects, int[,] labelIm, byte* p_mask )
        {
            InteropUtils.ValidateNotNull( labelIm, nameof( labelIm ) );
            if ( rects == null ) rects = new Dictionary<int, Rectangle>();
            if ( labelIm.Length == 0 ) return;
            var distinct = new HashSet<int>();
            foreach ( int v in labelIm ) if ( v != 0 ) distinct.Add( v );
            int capacity = Math.Max( 1, distinct.Count );
            var labels = new int[capacity];
            var boxes = new Rectangle[capacity];
            int count;
            fixed ( int* p_labels = &labels[0], p_im = &labelIm[0, 0] )
            fixed ( Rectangle* p_rects = &boxes[0] )
                count = RegionBoundingRectsMaskI( p_labels, p_rects, (uint)capacity, p_im, p_mask, labelIm.Size() );
            for ( int i = 0; i < count && i < capacity; ++i )
                rects[labels[i]] = boxes[i];
        }

        /// <summary>
        /// Adds (or replaces) one entry per nonzero label; p_mask, when given, marks pixels to leave out.
        /// </summary>
        static unsafe void RegionBoundingRectsMask_Impl( ref Dictionary<uint, Rectangle> rects, uint[,] labelIm, byte* p_mask )
        {
            InteropUtils.ValidateNotNull( labelIm, nameof( labelIm ) );
            if ( rects == null ) rects = new Dictionary<uint, Rectangle>();
            if ( labelIm.Length == 0 ) return;
            var distinct = new HashSet<uint>();
            foreach ( uint v in labelIm ) if ( v != 0 ) distinct.Add( v );
            int capacity = Math.Max( 1, distinct.Count );
            var labels = new uint[capacity];
            var boxes = new Rectangle[capacity];
            int count;
            fixed ( uint* p_labels = &labels[0], p_im = &labelIm[0, 0] )
            fixed ( Rectangle* p_rects = &boxes[0] )
                count = RegionBoundingRectsMaskU( p_labels, p_rects, (uint)capacity, p_im, p_mask, labelIm.Size() );
            for ( int i = 0; i < count && i < capacity; ++i )
                rects[labels[i]] = boxes[i];
        }

        /// <summary>
        /// Count-weighted spread of the pixel values under pIm (8- or 16-bit), through the histogram
        /// form of Variance; mean receives the mean value.
        /// </summary>
        static unsafe double Variance( IntPtr pIm, Size imSize, TypeCode type, out double mean )
        {
            InteropUtils.ValidateNotNull( pIm, nameof( pIm ) );
            long n = (long)imSize.Width * imSize.Height;
            int[] hist;
            switch ( type )
            {
                case TypeCode.Byte:
                    {
                        hist = new int[byte.MaxValue + 1];
                        byte* p = (byte*)pIm.ToPointer();
                        for ( long i = 0; i < n; ++i ) hist[p[i]]++;
                        break;
                    }
                case TypeCode.UInt16:
                    {
                        hist = new int[ushort.MaxValue + 1];
                        ushort* p = (ushort*)pIm.ToPointer();
                        for ( long i = 0; i < n; ++i ) hist[p[i]]++;
                        break;
                    }
                default:
                    throw new ArgumentException( "Variance supports 8- and 16-bit pixels only.", nameof( type ) );
            }
            return Variance( hist, out mean );
        }

        /// <summary>
        /// results gets one row per label value 0..max label, holding min, mean and max of data under
        /// that label.
        /// </summary>
        public static void MinMeanMaxByLabel( ref float[,] results, float[,] data, int[,] labelIm ) { MinMeanMaxMaskByLabel( ref results, data, labelIm, null ); }

        public static unsafe void MinMeanMaxMaskByLabel( ref float[,] results, float[,] data, int[,] labelIm, byte[,] mask )
        {
            InteropUtils.ValidateNotNull( data, nameof( data ) );
            InteropUtils.ValidateSizeMatches( data, labelIm, nameof( data ), nameof( labelIm ) );
            if ( mask != null ) InteropUtils.ValidateSizeMatches( data, mask, nameof( data ), nameof( mask ) );
            int rows = 1;
            foreach ( int v in labelIm )
            {
                if ( v < 0 ) throw new ArgumentException( "Labels must not be negative.", nameof( labelIm ) );
                if ( v + 1 > rows ) rows = v + 1;
            }
            Impl.Util.ValidateOutArrayAndClear( ref results, new Size( 3, rows ) );
            if ( data.Length == 0 ) return;
            fixed ( float* p_out = &results[0, 0], p_data = &data[0, 0] )
            fixed ( int* p_labels = &labelIm[0, 0] )
            fixed ( byte* p_mask = mask )
                MinMeanMaxByLabelFI( p_out, p_data, p_labels, mask == null ? null : p_mask, data.Size(), (uint)rows );
        }

        public static void MinMeanMaxByLabel( ref float[,] results, byte[,] data, ushort[,] labelIm ) { MinMeanMaxMaskByLabel( ref results, data, labelIm, null ); }

        public static unsafe void MinMeanMaxMaskByLabel( ref float[,] results, byte[,] data, ushort[,] labelIm, byte[,] mask )
        {
            InteropUtils.ValidateNotNull( data, nameof( data ) );
            InteropUtils.ValidateSizeMatches( data, labelIm, nameof( data ), nameof( labelIm ) );
            if ( mask != null ) InteropUtils.ValidateSizeMatches( data, mask, nameof( data ), nameof( mask ) );
            int rows = 1;
            foreach ( ushort v in labelIm ) if ( v + 1 > rows ) rows = v + 1;
            Impl.Util.ValidateOutArrayAndClear( ref results, new Size( 3, rows ) );
            if ( data.Length == 0 ) return;
            fixed ( float* p_out = &results[0, 0] )
            fixed ( byte* p_data = &data[0, 0] )
            fixed ( ushort* p_labels = &labelIm[0, 0] )
            fixed ( byte* p_mask = mask )
                MinMeanMaxByLabelBW( p_out, p_data, p_labels, mask == null ? null : p_mask, data.Size(), (uint)rows );
        }

        /// <summary>
        /// image holds imSize pixels of samplesPerPixel interleaved byte samples. minMax receives the
        /// minimum of each sample over region (under mask, when given) followed by the maximums.
        /// </summary>
        public static unsafe void MinMaxForRegion( ref byte[] minMax, byte[] image, Size imSize, int samplesPerPixel, Rectangle region, byte[,] mask = null )
        {
            InteropUtils.ValidateNotNull( image, nameof( image ) );
            InteropUtils.ValidatePositive( samplesPerPixel, nameof( samplesPerPixel ), "MinMaxForRegion" );
            if ( image.Length < (long)imSize.Width * imSize.Height * samplesPerPixel * sizeof( byte ) )
                throw new ArgumentException( "image is smaller than imSize in MinMaxForRegion" );
            var rect = region.ToRectPI();
            ValidateRegion( imSize.ToSizePI(), rect );
            if ( mask != null && ( mask.GetLength( 0 ) != region.Height || mask.GetLength( 1 ) != region.Width ) )
                throw new ArgumentException( "mask must be the size of region in MinMaxForRegion" );
            Impl.Util.ValidateOutArray( ref minMax, 2 * samplesPerPixel );
            fixed ( byte* p_im = &image[0] )
            fixed ( byte* p_out = &minMax[0] )
            fixed ( byte* p_mask = mask )
                MinMaxForRegionB( p_out, p_im, imSize.ToSizePI(), (uint)samplesPerPixel, rect, mask == null ? null : p_mask );
        }

        /// <summary>
        /// image holds imSize pixels of samplesPerPixel interleaved ushort samples. minMax receives the
        /// minimum of each sample over region (under mask, when given) followed by the maximums.
        /// </summary>
        public static unsafe void MinMaxForRegion( ref ushort[] minMax, byte[] image, Size imSize, int samplesPerPixel, Rectangle region, byte[,] mask = null )
        {
            InteropUtils.ValidateNotNull( image, nameof( image ) );
            InteropUtils.ValidatePositive( samplesPerPixel, nameof( samplesPerPixel ), "MinMaxForRegion" );
            if ( image.Length < (long)imSize.Width * imSize.Height * samplesPerPixel * sizeof( ushort ) )
                throw new ArgumentException( "image is smaller than imSize in MinMaxForRegion" );
            var rect = region.ToRectPI();
            ValidateRegion( imSize.ToSizePI(), rect );
            if ( mask != null && ( mask.GetLength( 0 ) != region.Height || mask.GetLength( 1 ) != region.Width ) )
                throw new ArgumentException( "mask must be the size of region in MinMaxForRegion" );
            Impl.Util.ValidateOutArray( ref minMax, 2 * samplesPerPixel );
            fixed ( byte* p_im = &image[0] )
            fixed ( ushort* p_out = &minMax[0] )
            fixed ( byte* p_mask = mask )
                MinMaxForRegionW( p_out, (ushort*)p_im, imSize.ToSizePI(), (uint)samplesPerPixel, rect, mask == null ? null : p_mask );
        }

        /// <summary>
        /// image holds imSize pixels of samplesPerPixel interleaved short samples. minMax receives the
        /// minimum of each sample over region (under mask, when given) followed by the maximums.
        /// </summary>
        public static unsafe void MinMaxForRegion( ref short[] minMax, byte[] image, Size imSize, int samplesPerPixel, Rectangle region, byte[,] mask = null )
        {
            InteropUtils.ValidateNotNull( image, nameof( image ) );
            InteropUtils.ValidatePositive( samplesPerPixel, nameof( samplesPerPixel ), "MinMaxForRegion" );
            if ( image.Length < (long)imSize.Width * imSize.Height * samplesPerPixel * sizeof( short ) )
                throw new ArgumentException( "image is smaller than imSize in MinMaxForRegion" );
            var rect = region.ToRectPI();
            ValidateRegion( imSize.ToSizePI(), rect );
            if ( mask != null && ( mask.GetLength( 0 ) != region.Height || mask.GetLength( 1 ) != region.Width ) )
                throw new ArgumentException( "mask must be the size of region in MinMaxForRegion" );
            Impl.Util.ValidateOutArray( ref minMax, 2 * samplesPerPixel );
            fixed ( byte* p_im = &image[0] )
            fixed ( short* p_out = &minMax[0] )
            fixed ( byte* p_mask = mask )
                MinMaxForRegionS( p_out, (short*)p_im, imSize.ToSizePI(), (uint)samplesPerPixel, rect, mask == null ? null : p_mask );
        }

        /// <summary>
        /// image holds imSize pixels of samplesPerPixel interleaved float samples. minMax receives the
        /// minimum of each sample over region (under mask, when given) followed by the maximums.
        /// </summary>
        public static unsafe void MinMaxForRegionAsFloat( ref float[] minMax, byte[] image, Size imSize, int samplesPerPixel, Rectangle region, byte[,] mask = null )
        {
            InteropUtils.ValidateNotNull( image, nameof( image ) );
            InteropUtils.ValidatePositive( samplesPerPixel, nameof( samplesPerPixel ), "MinMaxForRegionAsFloat" );
            if ( image.Length < (long)imSize.Width * imSize.Height * samplesPerPixel * sizeof( float ) )
                throw new ArgumentException( "image is smaller than imSize in MinMaxForRegionAsFloat" );
            var rect = region.ToRectPI();
            ValidateRegion( imSize.ToSizePI(), rect );
            if ( mask != null && ( mask.GetLength( 0 ) != region.Height || mask.GetLength( 1 ) != region.Width ) )
                throw new ArgumentException( "mask must be the size of region in MinMaxForRegionAsFloat" );
            Impl.Util.ValidateOutArray( ref minMax, 2 * samplesPerPixel );
            fixed ( byte* p_im = &image[0] )
            fixed ( float* p_out = &minMax[0] )
            fixed ( byte* p_mask = mask )
                MinMaxForRegionF( p_out, (float*)p_im, imSize.ToSizePI(), (uint)samplesPerPixel, rect, mask == null ? null : p_mask );
        }

        /// <summary>
        /// minMax receives the minimum and the maximum of im over region (under mask, when given).
        /// </summary>
        public static unsafe void MinMaxForRegion( ref byte[] minMax, byte[,] im, Rectangle region, byte[,] mask = null )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var rect = region.ToRectPI();
            ValidateRegion( im.Size(), rect );
            if ( mask != null && ( mask.GetLength( 0 ) != region.Height || mask.GetLength( 1 ) != region.Width ) )
                throw new ArgumentException( "mask must be the size of region in MinMaxForRegion" );
            Impl.Util.ValidateOutArray( ref minMax, 2 );
            fixed ( byte* p_im = &im[0, 0], p_out = &minMax[0] )
            fixed ( byte* p_mask = mask )
                MinMaxForRegionB( p_out, p_im, im.Size(), 1, rect, mask == null ? null : p_mask );
        }

        /// <summary>
        /// vals receives min, mean and max of im under mask, where mask covers the region of its own
        /// size at location.
        /// </summary>
        public static unsafe void MinMeanMaxForRegion( ref float[] vals, byte[,] im, byte[,] mask, Point location )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            var rect = new RectanglePI( location.X, location.Y, mask.GetLength( 1 ), mask.GetLength( 0 ) );
            ValidateRegion( im.Size(), rect );
            Impl.Util.ValidateOutArray( ref vals, 3 );
            fixed ( byte* p_im = &im[0, 0] )
            fixed ( float* p_out = &vals[0] )
            fixed ( byte* p_mask = &mask[0, 0] )
                MinMeanMaxForRegionB( p_out, p_im, im.Size(), rect, p_mask );
        }

        /// <summary>
        /// means receives, per layer, the mean of cube under mask, where mask covers the region of its
        /// own size at location.
        /// </summary>
        public static unsafe void MeanByLayerForRegion( ref float[] means, byte[,,] cube, byte[,] mask, Point location )
        {
            InteropUtils.ValidateNotNull( cube, nameof( cube ) );
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            var rect = new RectanglePI( location.X, location.Y, mask.GetLength( 1 ), mask.GetLength( 0 ) );
            ValidateRegion( cube.Size(), rect );
            Impl.Util.ValidateOutArray( ref means, (int)cube.Layers() );
            if ( means.Length == 0 ) return;
            fixed ( byte* p_im = &cube[0, 0, 0] )
            fixed ( float* p_out = &means[0] )
            fixed ( byte* p_mask = &mask[0, 0] )
                MeanByLayerForRegionB( p_out, p_im, cube.Size(), cube.Layers(), rect, p_mask );
        }

        /// <summary>
        /// stats receives the STAT_ITEM_COUNT statistics (indexed by STAT) of im under mask, where mask
        /// covers the region of its own size at location.
        /// </summary>
        public static unsafe void StatisticsForRegion( ref double[] stats, byte[,] im, byte[,] mask, Point location )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            var rect = new RectanglePI( location.X, location.Y, mask.GetLength( 1 ), mask.GetLength( 0 ) );
            ValidateRegion( im.Size(), rect );
            Impl.Util.ValidateOutArray( ref stats, STAT_ITEM_COUNT );
            fixed ( byte* p_im = &im[0, 0] )
            fixed ( double* p_out = &stats[0] )
            fixed ( byte* p_mask = &mask[0, 0] )
                StatisticsForRegionB( p_out, p_im, im.Size(), rect, p_mask );
        }

        public static void BrightestChannel( ref byte[,] outIm, byte[,,] cube ) { SelectChannel( ref outIm, cube, CHANNELSELECTIONTYPES.Brightest ); }
        public static void DimmestChannel( ref byte[,] outIm, byte[,,] cube ) { SelectChannel( ref outIm, cube, CHANNELSELECTIONTYPES.Dimmest ); }
        public static void MedianChannel( ref byte[,] outIm, byte[,,] cube ) { SelectChannel( ref outIm, cube, CHANNELSELECTIONTYPES.Median ); }

        /// <summary>
        /// Per pixel, the brightest, dimmest or median value over the layers of cube.
        /// </summary>
        static unsafe void SelectChannel( ref byte[,] outIm, byte[,,] cube, CHANNELSELECTIONTYPES type )
        {
            InteropUtils.ValidateNotNull( cube, nameof( cube ) );
            Impl.Util.ValidateOutArray( ref outIm, new Size( cube.GetLength( 1 ), cube.GetLength( 0 ) ) );
            if ( cube.Length == 0 ) return;
            fixed ( byte* p_out = &outIm[0, 0], p_im = &cube[0, 0, 0] )
                SelectChannelB( p_out, p_im, cube.Size(), cube.Layers(), type );
        }

        /// <summary>
        /// minMax receives the minimum and the maximum of im over region (under mask, when given).
        /// </summary>
        public static unsafe void MinMaxForRegion( ref ushort[] minMax, ushort[,] im, Rectangle region, byte[,] mask = null )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var rect = region.ToRectPI();
            ValidateRegion( im.Size(), rect );
            if ( mask != null && ( mask.GetLength( 0 ) != region.Height || mask.GetLength( 1 ) != region.Width ) )
                throw new ArgumentException( "mask must be the size of region in MinMaxForRegion" );
            Impl.Util.ValidateOutArray( ref minMax, 2 );
            fixed ( ushort* p_im = &im[0, 0], p_out = &minMax[0] )
            fixed ( byte* p_mask = mask )
                MinMaxForRegionW( p_out, p_im, im.Size(), 1, rect, mask == null ? null : p_mask );
        }

        /// <summary>
        /// vals receives min, mean and max of im under mask, where mask covers the region of its own
        /// size at location.
        /// </summary>
        public static unsafe void MinMeanMaxForRegion( ref float[] vals, ushort[,] im, byte[,] mask, Point location )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            var rect = new RectanglePI( location.X, location.Y, mask.GetLength( 1 ), mask.GetLength( 0 ) );
            ValidateRegion( im.Size(), rect );
            Impl.Util.ValidateOutArray( ref vals, 3 );
            fixed ( ushort* p_im = &im[0, 0] )
            fixed ( float* p_out = &vals[0] )
            fixed ( byte* p_mask = &mask[0, 0] )
                MinMeanMaxForRegionW( p_out, p_im, im.Size(), rect, p_mask );
        }

        /// <summary>
        /// means receives, per layer, the mean of cube under mask, where mask covers the region of its
        /// own size at location.
        /// </summary>
        public static unsafe void MeanByLayerForRegion( ref float[] means, ushort[,,] cube, byte[,] mask, Point location )
        {
            InteropUtils.ValidateNotNull( cube, nameof( cube ) );
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            var rect = new RectanglePI( location.X, location.Y, mask.GetLength( 1 ), mask.GetLength( 0 ) );
            ValidateRegion( cube.Size(), rect );
            Impl.Util.ValidateOutArray( ref means, (int)cube.Layers() );
            if ( means.Length == 0 ) return;
            fixed ( ushort* p_im = &cube[0, 0, 0] )
            fixed ( float* p_out = &means[0] )
            fixed ( byte* p_mask = &mask[0, 0] )
                MeanByLayerForRegionW( p_out, p_im, cube.Size(), cube.Layers(), rect, p_mask );
        }

        /// <summary>
        /// stats receives the STAT_ITEM_COUNT statistics (indexed by STAT) of im under mask, where mask
        /// covers the region of its own size at location.
        /// </summary>
        public static unsafe void StatisticsForRegion( ref double[] stats, ushort[,] im, byte[,] mask, Point location )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            var rect = new RectanglePI( location.X, location.Y, mask.GetLength( 1 ), mask.GetLength( 0 ) );
            ValidateRegion( im.Size(), rect );
            Impl.Util.ValidateOutArray( ref stats, STAT_ITEM_COUNT );
            fixed ( ushort* p_im = &im[0, 0] )
            fixed ( double* p_out = &stats[0] )
            fixed ( byte* p_mask = &mask[0, 0] )
                StatisticsForRegionW( p_out, p_im, im.Size(), rect, p_mask );
        }

        public static void BrightestChannel( ref ushort[,] outIm, ushort[,,] cube ) { SelectChannel( ref outIm, cube, CHANNELSELECTIONTYPES.Brightest ); }
        public static void DimmestChannel( ref ushort[,] outIm, ushort[,,] cube ) { SelectChannel( ref outIm, cube, CHANNELSELECTIONTYPES.Dimmest ); }
        public static void MedianChannel( ref ushort[,] outIm, ushort[,,] cube ) { SelectChannel( ref outIm, cube, CHANNELSELECTIONTYPES.Median ); }

        /// <summary>
        /// Per pixel, the brightest, dimmest or median value over the layers of cube.
        /// </summary>
        static unsafe void SelectChannel( ref ushort[,] outIm, ushort[,,] cube, CHANNELSELECTIONTYPES type )
        {
            InteropUtils.ValidateNotNull( cube, nameof( cube ) );
            Impl.Util.ValidateOutArray( ref outIm, new Size( cube.GetLength( 1 ), cube.GetLength( 0 ) ) );
            if ( cube.Length == 0 ) return;
            fixed ( ushort* p_out = &outIm[0, 0], p_im = &cube[0, 0, 0] )
                SelectChannelW( p_out, p_im, cube.Size(), cube.Layers(), type );
        }

        /// <summary>
        /// minMax receives the minimum and the maximum of im over region (under mask, when given).
        /// </summary>
        public static unsafe void MinMaxForRegion( ref float[] minMax, float[,] im, Rectangle region, byte[,] mask = null )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            var rect = region.ToRectPI();
            ValidateRegion( im.Size(), rect );
            if ( mask != null && ( mask.GetLength( 0 ) != region.Height || mask.GetLength( 1 ) != region.Width ) )
                throw new ArgumentException( "mask must be the size of region in MinMaxForRegion" );
            Impl.Util.ValidateOutArray( ref minMax, 2 );
            fixed ( float* p_im = &im[0, 0], p_out = &minMax[0] )
            fixed ( byte* p_mask = mask )
                MinMaxForRegionF( p_out, p_im, im.Size(), 1, rect, mask == null ? null : p_mask );
        }

        /// <summary>
        /// vals receives min, mean and max of im under mask, where mask covers the region of its own
        /// size at location.
        /// </summary>
        public static unsafe void MinMeanMaxForRegion( ref float[] vals, float[,] im, byte[,] mask, Point location )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            var rect = new RectanglePI( location.X, location.Y, mask.GetLength( 1 ), mask.GetLength( 0 ) );
            ValidateRegion( im.Size(), rect );
            Impl.Util.ValidateOutArray( ref vals, 3 );
            fixed ( float* p_im = &im[0, 0] )
            fixed ( float* p_out = &vals[0] )
            fixed ( byte* p_mask = &mask[0, 0] )
                MinMeanMaxForRegionF( p_out, p_im, im.Size(), rect, p_mask );
        }

        /// <summary>
        /// means receives, per layer, the mean of cube under mask, where mask covers the region of its
        /// own size at location.
        /// </summary>
        public static unsafe void MeanByLayerForRegion( ref float[] means, float[,,] cube, byte[,] mask, Point location )
        {
            InteropUtils.ValidateNotNull( cube, nameof( cube ) );
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            var rect = new RectanglePI( location.X, location.Y, mask.GetLength( 1 ), mask.GetLength( 0 ) );
            ValidateRegion( cube.Size(), rect );
            Impl.Util.ValidateOutArray( ref means, (int)cube.Layers() );
            if ( means.Length == 0 ) return;
            fixed ( float* p_im = &cube[0, 0, 0] )
            fixed ( float* p_out = &means[0] )
            fixed ( byte* p_mask = &mask[0, 0] )
                MeanByLayerForRegionF( p_out, p_im, cube.Size(), cube.Layers(), rect, p_mask );
        }

        /// <summary>
        /// stats receives the STAT_ITEM_COUNT statistics (indexed by STAT) of im under mask, where mask
        /// covers the region of its own size at location.
        /// </summary>
        public static unsafe void StatisticsForRegion( ref double[] stats, float[,] im, byte[,] mask, Point location )
        {
            InteropUtils.ValidateNotNull( im, nameof( im ) );
            InteropUtils.ValidateNotNull( mask, nameof( mask ) );
            var rect = new RectanglePI( location.X, location.Y, mask.GetLength( 1 ), mask.GetLength( 0 ) );
            ValidateRegion( im.Size(), rect );
            Impl.Util.ValidateOutArray( ref stats, STAT_ITEM_COUNT );
            fixed ( float* p_im = &im[0, 0] )
            fixed ( double* p_out = &stats[0] )
            fixed ( byte* p_mask = &mask[0, 0] )
                StatisticsForRegionF( p_out, p_im, im.Size(), rect, p_mask );
        }

        public static void BrightestChannel( ref float[,] outIm, float[,,] cube ) { SelectChannel( ref outIm, cube, CHANNELSELECTIONTYPES.Brightest ); }
        public static void DimmestChannel( ref float[,] outIm, float[,,] cube ) { SelectChannel( ref outIm, cube, CHANNELSELECTIONTYPES.Dimmest ); }
        public static void MedianChannel( ref float[,] outIm, float[,,] cube ) { SelectChannel( ref outIm, cube, CHANNELSELECTIONTYPES.Median ); }

        /// <summary>
        /// Per pixel, the brightest, dimmest or median value over the layers of cube.
        /// </summary>
        static unsafe void SelectChannel( ref float[,] outIm, float[,,] cube, CHANNELSELECTIONTYPES type )
        {
            InteropUtils.ValidateNotNull( cube, nameof( cube ) );
            Impl.Util.ValidateOutArray( ref outIm, new Size( cube.GetLength( 1 ), cube.GetLength( 0 ) ) );
            if ( cube.Length == 0 ) return;
            fixed ( float* p_out = &outIm[0, 0], p_im = &cube[0, 0, 0] )
                SelectChannelF( p_out, p_im, cube.Size(), cube.Layers(), type );
        }

    }
}