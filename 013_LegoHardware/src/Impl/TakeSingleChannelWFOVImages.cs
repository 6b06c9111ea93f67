/*
 * Implements a single-channel live-view taker at the 10X objective, using the full sensor area and
 * brightfield camera settings. SetupForAcquisition does nothing, and AcquireAtCurrentLocation
 * returns null. Dropped-frame recovery passes only the exception's dropped-frame count to the base
 * class.
 */
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Hardware.Impl;
using Size = System.Drawing.Size;

namespace Lego.Hardware.Impl
{
    internal class TakeSingleChannelWFOVImages : TakeImagesBase<LegoSlideScanner>, ILiveViewTaker<ushort[,]>
    {
        private float m_exposure;
        /// <summary>
        /// Passes Rectangle.Empty as the sensor region and 2 as the resample binning to the base.
        /// </summary>
        public TakeSingleChannelWFOVImages(LegoSlideScanner scanner, IlluminationManager illum,
            TriggerManager trigger, ITriggeredImagingSensor sensor, float exposureMs)
            : base(scanner, illum, trigger, sensor, LegoResolutionHelper.Objective10XName, System.Drawing.Rectangle.Empty, 2)
        {
            this.m_exposure = exposureMs;

        }

        #region PROPERTIES

        /// <summary>
        /// The brightfield settings are reported as the camera settings for images from this taker.
        /// </summary>
        protected override CameraSettings CameraSettings
        {
            get { return BrightfieldCameraSettings; }
        }

        #endregion

        #region METHODS

        public void SetupForAcquisition()
        {
        }

        public ushort[,] AcquireAtCurrentLocation()
        {
            return null;
		}

        #region Droped Frame Recovery:

        public bool RecoverAfterDroppedFrame(ImagingSensorDroppedFrameException exception)
        {
            // Returns whatever the base count-based recovery reports.
            return base.RecoverAfterDroppedFrame(exception.DroppedFrameCount);
        }
        #endregion
        #endregion

    }
}
