/*
 * Records that pass strip images through the pipeline. Each holds the base ImagePipelineInfo
 * values plus the sample extent the strip covers. A brightfield subclass also carries the lamp
 * signal and color-wheel color.
 */
using System.Drawing;
using FenteRia;
using Dralaren.Acquisition;

namespace Scanner.Data
{
    public class StripImagePipelineInfo : ImagePipelineInfo
    {
        public RectangleD SampleExtent;

        public StripImagePipelineInfo(nint image, Size size, int index, ushort offset, RectangleD extent) :
            base(image, size, index, offset)
        {
            SampleExtent = extent;
        }

        /// <summary>
        /// Copies every field, so the brightfield subclass can be built from a plain strip record.
        /// </summary>
        public StripImagePipelineInfo(StripImagePipelineInfo sip) :
            this(sip.Image, sip.ImageSize, sip.ImageIndex, sip.DarkOffset, sip.SampleExtent)
        {
        }
    }

    public class StripImagePipelineInfoBF : StripImagePipelineInfo
    {
        public ushort LampSignal;
        public ColorWheelColor Color;

        public StripImagePipelineInfoBF(StripImagePipelineInfo sip, ushort lamp, ColorWheelColor color) : base(sip)
        {
            LampSignal = lamp;
            Color = color;
        }
    }
}
