using Cyvirel.ClassifierData;
using Cyvirel.ImageMath;
using Mango.Data;
using System.Collections.Generic;
using System.Drawing;
using Region = Mango.Data.Region;

namespace FenteRia
{
    /// <summary>
    /// Static functions useful for converting classifier outputs into ClassObjectRegion objects.
    /// </summary>
    public static class ClassObjectHelpers
    {
        /// <summary>
        /// Converts a ClassifyResult into a set of ClassObjectRegions. Regions are identified by the byte
        /// contents of the class map, instead of ID.
        /// </summary>
        /// <param name="ClassifyResult">Classifier ouputs from RunClassifier</param>
        /// <param name="minSizePixels">Objects smaller than this size are removed. Set to 0 to keep every object regardless of size.</param>
        /// <returns>A new ClassObjectRegionCollection object, containing segmented object regions from the classifier.</returns>
        public static ClassObjectRegionCollection MakeClassObjects(ClassifyResult classifyResult, int minSizePixels,
            int startObjectId)
        {
            ClassObjectRegionCollection objects = new ClassObjectRegionCollection();
            if (classifyResult == null)
                return objects;
            ushort[,] labelIm = null;
            // Pixels with the value 255 in the class map are treated as background. Neighboring
            // pixels of different classes end up as separate objects.
            Segmentation.LabelImageWithBackground(ref labelIm, classifyResult.m_classMap, (byte)255, true);

            if (minSizePixels > 1)
            {
                Dictionary<ushort, int> regionSizes = null;
                Inspect.RegionSizes(ref regionSizes, labelIm, true);
                // Background is forced to size 0, so it always falls below the threshold and never
                // becomes an object.
                regionSizes[0] = 0; // Blacken the background
                byte[,] sizeMask = null;
                Select.PixelIndexRange(ref sizeMask, labelIm, regionSizes, minSizePixels, int.MaxValue);
                // Relabeling after the size filter makes the labels contiguous again, so the IDs
                // based on startObjectId have no gaps.
                byte[,] filteredMap = (byte[,])classifyResult.m_classMap.Clone();
                for (int y = 0; y < filteredMap.GetLength(0); y++)
                    for (int x = 0; x < filteredMap.GetLength(1); x++)
                        if (sizeMask[y, x] == 0)
                            filteredMap[y, x] = 255;
                Segmentation.LabelImageWithBackground(ref labelIm, filteredMap, (byte)255, true);
            }

            Dictionary<ushort, Rectangle> regionLocs = null;
            Inspect.RegionBoundingRects(ref regionLocs, labelIm);

            ushort[,] region = null;
            foreach (ushort label in regionLocs.Keys)
            {
                Rectangle rect = regionLocs[label];
                // The width is padded to a multiple of 4, matching the alignment used for cell
                // compartments.
                rect.Width = ((rect.Width + 3) / 4) * 4; // CR #3980
                Extent.ExtractRegion(ref region, labelIm, rect);

                byte[,] matchIm = null;
                Select.PixelValue(ref matchIm, region, label);

                // The class is read from one pixel of the object. This is valid because each label
                // covers only one class value.
                Point pt = ShapeInfo.FirstPoint(matchIm);
                byte classNum = classifyResult.m_classMap[pt.Y + rect.Top, pt.X + rect.Left];

                // The label numbering starts at 1, so the first object gets startObjectId.
                var obj = new ClassObjectRegion(
                    new Region(matchIm, rect.Location), startObjectId + label - 1, classifyResult.GetClassInfoFor(classNum));

                objects.AddRegion(obj);
            }

            return objects;
        }

        /// <summary>
        /// Determines the class byte for a given region in a ClassifyResult.
        /// </summary>
        /// <remarks>This function is sloooow. Might want to use MakeLabelImage() outside of a loop and then use manual lookups for efficiency.</remarks>
        /// <param name="classes">Classifier ouputs from RunClassifier.</param>
        /// <param name="region">The object region to retrieve class info for.</param>
        /// <returns>The class byte for the given region.</returns>
        public static byte ObjectClass(this ClassifyResult classes, Region region)
        {
            byte[,] subIm = null;
            Extent.ExtractRegion(ref subIm, classes.m_classMap, region.BoundingRect);

            int[] hist = null;
            // Pixels with the value 255 are excluded from the histogram, so the result is the most
            // common non-background class under the region's mask.
            Inspect.HistogramMask(ref hist, subIm, region.BitMask, (byte)255);

            return (byte)hist.MaxIndex();
        }
    }
}
