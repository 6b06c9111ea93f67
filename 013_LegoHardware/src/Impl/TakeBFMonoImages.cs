/*
 * Takes single brightfield mono images, in one LCTF-selected colour, at a list of stage positions.
 * The constructor accepts only brightfield colours. AcquireAndProject runs the shared setup
 * actions in parallel with a move to the first location. It then returns a lazy sequence that, for
 * each location, moves the stage, takes one plane and passes it to the projection. Each location
 * gets up to three attempts when the sensor drops frames or the sequence stalls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Hardware.Impl
{
    //=================================
    //TakeBFMonoImages definition
    //=================================
    internal class TakeBFMonoImages : TakeBFBase
    {
        private readonly Dralaren.Acquisition.ColorWheelColor m_color;

        //=================================
        //constructor
        //=================================
        public TakeBFMonoImages(LegoSlideScanner scanner,
            Scanner.Hardware.Impl.IlluminationManager illumination,
            Scanner.Hardware.Impl.TriggerManager trigger,
            Dralaren.Acquisition.ITriggeredImagingSensor sensor,
            string logFileName, byte gain, 
            Dralaren.Acquisition.ColorWheelColor color,
            float? testImageExposureMs)
                : base(scanner, illumination, trigger, sensor, logFileName, gain, testImageExposureMs)
        {
            // Colours outside BrightFieldColors throw ArgumentException, so m_color always holds a
            // brightfield colour.
            if (!Scanner.Data.DataUtilitiesBase.BrightFieldColors.Contains(color))
                throw new ArgumentException("Color is not supported");

            m_color = color;
        }

        //=================================
        //LctfSetupAction
        //=================================
        protected override Action LctfSetupAction
        {
            get
            {
                // The returned action captures m_color and runs later with the other setup
                // actions, not when the property is read.
                return () => { m_scanner.SelectColorUsingLCTF(m_color); };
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

            // Setup and the move to the first location run together. xy must hold at least one
            // entry, since First() is called on it.
            Scanner.Data.ParallelTaskRunner.RunAsParallelTasks(
                SetupActions.Concat(new Action[] { 
                    () => { m_scanner.MoveToXYZ(xy.First()); }
                }).ToArray(), true);

            // Select is deferred, so nothing below runs until the caller enumerates. Enumerating
            // the result twice acquires every location again.
            return xy.Select((loc) => 
            {
                //Call the setup method to set the stage for the acquisition.  If sensor trouble, try again after
                //a forced recovery
                for (int tryCount = 0; tryCount < 3; tryCount++)
                {
                    try
                    {
                        m_scanner.MoveToXYZ(loc);
                        
                        return AcquirePlanes<T>(1, m_exposureMs, project).First();
                    }
                    catch (Scanner.Data.ImagingSensorDroppedFrameException sde)
                    {
                        // A successful recovery lets the loop retry the same location; a failed
                        // one rethrows the sensor exception.
                        if (!RecoverAfterDroppedFrame(sde.DroppedFrameCount))
                            throw sde;
                    }
                    catch (Scanner.Data.AcquisitionSequenceStalledException aee)
                    {
                        if (!RecoverFromStalledAcquisitionSequence(aee.PendingCameraFrameCount))
                            throw aee;
                    }
                }

                // Reached only after three attempts that each ended in a sensor error followed by
                // a recovery reporting success.
                throw new Dralaren.Acquisition.ImagingSensorException(
                    "Imaging sensor error durning acquisition.");
            });

        } //End AcquireAndProject
    }
}
