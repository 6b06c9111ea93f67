/*
 * Computes per-label measures for a labeled image in which 0 is background: compactness, area,
 * mean, median, axis lengths and their ratio, and the spread of boundary radii. Most measures come
 * in overload families. One form fills a dictionary keyed by label, one paints each label's value
 * into an output image through Transform.AssignLabelAttribute or its mask form, and one does both;
 * the image forms fill the dictionary first. Boundary measures share PerimeterPixels or
 * PerimeterPixelsMask, which keep foreground pixels that lie on a Sobel edge of the label image.
 * Axis and radius measures need centroids from Centers first, because GetMinMaxAxes and StdevRadii
 * look up each visited pixel's label in that centroid table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath.Impl;
using FenteRia;

namespace Cyvirel.ImageMath
{
    public class ShapeDescriptors
    {
        /// <summary>
        /// Computes 4π·area / (fac·perimeter²) for each label that RegionSizes returns with
        /// background ignored. Area is the label's pixel count and perimeter is its count of
        /// PerimeterPixels. With fac 1, a disk of radius 10 has about 314 pixels and about 63
        /// boundary pixels, giving roughly 0.99. A label with no perimeter pixels gets 0, and
        /// blobCompactness is always replaced with a new dictionary.
        /// </summary>
        public static void Compactness(ref Dictionary<int, double> blobCompactness, int[,] iLabelIm, float fac)
        {
            Dictionary<int, int> blobSizes = null;
            Inspect.RegionSizes(ref blobSizes, iLabelIm, true, 0);
            Dictionary<int, int> blobBoundingBoxArea = null;
            float multFactor;
            byte[,] perimeterPixels = null;
            ShapeDescriptors.PerimeterPixels(ref perimeterPixels, iLabelIm);
            // blobBoundingBoxArea receives the number of perimeter pixels per label, because
            // RegionSizesMask counts under the perimeter mask.
            Inspect.RegionSizesMask(ref blobBoundingBoxArea, iLabelIm, perimeterPixels, true, 0);
            multFactor = (float)Math.PI * 4f / fac;
            {
                blobCompactness = new Dictionary<int, double>();
                if (blobCompactness.ContainsKey(0))
                {
                    blobCompactness[0] = 0;
                }
                bool haveArea;
                foreach (int blobIndex in blobSizes.Keys)
                {
                    haveArea = blobBoundingBoxArea.ContainsKey(blobIndex);
                    // The perimeter count is squared in float before dividing. Elongated or ragged
                    // shapes have more boundary per unit area, so they score lower.
                    blobCompactness[blobIndex] = haveArea && blobBoundingBoxArea[blobIndex] > 0 ? 
                                                 multFactor * blobSizes[blobIndex] / (float)Math.Pow(blobBoundingBoxArea[blobIndex], 2) : 0;
                }

            }
        }

        public static void Compactness(ref float[,] outIm, ref Dictionary<int, double> blobCompactness, int[,] iLabelIm, float fac)
        {
            // The dictionary is filled first, then each value is narrowed to float and painted
            // into outIm by label.
            Compactness(ref blobCompactness, iLabelIm, fac);
            Dictionary<int, float> lut = blobCompactness.ToDictionary(a => a.Key, a=> (float)a.Value);
            Transform.AssignLabelAttribute(ref outIm, iLabelIm, lut);
        }
        
        
        /// <summary>
        /// Estimates the compactness of a single binary region. The perimeter is the count of
        /// nonzero Sobel edge pixels kept inside region, and the caller supplies area instead of it
        /// being counted. For area 100, fac 1 and 36 edge pixels, the result is 4π·100 / 1296 ≈
        /// 0.97.
        /// </summary>
        public static double RegionCompactness(byte[,] region, int area, double fac)
        {
            byte[,] im = null;
            Edges.Detect(ref im, region, FILTERTYPES.Sobel, 0, 0, 255);
            // Masking by region drops the edge response just outside the region, so only its inner
            // boundary pixels are counted.
            Combine.MaskImage(ref im, im, region);
            var multFactor = Math.PI * 4 / fac;
            int edgePixelsAboveZero = Inspect.PixelsAboveThresh(im, (byte)0);
            if (edgePixelsAboveZero != 0)
            {
                // The edge count is squared in int before the division.
                return (area * multFactor) / (edgePixelsAboveZero * edgePixelsAboveZero);
            }
            else
            {
                // With no edge pixels the method returns 0 rather than dividing by zero.
                return 0;
            }
        }
        
        
        
        
        /**
        * @brief ROI area of each particle in the image
        *
        * @param iLabelIm Particle (region/object/blob) label image with 0 background
        * @param outAreaList Output a list of areas
        * @param ignoreBkg Do not calculate area if it is the background (label == 0)
        */
        public static void Area(ref Dictionary<int, int> outAreaList, int[,] iLabelIm, bool ignoreBkg)
        {
            Inspect.RegionSizes(ref outAreaList, iLabelIm, ignoreBkg, 0);
        }

        /**
        * @brief ROI area of each particle returned to each pixel in the region
        *
        * @param iLabelIm Particle (region/object/blob) label image with 0 background
        * @param outIm Image with each particle's area placed into each pixel in the particle
        * @param ignoreBkg Do not calculate area if it is the background (label == 0)
        */
        public static void Area(ref int[,] outIm, int[,] iLabelIm, bool ignoreBkg)
        {
            Dictionary<int, int> outAreaList = null;
            // This overload creates a throwaway dictionary and delegates, so all three Area forms
            // share one counting path.
            ShapeDescriptors.Area(ref outIm, ref outAreaList, iLabelIm, ignoreBkg);
        }

        /**
        * @brief ROI area of each particle returned to each pixel in the region
        *
        * @param iLabelIm Particle (region/object/blob) label image with 0 background
        * @param outIm Image with each particle's area placed into each pixel in the particle
        * @param outAreaList Output a list of areas ordered by label ID
        * @param ignoreBkg Do not calculate area if it is the background (label == 0)
        */
        public static void Area(ref int[,] outIm, ref Dictionary<int, int> outAreaList, int[,] iLabelIm, bool ignoreBkg)
        {
            ShapeDescriptors.Area(ref outAreaList, iLabelIm, ignoreBkg);
            // The area dictionary is filled before painting, so outAreaList also hands back the
            // per-label counts.
            Transform.AssignLabelAttribute(ref outIm, iLabelIm, outAreaList);
        }

        /**
        * @brief ROI area of each particle in the image based a binary mask
        *
        * @param iLabelIm Particle (region/object/blob) label image with 0 background
        * @param outAreaList Output a list of areas ordered by label ID
        * @param bMask The mask to calculate areas
        * @param ignoreBkg Do not calculate area if it is the background (label == 0)
        */
        public static void AreaMask(ref Dictionary<int, int> outAreaList, int[,] iLabelIm, byte[,] bMask, bool ignoreBkg)
        {
            Inspect.RegionSizesMask(ref outAreaList, iLabelIm, bMask, ignoreBkg, 0);
        }

        /**
        * @brief ROI area of each particle in the image based a binary mask
        *
        * @param iLabelIm Particle (region/object/blob) label image with 0 background
        * @param outIm Output image of areas for each particle in the image
        * @param bMask The mask to calculate areas
        * @param ignoreBkg Do not calculate area if it is the background (label == 0)
        */
        public static void AreaMask(ref int[,] outIm, int[,] iLabelIm, byte[,] bMask, bool ignoreBkg)
        {
            Dictionary<int, int> outAreaList = null;
            ShapeDescriptors.AreaMask(ref outIm, ref outAreaList, iLabelIm, bMask, ignoreBkg);
        }

        /**
        * @brief ROI area of each particle in the image based a binary mask
        *
        * @param iLabelIm Particle (region/object/blob) label image with 0 background
        * @param outIm Output image of areas for each particle in the image
        * @param outAreaList List of particle IDs and their areas
        * @param bMask The mask to calculate areas
        * @param ignoreBkg Do not calculate area if it is the background (label == 0)
        */
        public static void AreaMask(ref int[,] outIm, ref Dictionary<int, int> outAreaList, int[,] iLabelIm, byte[,] bMask, bool ignoreBkg)
        {
            ShapeDescriptors.AreaMask(ref outAreaList, iLabelIm, bMask, ignoreBkg);
            // Counting and painting receive the same bMask.
            Transform.AssignLabelAttributeMask(ref outIm, iLabelIm, bMask, outAreaList);
        }

        /**
         * @brief Mean value of blobs
         *
         * @param outMeanList Mean value of each blob
         * @param data Data image
         * @param iLabelIm Particle (region/object/blob) label image with 0 background
         * @param ignoreBkg Do not calculate the mean of the background (label == 0)
         */
        public static void ObjectMean(ref Dictionary<int, float> outMeanList, float[,] data, int[,] iLabelIm, bool ignoreBkg)
        {
            // A null mask makes ResultsToOutIm use the unmasked per-label statistics.
            ObjectMeanMask(ref outMeanList, data, iLabelIm, null, ignoreBkg);
        }

        public static void ObjectMean(ref float[,] outIm, float[,] data, int[,] iLabelIm, bool ignoreBkg)
        {
            Dictionary<int, float> outMeanList = null;
            ShapeDescriptors.ObjectMean(ref outIm, ref outMeanList, data, iLabelIm, ignoreBkg);
        }

        public static void ObjectMean(ref float[,] outIm, ref Dictionary<int, float> outMeanList, float[,] data, int[,] iLabelIm, bool ignoreBkg)
        {
            ShapeDescriptors.ObjectMean(ref outMeanList, data, iLabelIm, ignoreBkg);
            Transform.AssignLabelAttribute(ref outIm, iLabelIm, outMeanList);
        }

        /// <summary>
        /// Labels are the row indices of the statistics table, so every index below means.Length
        /// gets an entry, including labels that have no pixels. With ignoreBkg set, key 0 is left
        /// out.
        /// </summary>
        public static void ObjectMeanMask(ref Dictionary<int, float> outMeanList, float[,] data, int[,] iLabelIm, byte[,] bMask, bool ignoreBkg)
        {
            float[] means = null;
            ResultsToOutIm(ref means, data, iLabelIm, bMask, true, ignoreBkg);
            outMeanList = new Dictionary<int, float>();
            for (int label = (ignoreBkg ? 1 : 0); label < means.Length; ++label)
            {
                outMeanList[label] = means[label];
            }
        }

        public static void ObjectMeanMask(ref float[,] outIm, float[,] data, int[,] iLabelIm, byte[,] bMask, bool ignoreBkg)
        {
            Dictionary<int, float> outMeanList = null;
            ShapeDescriptors.ObjectMeanMask(ref outIm, ref outMeanList, data, iLabelIm, bMask, ignoreBkg);
        }

        public static void ObjectMeanMask(ref float[,] outIm, ref Dictionary<int, float> outMeanList, float[,] data, int[,] iLabelIm, byte[,] bMask, bool ignoreBkg)
        {
            ShapeDescriptors.ObjectMeanMask(ref outMeanList, data, iLabelIm, bMask, ignoreBkg);
            Transform.AssignLabelAttributeMask(ref outIm, iLabelIm, bMask, outMeanList);
        }

        /// <summary>
        /// Reads column 1 of each row of the per-label table from Inspect and treats it as that
        /// label's mean. The masked variant runs only when useMask is set and bMask is non-null.
        /// With ignoreBkg set, slot 0 keeps the array default of 0.
        /// </summary>
        private static void ResultsToOutIm(ref float[] outIm, float[,] data, int[,] iLabelIm, byte[,] bMask, bool useMask, bool ignoreBkg)
        {
            float[,] results = null;
            if (useMask && bMask != null)
            {
                Inspect.MinMeanMaxMaskByLabel(ref results, data, iLabelIm, bMask);
            }
            else
            {
                Inspect.MinMeanMaxByLabel(ref results, data, iLabelIm);
            }
            // The table's first dimension is the number of label rows, and it sets the output
            // length.
            int width = results.GetLength(0);
            outIm = new float[width];
            for (int i = (ignoreBkg ? 1 : 0); i < width; ++i)
            {
                outIm[i] = results[i, 1];
            }
        }

        /**
         * @brief Median value of blobs
         *
         * @param blobMedians Out median value of each blob
         * @param data Data image
         * @param iLabelIm Particle (region/object/blob) label image with 0 background
         * @param ignoreBkg Do not calculate the median of the background (label == 0)
         */
        public static void ObjectMedian(ref Dictionary<int, float> blobMedians, float[,] data, int[,] iLabelIm, bool ignoreBkg)
        {
            // This version indexes a list by label, so it holds one slot per label from 0.
            // numLabels is one past the highest label, so every pixel label fits in the list.
            Dictionary<int, int> blobSizes = null;
            Inspect.RegionSizes(ref blobSizes, iLabelIm, ignoreBkg, 0);
            int numLabels = blobSizes.Count > 0 ? blobSizes.Keys.Max() + 1 : 1;
            
            // Initialize values
            List<List<float>> labelValues = new List<List<float>>();
            for (int k = 0; k < numLabels; k++)
            {
                labelValues.Add(new List<float>());
            }

            // Insert each voxel into an array associated with its label
            for (int iRow = 0; iRow < ArrayUtil.Height(iLabelIm); iRow++)
            {
                for (int iCol = 0; iCol < ArrayUtil.Width(iLabelIm); iCol++)
                {
                    // Background pixels land in slot 0 even when ignoreBkg is set; the median loop
                    // then starts past that slot.
                    labelValues[iLabelIm[iRow, iCol]].Add(data[iRow, iCol]);
                }
            }

            if (blobMedians == null)
            {
                blobMedians = new Dictionary<int, float>();
            }
            else
            {
                blobMedians.Clear();
            }

            // Sort, calculate medians, build medianMap
            for (int labelItr = ignoreBkg ? 1 : 0; labelItr < numLabels; labelItr++)
            {
                if (labelValues[labelItr].Count > 0)
                {
                    labelValues[labelItr].Sort();
                    // The median is the element at index size/2 of the sorted values, so even
                    // counts take the upper middle. For 3, 8, 1, 5 the sorted list is 1, 3, 5, 8,
                    // and size 4 picks index 2, which is 5. Labels with no pixels get 0.
                    blobMedians[labelItr] = labelValues[labelItr][blobSizes[labelItr] / 2];
                }
                else
                {
                    blobMedians[labelItr] = 0;
                }
            }
        }

        public static void ObjectMedian(ref float[,] outIm, ref Dictionary<int, float> outMedianList, float[,] data, int[,] iLabelIm, bool ignoreBkg)
        {
            // Medians are computed into outMedianList first, then painted into outIm by label.
            ShapeDescriptors.ObjectMedian(ref outMedianList, data, iLabelIm, ignoreBkg);
            Transform.AssignLabelAttribute(ref outIm, iLabelIm, outMedianList);
        }

        /// <summary>
        /// This is the dictionary-keyed form, so labels may be sparse. Every nonzero label seen in
        /// the image must still be a key in blobSizes, or the lookup below throws.
        /// </summary>
        public static void ObjectMedian(ref Dictionary<int, int> outMedianList, int[,] data, int[,] iLabelIm, bool ignoreBkg)
        {
            Dictionary<int, int> blobSizes = null;
            Inspect.RegionSizes(ref blobSizes, iLabelIm, ignoreBkg, 0);
            
            Dictionary<int, List<int>> labelValues = new Dictionary<int, List<int>>();
            foreach (KeyValuePair<int, int> blobInfo in blobSizes)
            {
                labelValues[blobInfo.Key] = new List<int>();
            }
            // Slot 0 is created even when RegionSizes left it out, so background pixels have a
            // list to land in. With ignoreBkg set, that list is filled but skipped below.
            if (!labelValues.ContainsKey(0))
            {
                labelValues[0] = new List<int>();
            }

            // Insert each voxel into an array associated with its label
            for (int iRow = 0; iRow < ArrayUtil.Height(iLabelIm); iRow++)
            {
                for (int iCol = 0; iCol < ArrayUtil.Width(iLabelIm); iCol++)
                {
                    labelValues[iLabelIm[iRow, iCol]].Add(data[iRow, iCol]);
                }
            }

            outMedianList = new Dictionary<int, int>();

            // Sort, calculate medians, build medianMap
            foreach (KeyValuePair<int, List<int>> blob in labelValues)
            {
                if (ignoreBkg && blob.Key == 0)
                {
                    continue;
                }
                int blobKey = blob.Key;
                if (labelValues[blobKey].Count > 0)
                {
                    labelValues[blobKey].Sort();
                    // This takes the upper-middle element, as the float form does. For example,
                    // sorted values 2, 4, 9 give index 1, which is 4.
                    int labelMid = blobSizes[blobKey] / 2;
                    outMedianList[blobKey] = labelValues[blobKey][labelMid];
                }
                else
                {
                    outMedianList[blob.Key] = 0;
                }
            }
        }

        public static void ObjectMedian(ref int[,] outIm, ref Dictionary<int, int> outMedianList, int[,] data, int[,] iLabelIm, bool ignoreBkg)
        {
            ShapeDescriptors.ObjectMedian(ref outMedianList, data, iLabelIm, ignoreBkg);
            Transform.AssignLabelAttribute(ref outIm, iLabelIm, outMedianList);
        }

        public static void Axis(ref Dictionary<int, float> outAxisRatioList, int[,] iLabelIm)
        {
            // This unmasked form takes centroids and perimeter from the whole label image.
            Axis(ref outAxisRatioList, iLabelIm, null, false);
        }

        public static void Axis(ref float[,] outIm, int[,] iLabelIm)
        {
            Dictionary<int, float> outAxisRatioList = null;
            ShapeDescriptors.Axis(ref outIm, ref outAxisRatioList, iLabelIm);
        }

        public static void Axis(ref float[,] outIm, ref Dictionary<int, float> outAxisRatioList, int[,] iLabelIm)
        {
            Axis(ref outAxisRatioList, iLabelIm, null, false);
            Transform.AssignLabelAttribute(ref outIm, iLabelIm, outAxisRatioList);
        }

        public static void AxisMask(ref Dictionary<int, float> axisRatio, int[,] iLabelIm, byte[,] bMaskIm)
        {
            Axis(ref axisRatio, iLabelIm, bMaskIm, true);
        }

        public static void AxisMask(ref float[,] outIm, ref Dictionary<int, float> outAxisRatioList, int[,] iLabelIm, byte[,] bMaskIm)
        {
            ShapeDescriptors.AxisMask(ref outAxisRatioList, iLabelIm, bMaskIm);
            Transform.AssignLabelAttributeMask(ref outIm, iLabelIm, bMaskIm, outAxisRatioList);
        }

        /// <summary>
        /// Builds the ratio of major to minor axis per label. Centroids come from Centers, masked
        /// when useMask is set. Perimeter pixels come from PerimeterPixels and are optionally cut
        /// down by bMaskIm. GetMinMaxAxesMask then finds each label's nearest and farthest
        /// perimeter pixel from its centroid.
        /// </summary>
        private static void Axis(ref Dictionary<int, float> axisRatio, int[,] iLabelIm, byte[,] bMaskIm, bool useMask)
        {
            Dictionary<int, PointF> centroids = null;
            byte[,] perimeters;
            Dictionary<int, float> majorAxis, minorAxis;
            
            Dictionary<int, byte> blobBboxes = default(Dictionary<int, byte>);
            if (useMask)
            {
                Centers.CentroidCoordsMask(ref centroids, iLabelIm, bMaskIm, out blobBboxes);
            }
            else
            {
                Centers.CentroidCoords(ref centroids, iLabelIm, out blobBboxes);
            }

            perimeters = null;
            ShapeDescriptors.PerimeterPixels(ref perimeters, iLabelIm);
            if (useMask)
            {
                // Only boundary pixels inside bMaskIm remain, so the axes are measured on the
                // masked part of each object.
                Combine.MaskImage(ref perimeters, perimeters, bMaskIm);
            }
            majorAxis = null;
            minorAxis = null;
            // The perimeter map is passed as the mask, so distances come from boundary pixels
            // only, not from every object pixel.
            ShapeDescriptors.GetMinMaxAxesMask(ref minorAxis, ref majorAxis, iLabelIm, centroids, perimeters);
            if (axisRatio == null)
            {
                axisRatio = new Dictionary<int, float>();
            }
            else
            {
                axisRatio.Clear();
            }
            Impl.Util.ValidateEmptyDictionary(ref axisRatio);
            foreach (KeyValuePair<int, float> minAxis in minorAxis)
            {
                if (minAxis.Key == 0)
                {
                    continue;
                }
                // The ratio is the farthest distance over the nearest, for example 12 / 4 = 3. A
                // zero minor distance gives 1 instead of dividing by zero. Label 0 is skipped, so
                // the result has no background key.
                axisRatio[minAxis.Key] = minAxis.Value > 0 ? (majorAxis[minAxis.Key] / minAxis.Value) : 1;
            }
        }

        /// <summary>
        /// The minor axis is each label's smallest distance from its centroid to a perimeter pixel.
        /// The largest distance is computed into maxMinor and then dropped.
        /// </summary>
        public static void MinAxis(ref Dictionary<int, float> outMinAxis, int[,] iLabelIm)
        {
            Dictionary<int, byte> blobBbox;
            Dictionary<int, PointF> blobCenters = null;
            Centers.CentroidCoords(ref blobCenters, iLabelIm, out blobBbox);
            byte[,] perimeters = null;
            ShapeDescriptors.PerimeterPixels(ref perimeters, iLabelIm);
            Dictionary<int, float> maxMinor = null;
            ShapeDescriptors.GetMinMaxAxesMask(ref outMinAxis, ref maxMinor, iLabelIm, blobCenters, perimeters);
        }

        public static void MinAxis(ref float[,] outIm, int[,] iLabelIm)
        {
            Dictionary<int, float> minAxis = null;
            ShapeDescriptors.MinAxis(ref minAxis, iLabelIm);
            Transform.AssignLabelAttribute(ref outIm, iLabelIm, minAxis);
        }

        /// <summary>
        /// With useMask false or a null bMask, this behaves like MinAxis.
        /// </summary>
        public static void MinAxisMask(ref Dictionary<int, float> outMinAxis, int[,] iLabelIm, byte[,] bMask, bool useMask)
        {
            Dictionary<int, byte> blobBbox;
            Dictionary<int, PointF> blobCenters = null;
            if (useMask && bMask != null)
            {
                Centers.CentroidCoordsMask(ref blobCenters, iLabelIm, bMask, out blobBbox);
            }
            else
            {
                Centers.CentroidCoords(ref blobCenters, iLabelIm, out blobBbox);
            }
            byte[,] perimeters = null;
            int[,] labels = null;
            if (useMask && bMask != null)
            {
                ShapeDescriptors.PerimeterPixelsMask(ref perimeters, iLabelIm, bMask);
            }
            else
            {
                ShapeDescriptors.PerimeterPixels(ref perimeters, iLabelIm);
            }
            // labels keeps label values only on perimeter pixels. The perimeter map is also the
            // mask, so every pixel that GetMinMaxAxes visits still carries its own label.
            Combine.MaskImage(ref labels, iLabelIm, perimeters);
            Dictionary<int, float> maxDist = null;
            ShapeDescriptors.GetMinMaxAxesMask(ref outMinAxis, ref maxDist, labels, blobCenters, perimeters);
        }

        public static void StdevRadii(ref Dictionary<int, float> stdevList, int[,] iLabelIm)
        {
            StdevRadii(ref stdevList, iLabelIm, null, false);
        }

        public static void StdevRadii(ref float[,] stdevIm, int[,] iLabelIm)
        {
            Dictionary<int, float> stdevList = null;
            ShapeDescriptors.StdevRadii(ref stdevIm, ref stdevList, iLabelIm);
        }

        public static void StdevRadii(ref float[,] stdevIm, ref Dictionary<int, float> stdevList, int[,] iLabelIm)
        {
            StdevRadii(ref stdevList, iLabelIm, null, false);
            Transform.AssignLabelAttribute(ref stdevIm, iLabelIm, stdevList);
        }

        public static void StdevRadiiMask(ref Dictionary<int, float> stdevList, int[,] iLabelIm, byte[,] bMask)
        {
            StdevRadii(ref stdevList, iLabelIm, bMask, true);
        }

        public static void StdevRadiiMask(ref float[,] stdevIm, int[,] iLabelIm, byte[,] bMask)
        {
            Dictionary<int, float> stdevList = null;
            ShapeDescriptors.StdevRadiiMask(ref stdevIm, ref stdevList, iLabelIm, bMask);
        }

        public static void StdevRadiiMask(ref float[,] stdevIm, ref Dictionary<int, float> stdevList, int[,] iLabelIm, byte[,] bMask)
        {
            StdevRadii(ref stdevList, iLabelIm, bMask, true);
            Transform.AssignLabelAttributeMask(ref stdevIm, iLabelIm, bMask, stdevList);
        }

        /// <summary>
        /// Measures how much the centroid-to-boundary distance varies around each object. Each
        /// perimeter pixel's distance is summed toward a mean and also binned into a histogram
        /// after truncation to an integer. The deviation then uses each bin index in place of the
        /// true distance, divides by n − 1, where n is the label's perimeter pixel count, and takes
        /// the square root.
        /// </summary>
        private static void StdevRadii(ref Dictionary<int, float> stdevList, int[,] iLabelIm, byte[,] bMask, bool useMask)
        {
            int labelItr;
            Dictionary<int, float> meanDistMap;
            int rowPos, colPos;
            Dictionary<int, int[]> strLengths;
            Dictionary<int, int> blobSizes;
            int length;
            Dictionary<int, PointF> centers = null;
            int len;
            byte[,] perimPix;
            double dist;
            PointF temp;
            
            Dictionary<int, byte> blobBboxes = default(Dictionary<int, byte>);
            if (useMask)
            {
                if (bMask != null)
                {
                    Centers.CentroidCoordsMask(ref centers, iLabelIm, bMask, out blobBboxes);
                }
                else
                {
                    Centers.CentroidCoords(ref centers, iLabelIm, out blobBboxes);

                }
            }
            else
            {
                Centers.CentroidCoords(ref centers, iLabelIm, out blobBboxes);

            }

            // The histogram length is the truncated image diagonal, one bin per whole-pixel
            // distance. A 300 × 400 image gives 500 bins.
            len = (int)Math.Sqrt(Math.Pow(iLabelIm.GetLength(0), 2) + Math.Pow(iLabelIm.GetLength(1), 2));
            perimPix = null;
            if (useMask)
            {
                if (bMask != null)
                {
                    ShapeDescriptors.PerimeterPixelsMask(ref perimPix, iLabelIm, bMask);
                }
                else
                {
                    ShapeDescriptors.PerimeterPixels(ref perimPix, iLabelIm);
                }
            }
            else
            {
                ShapeDescriptors.PerimeterPixels(ref perimPix, iLabelIm);
            }
            meanDistMap = new Dictionary<int, float>();
            strLengths = new Dictionary<int, int[]>();
            for (rowPos = 0; rowPos < ArrayUtil.Height(iLabelIm); rowPos++)
            {
                for (colPos = 0; colPos < ArrayUtil.Width(iLabelIm); colPos++)
                {
                    if (perimPix[rowPos, colPos] > 0)
                    {
                        labelItr = iLabelIm[rowPos, colPos];
                        if (!(strLengths.ContainsKey(labelItr)))
                        {
                            strLengths[labelItr] = new int[len];
                            meanDistMap[labelItr] = 0;
                        }
                        // centers must hold every label that owns perimeter pixels, or this lookup
                        // throws.
                        temp = centers[labelItr];
                        dist = Math.Sqrt(Math.Pow(temp.Y - rowPos, 2) + Math.Pow(temp.X - colPos, 2));
                        meanDistMap[labelItr] += (float)dist;
                        // Truncation bins by whole pixels, so a distance of 3.9 lands in bin 3.
                        strLengths[labelItr][(int)dist]++;
                    }
                }
            }

            blobSizes = null;
            // These sizes count perimeter pixels per label, the same pixels summed above, so
            // dividing gives the mean radius.
            Inspect.RegionSizesMask(ref blobSizes, iLabelIm, perimPix, true, 0);
            foreach (int key in meanDistMap.Keys.ToArray())
            {
                meanDistMap[key] = blobSizes[key] > 0 ? meanDistMap[key] / blobSizes[key] : 0;
            }

            stdevList = new Dictionary<int, float>();
            {
                foreach (KeyValuePair<int, int[]> LengthArray in strLengths)
                {
                    labelItr = LengthArray.Key;
                    // Label 0 is pinned to 0 instead of being accumulated.
                    if (0 == labelItr)
                    {
                        stdevList[labelItr] = 0;
                        continue;
                    }
                    for (length = 0; length < len; length++)
                    {
                        if (!stdevList.ContainsKey(labelItr))
                        {
                            stdevList[labelItr] = 0;
                        }
                        // Each bin adds its count times (bin index − mean)² to the label's sum of
                        // squared deviations.
                        stdevList[labelItr] += strLengths[labelItr][length] * (float)Math.Pow(length - meanDistMap[labelItr], 2);
                    }
                }
            }

            {
                foreach (KeyValuePair<int, int> blobSize in blobSizes)
                {
                    labelItr = blobSize.Key;
                    // For three perimeter pixels at distances 2.0, 2.0 and 4.0, the mean is 2.67.
                    // Bins 2 and 4 hold 2 and 1, the sum is 2·0.44 + 1·1.78 = 2.67, and sqrt(2.67
                    // / 2) ≈ 1.15. A label with a single perimeter pixel gets 0.
                    stdevList[labelItr] = blobSizes[labelItr] > 1 ? (float)Math.Sqrt(stdevList[labelItr] / (blobSizes[labelItr] - 1)) : 0;
                }
            }
        }

        /// <summary>
        /// Thresholds the label image at 0 to get the foreground, then masks it by the Sobel edges.
        /// The edge band outside each object is dropped and only its inner boundary remains.
        /// </summary>
        public static void PerimeterPixels(ref byte[,] outEdges, int[,] iLabelIm)
        {
            Edges.Detect(ref outEdges, iLabelIm, FILTERTYPES.Sobel, 0, 0, 255);
            byte[,] tempRes = null;
            Segmentation.Threshold(ref tempRes, iLabelIm, 0);
            Combine.MaskImage(ref outEdges, tempRes, outEdges);
        }

        public static void PerimeterPixelsMask(ref byte[,] outEdges, int[,] iLabelIm, byte[,] bMask)
        {
            // If the caller passes bMask itself as outEdges, a fresh buffer is used, so edge
            // detection cannot overwrite the mask before it is applied.
            byte[,] edges = (outEdges == bMask ? null : outEdges);
            Edges.Detect(ref edges, iLabelIm, FILTERTYPES.Sobel, 0, 0, 255);
            byte[,] tempRes = null;
            Segmentation.Threshold(ref tempRes, iLabelIm, 0);
            Combine.MaskImage(ref edges, tempRes, edges);
            // The second masking limits the boundary to pixels inside bMask.
            Combine.MaskImage(ref edges, edges, bMask);
            outEdges = edges;
        }

        public static void GetMinMaxAxes(ref Dictionary<int, float> minDist, ref Dictionary<int, float> maxDist, int[,] iLabelIm, Dictionary<int, PointF> centers)
        {
            ShapeDescriptors.GetMinMaxAxes(ref minDist, ref maxDist, iLabelIm, centers, null, false);
        }

        public static void GetMinMaxAxesMask(ref Dictionary<int, float> minDistTable, ref Dictionary<int, float> maxDistTable, int[,] iLabelIm, Dictionary<int, PointF> centers, byte[,] bMask)
        {
            ShapeDescriptors.GetMinMaxAxes(ref minDistTable, ref maxDistTable, iLabelIm, centers, bMask, true);
        }

        /// <summary>
        /// Tracks squared distances from each label's center to every pixel it visits, keeps the
        /// per-label minimum and maximum, and takes square roots only at the end. Each visited
        /// pixel's label, 0 included, must be a key in centers, or the lookup throws. With useMask
        /// set, only pixels where bMask is nonzero are visited. Dictionaries passed in are reused
        /// after being cleared.
        /// </summary>
        private static void GetMinMaxAxes(ref Dictionary<int, float> minDist, ref Dictionary<int, float> maxDist, int[,] iLabelIm, Dictionary<int, PointF> centers, byte[,] bMask, bool useMask)
        {
            int label;
            float value;
            if (maxDist == null)
            {
                maxDist = new Dictionary<int, float>();
            }
            else
            {
                maxDist.Clear();
            }
            if (minDist == null)
            {
                minDist = new Dictionary<int, float>();
            }
            else
            {
                minDist.Clear();
            }
            foreach (KeyValuePair<int, PointF> center in centers)
            {
                // These seeds let the first distance become both minimum and maximum. A label with
                // no visited pixels keeps float.MaxValue and 0 until the square root is taken.
                minDist[center.Key] = float.MaxValue;
                maxDist[center.Key] = 0;
            }
            for (int rowIndex = 0; rowIndex < ArrayUtil.Height(iLabelIm); rowIndex++)
            {
                for (int colIndex = 0; colIndex < ArrayUtil.Width(iLabelIm); colIndex++)
                {
                    if(useMask && bMask[rowIndex, colIndex]==0)
                    {
                        continue;
                    }
                    label = iLabelIm[rowIndex, colIndex];
                    // A pixel at row 7, column 3 and a center at X 3, Y 3 give a squared distance
                    // of 16, which becomes 4 after the final square root.
                    value = (float)(Math.Pow(centers[label].Y - rowIndex, 2) + Math.Pow(centers[label].X - colIndex, 2));
                    minDist[label] = Math.Min(value, minDist[label]);
                    maxDist[label] = Math.Max(value, maxDist[label]);
                }
            }
            foreach (int blobIndex in minDist.Keys.ToArray())
            {
                minDist[blobIndex] = (float)Math.Sqrt(minDist[blobIndex]);
                maxDist[blobIndex] = (float)Math.Sqrt(maxDist[blobIndex]);
            }
            // Background entries are forced to 0 after the loop, overwriting whatever pixels
            // labeled 0 produced.
            minDist[0] = 0;
            maxDist[0] = 0;
        }
    }
}
