using System.Linq;
using Mango.Data;

namespace Lego.Data
{
    public partial class BFCompensation
    {
        /// <summary>
        /// A rendering of the objective's shading reference (the label reference when it was taken
        /// with this objective, else the first stored spectral reference), with its acquisition
        /// date and exposures; null when the objective has no reference.
        /// </summary>
        public RenderedReference GetRenderedReference(string objName, bool simple)
        {
            return PerformActionOnShadingReference(objName,
                cube => new RenderedReference(RenderSelectedReference(cube, simple), cube.Info.AcquiredTime,
                    cube.Info.SpectralSegments.ExposureTimes().ToArray()),
                image => new RenderedReference(RenderSelectedReference(image, simple), image.Info.AcquiredTime,
                    (float[])image.Info.ExposureMs.Clone()));
        }

        /// <summary>
        /// The same rendering as a three-plane byte cube; null when the objective has no reference.
        /// </summary>
        public byte[,,] GetRenderedReferenceAsCube(string objName, bool simple)
        {
            return PerformActionOnShadingReference(objName,
                cube => RenderCubeToByteArray(cube, simple),
                image => RenderImageToByteArray(image, simple));
        }
    }
}
