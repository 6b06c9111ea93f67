/*
 * Supplies the two coordinate converters that the CoordinateSpace setter installs and
 * CoordinateCalculator exposes. PixelCalculator passes positions, distances and areas through
 * unchanged, while MicronCalculator shifts positions by the sample location and scales lengths by
 * microns per pixel and areas by its square.
 */
using Cyvirel.ClassifierData;
using FenteRia;
using Cyvirel.ImageMath;
using Mango.Data;
using System;
using System.Drawing;

namespace Mango.Views
{
    public partial class SharedRowData
    {
        #region Coordinate-specific metrics
        private class PixelCalculator : ICalculateCoordinates
        {
            public PointD Position( Point a )
            {
                return new PointD( a );
            }
            public PointD Position( PointD a )
            {
                return new PointD( a );
            }
            public double Distance( double a )
            {
                return (double)a;
            }
            public double Area( double a )
            {
                return (double)a;
            }
            /// <summary>
            /// Density is counted per million square units of area b. For example, 50 objects over
            /// 2,000,000 pixels gives 25.
            /// </summary>
            public double Density( int a, int b )
            {
                return 1000000.0 * a / b;
            }
        }

        private class MicronCalculator : ICalculateCoordinates
        {
            private PointD sampleLocation;
            private double micronsPerPixel;
            private double micronsSq;

            public MicronCalculator( PointD? sampleLocation, double micronsPerPixel )
            {
                this.sampleLocation = sampleLocation == null ? PointD.Empty : sampleLocation.Value;
                this.micronsPerPixel = micronsPerPixel;
                // The factor is squared once here so that Area needs a single multiply. At 0.5
                // microns per pixel it is 0.25.
                this.micronsSq = Math.Pow( this.micronsPerPixel, 2 );
            }
            public PointD Position( Point a )
            {
                return sampleLocation + new SizeD( a ) * micronsPerPixel;
            }
            public PointD Position( PointD a )
            {
                return sampleLocation + new SizeD( a ) * micronsPerPixel;
            }
            public double Distance( double a )
            {
                return a * micronsPerPixel;
            }
            public double Area( double a )
            {
                return a * micronsSq;
            }
            public double Density( int a, int b )
            {
                // The pixel area b is first converted to square microns, so the result is per
                // million square microns. For example, 10 objects over 400,000 pixels at 0.5 µm/px
                // is 100,000 µm², giving 100.
                return 1000000.0 * a / Area( b );
            }
        }
        #endregion
    }
}
