using System;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Hardware.Impl
{
    //=================================
    //TakeBFHpZSeriesBase definition
    //=================================
    internal abstract partial class TakeBFHpZSeriesBase : TakeBFBase
    {
        //=================================
        //AcquireAndProject
        //=================================
        public List<T> AcquireAndProject<T>(FenteRia.PointD xy, double zMicrons,
            double spanMicrons, int imageCount, Func<Scanner.Data.ImagePipelineInfo, T> project)
        {
            // The z given here is both the stage target and the start of the trigger's z series,
            // so the two always begin on the same plane.
            FenteRia.PointD_3D xyz = new FenteRia.PointD_3D(xy, zMicrons);

            try
            {
                // Setup actions and the first move run together, and the retry loop below moves to
                // the same point again, so a retry always starts from the first plane.
                Scanner.Data.ParallelTaskRunner.RunAsParallelTasks(
                    SetupActions.Concat(new Action[] { () => { m_scanner.MoveToXYZ(xyz); } }).ToArray(), true);

                //Call the acquisition loop to collect the images.  If sensor trouble, try again after
                //a forced recovery
                int tryCount = 0;
                // Only recovered failures count toward MaxSensorTries; a failed recovery rethrows
                // the original exception at once.
                while (tryCount < MaxSensorTries)
                {
                    try
                    {
                        //Move to correct x, y and z for the first plane.
                        m_scanner.MoveToXYZ(xyz);

                        //Convert z span in microns to steps.
                        int spanZSteps = (int)(Math.Round(m_scanner.ZCountsPerMicron * spanMicrons));
                        // The start is converted by Stage while the span uses ZCountsPerMicron, so
                        // both must agree on counts per micron or the series ends off its planned
                        // z.
                        int startZsteps = Stage.GetZCounts(zMicrons); //Convert z microns to counts

                        //Set the trigger mode to z series.
                        m_trigger.ConfigureZSeriesTrigger(imageCount,
                            startZsteps, spanZSteps);

                        // A successful run returns here, and the finally block still resets the
                        // trigger to single frame.
                        return AcquirePlanes<T>(imageCount, m_exposureMs, project);
                    }
                    catch (Scanner.Data.ImagingSensorDroppedFrameException sde)
                    {
                        if (RecoverAfterDroppedFrame(sde.DroppedFrameCount))
                            tryCount++;
                        else
                            throw sde;
                    }
                    catch (Scanner.Data.AcquisitionSequenceStalledException aee)
                    {
                        if (RecoverFromStalledAcquisitionSequence(aee.PendingCameraFrameCount))
                            tryCount++;
                        else
                            throw aee;
                    }
                }

                // Reached only when every allowed try recovered but none produced the images.
                throw new Dralaren.Acquisition.ImagingSensorException(
                    "Imaging sensor error durning acquisition.");
            }
            finally
            {
                //return the trigger object to single mode
                m_trigger.ConfigureSingleFrame();
            }
        } //End AcquireAndProject
    }
}
