/*
 * Variant of the reflective live-view taker that places the filter truck at the color wheel
 * instead of the LCTF. Everything else comes from ReflectiveLiveViewTaker, including the LED
 * chosen from the constructor's color and the acquisition and dropped-frame paths.
 */
namespace Lego.Hardware.Impl
{
    #region Using Directives

    using Scanner.Data;
    using Scanner.Hardware;
    using Scanner.Hardware.Impl;
    using Dralaren.Acquisition;
    using System;
    using Lego.Data;
    using Mango.Data;

    #endregion

    internal class ReflectiveWFOVLiveViewTaker : ReflectiveLiveViewTaker
    {
        public ReflectiveWFOVLiveViewTaker(
            LegoSlideScanner scanner,
            IlluminationManager illum,
            TriggerManager trigger,
            ITriggeredImagingSensor sensor,
            string objectiveName,
            byte binning,
            float exposureMs,
            ColorWheelColor color)
            : base(scanner, illum, trigger, sensor, objectiveName, binning, exposureMs, color)
        {
        }

        protected override void AcquisitionSetup()
        {
            // Only defers to the base; this variant adds no acquisition setup of its own.
            base.AcquisitionSetup();
        }
        
        /// <summary>
        /// Called to make sure all of the hardware is in the proper configuration to take an image
        /// </summary>
        public override void SetupForAcquisition()
        {
            ParallelTaskRunner.RunAsParallelTasks(
                new Action[]
                {
                    () => 
                    { 
                        // This is the one real difference from the base setup:
                        // TunableFilterPosition.Colorwheel rather than Lctf.
                        m_scanner.SetObjectiveFilterAndLctfTruck(m_objective.Name, m_scanner.ScopeInfo.BrightfieldFilter,  TunableFilterPosition.Colorwheel); 
                    },  
                    () => { m_scanner.SetupForImagingMode(EImagingMode.im_Fluorescence); } 
                },
                true);

            // Illumination ExposureMs is set to this taker's exposure so the pulse matches the camera.
            m_trigger.ConfigureSingleFrame();
            m_illumination.ExposureMs = m_exposure;
            // The source and post-pulse delay match the base class; only the order of the
            // assignments differs.
            m_illumination.Source = LightSourceColor;
            m_illumination.PostPulseDelayMs = ConfigHelperBase.BrightfieldLampPostPulseDelayMs;
        }
    }
}
