using System;
using System.Linq;

using Mango;
using Mango.Data;

using Dralaren.Acquisition;

using Scanner.Data;

namespace Scanner.Acquisition
{
    #region FocusInfoMakerBF

    /// <summary>
    ///     Brightfield implementation of <see cref = "FocusInfoMaker"/>.
    /// </summary>
    public class FocusInfoMakerBF : FocusInfoMaker
    {
        #region Public functions

        /// <summary>
        ///     Constructor for <see cref="FocusInfoMakerBF"/>.
        /// </summary>
        /// <param name="scanner"> The scanner to use.</param>
        /// <param name="sampleMask"> The mask of the sample.</param>
        /// <param name="proto"> The protocol to use.</param>
        /// <param name="sharpnessTabulator">
        ///     The focus automator grabber used to find the next focus point.
        /// </param>
        /// <param name="focusInfo">
        ///     <see cref="FocusInfo"/>  containing focus points.
        /// </param>
        /// <param name="toFolder"> Name of the destination folder.</param>
        /// <param name="promoteIslands"> Zero to force autofocus on all tiles.</param>
        public FocusInfoMakerBF(
            IVectorizedSlideScanner scanner,
            MonoImageWithExtent<byte> sampleMask,
            Protocol proto,
            AutoFocusBase.ITabulateSharpnesses sharpnessTabulator,
            FocusInfo focusInfo,
            string toFolder,
            bool promoteIslands)
                : 
            base(
                sampleMask, 
                GridSpacingMicrons(scanner, proto), 
                MaxErrorMicrons(scanner, proto), 
                HeightMapUsesCurvature(proto), 
                MaxReadingCount(proto), 
                EdgeInsetMm(), 
                InvalidReadingInsetMm(), 
                sharpnessTabulator, 
                focusInfo, 
                EImagingMode.im_Brightfield, 
                proto.SampleIsTMA, 
                OutlierCheckIndex, 
                OutlierMicrons, 
                MinSuccessfulMapReadings(),
                promoteIslands)
        {
            // The base constructor has already run with every mapping parameter, so the
            // destination folder is the only state set after it; per-instance settings belong in
            // the base call instead.
            SetFolder(toFolder);
        }

        #endregion

        #region Private functions

        /// <summary>
        ///     Index of site average to check for outliers.
        /// </summary>
        static protected int OutlierCheckIndex
        {
            // returns the configurable outlier check index value for brightfield imaging
            get
            {
                // Read on every access, so a configuration change takes effect for the next maker
                // built; the brightfield index is kept separate from the fluorescence one.
                return ConfigHelperBase.FocusOutlierCheckIndexBF;
            }
        }

        /// <summary>
        ///     Threshold of outlier distance from mean, in microns.
        /// </summary>
        static protected  double OutlierMicrons
        {
            // returns the configurable value for the threshold for outlier microns
            get
            {
                // Brightfield and fluorescence share this threshold, so changing the setting moves
                // outlier rejection for both modes at once.
                return ConfigHelperBase.FocusOutlierThresholdMicrons;
            }
        }

        /// <summary>
        ///     Distance that autofocus points are inset from TMA sample edge for BF imaging.
        /// </summary>
        /// <returns>
        ///     The distance that autofocus points are inset from TMA sample edge for BF imaging.
        /// </returns>
        static private double EdgeInsetMm()
        {
            // return the edge inset
            return ConfigHelperBase.FocusInfoEdgeInsetMm;
        }

        /// <summary>
        ///     Max distance that autofocus points (in source FocusInfo) may be inset from edges of
        ///     tissue samples.
        /// </summary>
        /// <returns>
        ///     The Max distance that autofocus points (in source FocusInfo) may be inset from edges of 
        ///     tissue samples.
        /// </returns>
        static private double InvalidReadingInsetMm()
        {
            // return the invalid reading inset
            return ConfigHelperBase.FocusInfoInvalidReadingInsetMm;
        }

        /// <summary>
        ///     Min number of successful map readings.
        /// </summary>
        /// <returns> The min number of successful map readings.</returns>
        static private int MinSuccessfulMapReadings()
        {
            // return the min successful map readings
            return ConfigHelperBase.MinSuccessfulFocusMapReadings;
        }

