using Cyvirel.ImageMath;
using Mango.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using Region = Mango.Data.Region;
using System.Linq;

namespace FenteRia
{
    /// <summary>
    /// Static functions useful for working with arrays of CellCompartments
    /// </summary>
    public static class CellObjectHelpers
    {
        /// <summary>
        /// Rules defining the criteria by which nucleus cells are considered valid.
        /// </summary>
        public enum ValidityRules
        {
            /// <summary>
            /// Valid only
            /// </summary>
            vr_validOnly = 0,
            /// <summary>
            /// Invalid only
            /// </summary>
            vr_invalidOnly = 1,
            /// <summary>
            /// Valid and Invalid
            /// </summary>
            vr_all = 2
       }

        /// <summary>
        /// Rules for dealing with nucleus cells that interact with the active region 
        /// </summary>
        public enum EdgeTreatmentRules
        {
            /// <summary>
            /// Exclude all nuclei that aren't entirely inside the active region
            /// </summary>
            etr_fullyInside = 0,
            /// <summary>
            /// Keep all nuclei that overlap with the active region at all
            /// </summary>
            etr_anyInside = 1,
            /// <summary>
            /// Modify mask of nuclei that are only partially enclosed by the active region
            /// so that they fit completely within the active region.
            /// </summary>
            etr_clip = 2
        }

        /// <summary>
        /// Builds a table of cell objects from lists of individual compartment objects.
        /// </summary>
        /// <param name="nucs">All available nucleus objects.</param>
        /// <param name="cyto">All available cytoplasm objects. If null, the Cytoplasm property of the Cell won't be set.</param>
        /// <param name="membrane">All available membrane objects. If null, the Membrane property of the Cell won't be set.</param>
        /// <returns>A dictionary keyed by object ID for a set of Cell objects. Each set of related cell compartments
        /// will be assigned to a Cell with a matching ID number.</returns>
        public static Dictionary<int, Cell> MakeCellTable(IEnumerable<CellCompartment> nucs,
            IEnumerable<CellCompartment> cyto, IEnumerable<CellCompartment> membrane)
        {
            // An empty list is treated the same as null, so the checks below only need to test for
            // null.
            if (cyto != null && cyto.Count() == 0)
                cyto = null;
            if(membrane != null && membrane.Count() == 0)
                membrane = null;

            // The order of concatenation decides which compartments are visited first when the
            // table is built. A later compartment with the same ID and type replaces an earlier
            // one.
            if (cyto == null)
            {
                if (membrane == null)
                    return MakeCellTable(nucs);
                else return MakeCellTable(nucs.Concat(membrane));
            }
            
            // At this point cyto is non-null and non-empty, and any empty membrane list has
            // already been set to null. The Count check here repeats that guarantee.
            if (membrane != null && membrane.Count() != 0)
                return MakeCellTable(nucs.Concat(membrane).Concat(cyto));
            
            return MakeCellTable(nucs.Concat(cyto));
        }

        /// <summary>
        /// Combines cell compartments of the same object number into a single table of objects.
        /// </summary>
        /// <param name="objects">The compartment outlines to combine into cells.</param>
        /// <returns>A table of Cell objects. Indices in the table may be empty.</returns>
        public static Dictionary<int, Cell> MakeCellTable(IEnumerable<CellCompartment> objects)
        {
            // Keys are the compartment IdNumber values. They need not be contiguous, so the table
            // can have gaps, and a cell may lack any compartment.
            Dictionary<int, Cell> tab = new Dictionary<int, Cell>();

            // Keeping track of invalid and valid nuclei individually doesn't really make sense,
            // since invalid nuclei might have cytoplasm or membranes that are valid and this
            // doesn't really consider that sort of dependency. However, technically one
            // could have valid nuclei with invalid cytoplasm or membranes, so it at least
            // makes sense to have a table that keeps track of everything.
            foreach (CellCompartment compartment in from reg in objects where reg != null select reg)
            {
                // Compartments that share an ID are merged into one Cell. If two compartments have
                // the same ID and type, the last one seen wins.
                int id = compartment.IdNumber;
                if (!tab.ContainsKey(id))
                    tab[id] = new Cell();

                Cell cell = tab[id];
                switch (compartment.Type)
                {
                case CellCompartment.CompartmentType.Nucleus:
                    cell.Nucleus = compartment;
                    break;
                case CellCompartment.CompartmentType.Membrane:
                    cell.Membrane = compartment;
                    break;
                case CellCompartment.CompartmentType.Cytoplasm:
                    cell.Cyto = compartment;
                    break;
                default:
                    // Only the nucleus, membrane and cytoplasm types are supported. Any other type
                    // aborts the whole table build.
                    throw new RegionException("Not handled");
                }
            }

            return tab;
        }

