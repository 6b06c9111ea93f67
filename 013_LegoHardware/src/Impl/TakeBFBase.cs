/*
 * Shared base for brightfield takers on the Lego scanner. It resolves the exposure once, at
 * construction, and builds the hardware setup steps: objective with the brightfield filter at the
 * Clear truck position, brightfield imaging mode, and lamp source, delay and pulse length. A
 * subclass can append one extra LCTF step through LctfSetupAction. The sensor region passed to the
 * base is Rectangle.Empty.
 */
namespace Lego.Hardware.Impl
{
    #region Using Directives

    using Lego.Data;
    using Mango.Data;
    using Scanner.Data;
    using Scanner.Hardware;
    using Scanner.Hardware.Impl;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using Dralaren.Acquisition;

    #endregion

    internal abstract class TakeBFBase
        : TakeImagesBase<LegoSlideScanner>
    {
        /// <summary>
        /// Exposure in milliseconds, fixed in the constructor and used as the lamp pulse length.
        /// </summary>
        protected float m_exposureMs;

        public TakeBFBase(
            LegoSlideScanner scanner,
            IlluminationManager illum,
            TriggerManager trigger,
            ITriggeredImagingSensor sensor,
            string objectiveName,
            byte binning,
            float? exposureMs)
            : base(
                  scanner,
                  illum,
                  trigger,
                  sensor,
                  objectiveName,
                  Rectangle.Empty,
                  binning)
        {
            // The body runs after the base constructor, so GetExposure reads the m_objective that
            // the base constructor left.
            m_exposureMs = GetExposure((exposureMs));
        }

        protected override CameraSettings CameraSettings => BrightfieldCameraSettings;

        // always true. 
        protected override bool NormalizeBinningResults => true;


        /// <summary>
        /// Null means no LCTF step. An override returns an action that SetupActions appends after
        /// the five standard steps.
        /// </summary>
        protected virtual Action LctfSetupAction => null;

        protected Action[] SetupActions
        {
            get
            {
                // A new array is built on every read, so a subclass's LctfSetupAction is evaluated
                // each time this property is read.
                var result = new List<Action>()
                {
                    () =>
                    {
                        m_scanner.SetObjectiveFilterAndLctfTruck(m_objective.Name, m_scanner.ScopeInfo.BrightfieldFilter, TunableFilterPosition.Clear);
                    },
                    () =>  m_scanner.SetupForImagingMode(EImagingMode.im_Brightfield),
                    () => m_illumination.Source = IlluminationManager.LightSource.BrightFieldLamp,
                    () => m_illumination.PostPulseDelayMs = ConfigHelperBase.BrightfieldLampPostPulseDelayMs,
                    () => m_illumination.ExposureMs = m_exposureMs
                };

                if(LctfSetupAction != null)
                    result.Add(LctfSetupAction);

                return result.ToArray();
            }
            
        }

        /// <summary>
        /// An explicit exposure always wins. Otherwise the objective's nominal magnification
        /// selects a configured default. For example, null with a 20x objective returns
        /// BrightfieldExposure20x, while a 40x objective reaches the throw.
        /// </summary>
        private float GetExposure(float? exposureMs)
        {
            if (exposureMs.HasValue)
                return exposureMs.Value;

            var mag = m_objective.IntNominalMag();
            switch (mag)
            {
                case 4:
                    return ConfigHelper.BrightfieldExposure4x;
                case 10:
                    return ConfigHelper.BrightfieldExposure10x;
                case 20:
                    return ConfigHelper.BrightfieldExposure20x;
            }

            throw new ArgumentException(Properties.Resources.ERROR_UNSUPPORTED_OBJECTIVE);
        }
    }
}
