/*
 * Provides single-plane live-view acquisition lit by one colored LED, returning each frame as a
 * ushort[,] array. The constructor fixes the LED from the requested color wheel color.
 * SetupForAcquisition configures the objective, filter truck, imaging mode, trigger and
 * illumination, and is meant to run before AcquireAtCurrentLocation, which images wherever the
 * stage currently is. A dropped frame surfaces from acquisition as
 * ImagingSensorDroppedFrameException, and the caller passes it back through
 * RecoverAfterDroppedFrame.
 */
namespace Lego.Hardware.Impl
{
    #region Using Directives

    using Scanner.Data;
    using Scanner.Hardware;
    using Scanner.Hardware.Impl;
    using Dralaren.Acquisition;
    using System;
    using System.Linq;
    using Lego.Data;
    using Mango.Data;

    #endregion

    internal class ReflectiveLiveViewTaker
        : TakeSinglePlaneReflectiveImageBase,
            ILiveViewTaker<ushort[,]>
    {
        public ReflectiveLiveViewTaker(
            LegoSlideScanner scanner,
            IlluminationManager illum,
            TriggerManager trigger,
            ITriggeredImagingSensor sensor,
            string objectiveName,
            byte binning,
            float exposureMs,
            ColorWheelColor color)
            : base(scanner, illum, trigger, sensor, objectiveName, binning, exposureMs)
        {
            // The LED is resolved once here; to change it later, subclasses must assign
            // LightSourceColor through its protected setter.
            LightSourceColor = GetLedForColor(color);
        }

        protected IlluminationManager.LightSource LightSourceColor { get; set; }

        /// <summary>
        /// Unwraps the dropped-frame count from the exception and hands it to the base overload,
        /// whose result is returned unchanged.
        /// </summary>
        public bool RecoverAfterDroppedFrame(ImagingSensorDroppedFrameException e)
        {
            // base class takes care of recovery in a generic way
            return RecoverAfterDroppedFrame(e.DroppedFrameCount);
        }

        /// <summary>
        /// Acquires a single image plane at the current stage location,
        /// returned as a ushort array.
        /// </summary>
        /// <exception cref="ImagingSensorDroppedFrameException">
        /// Thrown when a frame is dropped from a triggered acquisition.
        /// </exception>
        public ushort[,] AcquireAtCurrentLocation()
        {
            int planesToTake = 1;
            float exposureUs = m_exposure;

            // Requests exactly one plane from the base, converts its pipeline image to a managed
            // array and returns that single result.
            return AcquirePlanes(
                planesToTake,
                exposureUs,
                info => ImageProcessingUtils.GetManagedImage(info))
                .First();
        }

        /// <summary>
        /// Called to make sure all of the hardware is in the proper configuration to take an image
        /// </summary>
        public virtual void SetupForAcquisition()
        {
            // The objective/filter/truck move and the imaging-mode setup are passed to
            // RunAsParallelTasks together; the trigger and illumination settings follow that call.
            ParallelTaskRunner.RunAsParallelTasks(
                new Action[]
                { 
                    () =>
                    { 
                        // Places the truck at the Lctf position, with the scope's brightfield
                        // filter, for this taker's objective.
                        m_scanner.SetObjectiveFilterAndLctfTruck(m_objective.Name, m_scanner.ScopeInfo.BrightfieldFilter, TunableFilterPosition.Lctf);  
                    },  
                    () => { m_scanner.SetupForImagingMode(EImagingMode.im_Fluorescence); }
                },
                true);

            m_trigger.ConfigureSingleFrame();
            m_illumination.Source = LightSourceColor;
            m_illumination.PostPulseDelayMs = ConfigHelperBase.BrightfieldLampPostPulseDelayMs;
            // The lamp pulse length comes from the same m_exposure value that
            // AcquireAtCurrentLocation passes to AcquirePlanes.
            m_illumination.ExposureMs = m_exposure;
        }

        protected override Mango.Data.CameraSettings CameraSettings => BrightfieldCameraSettings;

        /// <summary>
        /// White and any color not listed fall through to the white LED, so an unexpected color
        /// never throws here.
        /// </summary>
        private IlluminationManager.LightSource GetLedForColor(ColorWheelColor color)
        {
            switch (color)
            {
                case ColorWheelColor.Blue:
                    return IlluminationManager.LightSource.Blue;
                case ColorWheelColor.Green:
                    return IlluminationManager.LightSource.Green;
                case ColorWheelColor.Red:
                    return IlluminationManager.LightSource.Red;
                case ColorWheelColor.White:
                default:
                    return IlluminationManager.LightSource.WhiteLed;
            }
        }
    }
}
