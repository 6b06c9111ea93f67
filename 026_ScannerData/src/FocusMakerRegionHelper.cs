/*
 * Splits a byte-valued sample map into labelled regions and tracks focus-reading successes and
 * failures for each one, so the caller knows when a region has used up its failure budget. The
 * constructor may first rebuild the map with CreateWorkingMap, then derives a search radius from
 * the binned image size, and only then runs InitializeRegions, which needs that radius.
 * InitializeRegions builds labelMap, a trustedLabelMap that extends each label outward by that
 * radius, and one RegionInfo per label. RecordReading and DiscardReading resolve a point to a
 * label and update that region's counters; all of this state is changed without locking.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;

namespace Scanner.Data {
    /// <remarks>
    /// Warning -- NOT THREAD SAFE.  It is expected to be used by a single
    ///   caller.
    /// </remarks>
    public class FocusMakerRegionHelper {
        /// <summary>
        /// The values are ordered so that Combine.GreaterOf in CreateWorkingMap can only promote
        /// pixels toward TrustedSample, never demote them.
        /// </summary>
        public const byte SampleBackground = 0,
                          PossibleSample = 1,
                          InteriorHole = 2,
                          TrustedSample = 3;

        /// <summary>
        /// Either the caller's image itself or a new map from CreateWorkingMap, depending on
        /// promoteIslands.
        /// </summary>
        private byte[,] sampleMap;
        private readonly int maxSearchRadiusPixels;
        private readonly int dilationRadiusPixels;
        private RectangleD extent;
        /// <summary>
        /// Region label per pixel; 0 marks pixels outside any region.
        /// </summary>
        private ushort[,] labelMap;
        /// <summary>
        /// Copy of labelMap in which background pixels within maxSearchRadiusPixels of a region
        /// take a nearby label; pixels farther away stay 0.
        /// </summary>
        private ushort[,] trustedLabelMap;
        private Dictionary<ushort, RegionInfo> regions;
        private SizeD pixelSizeMicrons;
        private double maxGridLengthMicrons;


        public FocusMakerRegionHelper(MonoImageWithExtent<byte> sampleMap, double maxGridLengthMicrons, int binToSize, bool promoteIslands) {
            pixelSizeMicrons = sampleMap.PixelSizeMicrons;
            this.maxGridLengthMicrons = maxGridLengthMicrons;

            Log.TraceDebug("FocusMakerRegionHelper initializing working map...");
            this.sampleMap = (promoteIslands) ? CreateWorkingMap(sampleMap.Image) : sampleMap.Image;

            Log.TraceDebug("FocusMakerRegionHelper finished initializing working map");
            extent = sampleMap.Extent;

            Size e = sampleMap.ImageSizePixels;
            // Example: a 1000x600 image with binToSize 4 gives ceil(1000/4) = 250, then ceil(250 /
            // 1.414) = 177 pixels, which is used both as the search radius and as the dilation
            // radius.
            int binnedLongestAxis = (int) Math.Ceiling((double) Math.Max(e.Width, e.Height) / binToSize);
            this.maxSearchRadiusPixels = (int) Math.Ceiling(binnedLongestAxis / Math.Sqrt(2));
            dilationRadiusPixels = maxSearchRadiusPixels;

            Log.TraceDebug("SLOW: FocusMakerRegionHelper initializing internal structures");
            InitializeRegions();
            Log.TraceDebug("SLOW: FocusMakerRegionHelper finished initializing internal structures");
        }

        public byte[,] SampleMap {
            get { return sampleMap; }
        }

        public MonoImageWithExtent<ushort> TrustedLabelMap {
            get {
                return new MonoImageWithExtent<ushort>() { Image = trustedLabelMap, Extent = extent };
            }
        }

        public bool RegionsRemain {
            get {
                return regions.Values.Any(a => !a.Failed);
            }
        }

        public int FailedRegionCount {
            get {
                return regions.Values.Count(a => a.Failed);
            }
        }

        public int RemainingRegionCount {
            get {
                return regions.Values.Count(a => !a.Failed);
            }
        }

        public IEnumerable<ushort> RemainingRegionIds {
            get {
                return regions.Where(a => !a.Value.Failed).Select(a => a.Key);
            }
        }

        internal int GetMaxSearchRadiusPixels() {
            return maxSearchRadiusPixels;
        }

        /// <summary>
        /// Returns null while the region has not failed; once it has failed, returns that region's
        /// pixels from labelMap dilated by dilationRadiusPixels.
        /// </summary>
        public byte[,] RecordReading(Point p, bool succeeded) {
            ushort regionId = LookupRegionId(p);
            RegionInfo r = regions[regionId];
            // An already failed region is still counted below and returns its mask again.
            if (r.Failed)
                Log.TraceInformation("Attempted to record a reading for a previously removed region.  Prefiltering changed for this region.  We should be getting a reading on an interior hole now.  Event will be ignored since region has been removed.  {0}/{1}", p, regionId);

            r.RecordFocusReading(succeeded);

            byte[,] failedRegionMask = null;
            if (r.Failed) {
                Log.TraceDebug("Recording failed reading for region {0}", regionId);
                Select.PixelValue(ref failedRegionMask, labelMap, regionId);
                Morphology.DiscDilation(ref failedRegionMask, failedRegionMask, this.dilationRadiusPixels, MORPHO_SE.CONNECTED_8);
            }
            return failedRegionMask;
        }

        /// <param name="p">coordinates for a trusted location in the useful part of the image for the region</param>
        public void DiscardReading(Point p) {
            ushort regionId = LookupRegionId(p);
            RegionInfo r = regions[regionId];
            bool wasAlreadyFailed = r.Failed;
            r.MarkSuccessfulReadingAsFailed();
            if (!wasAlreadyFailed && r.Failed)
                Log.TraceDebug("Recording failed reading for region {0}", regionId);
        }

        public int RegionTotalReadings(ushort labelIndex) {
            // Unknown labels throw rather than report zero readings.
            if (!regions.ContainsKey(labelIndex))
                throw new InvalidOperationException(String.Format("Failed to locate focus maker region list record for index {0}", labelIndex));
            return regions[labelIndex].ReadingCount;
        }

        ushort LookupRegionId(Point location) {
            // Arrays are indexed [row, column], so Y comes first.
            ushort regionId = this.labelMap[location.Y, location.X];
            if (regionId == 0) {
                // A point outside every region falls back to the label of a region within the
                // search radius; if there is none, the lookup throws.
                regionId = this.trustedLabelMap[location.Y, location.X];
                Log.TraceDebug("Location {0} is not within a sample island, but we will use it as though it is a mapping to sample {1}", location, regionId);
                if (regionId == 0)
                    throw new InvalidOperationException(String.Format("Precomputed search radius ({0}) is too small for this location to have been allowed to generate a focus reading", this.maxSearchRadiusPixels));
            }
            return regionId;
        }

        public static byte[,] CreateWorkingMap(byte[,] bMask) {
            byte[,] workingMap = null;
            // Opening with radius 3 removes small specks before labelling.
            Morphology.Open(ref workingMap, bMask, Convert.ToInt32(Math.Sqrt(9)), MORPHO_SE.CONNECTED_8); //remove possible bits of sample outside of the centroid
            byte[,] sampleMask = null;
            Segmentation.Threshold(ref sampleMask, workingMap, SampleBackground); //we only care about actual sample at this point
            ushort[,] labels = null;
            Segmentation.LabelImageWithBackground(ref labels, sampleMask, SampleBackground, true);
            float[,] labelStats = null;
            Inspect.MinMeanMaxByLabel(ref labelStats, workingMap, labels);
            int labelCount = labelStats.GetLength(0);
            byte[,] sampleOnly = null;
            Select.PixelValue(ref sampleOnly, workingMap, PossibleSample, replaceIf: true, replaceWith: SampleBackground);
            // Column 2 of each label's statistics decides the value: labels where it is below 3
            // (TrustedSample) get TrustedSample, all others get PossibleSample.
            Dictionary<ushort, byte> labelValues = Enumerable.Range(0, labelCount).ToDictionary(i => (ushort) i, i => (labelStats[i, 2] < 3) ? TrustedSample : PossibleSample);
            byte[,] promoted = null;
            Transform.AssignLabelAttributeMask(ref promoted, labels, sampleOnly, labelValues);
            // GreaterOf only raises pixel values, so pixels that are already trusted keep their
            // value.
            Combine.GreaterOf(ref workingMap, workingMap, promoted); //promote islands to trusted sample status

            //Let's try to create a single label that encompasses the entire sample
            Morphology.DiscErosion(ref promoted, sampleOnly, 5, MORPHO_SE.CONNECTED_8);
            // Erosion by 5 followed by opening with radius 11 keeps only the broad body of the
            // sample, which is then marked TrustedSample.
            Morphology.Open(ref promoted, promoted, Convert.ToInt32(Math.Sqrt(121)), MORPHO_SE.CONNECTED_8);
            General.SetAllMask(ref promoted, promoted, TrustedSample);
            Combine.GreaterOf(ref workingMap, workingMap, promoted); //promote to trusted sample status

            return workingMap;
        }

        /// <remarks>Cannot be called until the sample map has been populated.</remarks>
        private void InitializeRegions() {
            byte[,] interiorHoleMask = null;
            Segmentation.Threshold(ref interiorHoleMask, sampleMap, InteriorHole); //interior holes are in mask

            labelMap = null;
            Segmentation.LabelImageWithBackground(ref labelMap, interiorHoleMask, SampleBackground, true); //labels now equal region number

            // A mask of all 255 lets the nearest-neighbour fill apply to every background pixel,
            // limited only by the radius.
            byte[,] fullMask = new byte[ArrayUtil.Height(labelMap), ArrayUtil.Width(labelMap)];
            General.SetAll(ref fullMask, 255); //only need background which is 0 now in labels

            trustedLabelMap = null;
            NearestNeighbor.WithinRadiusChooseBackground(ref trustedLabelMap, labelMap, fullMask, this.maxSearchRadiusPixels, ReplaceBackgroundWith: 0);

            this.regions = new Dictionary<ushort, RegionInfo>();
            Dictionary<ushort, int> regionSizes = null;
            // Each label's budget of failed readings comes from its pixel count.
            Inspect.RegionSizes(ref regionSizes, labelMap);
            foreach (var a in regionSizes)
                this.regions[a.Key] = new RegionInfo(ComputeMaxTries(a.Value));
        }

        private int ComputeMaxTries(int RegionPixelCount) {
            // Example: 40000 pixels of 4 square microns each give 160000 square microns; with a
            // 100 micron grid length, 1.5 * 160000 / 10000 = 24 tries. Smaller regions still get
            // at least 3.
            double regionArea = RegionPixelCount * pixelSizeMicrons.Area;
            double allowableMaxTries = 1.5 * regionArea / Math.Pow(maxGridLengthMicrons, 2); //Just a ball park estimate, not closed packed
            return Math.Max(3, (int) allowableMaxTries);
        }


        /// <summary>Class exists to do quick lookups without making too many enumerable translation rounds.</summary>
        /// <remarks>Did not really gain much so probably should reconsider.</remarks>
        public class RegionInfo {
            int maxTries;
            int failedReadings;
            int successfulReadings;

            public RegionInfo(int maxTries) {
                failedReadings = 0;
                this.maxTries = maxTries;
            }

            public bool Failed {
                get { return failedReadings >= maxTries; }
            }

            public int ReadingCount {
                get { return failedReadings + successfulReadings; }
            }

            /// <summary>
            /// Only the counter for the given outcome changes; Failed is recomputed each time it is
            /// read.
            /// </summary>
            public void RecordFocusReading(bool succeeded) {
                if (succeeded)
                    successfulReadings++; //for focus fails, we record failure independently
                else
                    failedReadings++;
            }

            /// <summary>
            /// Moves one reading from the success count to the failure count, so ReadingCount stays
            /// the same.
            /// </summary>
            public void MarkSuccessfulReadingAsFailed() {
                failedReadings++;
                successfulReadings--;
            }
        }
    }
}
