/*
 * Supplies focus-search data by giving the scanner's height-sensing acquisition a per-image
 * delegate: GetSharpnessReadings scores each image of a Z sweep, while TakeSingleTargetImage grabs
 * one raw 16-bit frame at a 3D point.
 */
using System.Collections.Generic;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Lego.Acquisition;
using Dralaren;
using Scanner.Acquisition;
using Scanner.Data;

namespace Lego.Data
{
    public class HsoSharpnessTaker : AutoFocusBase.ITabulateSharpnesses
    {
        ILegoSlideScanner m_scanner;
        string m_objectiveName;

        public HsoSharpnessTaker(ILegoSlideScanner scanner, string objectiveName)
        {
            SetObjectiveName(objectiveName);
            m_scanner = scanner;
        }

        public string ObjectiveName => m_objectiveName;
        void SetObjectiveName(string value) { m_objectiveName = value; }

        public IEnumerable<AutoFocusBase.SharpnessReading> GetSharpnessReadings(
            PointD xySite, double zStart, double zStep, int imageCount)
        {
            // Each acquired image is reduced to a sharpness reading in the pipeline, so callers
            // get sharpness values rather than pixels.
            ImagePipelineDelegate<AutoFocusBase.SharpnessReading> func = info => ImageProcessingUtils.GetSharpness(info);
            IEnumerable<AutoFocusBase.SharpnessReading> results = m_scanner.TakeHeightSensingImages
                (xySite, zStart, zStep, imageCount, func);
            return results;
        }

        public ushort[,] TakeSingleTargetImage(PointD_3D p)
        {
            ImagePipelineDelegate<ushort[,]> func = info => { return TakeGrayImage16(info); };
            PointD site = p.XY;
            double posZ = p.Z;
            // Goes in the step slot of the call; with one repeat only the image at posZ is
            // requested, and First() throws if none comes back.
            double assumedRange = 20D;
            int repeats = 1;
            return m_scanner.TakeHeightSensingImages(site, posZ, assumedRange, repeats, func).First();
        }

        static ushort[,] TakeGrayImage16(ImagePipelineInfo imageInfo)
        {
            // Starts null and is filled by reference from the pipeline's native image and its
            // size.
            ushort[,] result = null;
            General.FromNative(ref result, imageInfo.Image, imageInfo.ImageSize);
            return result;
        }
    }
}
