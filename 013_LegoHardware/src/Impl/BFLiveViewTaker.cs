using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Lego.Data;
using Scanner.Acquisition;
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Hardware.Impl;
using Dralaren.Acquisition;

namespace Lego.Hardware.Impl
{
    /// <summary>
    /// BrightField class for taking the live view images
    /// </summary>
    internal class BFLiveViewTaker : TakeBFBase, ILiveViewTaker<ushort[,]>
    {
        /// <summary>
        /// Which color will be used for acquisition
        /// </summary>
        private readonly ColorWheelColor m_colorWheelColor;
        public BFLiveViewTaker(LegoSlideScanner scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor, VectorizedTunableFilter tunableFilter, string objName,
            byte binningFactor, ColorWheelColor colorWheelColor, float? exposureMs = null)
            : base(scanner, illum, trigger, sensor, objName, binningFactor, exposureMs)
        {
            // Only the colours listed in BrightFieldColors are accepted, so a fluorescence colour
            // is rejected at construction.
            if (!DataUtilitiesBase.BrightFieldColors.Contains(colorWheelColor))
            {
                throw new ArgumentException("Brightfield color filter specified is not valid for brightfield images.");
            }

            m_colorWheelColor = colorWheelColor;
        }

        /// <summary>
        /// Gets the action to do on the LCTF to set it to desired mode.
        /// </summary>
        protected override Action LctfSetupAction
        {
            get { return () => m_scanner.SelectColorUsingLCTF(this.m_colorWheelColor); }
        }

        /// <summary>
        /// Sets lctf truck in brightfield to correct for with
        /// of chosen field of view
        /// </summary>
        public void SetupForAcquisition()
        {
            // The setup actions run in parallel, and the trigger is configured only after they all
            // complete.
            ParallelTaskRunner.RunAsParallelTasks(SetupActions, true);
            m_trigger.ConfigureSingleFrame();
        }

        /// <summary>
        /// Does acquisition of a single brightfield image in the center FOV
        /// </summary>
        /// <returns>2D array representing a single wavelength of a spectral image cube</returns>
        public ushort[,] AcquireAtCurrentLocation()
        {
            var wave_count = 1;
            var exposure = this.m_exposureMs;
            // One plane is taken at the stored exposure, which may be null when no exposure was
            // passed in.
            IEnumerable<ushort[,]> frames = this.AcquirePlanes(wave_count, exposure, p => ImageProcessingUtils.GetManagedImage(p));
            return frames.First();
        }

        public bool RecoverAfterDroppedFrame(ImagingSensorDroppedFrameException e)
        {
            // Recovery uses only the dropped-frame count from the exception.
            return base.RecoverAfterDroppedFrame(e.DroppedFrameCount);
        }
    }

}
