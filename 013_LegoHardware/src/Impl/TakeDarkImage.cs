/*
 * Takes one dark frame with the blank objective selected. The constructor uses the
 * lowest-magnification objective and fixes a byte that replaces the third field of the fluorescent
 * camera settings. Acquire sets the exposure, selects the blank objective, puts the trigger in
 * single-frame mode and returns the projection of one plane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scanner.Hardware.Impl;
using Dralaren.Acquisition;
using Mango.Data;
using Scanner.Hardware.Communication;
using System.Drawing;

namespace Lego.Hardware.Impl
{
    //=================================
    //TakeDarkImage definition
    //=================================
    internal class TakeDarkImage : TakeImagesBase<LegoSlideScanner>
    {
        private byte m_darkValue;

        //=================================
        //constructor
        //=================================
        public TakeDarkImage(LegoSlideScanner scanner,
            IlluminationManager illumination, 
            TriggerManager trigger, ITriggeredImagingSensor sensor, bool high)
            : base(scanner, illumination, trigger, sensor, GetLowestPowerObjectiveName(scanner),
            Rectangle.Empty, 1)
        {
            //Set the dark value
            m_darkValue = (byte)(high ? 14 : 12);
        }

        //=================================
        //CameraSettings
        //=================================
        protected override CameraSettings CameraSettings
        {
            get
            {
                // Copies the fluorescent settings but swaps in m_darkValue as the third argument.
                // It also passes 1 in the last slot, where the column taker passes
                // FrameAverageCount.
                CameraSettings settings = FluorescentCameraSettings;
                return new CameraSettings(settings.Gain,
                    settings.Offset,
                    m_darkValue,
                    settings.Speed,
                    settings.Binning,
                    settings.ROI,
                    1);
            }
        }

        //=================================
        //Acquire
        //=================================
        public T Acquire<T>(float exposureMs, Func<Scanner.Data.ImagePipelineInfo, T> project)
        {
            m_illumination.ExposureMs = exposureMs;
            m_scanner.SelectBlankObjective();
            m_trigger.ConfigureSingleFrame();

            // One plane is requested, so index 0 is the only result.
            return AcquirePlanes<T>(1, exposureMs, project)[0];
        }

        //============================================================
        //return the name of the objective with the lowest nominal magnification
        //============================================================
        private static string GetLowestPowerObjectiveName(LegoSlideScanner scanner)
        {
            IEnumerable<Objective> objectives = scanner.ScopeInfo.Objectives;

            // Sorts by ascending NominalMag, so objectives of 4, 10 and 40 give the name of the 4.
            // orderby is stable, so a tie keeps list order. An empty objective list makes First()
            // throw.
            return (from obj in objectives
                    orderby obj.NominalMag
                    select obj).First().Name;
        }
    }
}