        /// <summary>
        /// Converts a mask image into a list of CellCompartment objects.
        /// </summary>
        /// <remarks>The mask image is segmented into labeled regions.  
        /// </remarks>
        /// <param name="maskIm">Binary mask image, 0 is background, any other value is foreground.</param>
        /// <param name="activeRegion">An additional mask image that is ANDed with maskIm. Objects 
        /// that do not overlap with active region are removed. Set to null if not used.</param>
        /// <param name="originOffset">Objects coordinates are offset by this origin before returning.</param>
        /// <param name="minSizePixels">Objects smaller than this size are removed. Set to 0 to keep all CellCompartment objects regardless of size.</param>
        /// <param name="type">The type of object in maskIm (e.g. nucleus or membrane).</param>
        /// <returns>Enumerable over the new CellCompartment objects.</returns>
        public static IEnumerable<CellCompartment> MakeCellObjects(byte[,] maskIm, byte[,] activeRegion, Point originOffset, int minSizePixels, CellCompartment.CompartmentType type)
        {
            // With an active region, the objects are labeled from the ANDed mask, so pixels
            // outside the active region never form objects. Without one, the input mask is labeled
            // directly.
            byte[,] mask = null;
            if (activeRegion != null)
            {
                Combine.MaskImage(ref mask, maskIm, activeRegion);
            }
            else
                mask = maskIm;

            uint[,] labelIm = null;
            // The offset is applied only after labeling, so labeling itself works in local image
            // coordinates.
            Segmentation.LabelImageWithBackground(ref labelIm, mask);
            
            return MakeCellObjects(labelIm, originOffset, minSizePixels, type);
        }

        /// <summary>
        /// Converts a labeled image (im values correspond to object contents) into a list of CellCompartment objects.
        /// </summary>
        /// <param name="labelIm">Image containing segmented object outputs.</param>
        /// <param name="minSizePixels">Objects smaller than this size are removed. Set to 0 to keep all CellCompartment objects regardless of size.</param>
        /// <param name="type">The type of object in maskIm (e.g. nucleus or membrane).</param>
        /// <returns>Enumerable over the new CellCompartment objects.</returns>
        public static IEnumerable<CellCompartment> MakeCellObjects(uint[,] labelIm, int minSizePixels, CellCompartment.CompartmentType type)
        {
            return MakeCellObjects(labelIm, new Point(0, 0), minSizePixels, type);
        }

        /// <summary>
        /// Converts a labeled image (im values correspond to object contents) into a list of CellCompartment objects.
        /// </summary>
        /// <param name="labelIm">Image containing segmented object outputs.</param>
        /// <param name="originOffset">Objects coordinates are offset by this origin before returning.</param>
        /// <param name="minSizePixels">Objects smaller than this size are removed. Set to 0 to keep all CellCompartment objects regardless of size.</param>
        /// <param name="type">The type of object in maskIm (e.g. nucleus or membrane).</param>
        /// <returns>Enumerable over the new CellCompartment objects.</returns>
        public static IEnumerable<CellCompartment> MakeCellObjects(uint[,] labelIm, Point originOffset, int minSizePixels, CellCompartment.CompartmentType type)
        {
            // This yields one bounding rectangle per label value found in the image.
            Dictionary<uint, Rectangle> regionLocs = null;
            Inspect.RegionBoundingRects(ref regionLocs, labelIm);

            List<CellCompartment> cells = new List<CellCompartment>();

            // Labels are visited in ascending order, so the output order follows label numbers and
            // not dictionary order.
            foreach (uint label in (from loc in regionLocs.Keys orderby loc select loc))
            {
                // An empty rectangle means the label has no pixels, so no compartment is produced
                // for it.
                if (regionLocs[label].Size != Size.Empty)

                {
                    MakeCellObject(originOffset, regionLocs[label], labelIm, label, type, minSizePixels, cells);
                }
            }

            return cells;
        }

