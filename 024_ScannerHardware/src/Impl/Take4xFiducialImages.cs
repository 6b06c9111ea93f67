/*
 * Runs a single-plane reflective capture that reuses the base class capture flow, with a fixed
 * objective name and an exposure given by the caller. AcquisitionSetup runs the fluorescence-mode
 * setup and the objective, brightfield filter and tunable-filter placement as parallel tasks. It
 * then applies the label-LED post-pulse delay and the exposure to the illumination, and only after
 * that hands off to the base setup.
 */
using System;
using Dralaren.Acquisition;
using Dralaren.Acquisition.Impl;
using Scanner.Data;

namespace Scanner.Hardware.Impl
{
    /// <summary>
    /// Take 4 areal images, no stripping.
    /// </summary>
    /// <typeparam name="ScannerType">Type that provides the Acquisition Methods</typeparam>
    internal class Take4xFiducialImages<ScannerType> : TakeSinglePlaneReflectiveImageBase<ScannerType>
        where ScannerType : VectorizedSlideScanner
    {
        /// <summary>
        /// Images with the objective the setup selects, unbinned.
        /// </summary>
        public Take4xFiducialImages(ScannerType scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor, float expMs)
            : base(scanner, illum, trigger, sensor, StringTable.Get(-524042239), 1, expMs)
        {
        }

        protected override Mango.Data.CameraSettings CameraSettings => ReflectiveCameraSettings;

        protected void ConfigureIllumination()
        {
            m_illumination.PostPulseDelayMs = ConfigHelperBase.LabelLEDPostPulseDelayMs;
            m_illumination.ExposureMs = m_exposure;
        }

        protected override void AcquisitionSetup()
        {
            #region Parallelize setup tasks

            Scanner.Data.ParallelTaskRunner.RunAsParallelTasks(new Action[]
                {
                    () =>
                    {
                        m_scanner.SetupForImagingMode(Mango.Data.EImagingMode.im_Fluorescence);
                    },
                    () =>
                    {
                        // Uses the same objective name string that the constructor passes to the
                        // base, and places the tunable filter between the condenser and the stage.
                        m_scanner.SetObjectiveFilterAndLctfTruck(StringTable.Get(-524042239), m_scanner.ScopeInfo.BrightfieldFilter, TunableFilterPosition.BetweenCondensorAndStage);
                    }
                }, true);

            #endregion

            // Runs after the scanner tasks and before base.AcquisitionSetup, so the illumination
            // delay and exposure are already set when the base setup runs.
            ConfigureIllumination();
            base.AcquisitionSetup();
        }
    }
}
