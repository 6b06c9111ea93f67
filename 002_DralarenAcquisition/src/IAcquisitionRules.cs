using System; // for Action
using System.Collections.Generic;
using FenteRia; // for IRange
using System.Drawing;
using Mango.Data;

namespace Dralaren.Acquisition
{
   /// <summary>
   /// Tells SettingsChangedEvent handlers which group of rules changed, so they refresh only that
   /// group.
   /// </summary>
   public enum AcquisitionRulesChangeType
   {
      BandsBF,
      BandsFL,
      BandsSetup,
      SnapshotBinning,
      SnapshotROI,
      ExposureRules
   }

   /// <summary>
   /// The interface used to provide data about acquisition rules - cameras settings, 
   /// spectral segments, exposure time ranges, etc.
   /// </summary>
   public interface IAcquisitionRules
   {
      /// <summary>
      /// Raised when any of the acquisition rules have changed.
      /// </summary>
      event Action<AcquisitionRulesChangeType> SettingsChangedEvent;


      /// <summary>
      /// The camera settings to use when acquiring information about
      /// the white reference used for normalization.
      /// </summary>
      CameraSettings WhiteReferenceCameraSettings { get; }

      /// <summary>
      /// The spectrum to use when acquiring information about the
      /// white reference used for normalization.
      /// </summary>
      SpectralSegmentRules[] WhiteReferenceSpectrum { get; }

      /// <summary>
      /// The spectral segments to use when acquiring a monocular setup snapshot.
      /// </summary>
      IEnumerable<SpectralSegmentRules> MonoSetupBands { set; }

      /// <summary>
      /// The spectral segments to use when acquiring a brightfield snapshot.
      /// </summary>
      IEnumerable<SpectralSegmentRules> BrightfieldBands { set; }

      /// <summary>
      ///  The spectral segments to use when acquiring a fluorescence snapshot.
      /// </summary>
      IEnumerable<SpectralSegmentBasis> FluorescenceBands { set; }

      /// <summary>
      /// Determines the percentage of the very brightest pixels to ignore when adjusting
      /// exposure times for fluorescence snapshot and stream imaging.
      /// </summary>
      /// <remarks>
      /// When an exposure time is computed from the top of the intensity histogram this number
      /// is used to deliberately underexpose the acquisition so that one or two intensely bright
      /// pixels do not cause the remaining part of the image to be grossly underexposed.
      /// Since we are acquiring monochromatic images, the error from using such a fractional 
      /// reduction is negligible.
      /// </remarks>
      double IgnoreBrightestPopulationFL { get; set; }

      /// <summary>
      /// The percentage of the maximum permitted intensity to compute as the acquisition
      /// exposure time during fluorescence snapshot and stream imaging.
      /// </summary>
      /// <remarks>
      /// The goal is to get the maximum observed value to be about this percentage of the
      /// greatest intensity available in the hardware.  For example, if the camera's ADUs
      /// are currently set to 14 bits then the greatest observable intensity is 2^14 - 1.  
      /// Thus if we wish to set the exposure so that the maximum observed intensity is 90%
      /// of this maximum possible output, we want to set the exposure time to 0.9 * n, where
      /// n is the exposure time at which the camera outputs the maximum observed intensity.
      /// This has the effect of renormalizing the exposure time assuming that the environment
      /// and the specimen do not change between when the new exposure time is computed and
      /// when subsequent images are acquired.
      /// </remarks>
      double ExposureMarginFL { get; set; }

      /// <summary>
      /// Determines whether fluorescence snapshot and stream images will be acquired with
      /// exposure times computed by histogram analysis or in accord with acquisition rules.
      /// </summary>
      bool AutoExposeFLSnapshots { get; set; }


      /// <summary>
      /// Whether the snapshot to be acquired is monochrome or color.
      /// </summary>
      bool SnapshotIsMono { get; set; }

      /// <summary>
      /// The region of interest over which the snapshot will be acquired.
      /// </summary>
      Rectangle SnapshotROI { set; }

      /// <summary>
      /// The binning with which the snapshot is acquired.
      /// </summary>
      int SnapshotBinning { set; }

      /// <summary>
      /// Gets the camera settings to use when acquiring a snapshot or a stream image.
      /// </summary>
      /// <param name="soss">Whether a snapshot or stream image is being acquired.</param>
      /// <param name="imageMode">The imaging mode of the acquisition.
      /// During MonocularSetup mode, the stream image is not normalized, so the camera
      /// is permitted to run at unity gain for these acquisitions.  In all other modes, 
      /// the camera must run with consistent gain settings to permit correct normalization by the
      /// BackgroundCorrector.</param>
      /// <returns>The CameraSettings for the requested acquisition.</returns>
      CameraSettings CameraSettings(SnapOrStreamStyle soss, EImagingMode imageMode);



      /// <summary>
      /// Sets the maximum permissible exposure time for snapshots and stream images.
      /// </summary>
      /// <remarks>
      /// This is typically used to prevent stream acquisitions from taking excessively
      /// long while adjusting exposure in the quality assessment and during autofocus.
      /// </remarks>
      MaxExposureType MaxExposureLimit { set; }

      /// <summary>
      /// Gets the exposure time range for either snapshot or stream images.
      /// </summary>
      /// <param name="sos">Whether snapshot or stream exposure times are requested.</param>
      ///  <param name="imageMode">The imaging mode of the acquisition. </param>
      /// <returns>The permissible range of exposure times.
      /// The MaxExposureLimit property, if set, influences the return value.</returns>
      IRange<float> ExposureTimeRange(SnapOrStreamStyle sos, EImagingMode imageMode);

      /// <summary>
      /// Gets the SpectralSegments corresponding to the acquisition type.
      /// </summary>
      /// <param name="soss">Whether snapshot or stream bands are requested.</param>
      /// <param name="imageMode">The imaging mode of the acquisition. </param>
      /// <returns>The SpectralSegmentRules of the requested acquisition.</returns>
      SpectralSegmentRules[] SpectralSegments(SnapOrStreamStyle soss, EImagingMode imageMode);
   }
}