        /// <summary>
        /// One step of CellObjectHelpers.MakeCellObject()
        /// </summary>
        /// <param name="originOffset">The origin pf the offset.</param>
        /// <param name="rect">The rectangle that defines the bounding rectangle of the cell object.</param>
        /// <param name="labelIm">Image containing segmented object outputs.</param>
        /// <param name="label">The id of the label in the image.</param>
        /// <param name="type">The type of cell (compartment).</param>
        /// <param name="minSizePixels">Objects smaller than this size are removed. Set to 0 to keep all CellCompartment objects regardless of size.</param>
        /// <param name="cells">A list of cells to add to cell compartment(s).</param>
        private static void MakeCellObject(Point originOffset, Rectangle rect, uint[,] labelIm, uint label, CellCompartment.CompartmentType type, int minSizePixels, List<CellCompartment> cells)
        {
            // The compartment ID is label - 1, which maps labels 1, 2, 3 to IDs 0, 1, 2. This
            // relies on label 0 being background.
            CellCompartment cell = RegionFromLabelImage(originOffset.ToSize(), rect, labelIm, label, type, label - 1, minSizePixels);
            // RegionFromLabelImage returns null only for empty bounds. Objects below minSizePixels
            // are still returned, but marked invalid.
            if (cell != null)
                cells.Add(cell);
        }

        /// <summary>
        /// Finds the seed points to start a segmentation.
        /// </summary>
        /// <param name="region">The region of the cell compartment</param>
        /// <param name="labelIm">Image containing segmented object outputs.</param>
        /// <param name="label">The id of the cell compartment/region to find the seed points on.</param>
        private static uint FindCellSeedPoints(out uint[,] region, uint[,] labelIm, Rectangle rect, uint label)
        {
            // Pixels of the target label inside rect are relabeled as separate connected pieces.
            // The region is returned in that relabeled form.
            region = null;
            Extent.ExtractRegion(ref region, labelIm, rect);

            byte[,] matchIm = null;
            Select.PixelValue(ref matchIm, region, label);
            
            Segmentation.LabelImageWithBackground(ref region, matchIm);

            uint[] mam = null;
            Inspect.MinMax(ref mam, region);
                        
            // The maximum label equals the number of connected pieces the label splits into. For
            // example, one label split into two blobs returns 2, and an absent label returns 0.
            return mam[1];
        }

        /// <summary>
        /// Check to see if the dimensions of the two images are the same.
        /// </summary>
        /// <param name="image">The image to check.</param>
        /// <param name="maskImage">The image to compare size with.</param>
        /// <returns>True is the dimensions are the same, false if different.</returns>
        private static bool IsSameSize(byte[,] image, byte[,] maskImage)
        {
            // This returns false when either image is null, not just when the sizes differ.
            if (maskImage != null && image != null && image.Size() == maskImage.Size())
                return true;

            return false;
        }

        /// <summary>
        /// Create a cell compartment outline from a label image. "Crop" all pixels not belonging to the label out of the final result.
        /// </summary>
        /// <param name="originOffset">Objects coordinates are offset by this origin before returning.</param>
        /// <param name="bounds">The smallest rectangle within a labelIm that contains all pixels matching label.</param>
        /// <param name="labelIm">Image containing segmented object outputs.</param>
        /// <param name="label">A unique number in labelIm that identifies an individual cell compartment.</param>
        /// <param name="type">The type of cell compartment (e.g. nucleus, cytoplasm, or membrane).</param>
        /// <param name="id">The unique ID to assign the cell compartment region.</param>
        /// <param name="minSizePixels">Objects smaller than this size are removed. Set to 0 to keep all CellCompartment objects regardless of size.</param>
        /// <returns>A new CellCompartment object containing all pixels in labelIm that match label, or null in the 
        /// case that the number of pixels matching label is less than minSizePixels.</returns>
        private static CellCompartment RegionFromLabelImage(Size originOffset, Rectangle bounds, uint[,] labelIm, uint label, CellCompartment.CompartmentType type, uint id, int minSizePixels)
        {
            if (bounds.IsEmpty)
                return null;

            // The width is padded before the crop, so the extracted region and the mask both use
            // the padded width. The origin stays unchanged.
            AlignHorizontally(ref bounds); // CR #3980

            uint[,] region = labelIm;

            // When the bounds start at the image origin, the whole label image is used uncropped.
            if(bounds.Location != Point.Empty)
                Extent.ExtractRegion(ref region, labelIm, bounds);

            byte[,] matchIm = null;
            // The result is a binary mask of only this label's pixels. Other labels that fall
            // inside the padded bounds are dropped.
            Select.PixelValue(ref matchIm, region, label);


            return RegionFromMatchImage(originOffset, bounds, matchIm, minSizePixels, id, type);
        }

