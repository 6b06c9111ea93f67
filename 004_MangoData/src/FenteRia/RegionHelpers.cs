using Cyvirel.ImageMath;
using Mango.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using Region = Mango.Data.Region;
using System.Linq;
using System.Text;

namespace FenteRia
{
    /// <summary>
    /// Static functions useful for working with RegionWrapper objects (e.g. FloatingBlob, ClassObjectRegion)
    /// </summary>
    public static class RegionHelpers
    {
        /// <summary>
        /// In a set of RegionWrapper objects, such as CellCompartments or ClassObjectRegions, finds the
        /// cell that contains a given Region (such as a nucleus with a membrane). 
        /// </summary>
        /// <typeparam name="TRegion">The type of RegionWrapper to search for.</typeparam>
        /// <param name="collection">The collection of objects to search.</param>
        /// <param name="objectReg">The region containing the object to find the container of.</param>
        /// <returns>The RegionWrapper object in collection that entirely contains objectReg, or default
        /// (null) if none is found.</returns>
        public static TRegion RegionContaining<TRegion>(this RegionCollection<TRegion> collection, Region objectReg) where TRegion : RegionWrapper
        {
            if (objectReg == null)
                return null;

            // The first set pixel is used as a probe, converted to absolute coordinates. Only the
            // candidate found there goes on to the full containment test.
            var location = objectReg.BoundingRect.Location + ShapeInfo.FirstPoint(objectReg.BitMask).ToSize();
            var foundRegion = (from reg in collection where reg.Region.Contains(location) select reg).FirstOrDefault();
            // If the first region that covers the probe point does not fully contain the object,
            // the search stops there and other candidates are not tried.
            if (foundRegion != null && foundRegion.ContainsObject(objectReg))
                return foundRegion;

            return null;
        }
        
        /// <summary>
        /// Returns whether or not containingReg contains objectReg.
        /// </summary>
        /// <param name="containingReg">A region that contains either objectReg or a region at the same location.</param>
        /// <param name="objectReg">A region that could be contained by containingReg, or at the same location.</param>
        /// <returns>True if containingReg contains objectReg, false otherwise.</returns>
        public static bool ContainsObject(this RegionWrapper containingReg, Region objectReg)
        {
            Rectangle relativeLocation = objectReg.BoundingRect.RelativeTo(containingReg.Region.Origin);
            byte[,] clipped = null;
            Extent.ExtractRegion(ref clipped, containingReg.Region.BitMask, relativeLocation);
            Combine.MaskImage(ref clipped, clipped, objectReg.BitMask);
            // Containment holds when every set pixel of the object is also set in the container.
            // Partial overlap fails.
            return Inspect.PixelsAboveThresh(clipped, 0) == Inspect.PixelsAboveThresh(objectReg.BitMask, 0);
        }

        /// <summary>
        /// Returns a list of the regions that:
        /// Intersect with the edge of an area defined by containing a set of objects where the edge of the active area is
        /// false and pixles are positive.
        /// 
        /// Optionally, regions that are outside of the region whose bounding rect is rect (by at most one pixel in any direction)
        /// are also be included.
        /// </summary>
        /// <param name="mask">binary image where the edge of the active area is false and the interior is positive</param>
        public static IEnumerable<T> TouchEdge<T>(this IEnumerable<T> regions, Rectangle rect, byte[,] mask)
            where T : RegionWrapper
        {
            List<T> matches = new List<T>();

            if (mask == null)
            {
                // Shrinking the rectangle by one pixel on each side makes objects touching the
                // outermost row or column count as edge objects.
                Rectangle innerRect = rect; 
                innerRect.Inflate(-1, -1);
                foreach (T reg in regions)
                {
                    if (!innerRect.Contains(reg.Region.BoundingRect))
                    {
                        matches.Add(reg);
                    }
                    else
                    {
                        // The stored bounds may include empty padding, so the pixel-tight bounds
                        // are checked before an object is called an interior one.
                        var objBounds = Inspect.BoundingRect(reg.Region.BitMask);
                        objBounds.Offset(reg.Region.BoundingRect.Location);
                        if (!innerRect.Contains(objBounds))
                            matches.Add(reg);
                    }
                }

                return matches;
            }

            byte[,] modifiedMask = null;
            // Erosion followed by clearing the perimeter makes anything within reach of the
            // active-area edge or the image border fall in the zero zone.
            Morphology.DiscErosion(ref modifiedMask, mask, 1);
            Cyvirel.ImageMath.General.ClearPerimeter(ref modifiedMask);

            float[] regResult = null;
            foreach (T reg in regions)
            {
                Inspect.MinMeanMaxForRegion(ref regResult, modifiedMask, reg.Region.BitMask, reg.Region.BoundingRect.Location);

                // If the minimum under the object's mask is below 255, at least one object pixel
                // lies in the eroded border zone.
                if (regResult[0] < 255)
                {
                    matches.Add(reg);
                }
            }

            return matches;
        }

