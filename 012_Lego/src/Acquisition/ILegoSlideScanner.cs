namespace Lego.Acquisition
{
    using FenteRia;
    using Lego.Data;
    using Scanner.Acquisition;
    using Scanner.Data;
    using System.Collections.Generic;
    using System.Drawing;
    using Mango.Data;
    using Dralaren.Acquisition;
    using Scanner.Hardware;

    /// <summary>
    /// The superset interface containing methods needed by both major GalreRo development (which
    /// works with IVectorizedSlideScanner and IVectorHardwarePlatform) and CD code used in BSM
    /// protocol acquisition.
    /// </summary>
    public interface ILegoSlideScanner : IVectorizedSlideScanner
    {
        void SelectColorUsingLCTF(ColorWheelColor color);
         
        /// <summary>
        /// The new modifier hides the IVectorizedSlideScanner member of the same signature. Calls
        /// made through the base interface type do not reach this declaration.
        /// </summary>
        new List<T> TakeHeightSensingImages<T>(PointD site, // replaces existing
            double startZ, double stepZ, int nImages,
                ImagePipelineDelegate<T> transform);

        /// <summary>
        /// Exposure is an array, so a separate value can be given per channel.
        /// </summary>
        ColorImage<ushort> TakeRawLabelImage(PointD siteXY, float[] exposure);


        /// <summary>
        /// Assumes camera and exposures are set. Sets [Z] so it's in the plane of the portions of 
        /// the specified slide where tissue would be, takes an image, and reports the 
        /// color channel values in the magnified center.
        /// </summary>
        Mango.Data.RgbImageWithExtent TakeLabelImage(PointD siteXY);

        /// <summary>
        ///  Takes the OD 1.0 reference image using fixed exposure and returns result.
        /// </summary>
        /// <param name="maxExpMs">
        /// If not null, optionally return back the autoexposure & take ref image pair if autoexposure does not exceed maxExpMs.
        /// </param>
        Pair<float, int> AutoExposeBFCube(AcqResolution res, SpectralSegmentRules rules,
            Rectangle sensorRoi, float? maxExpMs, double ignoreSatPopFrac, double fsMargin);

        /// <summary>
        /// Take the set of OD 1.0 tissue images to underly the set of BF stack images, overwriting sensor glass artifacts.
        /// </summary>

        List<ICube> TakeBFCubeReferences(List<PointD_3D> sites, string objectiveName,
            SpectralSegmentRules rules, float expMs);

        /// <summary>
        /// convertToOD selects whether the cubes are returned converted to optical density.
        /// </summary>
        List<ICube> TakeBFCubes(List<PointD_3D> sites, string objectiveName,
            Mango.Data.SpectralSegmentRules rules,
            Rectangle imageRoi, byte binning, bool convertToOD);

        /// <summary>
        /// Each site yields one projected result, produced through the caller's projection.
        /// </summary>
        List<T> TakeBFMonoImages<T>(List<PointD_3D> sites, string objectiveName,
            ColorWheelColor color, Rectangle imageRoi, byte binning,
            System.Func<ImagePipelineInfo, T> projection);

        /// <summary>
        /// Take images in the filter turret's current position, setting it to the color argument.
        /// </summary>
        List<T> TakeBFHpZSeries<T>(PointD xySite, ColorWheelColor color, 
            double zStart, double zStep, int imageCount,
            AcqResolution resolution,
            System.Func<ImagePipelineInfo, T> projection);

        /// <summary>
        /// Multispectral variant of TakeBFHpZSeries. Spectral rules replace the single color.
        /// </summary>
        List<T> TakeBFHpMsiZSeries<T>(PointD xySite,
            SpectralSegmentRules rules,
            double zStart, double zStep, int imageCount,
            AcqResolution resolution,
            System.Func<ImagePipelineInfo, T> projection);

        /// <summary>
        /// Returns one byte array of rendered data per site.
        /// </summary>
        List<byte[,,]> TakeRenderedBFImages(List<PointD_3D> sites,
            string objectiveName,
            BFCompensation.ColorFilterSet colorSet,
            Rectangle imageRoi, byte binning);

        /// <summary>
        /// arrayPool defaults to null, so callers may omit it.
        /// </summary>
        List<PelbeTor.Field> TakeRenderedBFFields(List<PointD_3D> sites,
            string objectiveName,
            BFCompensation.ColorFilterSet colorSet,
            Rectangle imageRoi, byte binning,
            IArrayPool<byte> arrayPool=null);
        /// <summary>
        /// Sets exposure, position, and LCTF color; take any subsequent images and you've got a
        /// mono image that can be supplied natively to LiveViewPanel.
        /// </summary>
        ILiveViewTaker<ushort[,]> ReflectiveWFOVMonoInPlaceTaker(float expMs, ColorWheelColor color);
        
        /// <summary>
        /// Unlike ReflectiveWFOVMonoInPlaceTaker, this takes an objective name.
        /// </summary>
        ILiveViewTaker<ushort[,]> ReflectiveMonoInPlaceTaker(string objectiveName, float expMs, ColorWheelColor color);
        
        ILiveViewTaker<ushort[,]> BFMonoInPlaceTaker(string objectiveName, float expMs,
            ColorWheelColor color);

        /// <summary>
        /// Take a fluorescent scan column using the fixed axial stage positions in 
        /// xzSites.
        /// </summary>
        /// <param name="bands">Used to filter turret positions.</param>
        List<T> TakeFluorescentScanColHdr<T>(double scanY, List<Pair<double,double>> xzSites,
            AcqResolution res, SpectralSegmentBasis[] bands, Rectangle roi,
            ImagePipelineDelegate<T> projection);

        /// <summary>
        /// Ends with the stage at the load point, the region whose nominal origin is
        /// LoadPointNominalOrigin.
        /// </summary>
        void ParkSafelyAtLoadPoint();

        LegoCarrierStatus.LegoCarrierType GetCarrierType();

        /// <summary>
        /// layoutVersion selects which flow-cell carrier layout is used; the result is then read
        /// through FlowCellCarrier.
        /// </summary>
        void SetFlowCellCarrier(int layoutVersion);

        LegoCarrierStatus.FlowCellCarrierType FlowCellCarrier { get; }

        BFCompensation BrightfieldReferenceStore { get; }
    }
}