        /// <summary>
        /// Adjust the width of the bounds so the Width of the bounds is divisible by 4 (so it will be multiple of 32 bits)
        /// </summary>
        /// <param name="bounds">The rectangle bounds to adjust if necessary.</param>
        private static void AlignHorizontally(ref Rectangle bounds)
        {
            // The width is rounded up to the next multiple of 4. For example, 5 becomes 8, 8 stays
            // 8, and 1 becomes 4. The height and location are not changed.
            bounds.Width = ((bounds.Width + 3) / 4) * 4;
        }

        /// <summary>
        /// Create a new cell compartment region from a region of pixels that has identified as belonging to a cell.
        /// </summary>
        /// <param name="originOffset">The original offset of the region from the cell origin.</param>
        /// <param name="bounds">The smallest bounding box that can contain all matchIm pixels.</param>
        /// <param name="matchIm">Pixels that identify a cell region.</param>
        /// <param name="minSizePixels">Objects smaller than this size are removed. Set to 0 to keep all CellCompartment objects regardless of size.</param>
        /// <param name="id">The unique ID to assign this cell region.</param>
        /// <param name="type">The type of cell region (nucleus, cytoplasm, membrane).</param>
        /// <returns>The new Cell object.</returns>
        private static CellCompartment RegionFromMatchImage(Size originOffset, Rectangle bounds, byte[,] matchIm, int minSizePixels, uint id, CellCompartment.CompartmentType type)
        {
            // A compartment is always created. Size only decides validity, so with minSizePixels 0
            // every object is valid. Callers drop small objects by filtering on validity.
            bool valid = Inspect.PixelsAboveThresh(matchIm, 0) >= minSizePixels;
            // The region is placed at the bounds location plus the offset, which puts it in the
            // caller's coordinate space.
            return new CellCompartment(new Region(matchIm, bounds.Location + originOffset),
                (int)id, type, valid);
        }

        /// <summary>
        /// Assigns new object numbers to all objects, starting with object 0 and
        /// assigning ascending IDs for every object in the list.
        /// </summary>
        /// <param name="cells">The cell objects to renumber.</param>
        /// <returns>The same list of cell objects but with new IDs assigned.</returns>
        public static IEnumerable<CellCompartment> RenumberCells(IEnumerable<CellCompartment> cells)
        {
            int counter = 0;
            List<CellCompartment> retCells = new List<CellCompartment>();
            foreach (CellCompartment comp in cells)
            {
                // New compartments are created instead of changing the IDs in place. The regions
                // are passed through as they are, so clipping a returned object also affects the
                // input object.
                retCells.Add(new CellCompartment(comp.Region, counter, comp.Type, comp.IsValid));
                counter++;
            }
            return retCells;
        }

        /// <summary>
        /// Trim objects that overlap with the edge of a defined active area and set the
        /// newly trimmed bits to be FALSE.  
        /// </summary>
        /// <param name="maskIm">Containing a set of objects where the edge of the active are is FALSE
        /// and positive values are inside of the active area.</param>
        public static IEnumerable<CellCompartment> SelectCellObjects(IEnumerable<CellCompartment> all,
            byte[,] maskIm, Rectangle maskRegion, ValidityRules validityRules, EdgeTreatmentRules edgeRules, CellCompartment.CompartmentType[] types)
        {
            // The query is lazy. The edge rules, including clipping with etr_clip, run each time
            // the result is enumerated and change the regions of the passing compartments.
            return from comp in all
                where comp != null &&
                    Array.Exists(types, delegate(CellCompartment.CompartmentType type) { return type == comp.Type; }) &&
                    ValidityPassesRules(validityRules, comp.IsValid) &&
                    CompartmentPassesEdgeRules(edgeRules, comp, maskIm, maskRegion)
                select comp;
        }

