/*
 * Defines the acquisition contract layered on ISlideScanner: read-only hardware and calibration
 * properties, camera-settings builders, fluorescence auto-exposure, reference, cube, Z-series,
 * strip and live-view acquisition, and stage and filter control. Most image-returning methods are
 * generic over a projection supplied by the caller, so the caller gets back a List<T> of its own
 * type rather than raw images. VectorizedAcquisitionState names the phases an acquisition can be
 * in.
 */
using System;
using System.Collections.Generic;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using System.Drawing;
using Scanner.Data;
using Scanner.Hardware;

namespace Scanner.Acquisition
{
    /// <summary>
    /// Projection hook that maps one ImagePipelineInfo to the caller's result type T; the generic
    /// Take methods return a List&lt;T&gt; built from these results.
    /// </summary>
    public delegate T ImagePipelineDelegate<T>(ImagePipelineInfo image);

    /// <summary>
    /// Idle is the first member, so an uninitialised field of this type reads as Idle.
    /// </summary>
    public enum VectorizedAcquisitionState
    {
        Idle,
        Starting,
        Busy,
        Exposing,
        Glowing
    }

    /// <summary>
    /// Provides all of the necessary interfaces for acquiring data with a scanner. Inherits ISlideScanner.
    /// </summary>
    public interface IVectorizedSlideScanner : ISlideScanner
    {
        // Properties
        ICompensateDrift DriftCompensationStrategy { get; }

        Rectangle VirtualSensorPatch { get; }
        int XYStageSettleTimeMs { get; }
        int ZStageSettleTimeMs { get; }

        Size CorrectedSensorPatchSize { get; }

        ITriggeredImagingSensor TriggeredImagingSensor { get; }

        // Specify the type of camera which is being used
        SensorType CameraType { get; }

        FluorescenceLampType FLLampType { get; }

        InstrumentType InstrumentType { get; }

        // the type of LCTF attached to this microscope
        TunableFilterType TunableFilterType { get; }

        IEnumerable<string> FiltersExcludedFromEpiImaging { get; }

        // The grey level of the shading reference image obtained from the white target.
        ushort ShadingWhitePoint { get; }

        byte RenderingWhitePoint { get; }

        // Apply chromatic-based corrections to focus and expose positions.
        IChromaticFocusHelper ChromaticFocusHelper { get; }

        // -- common imaging methods

        CameraSettings GetBrightfieldScanSettings();

        /// <summary>
        /// Unlike GetBrightfieldScanSettings, fluorescent settings take resolution, spectral band
        /// and an image region of interest as inputs.
        /// </summary>
        CameraSettings GetFluorescentScanSettings(AcqResolution resolution, SpectralSegmentBasis band, Rectangle imageRoi);

        CameraSettings GetDefaultFluorescentCameraSettings();

        void ConfigureAfterConnect();

        // -- FL methods

        float[] AutoExposeLabel(float? maxExpMs, int artifactRegionIndex);

        /// <summary>
        /// The gain parameter defaults to FLCameraGain.Normal, and Auto, FromCameraSettings and
        /// High share that value, so passing any of them is the same as omitting the argument; a
        /// null maxExpMs leaves the exposure without a caller cap.
        /// </summary>
        float AutoExposeFL(AcqResolution resolution, ExcitedFilterPair filter, Rectangle imageRoi, float? maxExpMs, double ignoreSatPopFrac, double fsMargin, FLCameraGain gain = FLCameraGain.Normal);
        /// <summary>
        /// The MSI variant takes SpectralSegmentRules instead of one ExcitedFilterPair and returns
        /// a float paired with an int rather than a bare float.
        /// </summary>
        Pair<float, int> AutoExposeFLMsi(AcqResolution resolution, SpectralSegmentRules rules, Rectangle imageRoi, float? maxExpMs, double ignoreSatPopFrac, double fsMargin);

        /// <summary>
        /// Reference cubes are keyed by objective name and take no resolution or ROI, unlike
        /// TakeFLCubes below.
        /// </summary>
        List<ICube> TakeFLCubeReferences(List<PointD_3D> sites, string objectiveName, SpectralSegmentRules rules, float exposureMs);

        List<ICube> TakeFLCubes(List<PointD_3D> sites, AcqResolution res, SpectralSegmentRules rules, float exposureMs, Rectangle imageRoi);

        /// <summary>
        /// Takes a single ExcitedFilterPair, whereas the MSI overload on the next line takes
        /// SpectralSegmentRules; both pass each image through the projection.
        /// </summary>
        List<T> TakeFluorescentZSeries<T>(PointD xySite, double zStart, double zStep, int imageCount, AcqResolution resolution, ExcitedFilterPair filterPair, float expMs, bool applyCompensation, ImagePipelineDelegate<T> projection);
        List<T> TakeFluorescentMsiZSeries<T>(PointD xySite, double zStart, double zStep, int imageCount, AcqResolution resolution, SpectralSegmentRules rules, float expMs, bool applyCompensation, ImagePipelineDelegate<T> projection);


        FluorescenceReferenceExtract GetFluorescentScanRowReference(AcqResolution resolution, ExcitedFilterPair filterPair);
        /// <summary>
        /// Uses a Func over StripImagePipelineInfo instead of ImagePipelineDelegate, and takes a
        /// separate failedStripCleanup callback alongside the projection.
        /// </summary>
        List<T> TakeFLStrip<T>(PointD_3D from, double toX, ExcitedFilterPair pair, double overlap, float expMs, AcqResolution resolution, List<Pair<double, double>> xzTable, 
            Func<StripImagePipelineInfo, T> projection, Action failedStripCleanup);

        /// <summary>
        /// Has no projection: each result pairs a raw IntPtr with its FilteredImageInfo metadata,
        /// and gain defaults to FLCameraGain.Normal as in AutoExposeFL.
        /// </summary>
        List<Pair<IntPtr, FilteredImageInfo<ExcitedFilterPair>>> TakeFluorescentReferences(double y, List<Pair<double, double>> xzSites, string objectiveName, ExcitedFilterPair filterPair, float expMs, FLCameraGain gain = FLCameraGain.Normal);
        /// <summary>
        /// The taker yields 2-D ushort arrays; a caller uses ILiveViewTaker's SetupForAcquisition
        /// and then AcquireAtCurrentLocation.
        /// </summary>
        ILiveViewTaker<ushort[,]> FLImageInPlaceTaker(AcqResolution resolution, ExcitedFilterPair excitedfilter, float exposureMs, bool applyCompensation);
        void ResetSensorAfterTimeoutException();
        void SetWideFOVImaging();

        void SelectFLLedPower(FLPowerSelection powerLevel);
        void UpdateTunableFilterToBand(SpectralSegmentRules band);
        void TriggerPendingXZMoves();
        void WaitForXStageMotionComplete();
        void WaitForZStageMotionComplete();
        /// <summary>
        /// waitForTrigger defaults to false.
        /// </summary>
        void MoveToXAtSpeed(double xUserMicrons, double mmPerSec, bool waitForTrigger = false);
    }
}
