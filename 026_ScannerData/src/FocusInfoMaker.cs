/*
 * Drives an adaptive autofocus survey over a sample mask and turns the accepted readings into a
 * focus height map. GetFocusMap repeatedly asks GetFocusSite for a position, runs the autofocuser
 * there and passes each reading to RecordFocusReading. RecordFocusReading sorts the reading into
 * the valid or invalid list, refreshes the per-pixel weight images and sets MappingStatus, and
 * measuring continues only while that status is Incomplete. Site choice multiplies three float
 * images on the mask's pixel grid and takes the brightest pixel. Once enough readings are valid, a
 * plane fit screens new readings for outliers and dim signal. The final surface is built from the
 * valid readings, and a focus table is written once the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Data;
using Cyvirel.ImageMath;
using System.Drawing;

namespace Scanner.Data
{
    public class FocusInfoMaker : FocusInfoMakerBase
    {
        /// <summary>
        /// Bin size forwarded to the base constructor; nothing else in this class reads it.
        /// </summary>
        public const int BIN_TO_SIZE = 4000;

        /// <summary>
        /// The composite members add distinct bits, so + gives the same value as |. For example,
        /// CompleteMaxReadingsReached is 2 + 16 = 18, and (status &amp; Failed) == Failed matches
        /// both failed composites.
        /// </summary>
        [System.Flags]
        public enum Status
        {
            /// <summary>
            /// Set by the constructor when the region helper has no regions left; GetFocusMap then
            /// throws before taking any reading.
            /// </summary>
            InvalidSampleMask       = 1 << 15,

            /// <summary>
            /// The only state in which GetFocusMap keeps measuring and GetFocusSite returns a site.
            /// </summary>
            Incomplete              = 1 << 0,
            Complete                = 1 << 1,
            Failed                  = 1 << 2,

            /// <summary>
            /// Reason bits, always combined with Complete or Failed. Failed is chosen when fewer
            /// than m_minSuccesses readings are valid.
            /// </summary>
            MaxReadingsReached      = 1 << 4,
            FocusFitReached         = 1 << 5,
            AllRegionsInvalid       = 1 << 6,

            CompleteFocusFitReached     = Complete + FocusFitReached,
            CompleteMaxReadingsReached  = Complete + MaxReadingsReached,
            CompleteAllRegionsInvalid   = Complete + AllRegionsInvalid,

            FailedMaxReadingsReached    = Failed + MaxReadingsReached,
            FailedAllRegionsInvalid     = Failed + AllRegionsInvalid,
        }

        /// <summary>
        /// Converted from millimetres to pixels in the constructor and passed to the rescaling of
        /// the edge and failed-reading weights.
        /// </summary>
        private readonly double m_edgeInsetPixels;
        private readonly double m_invalidInsetPixels;
        private readonly bool m_isTMA;
        protected readonly int m_minSuccesses;
        /// <summary>
        /// Mask of pixels in regions still eligible for readings; regions that the region helper
        /// has retired after a failed reading are cut out of it.
        /// </summary>
        protected byte[,] m_validLabelMask;
        /// <summary>
        /// Per-pixel weights on the mask's grid, multiplied together in GetFocusSite;
        /// m_distanceFromGrid also decides when the grid is complete.
        /// </summary>
        protected float[,] m_edgeWeight;
        protected float[,] m_failedReadingWeight;
        protected float[,] m_distanceFromGrid;
        /// <summary>
        /// Plane fitted to the valid readings, refit only while at least m_checkOutlierIndex
        /// readings are valid; IsOutlier measures against it.
        /// </summary>
        protected PointD_3D m_fittedCoM;
        protected SizeD_3D m_fittedSurfaceNormal;
        /// <summary>
        /// Valid readings feed the distance image, the plane fit and the final surface; invalid
        /// ones feed the failed-reading weight and the seed choice.
        /// </summary>
        protected List<AutoFocusBase.FocusReading> m_validReadings = new List<AutoFocusBase.FocusReading>();
        protected List<AutoFocusBase.FocusReading> m_invalidReadings = new List<AutoFocusBase.FocusReading>();
        private FocusInfoMaker.Status m_mappingStatus; 

        public FocusInfoMaker(
            MonoImageWithExtent<byte> mask,
            double maxGridLengthMicrons,
            double maxErrorMicrons,
            bool useCurvature, 
            int maxMeasurements,
            double edgeInsetMm,
            double invalidInsetMm,
            AutoFocusBase.ITabulateSharpnesses sharpnessTaker,
            FocusInfo focusInfo,
            EImagingMode mode,
            bool isTMA,
            int checkOutlierIndex,
            double outlierDistanceMicrons,
            int minSuccesses,
            bool promoteIslands
            ): base(mask, maxGridLengthMicrons, maxErrorMicrons, useCurvature, maxMeasurements, sharpnessTaker,
            focusInfo, mode, checkOutlierIndex, outlierDistanceMicrons, 
            FocusInfoMaker.BIN_TO_SIZE, promoteIslands, "Focus", "Finding focus...")
        {
            // Pixel height sets the scale: with 10 µm pixels PixelsPerMm is 100, so a 0.5 mm edge
            // inset becomes 50 pixels.
            m_edgeInsetPixels = edgeInsetMm * PixelsPerMm;
            m_invalidInsetPixels = invalidInsetMm * PixelsPerMm;
            m_isTMA = isTMA;
            m_minSuccesses = minSuccesses;

            // Uses m_regionHelper, which exists only after the base constructor has run, and
            // creates all weight images before any site can be chosen.
            SetupAnalysisInfo();

            SetMappingStatus(m_regionHelper.RemainingRegionCount > 0 ? Status.Incomplete : Status.InvalidSampleMask);
        }

        private void SetMappingStatus(Status status) => m_mappingStatus = status;

        public Status MappingStatus => m_mappingStatus;

        public double PixelsPerMm => 1000 / m_mask.PixelSizeMicrons.Height;

        public void SetFolder(string folder)
        {
            m_folder = folder;
        }

        protected override MonoImageWithExtent<short> GetFocusMap()
        {
            Log.TraceDebug(TaskUtilities.TaskBreakLine);
            Log.TraceDebug("Beginning focus mapping.");

            FireStatusDetailsEvent("Locating initial focus points . . .");

            // Checked before the try block, so no focus table is written for an invalid mask.
            if (MappingStatus == Status.InvalidSampleMask)
            {
                throw new ScanFocusFindingFailedException("Initial focus site/sample location not possible (sample mask is invalid).");
            }

            int count = 0;

            // Within the loop only RecordFocusReading changes the status, so each pass must record
            // one reading for the loop to end.
            while (MappingStatus == Status.Incomplete)
            {
                CancelIfRequested();

                var focusSite = GetFocusSite();
                ++count;

                FireProgressEvent(this, GetScaledProgressEventArgs(Math.Min(count, m_maxMeasurementCount), m_maxMeasurementCount));

                m_autoFocuser.SetupForProcessing(focusSite, m_mode);
                m_autoFocuser.Process(m_cancelToken, ProgressUnits.DEFAULT_PROGRESS);
                var reading = m_autoFocuser.Reading;

                RecordFocusReading(reading);

                FireStatusDetailsEvent(string.Format("{0}Focus found at position {1}.", reading.SharpnessIsValid ? string.Empty : "Inferior reading ", count));
            }

            // The finally block writes the focus table whether the map is returned or any of the
            // exceptions below is thrown.
            try
            {
                if ((MappingStatus & Status.Failed) == Status.Failed)
                {
                    throw new ScanFocusFindingFailedException("Max autofocus measurements stopped before autofocus completion.");
                }

                IEnumerable<AutoFocusBase.FocusReading> readingsWithVariance = null;
                try
                {
                    // Readings are ordered by timestamp for the velocity estimate, which is then
                    // passed with the current UTC time to ZValueEstimatesFor. Any exception here
                    // is replaced by a focus-finding failure.
                    var sortedReadings = m_validReadings.OrderBy(r => r.TimeStamp).ToArray();
                    var medianViableVariance = VelocityEstimate(sortedReadings, 3);
                    readingsWithVariance = ZValueEstimatesFor(sortedReadings, medianViableVariance, DateTime.UtcNow);
                }
                catch
                {
                    throw new ScanFocusFindingFailedException("Unable to set-up surface fit calculation.");
                }

                try
                {
                    // An InvalidOperationException from the surface fit becomes a focus-finding
                    // failure; other exceptions pass through unchanged.
                    var map = SurfaceFromPoints.MakeSurface<AutoFocusBase.FocusReading, byte>(readingsWithVariance,
                        m_mask, m_outlierDistanceMicrons, r => new AutoFocusBase.FocusReading(r, 0, new AutoFocusBase.SharpnessReading { NormalizedVariance = 1 }), 10000, 10d);
                    Log.TraceInformation("Focus mapping complete.");
                    FireStatusDetailsEvent("Focus mapping complete.");

                    return map;
                }
                catch (InvalidOperationException e)
                {
                    Log.TraceWarning("Focus map generation failed.", e);
                    throw new ScanFocusFindingFailedException("Focus map generation failed.");
                }
            }
            finally
            {
                WriteFocusTable(m_folder, CoalesceFocusReadings());
            }
        }

        /// <summary>
        /// Merges both lists for the focus table, valid readings first. Invalid readings are
        /// rebuilt from their XY position with 0 as the second constructor argument, keeping
        /// sharpness and timestamp, while their key keeps the original 3D point.
        /// </summary>
        private IEnumerable<KeyValuePair<PointD_3D, AutoFocusBase.FocusReading>> CoalesceFocusReadings()
        {
            return m_validReadings.Select(r => new KeyValuePair<PointD_3D, AutoFocusBase.FocusReading>(r.Point, r))
                .Concat(m_invalidReadings.Select(r => new KeyValuePair<PointD_3D, AutoFocusBase.FocusReading>(r.Point, 
                    new AutoFocusBase.FocusReading(r.Point.XY, 0, r.Sharpness, r.TimeStamp))))
                .ToList();
        }

        /// <summary>
        /// Builds the valid mask from the trusted label map, plus an edge weight: a distance
        /// transform of the inverted mask, rescaled with the edge inset and bounds 0 and 1. The
        /// failed-reading and grid-distance images start at 1 over the mask, so they leave the
        /// product unchanged until readings arrive.
        /// </summary>
        private void SetupAnalysisInfo()
        {
            Segmentation.Threshold(ref m_validLabelMask, m_regionHelper.TrustedLabelMap.Image, (ushort)0);
            byte[,] inverted = null;
            Transform.Invert(ref inverted, m_validLabelMask, false);

            Transform.DistanceTransform(ref m_edgeWeight, inverted);
            Transform.Scale(ref m_edgeWeight, m_edgeWeight, 1.0F, (float) m_edgeInsetPixels, 0.0F, 1.0F, false);

            General.SetAllMask(ref m_failedReadingWeight, m_validLabelMask, 1.0F, false);
            General.SetAllMask(ref m_distanceFromGrid, m_validLabelMask, 1.0F, false);
        }

        /// <summary>
        /// Throws unless the status is Incomplete. Until a first valid reading exists, the seed
        /// pixel is used, even after failed readings; after that, the product of the three weight
        /// images picks the pixel.
        /// </summary>
        protected PointD GetFocusSite()
        {
            if (MappingStatus != Status.Incomplete)
            {
                throw new InvalidOperationException(string.Format("Focus site not acquirable (status is {0}).", MappingStatus));
            }

            if(!m_validReadings.Any())
            {
                var pixelNeedingReading = ReadingSeedPixel();
                return m_mask.MapToSample(pixelNeedingReading);
            }
            
            float[,] weight = null;
            Combine.Multiply(ref weight, m_edgeWeight, m_failedReadingWeight, 0, float.MaxValue);
            Combine.Multiply(ref weight, weight, m_distanceFromGrid, 0, float.MaxValue);

            var coords = Inspect.BrightestPixel(weight);
            var label = m_regionHelper.TrustedLabelMap.Image[coords.Y, coords.X];
            // If the winning pixel lies in a region with no readings yet, the deepest point of
            // that region is used instead of the raw maximum.
            if (m_regionHelper.RegionTotalReadings(label) == 0)
            {
                return m_mask.MapToSample(ClosestPriorNonReadAreaForRegion(label));
            }
            else
            {
                return m_mask.MapToSample(coords);
            }
        }

        protected void RecordFocusReading(AutoFocusBase.FocusReading reading)
        {
            var coords = m_mask.MapToPixel(reading.Point.XY);
            var label = m_regionHelper.TrustedLabelMap.Image[coords.Y, coords.X];

            // Label 0 lies outside every region, so the reading is rejected before any list,
            // weight or status changes.
            if (label == 0)
            {
                throw new InvalidOperationException("Reading location is outside valid sample mask.");
            }

            // The dim and outlier tests need a plane fit and a median signal, which exist only
            // once m_checkOutlierIndex readings are valid. Before that, sharpness validity alone
            // decides.
            var isGoodReading = m_validReadings.Count < m_checkOutlierIndex ? reading.SharpnessIsValid :
                reading.SharpnessIsValid && !IsTooDim(reading) && !IsOutlier(reading);

            m_regionHelper.RecordReading(coords, isGoodReading);
            if (isGoodReading)
            {
                m_validReadings.Add(reading);
                UpdateDistanceFromReadings();
                UpdateSurfaceFit();
            }
            else
            {
                m_invalidReadings.Add(reading);
                RecordInvalidRegion(label);
                WeightInvalidDistance();
            }

            // When the valid count reaches the outlier index, readings accepted without the
            // stricter tests are screened, and the plane and both weight images are rebuilt.
            // Discards can lower the count, so this block can run again when the count climbs
            // back.
            if (m_validReadings.Count == m_checkOutlierIndex)
            {
                DiscardExistingReadingOutliers();
                UpdateSurfaceFit();
                UpdateDistanceFromReadings();
                WeightInvalidDistance();
            }
            
            if(m_regionHelper.RegionsRemain)
            {
                // Grid completion takes priority over the reading limit when both hold on the same
                // reading.
                if(GridMappingComplete())
                {
                    Log.TraceInformation("Grid-based mapping complete.");
                    SetMappingStatus(Status.CompleteFocusFitReached);
                }
                else if (m_validReadings.Count + m_invalidReadings.Count >= m_maxMeasurementCount)
                {
                    // Example: with a limit of 20 and m_minSuccesses of 5, the twentieth reading
                    // gives FailedMaxReadingsReached if only 4 are valid, and
                    // CompleteMaxReadingsReached if 5 or more are.
                    Log.TraceInformation("Stopping mapping because the maximum number of readings was taken.");
                    var template = m_validReadings.Count < m_minSuccesses ? Status.FailedMaxReadingsReached : Status.CompleteMaxReadingsReached;
                    SetMappingStatus(template);
                }
            }
            else
            {
                Log.TraceInformation("Stopping mapping because all regions appear to be unmeasurable.");
                var template = m_validReadings.Count < m_minSuccesses ? Status.FailedAllRegionsInvalid : Status.CompleteAllRegionsInvalid;
                SetMappingStatus(template);
            }

            if (MappingStatus != Status.Incomplete)
            {
                if ((MappingStatus & Status.Failed) == Status.Failed)
                {
                    // The logged count is of valid readings only, not of all measurements taken.
                    Log.TraceInformation("Map generation failed after {0} measurements.", m_validReadings.Count);
                }
                else
                {
                    Log.TraceInformation("Map generation complete after {0} measurements.", m_validReadings.Count);
                }
            }
        }

        /// <summary>
        /// Marks each valid reading's pixel on a cleared image of the mask's size and
        /// distance-transforms it, so each pixel holds its distance to the nearest valid reading.
        /// The result is restricted to the current valid mask.
        /// </summary>
        private void UpdateDistanceFromReadings()
        {
            byte[,] surveyedPoints = null;
            General.Copy(ref surveyedPoints, m_mask.Image);
            General.Clear(ref surveyedPoints);

            var pixels = m_validReadings.Select(a =>
            {
                var coords = m_mask.MapToPixel(a.Point.XY); return coords;
            }).ToArray();
            General.AssignValueToPixels(ref surveyedPoints, pixels, (byte)1);
            Transform.DistanceTransform(ref m_distanceFromGrid, surveyedPoints);
            Combine.MaskImage(ref m_distanceFromGrid, m_distanceFromGrid, m_validLabelMask);
        }

        /// <summary>
        /// Uses the same scheme for failed readings, rescaled with the invalid inset. With no
        /// failed readings the image is left unchanged, which is all ones after SetupAnalysisInfo.
        /// </summary>
        private void WeightInvalidDistance()
        {
            byte[,] invalidPoints = null;
            General.Copy(ref invalidPoints, m_regionHelper.SampleMap);
            General.Clear(ref invalidPoints);

            var pixels = m_invalidReadings.Select(a =>
            {
                var coords = m_mask.MapToPixel(a.Point.XY); return coords;
            }).ToArray();
            if (pixels.Any())
            {
                General.AssignValueToPixels(ref invalidPoints, pixels, (byte)1);
                Transform.DistanceTransform(ref m_failedReadingWeight, invalidPoints);
                Transform.Scale(ref m_failedReadingWeight, m_failedReadingWeight, 1.0F, (float)m_invalidInsetPixels, 0.0F, 1.0F, false);
                Combine.MaskImage(ref m_failedReadingWeight, m_failedReadingWeight, m_validLabelMask);
            }
        }

        /// <summary>
        /// Removes the region's pixels only once the region helper has dropped the label from its
        /// remaining set, so a region survives failures until the helper retires it. The edge
        /// weight is not recomputed.
        /// </summary>
        private void RecordInvalidRegion(ushort label)
        {
            if (!m_regionHelper.RemainingRegionIds.Contains(label))
            {
                byte[,] removedRegion = null;
                Select.PixelValue(ref removedRegion, m_regionHelper.TrustedLabelMap.Image, label);
                Combine.MaskComplementImage(ref m_validLabelMask, m_validLabelMask, removedRegion);
            }
        }

        /// <summary>
        /// Selects the region, inverts it and distance-transforms the result; the brightest pixel
        /// is the one deepest inside the region.
        /// </summary>
        private Point ClosestPriorNonReadAreaForRegion(ushort label)
        {
            byte[,] labelPixelsOnly = null;
            Select.PixelValue(ref labelPixelsOnly, m_regionHelper.TrustedLabelMap.Image, label);
            Transform.Invert(ref labelPixelsOnly, labelPixelsOnly, false);
            float[,] weight = null;
            Transform.DistanceTransform(ref weight, labelPixelsOnly);
            return Inspect.BrightestPixel(weight);
        }
        
        /// <summary>
        /// Find the pixel for the first reading.
        /// In TMA mode, the region nearest the centre of the sample mask that has no failed reading is chosen
        /// and the point deepest inside it is used; otherwise the point furthest from the mask edge and from failed readings.
        /// </summary>
        private Point ReadingSeedPixel()
        {
            // Labels hit by an earlier failed reading are excluded, and the rest are ordered by
            // the distance from their bounding-box centre to the centre of the valid mask's
            // bounding box. First throws InvalidOperationException if no label is left.
            if (m_isTMA)
            {
                var boundingRect = Inspect.BoundingRect(m_validLabelMask);
                Dictionary<ushort, Rectangle> bigSpot = null;
                Inspect.RegionBoundingRects(ref bigSpot, m_regionHelper.TrustedLabelMap.Image);

                var seed = m_invalidReadings.Select(a =>
                {
                    return m_regionHelper.TrustedLabelMap.MapToPixel(a.Point.XY);
                }).Select(a => m_regionHelper.TrustedLabelMap.Image[a.Y, a.X]).ToList();

                var ordered = bigSpot.Where(a => !seed.Contains(a.Key)).OrderBy(a =>
                {
                    var b = DrawingUtil.Center(a.Value);
                    return DrawingUtil.DistanceTo(b, DrawingUtil.Center(boundingRect));
                });
                var selectedTissue = ordered.First();
                byte[,] invalidPoints = null;
                Select.ExceptPixelValue(ref invalidPoints, m_regionHelper.TrustedLabelMap.Image, selectedTissue.Key);
                float[,] weight = null;

                Transform.DistanceTransform(ref weight, invalidPoints);
                return Inspect.BrightestPixel(weight);
            }
            else
            {
                byte[,] invalidPoints1 = null;
                float[,] weight1 = null;

                Transform.Invert(ref invalidPoints1, m_validLabelMask, false);
                var pixels = m_invalidReadings.Select(a =>
                {
                    return m_mask.MapToPixel(a.Point.XY);
                }).ToArray();
                // With no failed readings, only the mask outside counts in the distance transform.
                if (pixels.Any())
                {
                    General.AssignValueToPixels(ref invalidPoints1, pixels, (byte)1);
                }
                Transform.DistanceTransform(ref weight1, invalidPoints1);
                return Inspect.BrightestPixel(weight1);
            }
        }

        /// <summary>
        /// Needs at least m_minSuccesses valid readings, and the valid-mask pixel farthest from any
        /// valid reading must be closer than m_maxGridLengthMicrons × 0.577350269. Example: at 100
        /// px/mm a 150-pixel gap is 1500 µm; with a 2000 µm grid length the limit is about 1154.7
        /// µm, so mapping continues.
        /// </summary>
        protected bool GridMappingComplete()
        {
            var complete = false;
            if(m_validReadings.Count >= m_minSuccesses)
            {
                var extremeCoords = Inspect.BrightestPixel(m_distanceFromGrid);
                var extremeDist = m_distanceFromGrid[extremeCoords.Y, extremeCoords.X];
                var extremeDist_um = (extremeDist * 1000) / PixelsPerMm;   //pixels -> mm -> µm
                complete = extremeDist_um < m_maxGridLengthMicrons * 0.577350269;
            }
            return complete;
        }

        /// <summary>
        /// Projects the reading's XY onto the fitted plane and compares heights. It is only called
        /// on the branch where at least m_checkOutlierIndex readings are valid.
        /// </summary>
        protected bool IsOutlier(AutoFocusBase.FocusReading reading)
        {
            var fittedZ = GeometryHelpers.PlaceOnPlane(reading.Point.XY, m_fittedSurfaceNormal, m_fittedCoM);
            return Math.Abs(fittedZ.Z - reading.Z) > m_outlierDistanceMicrons;
        }
        
        /// <summary>
        /// A reading is too dim when its 99.8th-percentile signal is below the criterion from the
        /// current valid readings.
        /// </summary>
        protected bool IsTooDim(AutoFocusBase.FocusReading reading)
        {
            var intensityCriterion = TestIntensityCriterion();
            return intensityCriterion > reading.Sharpness.Signal99p8thPercentile;
        }

        /// <summary>
        /// Dim readings are excluded first, then SelectCoplanarPoints keeps a subset of the bright
        /// ones, searched in spiral-out order with the outlier distance as tolerance. Every valid
        /// reading not kept, dim ones included, moves to the invalid list and is discarded from the
        /// region helper without retiring its region.
        /// </summary>
        protected void DiscardExistingReadingOutliers()
        {
            var intensityCriterion = TestIntensityCriterion();
            var dimReadings = m_validReadings.Where(a => a.Sharpness.Signal99p8thPercentile < intensityCriterion).ToList();
            var connectedBrightReadings = m_validReadings.Except(dimReadings).SelectCoplanarPoints(m_outlierDistanceMicrons, GeometryHelpers.CheckOrder.SpiralOut, true).ToList();
            var notConnected = m_validReadings.Except(connectedBrightReadings).ToList();
            
            foreach (var point in notConnected)
            {
                m_validReadings.Remove(point);
                m_invalidReadings.Add(point);
                var coords = m_mask.MapToPixel(point.Point.XY);
                m_regionHelper.DiscardReading(coords);
            }
        }

        /// <summary>
        /// One twentieth of the middle 99.8th-percentile signal. Values 100, 200, 400 and 800 give
        /// index 4 / 2 = 2, so 400 / 20 = 20. An even count takes the upper middle value, and an
        /// empty list makes ElementAt throw.
        /// </summary>
        private double TestIntensityCriterion()
        {
            var sorted = m_validReadings.Select(r => r.Sharpness.Signal99p8thPercentile).OrderBy(r => r);
            var denom = 20.0;
            var selectId = m_validReadings.Count / 2;
            return sorted.ElementAt(selectId) / denom;
        }

        /// <summary>
        /// Below m_checkOutlierIndex valid readings, the previous plane is kept.
        /// </summary>
        protected void UpdateSurfaceFit()
        {
            if (m_validReadings.Count >= m_checkOutlierIndex)
            {
                m_fittedSurfaceNormal = GeometryHelpers.FitPlane(m_validReadings, out m_fittedCoM);
            }
        }
    }
}