        /// <summary>
        /// Checks to see if the validity of a compartment passes the rules.
        /// </summary>
        /// <param name="rule">Either valid only, invalid only, or all.</param>
        /// <returns>True is if the validity passes the rules, false if not.</returns>
        private static bool ValidityPassesRules(ValidityRules rule, bool valid)
        {
            if (rule == ValidityRules.vr_all)
                return true;

            if (rule == ValidityRules.vr_invalidOnly)
                return !valid;

            // An enum value outside the three defined rules fails every compartment.
            return rule == ValidityRules.vr_validOnly && valid;   
        }

        /// <summary>
        /// Check to see if the region passes the edge rules.
        /// </summary>
        /// <param name="rule">The kind of rule to check to the region against.</param>
        /// <param name="reg">The compartment region to check.</param>
        /// <param name="maskIm">The mask image to check the region against.</param>
        /// <param name="maskRegion">The region of the mask image to check.</param>
        /// <returns>True if the region passes the rule, false if not.</returns>
        private static bool CompartmentPassesEdgeRules(EdgeTreatmentRules rule, CellCompartment reg,
            byte[,] maskIm, Rectangle maskRegion)
        {
            // A region whose bounding rectangle misses maskRegion fails every rule before the mask
            // is examined.
            if (reg == null || reg.Region == null || !maskRegion.IntersectsWith(reg.Region.BoundingRect))
                return false;

            if (maskIm != null)
            {
                Rectangle regionBounds = reg.Region.BoundingRect;
                // maskIm must cover exactly maskRegion, because region bounds are converted to
                // mask coordinates relative to maskRegion.Location.
                if ( maskIm.Size() != maskRegion.Size )
                    throw new ArgumentException("Image and maskRegion are not the same size. ");

                byte[,] regionImage = null;
                Rectangle relativeLocation = regionBounds.RelativeTo(maskRegion.Location);
                Extent.ExtractRegion(ref regionImage, maskIm, relativeLocation);
                // After the AND, the count includes only the object's own pixels that fall inside
                // the active mask.
                Combine.MaskImage(ref regionImage, regionImage, reg.Region.BitMask);
                int pixelsInside = Inspect.PixelsAboveThresh(regionImage, 0);
                int origArea = reg.Region.Area;
                
                // Clipped means partly inside: some object pixels lie in the mask but not all of
                // them. For example, with 40 pixels inside out of an area of 50, the object is
                // clipped. With 50 of 50 it is fully inside.
                bool clipped = pixelsInside > 0 && pixelsInside != origArea;
                switch (rule)
                {
                    case EdgeTreatmentRules.etr_clip:
                        if (clipped)
                            reg.Region.SetBitMask(regionImage);
                        return pixelsInside > 0;
                    case EdgeTreatmentRules.etr_anyInside:
                        return pixelsInside > 0;
                    case EdgeTreatmentRules.etr_fullyInside:
                        return pixelsInside > 0 && !clipped;
                    default:
                        throw new ArgumentException("Not handled");
                }
            }

            // The tight bounds of the set pixels are used instead of the stored bounding
            // rectangle, because that rectangle can include the padded empty columns.
            Rectangle bounds = Inspect.BoundingRect(reg.Region.BitMask);
            bounds.Offset(reg.Region.BoundingRect.Location);
            switch (rule)
            {
                case EdgeTreatmentRules.etr_anyInside: // Any pixels at all inside the mask area
                    return maskRegion.IntersectsWith(bounds);
                case EdgeTreatmentRules.etr_clip: // Any pixels at all inside, clipping off regions outside the area.
                    if (!maskRegion.IntersectsWith(bounds))
                        return false;
                    // Clipping happens only when the pixel bounds actually cross the rectangle
                    // edge.
                    if (!maskRegion.Contains(bounds)) 
                        ClipCompartment(reg, maskRegion);
                    return true;
                case EdgeTreatmentRules.etr_fullyInside: // All pixels are inside
                    return maskRegion.Contains(bounds);
                default:
                    throw new ArgumentException("Not handled");
            }
        }

        /// <summary>
        /// Clips the region of a compartment to a rectangle.
        /// </summary>
        /// <param name="compartment">The compartment whose region is clipped.</param>
        /// <param name="rect">The rectangle to clip the region to.</param>
        private static void ClipCompartment(CellCompartment compartment, Rectangle rect)
        {
            compartment.Region.ClipToRectangle(rect);
        }
    }
}
