/*
 * Extension methods that find stage regions by type in the scanner's StageInfo.Regions list, move
 * the stage to their centers, and turn a stage motion limit into a cropped image of safe imaging
 * positions. IndexOfFirstRegion is the shared lookup behind StageMotionExtent, MoveToRegionCenter
 * and MoveToSlideCenter, so a missing region type throws ArgumentException before any motion
 * starts. MoveToSlideCenter picks a region type from the imaging mode and objective, then counts
 * slots forward from the first region of that type. ApplyStageRegionLimits builds its crop
 * rectangle with GetAssociatedSafeImagingRegion.
 */
using System;
using System.Linq;
using FenteRia;
using Dralaren.Acquisition;
using Mango.Data;
using Scanner.Acquisition;

namespace Scanner.Data
{
    public static class StageRegionUtilities
    {
        /// <summary>
        /// Only the first region of the type is used, however many share it; its UserLimits become
        /// the extent.
        /// </summary>
        public static RectangleD StageMotionExtent(this IVectorizedSlideScanner scanner, StageRegionType regionType)
        {
            var index = scanner.IndexOfFirstRegion(regionType);
            var region = scanner.StageInfo.Regions[index];

            var regionGeom = new RectangleD(region.UserLimits);

            return regionGeom;
        }

        public static void MoveToRegionCenter(this IVectorizedSlideScanner scanner, StageRegionType regionType)
        {
            var index = scanner.IndexOfFirstRegion(regionType);
            scanner.MoveToRegionCenter(index);
        }

        public static void MoveToSlideCenter(this IVectorizedSlideScanner scanner, Int32 slot, EImagingMode mode, Boolean useWFOVObjective = false)
        {
            var mafRegionType = GetMafRegionTypeForMode(mode, useWFOVObjective);
            // Regions of one type are expected to sit next to each other, so the slot counts
            // forward from the first match. For example, a first BrightField region at index 4 and
            // slot 2 give index 6.
            var index = scanner.IndexOfFirstRegion(mafRegionType) + slot;

            // NOTE: MonolithicSlideScanner InitStageRegions is supplying the bug hiding slack to allow access
            //       to nonexistent regions when the number of slides is less than 4
            //       Empty regions should be in those locations.
            var regions = scanner.StageInfo.Regions;
            // Slot 0 is the first match itself, which IndexOfFirstRegion has already checked, so
            // only later slots need the bounds and type test.
            if (slot != 0 && (index >= regions.Count || regions[index].Type != mafRegionType))
            {
                throw new ArgumentException(String.Format("No region exists in the Maf region list at the position for slot {0} for regions of {1}", slot, mafRegionType));
            }

            scanner.MoveToRegionCenter(index);
        }

        /// <summary>
        /// Three combinations are accepted: brightfield with or without the WFOV objective, and
        /// fluorescence without it. Any other, including fluorescence with WFOV, throws.
        /// </summary>
        private static StageRegionType GetMafRegionTypeForMode(EImagingMode mode, Boolean useWFOVObjective)
        {
            if (mode == EImagingMode.im_Brightfield && useWFOVObjective)
                return StageRegionType.StimWFOVScanning;

            if ((mode == EImagingMode.im_Brightfield) && !useWFOVObjective)
                return StageRegionType.BrightField;

            if ((mode == EImagingMode.im_Fluorescence) && !useWFOVObjective)
                return StageRegionType.Fluorescence;

            throw new ArgumentException(String.Format("mode {0} with THE WFOV Objective {1} is not supported for Grab image", mode.ToPresentationString(), useWFOVObjective.ToString()));
        }

        public static Int32 IndexOfFirstRegion(this IVectorizedSlideScanner scanner, StageRegionType regionType)
        {
            // FindIndex gives -1 when nothing matches, and the next line turns that into an
            // exception.
            Int32 index = FenteRia.ArrayUtil.FindIndex(scanner.StageInfo.Regions.ToArray(), a => a.Type == regionType);
            if (index < 0) throw new ArgumentException(String.Format("StageInfo.Regions contains no region of type {0}", regionType));
            return index;
        }

        /// <summary>
        /// The result is worked out in the constraint's coordinates. With X limits 0..1000, an
        /// objective offset width of 100, a field width of 200 and a 5 micron margin, X runs
        /// -100..900 after the offset, -200..1000 after adding half the field, and -195..995 after
        /// the margin.
        /// </summary>
        public static RectangleD GetAssociatedSafeImagingRegion(RectangleD stageConstraint, SizeD objectiveOffset, SizeD fieldSize, double safetyMarginMicrons)
        {
            RectangleD safeImagingRegion = stageConstraint;
            safeImagingRegion.Offset(-objectiveOffset.Width, -objectiveOffset.Height);// temporarily convert to image-target relative coords
            safeImagingRegion.Inflate(fieldSize.Width / 2.0, fieldSize.Height / 2.0);// all imaging is about the center of the field
            safeImagingRegion.Inflate(-safetyMarginMicrons, -safetyMarginMicrons);
            return safeImagingRegion;
        }

        public static MonoImageWithExtent<byte> ApplyStageRegionLimits(MonoImageWithExtent<byte> image, SizeD_3D objOffset, SizeD inflateByFieldSize, RectangleD stageMotionConstraint, double safetyMarginMicrons = 5.0)
        {
            // don't allow the image to contain any pixels that would drag the objective outside of the XY limits.
            var safeImagingRegion = StageRegionUtilities.GetAssociatedSafeImagingRegion(stageMotionConstraint, objOffset.SizeD, inflateByFieldSize, safetyMarginMicrons);

            // The crop can come back slightly larger than the requested rectangle, which the
            // containment test below detects.
            var cropped = image.Crop(safeImagingRegion);

            // Was clipped?
            if (!safeImagingRegion.Contains(cropped.Extent))
            {
                var pixelSize = cropped.PixelSizeMicrons;
                // Each edge of the safe region is checked. If it lies strictly beyond the cropped
                // edge, that edge stays. Otherwise the edge moves one pixel inward. For example, a
                // safe left of 10.3 against a cropped left of 10.0, with 1 micron pixels, gives a
                // newLeft of 11.0.
                double newLeft = (safeImagingRegion.Left < cropped.Extent.Left) ? cropped.Extent.Left : /* clipped region always within bounds */(cropped.Extent.Left + pixelSize.Width),
                    newTop = safeImagingRegion.Top < cropped.Extent.Top ? cropped.Extent.Top : (cropped.Extent.Top + pixelSize.Height),
                    newRight = safeImagingRegion.Right > cropped.Extent.Right ? cropped.Extent.Right : (cropped.Extent.Right - pixelSize.Width),
                    newBottom = safeImagingRegion.Bottom > cropped.Extent.Bottom ? cropped.Extent.Bottom : (cropped.Extent.Bottom - pixelSize.Height);

                var fullExtent = new RectangleD(newLeft, newTop, newRight - newLeft, newBottom - newTop);
                cropped = cropped.Crop(fullExtent);
            }

            return cropped;
        }
    }
}