        /// <summary>
        /// Makes a uint image the same dimensions as the region, assigns regions in the image as individually numbered objects.
        /// 
        /// If mask is not null, then also remove any pixel that is zero in the image.
        /// </summary>
        /// <param name="labelIm">The image to store the label.</param>
        /// <param name="maskIm">The image that is to be used as a mask for the label image.</param>
        /// <param name="region">The region that is the baseline for the origin.</param>
        /// <param name="leaveExistingLabels">Whether to clear the image before writing new labels.</param>
        /// <param name="regions">The collection of regions that will be given that the image labels instead of the origin.</param>
        public static void MakeLabelImage(ref ushort[,] labelIm, byte[,] maskIm,
            Rectangle region, bool leaveExistingLabels, IEnumerable<RegionWrapper> regions)
        {
            if (leaveExistingLabels)
                Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref labelIm, region.Size);

            else
                Cyvirel.ImageMath.Impl.Util.ValidateOutArrayAndClear(ref labelIm, region.Size);

            foreach (RegionWrapper reg in regions)
            {
                ushort[,] masked = null;
                General.ToUInt16(ref masked, reg.Region.BitMask);
                // The mask is first normalized to 0 or 1, so that scaling by ID + 1 gives exactly
                // ID + 1 in object pixels and 0 elsewhere.
                Transform.Scale(ref masked, masked, 1, 1, 0, 1);
                // The stored label is ID + 1, which keeps 0 for background. For example, ID 0 is
                // written as 1.
                Transform.Scale(ref masked, masked, (ushort)(reg.IdNumber + 1), 1, 0, ushort.MaxValue);
                Point relLoc = reg.Region.BoundingRect.Location - region.Location.ToSize();
                // Only nonzero pixels are written. Where objects overlap, the later one in the
                // sequence overwrites the earlier one.
                Insert.RegionToBackground(ref labelIm, masked, relLoc, 0);
            }

            if (maskIm != null)
                Combine.MaskImage(ref labelIm, labelIm, maskIm);
        }

        /// <summary>
        /// Makes a uint image the same dimensions as the region, assigns regions in the image as individually numbered objects.
        /// 
        /// If mask is not null, then also remove any pixel that is zero in the image.
        /// </summary>
        /// <param name="labelIm">The image to store the label.</param>
        /// <param name="maskIm">The image that is to be used as a mask for the label image.</param>
        /// <param name="region">The region that is the baseline for the origin.</param>
        /// <param name="leaveExistingLabels">Whether to clear the image before writing new labels.</param>
        /// <param name="regions">The collection of regions that will be given that the image labels instead of the origin.</param>
        public static void MakeLabelImage(ref uint[,] labelIm, byte[,] maskIm,
            Rectangle region, bool leaveExistingLabels, IEnumerable<RegionWrapper> regions)
        {
            if (leaveExistingLabels)
                Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref labelIm, region.Size);

            else
                Cyvirel.ImageMath.Impl.Util.ValidateOutArrayAndClear(ref labelIm, region.Size);

            foreach (RegionWrapper reg in regions)
            {
                uint[,] masked = null;
                General.ToUInt32(ref masked, reg.Region.BitMask);
                Transform.Scale(ref masked, masked, 1, 1, 0, 1);
                // This applies the same ID + 1 labeling as the ushort overload, with a wider range
                // of values.
                Transform.Scale(ref masked, masked, (uint)(reg.IdNumber + 1), 1, 0, uint.MaxValue);
                Point relLoc = reg.Region.BoundingRect.Location - region.Location.ToSize();
                Insert.RegionToBackground(ref labelIm, masked, relLoc, 0);
            }

