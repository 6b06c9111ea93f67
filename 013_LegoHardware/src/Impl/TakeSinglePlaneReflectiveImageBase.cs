/*
 * Base for single-plane reflective captures. Setup selects the red brightfield LED, applies the
 * stored exposure and the label LED post-pulse delay, and sets single-frame triggering. It then
 * moves to each site in turn and captures one plane there, converting it through the caller's
 * projection. AcquireAndProject runs this setup before AcquireImpl. Subclasses can override
 * AcquisitionSetup to change the illumination.
 */
using System.Collections.Generic;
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
    internal abstract class TakeSinglePlaneReflectiveImageBase : TakeImagesBase<LegoSlideScanner>
    {
        protected float m_exposure;
        public TakeSinglePlaneReflectiveImageBase(
            LegoSlideScanner scanner,
            IlluminationManager illum,
            TriggerManager trigger,
            ITriggeredImagingSensor sensor,
            string objectiveName,
            byte resampleBinning,
            float exposure) :
            base(scanner, illum, trigger, sensor, objectiveName, System.Drawing.Rectangle.Empty, resampleBinning)
        {
            m_exposure = exposure;
            // LightSource has a private setter, so within this class only the constructor sets it.
            LightSource = IlluminationManager.LightSource.BrightfieldLedRed;

        }
        protected IlluminationManager.LightSource LightSource { get; private set; }

        public List<T> AcquireAndProject<T>(List<PointD_3D> sites, ImagePipelineDelegate<T> projection)
        {
            AcquisitionSetup();
            return AcquireImpl(sites, projection);
        }
        #region -- PROTECTED --

        /// <summary>
        /// Must run before AcquireImpl, which relies on the illumination and trigger state set
        /// here.
        /// </summary>
        protected virtual void AcquisitionSetup()
        {
            m_illumination.Source = LightSource;
            m_illumination.ExposureMs = m_exposure;
            m_illumination.PostPulseDelayMs = ConfigHelperBase.LabelLEDPostPulseDelayMs;
            m_trigger.ConfigureSingleFrame();

        }
        /// <summary>
        /// Calling this directly skips setup and uses whatever illumination is currently
        /// configured.
        /// </summary>
        protected List<T> AcquireImpl<T>(List<PointD_3D> sites, ImagePipelineDelegate<T> projection)
        {
            List<T> ret = new List<T>();
            foreach (var s in sites)
            {
                m_scanner.MoveToXYZ(s);
                // Exactly one plane per site, so the result list lines up with sites.
                ret.AddRange(AcquirePlanes(1, m_exposure, p => projection(p)));
            }
            return ret;
        }
        #endregion
    }
}