        #endregion

    }

    #endregion

    #region FocusInfoMakerFL

    /// <summary>
    ///     Fluorescence implementation of <see cref = "FocusInfoMaker"/>.
    /// </summary>
    public class FocusInfoMakerFL : FocusInfoMaker
    {
        #region Public functions

        /// <summary>
        ///     Constructor for FLfocusMaker.
        /// </summary>
        /// <param name="scanner"> The scanner to use.</param>
        /// <param name="sampleMask"> The mask of the sample.</param>
        /// <param name="proto"> The protocol to use.</param>
        /// <param name="sharpnessTaker">
        ///     The focus automator grabber used to find the next focus point.
        /// </param>
        /// <param name="focusInfo"> <see cref="FocusInfo"/>  containing focus points.</param>
        /// <param name="toFolder"> Name of the destination folder.</param>
        /// <param name="promoteIslands"> Zero to force autofocus on all tiles.</param>
        public FocusInfoMakerFL(
            IVectorizedSlideScanner scanner,
            MonoImageWithExtent<byte> sampleMask,
            Protocol proto,
            AutoFocusBase.ITabulateSharpnesses sharpnessTaker,
            FocusInfo focusInfo,
            string toFolder,
            bool promoteIslands)
                : 
            base(
                sampleMask, 
                GridSpacingMicrons(scanner, proto), 
                MaxErrorMicrons(scanner, proto), 
                HeightMapUsesCurvature(proto), 
                MaxReadingCount(proto), 
                EdgeInsetMm(), 
                InvalidReadingInsetMm(), 
                sharpnessTaker, 
                focusInfo, 
                EImagingMode.im_Fluorescence, 
                proto.SampleIsTMA, 
                OutlierCheckIndex, 
                OutlierMicrons, 
                MinSuccessfulMapReadings(),
                promoteIslands)
        {
            // The base constructor has already run with every mapping parameter, so only the
            // destination folder is set afterwards.
            SetFolder(toFolder);
        }

        #endregion

        #region Private functions

        /// <summary>
        ///     Index of site average to check for outliers.
        /// </summary>
        static private int OutlierCheckIndex
        {
            // returns the configurable outlier check index value for fluorescent imaging
            get
            {
                // Fluorescence reads its own outlier check index, while the threshold, insets and
                // minimum readings come from the same settings brightfield uses.
                return ConfigHelperBase.FocusOutlierCheckIndexFL;
            }
        }

        /// <summary>
        ///     Threshold of outlier distance from mean, in microns.
        /// </summary>
        static private double OutlierMicrons
        {
            // returns the configurable value for the threshold for outlier microns
            get
            {
                // The same threshold also sets the coplanarity tolerance when drift sites are
                // chosen during acquisition, so tuning it affects more than map building.
                return ConfigHelperBase.FocusOutlierThresholdMicrons;
            }
        }

        /// <summary>
        ///     Distance that autofocus points are inset from TMA sample edge for FL imaging.
        /// </summary>
        /// <returns>
        ///     The distance that autofocus points are inset from TMA sample edge for FL imaging.
        /// </returns>
        static private double EdgeInsetMm()
        {
            // return the edge inset
            return ConfigHelperBase.FocusInfoEdgeInsetMm;
        }

        /// <summary>
        ///     Max distance that autofocus points (in source FocusInfo) may be inset from edges of
        ///     tissue samples.
        /// </summary>
        /// <returns>
        ///     The Max distance that autofocus points (in source FocusInfo) may be inset from edges of 
        ///     tissue samples.
        /// </returns>
        static private double InvalidReadingInsetMm()
        {
            // return the invalid reading inset
            return ConfigHelperBase.FocusInfoInvalidReadingInsetMm;
        }

        /// <summary>
        ///     Min number of successful map readings.
        /// </summary>
        /// <returns> The min number of successful map readings.</returns>
        static private int MinSuccessfulMapReadings()
        {
            // return the min successful map readings
            return ConfigHelperBase.MinSuccessfulFocusMapReadings;
        }

        #endregion

    }

    #endregion
}
