/*
 * Takes single mono images at a list of stage positions, with the LCTF tuned to a stored
 * wavelength and the given filter pair in place. AcquireAndProject first sets, in parallel, the
 * objective, filter pair and LCTF truck, the epifluorescence mode and the lamp settings. It then
 * tunes the LCTF and moves to the first location. Finally it returns a lazy sequence that takes
 * one plane per location, with up to three recovery attempts each.
 */
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Hardware.Impl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Hardware.Impl
{
    //=================================
    //TakeBFMonoWithEpiFilter definition
    //=================================
    internal class TakeBFMonoWithEpiFilter : TakeBFBase
    {
        /// <summary>
        /// Both values are fixed at construction and read only during setup.
        /// </summary>
        private FilterPair m_filterPair;
        private float m_excitationNm;

        //=================================
        //constructor
        //=================================
        public TakeBFMonoWithEpiFilter(LegoSlideScanner scanner,
            IlluminationManager illumination, TriggerManager trigger,
            ITriggeredImagingSensor sensor, string logFileName, byte gain, 
            FilterPair filterPair, float excitationNm, float? testImageExposureMs)
            : base(scanner, illumination, trigger, sensor, logFileName, gain, testImageExposureMs)
        {
            m_filterPair = filterPair;
            m_excitationNm = excitationNm;
        }

        //=================================
        //LctfSetupAction
        //=================================
        protected override Action LctfSetupAction
        {
            get
            {
                // The debug trace is written each time the property is read, not when the returned
                // action runs.
                FenteRia.Log.TraceDebug("Mono image using LCTF={0} nm", m_excitationNm);
                return () => { m_scanner.SelectWavelengthUsingLCTF(m_excitationNm); };
            }
        }

        //=================================
        //AcquireAndProject
        //=================================
        public IEnumerable<T> AcquireAndProject<T>(List<FenteRia.PointD_3D> xy,
            Func<Scanner.Data.ImagePipelineInfo, T> project)
        {
            if (xy == null)
                throw new ArgumentNullException("xy");

            // This list is used in place of SetupActions. It places the tunable filter on the
            // emission side and takes the exposure from m_exposureMs.
            ParallelTaskRunner.RunAsParallelTasks(new List<Action>()
            {
                () => { m_scanner.SetObjectiveFilterAndLctfTruck(m_objective.Name, m_filterPair, TunableFilterPosition.EmissionSide); },
                () => { m_scanner.SetupForImagingMode(EImagingMode.Epifluorescence); },
                () => { m_illumination.Source = IlluminationManager.LightSource.MercuryAndLampTransmission; },
                () => { m_illumination.PostPulseDelayMs = ConfigHelperBase.BrightfieldLampPostPulseDelayMs; },
                () => { m_illumination.ExposureMs = m_exposureMs; }
            }, true);

            // Invokes the action from LctfSetupAction, so m_excitationNm is selected only after
            // the parallel setup has finished.
            LctfSetupAction();

            // xy must hold at least one location. This first move happens eagerly, before the
            // caller enumerates.
            m_scanner.MoveToXYZ(xy.First());

            // Deferred: each enumeration of the result moves and acquires again, one plane per
            // location, in list order.
            return xy.Select((loc) =>
            {
                for (int tryCount = 0; tryCount < 3; tryCount++)
                {
                    try
                    {
                        //Call the setup method to set the stage for the acquisition.  If sensor trouble, try again after
                        //a forced recovery
                        m_scanner.MoveToXYZ(loc);

                        return AcquirePlanes<T>(1, m_exposureMs, project).First();
                    }
                    catch (Scanner.Data.ImagingSensorDroppedFrameException sde)
                    {
                        // On a successful recovery the loop retries the same location; otherwise
                        // the sensor exception is rethrown.
                        if (!RecoverAfterDroppedFrame(sde.DroppedFrameCount))
                            throw sde;
                    }
                    catch (Scanner.Data.AcquisitionSequenceStalledException aee)
                    {
                        if (!RecoverFromStalledAcquisitionSequence(aee.PendingCameraFrameCount))
                            throw aee;
                    }
                }

                // Reached only when three attempts each failed and each recovery reported success.
                throw new Dralaren.Acquisition.ImagingSensorException(
                    "Imaging sensor error durning acquisition.");
            });
        } //End AcquireAndProject
    } //End TakeBFMonoWithEpiFilter definition
}