            if (maskIm != null)
                Combine.MaskImage(ref labelIm, labelIm, maskIm);
        }

        /// <summary>
        /// Makes an image the same dimensions as the region, assigns regions in the image as individually numbered objects.
        /// </summary>
        /// <param name="labelIm">The image to store the label.</param>
        /// <param name="maskIm">The image that is to be used as a mask for the label image.</param>
        /// <param name="region">The region that is the baseline for the origin.</param>
        /// <param name="leaveExistingLabels">Whether to clear the image before writing new labels.</param>
        /// <param name="regions">The collection of regions that will be given that the image labels instead of the origin.</param>
        public static void MakeMaskImage<T>(ref byte[,] outMaskIm, byte[,] maskIm,
            Rectangle region, bool leaveExistingLabels, IEnumerable<T> blobs) where T : RegionWrapper
        {
            // When labels are not cleared, any existing content stays and the blob pixels are
            // added on top of it.
            Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte>(ref outMaskIm, region.Size);
            if (!leaveExistingLabels)
                Cyvirel.ImageMath.General.Clear(ref outMaskIm);

            foreach (T blob in blobs)
                Insert.RegionToBackground(ref outMaskIm, blob.Region.BitMask, blob.Region.Origin - region.Location.ToSize(), 0);

            if (maskIm != null)
                Combine.MaskImage(ref outMaskIm, outMaskIm, maskIm);
        }

        /// <summary>
        /// Rescales a Region to a new scale based on the resolutions of two different regions.
        /// </summary>
        /// <param name="r">The region to rescale.</param>
        /// <param name="fromResampling">The resampling the mask was defined at.</param>
        /// <param name="toResampling">The resampling to return the mask as.</param>
        /// <returns>A new Region, resampled to the toResampling resolution.</returns>
        public static Region MakeRescaledRegion(this Region r, ResampleSettings fromResampling,
            ResampleSettings toResampling)
        {
            // Equal settings return the same instance, not a copy.
            if (fromResampling == toResampling)
                return r;

            return UseIntegerResampling(fromResampling, toResampling)
                ? IntegerResampleMask(r, fromResampling, toResampling)
                : InterpolatedResampleMask(r, fromResampling, toResampling);
        }

        /// <summary>
        /// Resamples a mask image to a new resampling when the difference between
        /// resamplings is an integer.
        /// </summary>
        private static Region IntegerResampleMask(Region r, ResampleSettings fromResampling, ResampleSettings toResampling)
        {
            // A smaller target shrink factor means a higher resolution, so the mask is expanded.
            // Otherwise it is sampled down.
            var type = (toResampling.ShrinkFactor < fromResampling.ShrinkFactor) 
                ? RESAMPLETYPES.UpSample 
                : RESAMPLETYPES.DownSample;

            // The ratio is taken in whichever direction is at least 1. For example, going from
            // shrink 2 to shrink 8 gives 4, and going from 8 to 2 also gives 4.
            int fromFactor = (int)Math.Max(toResampling.ShrinkFactor / fromResampling.ShrinkFactor,
                fromResampling.ShrinkFactor / toResampling.ShrinkFactor);

            byte[,] resampled = null;
            Extent.ReSample(ref resampled, r.BitMask, fromFactor, type);
            
            // The origin is scaled by the same factor. For example, an origin of (10, 6) becomes
            // (40, 24) when expanding by 4.
            Point toPt = (type == RESAMPLETYPES.UpSample) ? r.Origin.MultiplyBy(fromFactor) : r.Origin.DivideBy(fromFactor);
            
            return  new Region(resampled, toPt);
        }

        /// <summary>
        /// Resamples a mask image to a new resampling when the difference between
        /// resamplings is a non-integer.
        /// </summary>
        /// <param name="r">The region be resampled.</param>
        /// <param name="fromResampling">The resampling that the region was defined at.</param>
        /// <param name="toResampling">The resampling to resample the region to.</param>
        /// <returns>A new Region, resampled to the toResampling resolution.</returns>
        private static Region InterpolatedResampleMask(Region r, ResampleSettings fromResampling, ResampleSettings toResampling)
        {
            double from = fromResampling.ShrinkFactor;
            double to = toResampling.ShrinkFactor;

            byte[,] resampled = null;
            double factor = from / to;
            Extent.ReSample(ref resampled, r.BitMask, factor);

            // The origin is truncated toward zero. For example, 7 × 1.5 = 10.5 gives 10.
            Point toPt = new Point((int)(r.Origin.X * factor), (int)(r.Origin.Y * factor));
            return  new Region(resampled, toPt);
        }

        /// <summary>
        /// Determines if two resamplings are resampled by an integer factor rather than interpolated.
        /// </summary>
        /// <param name="fromResampling">The resampling settings of the first resampling.</param>
        /// <param name="toResampling">The resampling settings of the second resampling.</param>
        /// <returns>True if integer resampling is used, false if the resamplings are interpolated.</returns>
        private static bool UseIntegerResampling(ResampleSettings fromResampling, 
            ResampleSettings toResampling)
        {
            // Different sample types always take the integer path. Otherwise the integer path is
            // used only when the larger factor is a multiple of the smaller one. For example, 6
            // and 3 qualify, but 6 and 4 do not.
            return fromResampling.SampleType != toResampling.SampleType ||
                Math.Max(fromResampling.Factor, toResampling.Factor) % Math.Min(fromResampling.Factor, toResampling.Factor) == 0;   
        }
        
        /// <summary>
        /// Creates a string that contains a summary of the observed cells.
        /// </summary>
        public static string DebugDump<TRegion>(this IEnumerable<TRegion> collection) where TRegion : RegionWrapper
        {
            if (collection == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            foreach (TRegion cell in collection)
            {
                string line = String.Format("ObjectId: {0}, Center: {1}, Area: {2}", cell.IdNumber,
                    cell.Region.BoundingRect.Center(), cell.Region.Area);
                sb.AppendLine(line);
            }

            return sb.ToString();
        }
    }
}
