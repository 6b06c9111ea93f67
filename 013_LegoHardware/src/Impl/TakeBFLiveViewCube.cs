/*
 * Sets up live view by running the base setup, preparing the LCTF palette and selecting its first
 * entry. Each live frame is one cube, taken at the current position and scaled into bytes.
 */
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Hardware;
using Scanner.Hardware.Communication;
using Scanner.Hardware.Impl;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Hardware.Impl
{
    //=================================
    //TakeBFLiveViewCube definition
    //=================================
    internal partial class TakeBFLiveViewCube : TakeBFCubes, ILiveViewTaker<byte[,,]>
    {
        //=================================
        //SetupForAcquisition
        //=================================
        public override void SetupForAcquisition()
        {
            base.SetupForAcquisition();

            m_msiHelper.PrepareLctfPalette();

            m_msiHelper.SelectPaletteEntry(0);
        }

        //=================================
        //AcquireAtCurrentLocation
        //=================================
        public byte[,,] AcquireAtCurrentLocation()
        {
            // The list holds a single PointD_3D.Empty entry, so AcquireImpl yields one cube and
            // First() takes it.
            List<PointD_3D> xyz = new List<PointD_3D>();
            xyz.Add(PointD_3D.Empty);

            var cube = AcquireImpl(xyz, false).First();

            byte[,,] rgb = null;
            // ScaleCube fills rgb through ref. It maps the ushort data against the rendering and
            // shading white points into the 0 to 255 range.
            Cyvirel.ImageMath.Transform.ScaleCube(ref rgb, (ushort[,,])cube.Data,
                m_scanner.RenderingWhitePoint, m_scanner.ShadingWhitePoint, 0, 255, true);
            return rgb;
        }

        /// <summary>
        /// Turns the exception-based call into the base's count-based recovery, passing the number
        /// of frames the sensor reported dropped.
        /// </summary>
        public bool RecoverAfterDroppedFrame(Scanner.Data.ImagingSensorDroppedFrameException e)
        {
            return base.RecoverAfterDroppedFrame(e.DroppedFrameCount);
        }
    }
}
