using FenteRia;
using Dralaren.Acquisition;
using System;
using System.Collections.Generic;

namespace Scanner.Data
{
    /// <summary>
    /// Checks the Brightfield tissue/background scans against known ranges
    /// to determine if AutoRange calibration values got out of bounds.
    /// </summary>
    public class BFSignalLevelChecker
    {
        ///Summmary
        ///Brightfield gain depends on the running mode:
        /// (0--auto, bright range, low range),
        /// (1--balanced, ),  
        /// (2--sensitive)
        ///
        ///Color calibration is done in a balanced mode of 0. We want to validate 
        ///the tissue signal (blue,green,red,clear) is in range when the gain is 0 (Balanced Range) for autoMode.
        ///The the tissueLowRange and tissueBrightRange values are good examples of in-range tissue signal levels
        /// for Balanced Range mode (0), as are the ImagesDigitalGainBrightRange and tissueCameraGainBrightRange values.
        ///      
        /// It turns out that the scan of the streaked fluorescent background is not color 
        ///balanced because it only produces UV  (the visible background is weak and not robust 
        ///across labs) so we have no possibility to balance it.  Instead we need an alternative way to 
        ///validate that the red,green,blue, and clear photodiode values are in the allowed range.  In 
        ///the fluorescent background the red,green, blue,gain values must be limited based on 
        ///range of the fluorescent background scan.
        ///
        ///Least,Mean,AvgMin,and AvgMax are present for the red,green, blue,and clear background. To 
        ///validate we mostly worry about maximum photodiode values so we should use AvgMax values
        ///

        ///Dictionary key is ColorWheelColor
        ///Clear and Blue photodiodes are weak. It is better to screen for < 250
        /// rather than saturation.
        Dictionary<ColorWheelColor, Range<ushort>> normalRangeLimits = new Dictionary<ColorWheelColor, Range<ushort>>
        {
            { ColorWheelColor.RED, new Range<ushort>(1500,   4094)},
            { ColorWheelColor.GREEN, new Range<ushort>(1500, 4094)},
            { ColorWheelColor.BLUE, new Range<ushort>(1500,  4094)},
            { ColorWheelColor.CLEAR, new Range<ushort>(4095, 4095)}
        };

        /// <summary>
        /// Bright range swaps the roles: red, green and blue may only read 1 to 250, while clear
        /// must reach 1500 to 4094.
        /// </summary>
        Dictionary<ColorWheelColor, Range<ushort>> brightRangeLimits = new Dictionary<ColorWheelColor, Range<ushort>>
        {
            { ColorWheelColor.RED, new Range<ushort>(1,  250)},
            { ColorWheelColor.GREEN, new Range<ushort>(1,  250)},
            { ColorWheelColor.BLUE, new Range<ushort>(1,  250)},
            { ColorWheelColor.CLEAR, new Range<ushort>(1500, 4094)}
        };


        /// <summary>
        /// Each call returns a new Range, so callers never share or change one instance.
        /// </summary>
        public Range<ushort> CameraRangeColor
        {
            get { return new Range<ushort>(2500, 3800); }
        }

        /// <summary>
        /// Spectral cameras accept a wider low end than color ones (1000 against 2500); both top
        /// out at 3800.
        /// </summary>
        public Range<ushort> CameraRangeSpectral
        {
            get { return new Range<ushort>(1000, 3800); }
        }



        /// <summary>
        /// Returns the SignalLevel Range for a given color and mode.
        /// </summary>
        /// <param name="color"></param>
        /// <param name="isBrightRange">Mode</param>
        /// <returns></returns>
        public Range<ushort> PhotodiodeRange(ColorWheelColor color, bool isBrightRange)
        {
            // A color missing from the chosen table makes the dictionary indexer throw
            // KeyNotFoundException; all four ColorWheelColor keys appear in both tables.
            return GetRangeLimits(isBrightRange)[color];
        }

        private Dictionary<ColorWheelColor, Range<ushort>> GetRangeLimits(bool isBrightRange)
        {
            if (isBrightRange) return this.brightRangeLimits;
            return this.normalRangeLimits;
        }
    }
}
