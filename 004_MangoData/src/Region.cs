using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;
using Cyvirel.ImageMath;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// Instances of this class define an arbitrarily shaped region where pixels lie inside or 
    /// outside the region.
    /// </summary>
    /// <example>
    /// When defining a region that will be a mask for an image, the region will be defined by a 
    /// byte value <b>mask</b> where non-zero entries indicate which pixels lie inside the 
    /// region and which lie outside.
    /// </example>
    public partial class Region :
        Mango.Serialization.IMangoSerializable,
        ICloneable
    {
        private byte[,]                             bitMask;
        private int                                 area;
        private bool                                areaValid;
        private byte[,]                             innerBorderMask;
        private int                                 innerBorderWidth;
        private Point                               interiorMost;
        private bool                                interiorMostValid;
        private bool                                userDrawingUnderway;
        private List<List<Point>>                   perimeter;
        private Rectangle                           boundingRect;
        private int                                 extraEdgeWidth;
        private bool                                moveable;
        private bool                                selected;
        private bool                                immutable;

        /// <summary>
        /// The mask is copied into a freshly allocated mask whose width is padded to a multiple of
        /// 4. Only non-zero entries are written, as 255.
        /// </summary>
        public Region(byte[,] mask, Point origin)
        {
            if (mask == null)
            {
                throw new RegionException("Cannot initiate Region with null " +
                    "reference to mask.");
            }
            int height = ArrayUtil.Height(mask);
            int width = ArrayUtil.Width(mask);
            Init(origin, new Size(width, height));
            Set(mask, origin, new Rectangle(0, 0, width, height), true);
        }

        /// <summary>
        /// Constructor that initializes Region using another Bitmap and its 
        /// position relative to another Bitmap.
        /// </summary>
        /// <param name="bmp">New Bitmap to initialize this Region.</param>
        /// <param name="origin">Origin of Region.</param>
        public Region(Bitmap bmp, Point origin)
        {
            Init(origin, bmp.Size);
            Set(bmp, origin, new Rectangle(Point.Empty, bmp.Size));
        }

        /// <summary>
        /// Constructor that initializes Region using another Bitmap and a 
        /// sub-rectangle of that Bitmap
        /// </summary>
        /// <param name="bmp">New Bitmap to initialize this Region.</param>
        /// <param name="subRegionRect">Rectangle describing a sub-region of the 
        /// Bitmap.</param>
        public Region(Bitmap bmp, Rectangle subRegionRect)
        {
            Init(subRegionRect.Location, subRegionRect.Size);
            Set(bmp, Point.Empty, new Rectangle(Point.Empty, bmp.Size));
        }

        /// <summary>
        /// Constructor that initializes Region using list of vertices defining the 
        /// border of a user drawn polygon.
        /// </summary>
        /// <param name="userPolygon">Vertices of bounding polygon.</param>
        public Region(List<Point> userPolygon)
        {
            // A drawn polygon has no mask yet. Only the bounds and the perimeter are set, so
            // BitMask stays null and Area reports 0.
            Init(userPolygon);
            userDrawingUnderway = true;
            perimeter = new List<List<Point>>();
            // The caller's list is stored as is, so later changes to it show up in Perimeter.
            perimeter.Add(userPolygon);
        }

        /// <summary>
        /// Repesents the absolute position of the Region in the image.
        /// </summary>
        public Point Origin
        {
            get { return boundingRect.Location; }
        }

        /// <summary>
        /// Gives the absolute position of the Region in the image.
        /// </summary>
        public Rectangle BoundingRect
        {
            get
            {
                // The width here is the padded mask width, so it can exceed the width the Region
                // was created with.
                if (bitMask != null)
                    return new Rectangle(Origin.X, Origin.Y,
                        ArrayUtil.Width(bitMask), ArrayUtil.Height(bitMask));
                else
                    return new Rectangle(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Gives a byte mask of the Region where border pixels are 255 and all 
        /// other pixels are 0.
        /// </summary>
        public byte[,] InnerBorderMask
        {
            get
            {
                // The border is built lazily and cached. OnBitMaskChanged clears the cache so it
                // is rebuilt after the mask changes.
                if (innerBorderMask == null && InnerBorderWidth > 0)
                    PerformInnerBorderGeneration();
                return innerBorderMask;
            }
        }

        /// <summary>
        /// Point in the interior of the Region that is the greatest distance from the edge of the Region.
        /// </summary>
        public Point InteriorMost
        {
            get
            {
                if (interiorMostValid == false)
                    PerformInteriorMostDetermination();
                return interiorMost;
            }
        }

        /// <summary>
        /// Gives a byte mask where 0 represents a point out of the Region and 
        /// 255 represents one in the region.
        /// </summary>
        public byte[,] BitMask
        {
            get { return bitMask; }
        }

        /// <summary>
        /// Repesents the raw pixel count of the the Region independent of real world measurements, 
        /// calculated from the number of 255 pixels in the bitmask.
        /// </summary>
        public int Area
        {
            get
            {
                // The count is cached only when a mask exists. With a null mask it is recomputed
                // as 0 on every call.
                if (areaValid == false)
                {
                    area = 0;
                    if (BitMask != null)
                    {
                        byte[,] bmask = BitMask;
                        int i, j;
                        int bmask_upper0 = bmask.GetUpperBound(0);
                        int bmask_upper1 = bmask.GetUpperBound(1);
                        for (i = bmask.GetLowerBound(0); i <= bmask_upper0; i++)
                        {
                            for (j = bmask.GetLowerBound(1); j <= bmask_upper1; j++)
                                if (bmask[i, j] != 0)
                                    area++;
                        }
                        areaValid = true;
                    }
                }
                return area;
            }
        }

        /// <summary>
        /// Gives whether or not the region has non-zero area.
        /// </summary>
        public bool Empty
        {
            get { return (Area == 0); }
        }

        /// <summary>
        /// Defines whether or not the Region is currently selected.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        /// <summary>
        /// Defines whether or not this Region can be altered except through 
        /// deserialization.
        /// </summary>
        public bool Immutable
        {
            get { return immutable; }
            set { immutable = value; }
        }

        /// <summary>
        /// Defines whether or not this Region's origin can be altered.
        /// </summary>
        public bool Moveable
        {
            get { return moveable; }
            set { moveable = value; }
        }

        /// <summary>
        /// Defines the width of the inner border generated by 
        /// ApplyInnerBorder().
        /// </summary>
        public int InnerBorderWidth
        {
            get { return innerBorderWidth; }
            set { innerBorderWidth = value; innerBorderMask = null; }
        }

        /// <summary>
        /// Defines whether user mouse events for defining the 
        /// perimeter are in progress.
        /// </summary>
        public bool UserDrawingUnderway
        {
            get { return userDrawingUnderway; }
        }

        /// <summary>
        /// List of perimeter polygons, each given as a list of vertices.
        /// </summary>
        public List<List<Point>> Perimeter
        {
            get { if (perimeter == null)
                    PerformPerimeterGeneration();
                return perimeter; }
        }

        /// <summary>
        /// Returns a string that represents this Region
        /// </summary>
        /// <returns>A string that represents this Region.</returns>
        public override string ToString()
        {
            return base.ToString() + ", rect: " + BoundingRect.ToString();
        }

        /// <summary>
        /// Checks if the point falls within the Region.
        /// </summary>
        /// <param name="p">Point to check if it falls inside the region.</param>
        /// <returns>Whether or not the point lies inside the region.</returns>
        public bool Contains(Point p)
        {
            Point o = Origin;
            if (BitMask == null)
                return false;

            // The bounds check must come before indexing, or points outside the mask would throw.
            // The mask is indexed [row, column], so Y comes first.
            if (!this.boundingRect.Contains(p))
                return false;

            return (bitMask[p.Y - o.Y, p.X - o.X] != 0);
        }

        /// <summary>
        /// Check for intersection with a given rectangle.
        /// </summary>
        /// <param name="rect">Rectangle to check for intersection with this Region.</param>
        /// <returns>True if the rectangle passed in intersects this Region.</returns>
        public bool OverlapsRectangle(Rectangle rect)
        {
            return this.boundingRect.IntersectsWith(rect);
        }

        /// <summary>
        /// Sets the value of the bitmask to a new mask.
        /// </summary>
        /// <param name="newMask">New mask to replace the old mask.</param>
        public void SetBitMask(byte[,] newMask)
        {
            // A mask of any other size is refused. Note the stored mask has a padded width, so
            // newMask must match that padded width.
            if (!ArrayUtil.Size(newMask).Equals(ArrayUtil.Size(bitMask)))
                throw new System.InvalidOperationException("New bitmask " +
                    "has different size than old one.");

            General.Copy(ref bitMask, newMask);
            OnBitMaskChanged();
        }

        /// <summary>
        /// Merges this Region with another Region, taking the union of the two.
        /// </summary>
        /// <param name="r">The Region with which to merge.</param>
        public void AddRegion(Region r)
        {
            if (Immutable)
                throw new System.InvalidOperationException("Cannot " +
                    "change immutable Region.");

            // Expand the sizes of both Regions to fit the new one.
            int x1 = Math.Min(r.BoundingRect.Left, this.BoundingRect.Left);
            int x2 = Math.Max(r.BoundingRect.Right, this.BoundingRect.Right);
            int y1 = Math.Min(r.BoundingRect.Top, this.BoundingRect.Top);
            int y2 = Math.Max(r.BoundingRect.Bottom, this.BoundingRect.Bottom);

            // even if size is zero, set this region to r
            if (BoundingRect.Width == 0 || BoundingRect.Height == 0)
            {
                y1 = r.BoundingRect.Top;
                x1 = r.BoundingRect.Left;
            }

            Rectangle oldRect = this.BoundingRect;
            // Init below replaces bitMask with zeros, so the old mask is held here to be copied
            // back in.
            byte[,] oldMask = this.bitMask;

            // Make the bounding rect of the two regions.
            Init(new Point(x1, y1), new Size(x2 - x1, y2 - y1));

            Rectangle oldBoundingRect = new Rectangle(Point.Empty, oldRect.Size);
            // Both masks are written with addOnly set, so a pixel ends up set if either Region had
            // it set.
            Set(oldMask, oldRect.Location, oldBoundingRect, true);
            oldMask = null;

            Rectangle newBoundingRect = new Rectangle(Point.Empty, r.BoundingRect.Size);
            Set(r.BitMask, r.Origin, newBoundingRect, true);

            OnBitMaskChanged();
        }

        /// <summary>
        /// Remove any of the pixels from inside this Region that occur inside 
        /// the given Region.
        /// </summary>
        /// <param name="r">Region whose pixels are removed from this Region.</param>
        /// <returns>Whether or not the area of this Region changed.</returns>
        public bool ExcludeRegion(Region r)
        {
            if (Immutable)
                throw new System.InvalidOperationException("Cannot " +
                    "change immutable Region.");
            if (BitMask == null || r == null || !BoundingRect.IntersectsWith(r.BoundingRect))
                return false;

            int beginningArea = this.Area;
            Rectangle intersectionRect = this.BoundingRect;
            intersectionRect.Intersect(r.BoundingRect);

            byte[,] rMaskSection = null;
            // This cuts out the part of r's mask that overlaps this Region, in r's own
            // coordinates, and then removes those pixels from this mask at the same place.
            Extent.ExtractRegion(ref rMaskSection, r.BitMask, DrawingUtil.RelativeTo(intersectionRect, r.BoundingRect.Location));

            byte[,] thisMaskSection = BitMask;
            Combine.MaskComplementImageRegion(ref thisMaskSection, thisMaskSection, rMaskSection, DrawingUtil.RelativeTo(intersectionRect, BoundingRect.Location));

            OnBitMaskChanged();

            // Area is recomputed here because OnBitMaskChanged cleared the cached value.
            return (Area != beginningArea);
        }

        /// <summary>
        /// Remove any of the pixels from this Region that exist outside the 
        /// specified rectangle.
        /// </summary>
        /// <param name="boundary">Rectangle to use as the boundary for removing 
        /// region pixels.</param>
        public void ClipToRectangle(Rectangle boundary)
        {
            // The boundary is first limited to this Region and then moved into mask coordinates.
            // Pixels outside it are zeroed, but the mask size does not change.
            boundary.Intersect(BoundingRect);
            // Rectangle relative to this region.
            boundary.Offset(-BoundingRect.Left, -BoundingRect.Top);

            byte[,] clippedMask = null;
            Extent.ExtractRegion(ref clippedMask, bitMask, boundary, BORDER.Zero);
            // The whole mask is cleared and then only the kept section is copied back, which drops
            // everything outside the boundary.
            General.SetAll(ref bitMask, (byte)0);
            Insert.Region(ref bitMask, clippedMask, boundary.Location);

            OnBitMaskChanged();
        }

        /// <summary>
        /// Limits the pixels in this Region according to the given rectangle.
        /// </summary>
        /// <param name="rect">Rectangle to use to restrict pixels in this region.</param>
        public void IntersectWithRectangle(Rectangle rect)
        {
            if (Immutable)
                throw new System.InvalidOperationException("Cannot " +
                    "change immutable Region.");
            if (BitMask == null)
                return;

            MaskByRectangle(rect);

            // Unlike ClipToRectangle, this also crops the bounds to the pixels that remain.
            ShrinkToFit();
        }

        /// <summary>
        /// Retain any of the pixels from inside this Region that occur inside 
        /// the given Region.
        /// </summary>
        /// <param name="r">Region to use for intersection.</param>
        public void IntersectWithRegion(Region r)
        {
            if (Immutable)
                throw new System.InvalidOperationException("Cannot " +
                    "change immutable Region.");
            if (BitMask == null || r == null)
                return;

            // If r has no extent, the intersection is empty, so this Region is reset to an empty
            // mask at (0,0).
            if (r.BoundingRect.Height == 0 || r.BoundingRect.Width == 0)
            {
                Init(Point.Empty, Size.Empty);
                OnBitMaskChanged();
                return;
            }

            Point rel0, rel1, maskOffset;
            GetIntersectionRelativeCoords(BoundingRect,
                r.BoundingRect, out rel1, out rel0, out maskOffset);

            // The loop runs over r's coordinates within the overlap. Pixels of this mask where r
            // is zero are cleared.
            for (int i = rel1.Y; i < rel0.Y; ++i)
            {
                int bitMask_i = i + maskOffset.Y;

                for (int j = rel1.X; j < rel0.X; ++j)
                {
                    if (r.bitMask[i, j] == 0)
                    {
                        bitMask[bitMask_i, j + maskOffset.X] = 0;
                    }
                }
            }

            // Pixels of this Region that fall outside r's bounds were never visited by the loop,
            // so they are cleared here.
            MaskByRectangle(r.BoundingRect);

            OnBitMaskChanged();
        }

        /// <summary>
        /// Moves the Region to a new origin.
        /// </summary>
        /// <param name="newOrigin">New origin position for Region.</param>
        public void MoveTo(Point newOrigin)
        {
            if (!Moveable)
                throw new System.InvalidOperationException("Change to immoveable region attempted.");
            if (Immutable)
                throw new System.InvalidOperationException("Cannot " +
                    "change immutable Region.");
            // Only the location changes. The mask stays valid because it is stored relative to
            // the origin, but cached results in absolute coordinates are dropped.
            if (bitMask != null)
                perimeter = null;
            interiorMostValid = false;
            boundingRect.Location = newOrigin;
        }

        /// <summary>
        /// Moves the Region to a new origin, but constrained to 
        /// a designated rectangle's boundaries.
        /// </summary>
        /// <param name="newOrigin">New origin position for Region.</param>
        /// <param name="constraintRect">Rectangle within which this Region can 
        /// move</param>
        public void MoveToConstrained(Point newOrigin, Rectangle constraintRect)
        {
            int leftBound = constraintRect.Left;
            // The mask width includes padding columns, so adding extraEdgeWidth back lets the
            // visible content reach the right edge of the constraint.
            int rightBound = constraintRect.Right - ArrayUtil.Width(BitMask) +
                extraEdgeWidth;
            int topBound = constraintRect.Top;
            int bottomBound = constraintRect.Bottom - ArrayUtil.Height(BitMask);

            // Each coordinate is clamped between its lower and upper bound. If the Region is
            // larger than the constraint, the upper bound wins.
            MoveTo(new Point(
                Math.Min(Math.Max(leftBound, newOrigin.X), rightBound),
                Math.Min(Math.Max(topBound, newOrigin.Y), bottomBound)));
        }

        /// <summary>
        /// Generates a mask byte image of a Region's interior border.
        /// </summary>
        /// <param name="borderWidth">Width of border to generate.</param>
        /// <returns>A mask byte image with border pixels set to 255 and other pixels zero.</returns>
        public byte[,] GenerateBorder(int borderWidth)
        {
            int borderSteps = borderWidth;

            byte[,] maskEroded = null;

            // After the first 1-pixel erosion, the outermost row and column are cleared. This
            // makes mask pixels that touch the image edge count as border too.
            Morphology.DiscErosion(ref maskEroded, BitMask, 1);
            // Subtract 1 pixel from the mask at all edges of the image, to 
            // prevent the border from appearing along the outside of the
            // image.
            CorrectImageEdgePixels(maskEroded);

            // The total erosion depth equals borderWidth. A borderWidth of 1 or less uses only the
            // single first step.
            if (borderSteps > 1)
                Morphology.DiscErosion(ref maskEroded, maskEroded,
                    borderSteps - 1);

            // take mask minus the eroded mask, set result to a temp image
            Combine.Subtract(ref maskEroded, this.BitMask, maskEroded, (byte)0, (byte)255);

            return maskEroded;
        }

        /// <summary>
        /// Shifts and/or crops the Region according to the sub-region of the byte
        /// mask containing positive value pixels.
        /// </summary>
        protected void ShrinkToFit()
        {
            // Find sub-region of mask containing positive value 
            // pixels.
            Rectangle subMaskRect =
                Inspect.AnyPixelsAboveThresh(BitMask, (byte)0) ? Inspect.BoundingRect(BitMask) :
                    Rectangle.Empty;

            // The width is compared with extraEdgeWidth added, so a mask that only differs by its
            // existing padding is not cropped again.
            if (subMaskRect.Height != BoundingRect.Height ||
                subMaskRect.Width + extraEdgeWidth != BoundingRect.Width)
            {
                if (subMaskRect.Width == 0)
                {
                    Init(new Point(0, 0), new Size(0, 0));
                }
                else
                {
                    // Crop and set temp mask.
                    byte[,] tempMask = BitMask;

                    // The new origin moves by the content offset, and Init pads the new width
                    // again. The old mask is then cut to the new, possibly padded, size starting
                    // at the content corner.
                    Init(boundingRect.Location + new Size(subMaskRect.Location),
                        subMaskRect.Size);
                    Rectangle slideRect = new Rectangle(subMaskRect.Location,
                        ArrayUtil.Size(bitMask));
                    Extent.ExtractRegion(ref bitMask, tempMask, slideRect);
                }
            }
        }

        /// <summary>
        /// Initialize the polygon used to represent the Region.
        /// </summary>
        private void PerformPerimeterGeneration()
        {
            int index;

            int[,] bordersByLabel = null;
            // Each connected part of the mask gets its own integer label. The largest label tells
            // how many parts there are.
            Segmentation.LabelImageWithBackground(ref bordersByLabel, BitMask, (byte)0, true);

            int[] minmaxRegionBorders = null;
            Inspect.MinMax(ref minmaxRegionBorders, bordersByLabel);

            // A mask with no set pixels has no perimeter, so the result stays null and is rebuilt
            // on each access.
            if (minmaxRegionBorders[1] < 1)
            {
                perimeter = null;
                return; // Nothing to do, no region borders in mask.
            }

            // Perimeter must gets lists of Points associated with perimeters for
            // each labeled item.
            perimeter = new List<System.Collections.Generic.List<Point>>();
            int[,] position = null;
            byte[,] labelMask = null;
            for (int i = 1; i <= minmaxRegionBorders[1]; i++)
            {
                Rectangle regionRect = Inspect.LabelBoundingRect(bordersByLabel, i);

                // Each label is isolated within its own bounding box, so ExtractPerimeters sees
                // one part at a time.
                Extent.ExtractRegion(ref position, bordersByLabel, regionRect);
                Select.PixelValue(ref labelMask, position, i);

                // The extracted points are relative to the label's box, so the Region origin plus
                // the box corner turns them into absolute image coordinates.
                Size absoluteOrigin = new Size(this.boundingRect.Location) + new Size(regionRect.Left, regionRect.Top);

                foreach (List<Point> lpt in this.ExtractPerimeters(labelMask)) 
                {
                    for (index = 0; index != lpt.Count; index++) 
                        lpt[index] += absoluteOrigin;

                    perimeter.Add(lpt);
                }
            }
        }

        /// <summary>
        /// Attempt to generate the inner border for the Region.
        /// </summary>
        private void PerformInnerBorderGeneration()
        {
            this.innerBorderMask = GenerateBorder(innerBorderWidth);
        }

        /// <summary>
        /// Determines a point in the Region that is the greatest distance possible from all edge pixels.
        /// </summary>
        private void PerformInteriorMostDetermination()
        {
            if (BitMask == null || Area == 0)
                interiorMost = Point.Empty + DrawingUtil.ToSize(Origin);
            else
            {
                // A one-pixel zero border makes the distance transform treat the mask's outer edge
                // as outside the Region.
                byte[,] paddedBitMask = new byte[ArrayUtil.Height(BitMask) + 2, ArrayUtil.Width(BitMask) + 2];
                Insert.RegionToBackground(ref paddedBitMask, this.BitMask, new Point(1, 1), 0);

                float[,] dt = null;
                // Each mask pixel gets its distance to the nearest pixel outside the Region.
                Segmentation.Threshold(ref paddedBitMask, paddedBitMask, (byte)0);
                Transform.DistanceTransform(ref dt, paddedBitMask, byte.MaxValue, NORMTYPES.Euclidean);

                float[] dtMinMax = null;
                Inspect.MinMax(ref dtMinMax, dt);

                byte[,] dtMax = null;
                Select.PixelValue(ref dtMax, dt, dtMinMax[1]);
                Point[] maxPts = null;
                General.PixelsFromMask(ref maxPts, dtMax);

                // The middle of all maximum-distance points is chosen, which gives a fixed choice
                // when several tie. Subtracting (1,1) undoes the padding and adding the origin
                // makes the point absolute.
                interiorMost = maxPts[maxPts.Length / 2] + DrawingUtil.ToSize(Origin) - new Size(1, 1);
            }

            interiorMostValid = true;
        }

        /// <summary>
        /// Blanks out the outside-most pixels of the image to keep the result from going off the edges. 
        /// </summary>
        /// <param name="a">Mask whose outermost pixels are set to zero.</param>
        private void CorrectImageEdgePixels(byte[,] a)
        {
            int columnCount, rowCount;

            // This assumes at least one row and one column. An empty array would throw on the
            // first write.
            int iMax = a.GetLength(0);
            int jMax = a.GetLength(1);

            int iMax_minus_one = iMax - 1;
            int jMax_minus_one = jMax - 1;

            for (columnCount = 0; columnCount < jMax; columnCount++)
            {
                a[0, columnCount] = 0;
                a[iMax_minus_one, columnCount] = 0;
            }
            for (rowCount = 0; rowCount < iMax; rowCount++)
            {
                a[rowCount, 0] = 0;
                a[rowCount, jMax_minus_one] = 0;
            }
        }


        /// <summary>
        /// Same as setbitmask but specifically using a bitmap rather then a byte array.
        /// </summary>
        /// <param name="bmp">Bitmap to use as the bitmask.</param>
        /// <param name="sourceOrigin">Origin of the bitmap.</param>
        /// <param name="subRect">Optional rectangle defining subRegion of the provided Bitmap.</param>
        private void Set(System.Drawing.Bitmap bmp, Point sourceOrigin, Rectangle subRect)
        {
            int rowCount, columnCount;
            int boundingRectRow, boundingRectColumn;
            int bitMaskRow, bitMaskColumn;

            Rectangle sourceRect = new Rectangle(sourceOrigin.X +
                subRect.Left, sourceOrigin.Y + subRect.Top, bmp.Width, bmp.Height);

            Point rel0, rel1, maskOffset;
            // The first out point is the top-left and the second is the bottom-right in bitmap
            // coordinates. The loops walk bitmap pixels and write to the matching mask pixels.
            GetIntersectionRelativeCoords(BoundingRect,
                sourceRect, out rel0, out rel1, out maskOffset);

            for (rowCount = rel0.Y; rowCount < rel1.Y; rowCount++)
            {
                boundingRectRow = rowCount + maskOffset.Y;
                for (columnCount = rel0.X; columnCount < rel1.X; columnCount++)
                {
                    System.Drawing.Color clr = bmp.GetPixel(columnCount, rowCount);
                    boundingRectColumn = columnCount + maskOffset.X;
                    bitMaskRow = boundingRectRow;
                    bitMaskColumn = boundingRectColumn;
                    // Any pixel with a non-zero colour channel counts as inside, whatever its
                    // alpha. Every pixel in the overlap is written, so earlier mask content there
                    // is replaced.
                    if (clr.B == 0 && clr.G == 0 && clr.R == 0)
                        bitMask[bitMaskRow, bitMaskColumn] = 0;
                    else
                        bitMask[bitMaskRow, bitMaskColumn] = 255;
                }
            }
            OnBitMaskChanged();
        }

        /// <summary>
        /// Changes the given bitmask section by overlaying the given bitmask and position
        /// Places the values of the given bitmask in the bounds of the current bitmask, adjusting to the given section.
        /// </summary>
        /// <param name="mask">Byte values are transplanted by position</param>
        /// <param name="sourceOrigin">Source origin of bitmask</param>
        /// <param name="subRect">Rectangular section of the Region to set the bitmask of</param>
        /// <param name="addOnly">if true, only set positive mask pixels, none are not set</param>
        private void Set(byte[,] mask, Point sourceOrigin, Rectangle subRect, bool addOnly)
        {
            int subMaskRow;
            int boundingRectRow;
            int bitMaskRow;
            int subMaskColumn;
            int boundingRectColumn;
            int bitMaskColumn;

            Rectangle sourceRect = new Rectangle(sourceOrigin.X + subRect.Left,
                sourceOrigin.Y + subRect.Top, ArrayUtil.Width(mask),
                ArrayUtil.Height(mask));

            Point rel0, rel1, maskOffset;
            // The loops run over the source mask's indices, clamped to the part that lands inside
            // this Region's bounds. Source pixels outside those bounds are ignored.
            GetIntersectionRelativeCoords(BoundingRect,
                sourceRect, out rel0, out rel1, out maskOffset);

            for (subMaskRow = rel0.Y; subMaskRow < rel1.Y; subMaskRow++) // row is from top
            {
                boundingRectRow = subMaskRow + maskOffset.Y;
                for (subMaskColumn = rel0.X; subMaskColumn < rel1.X; subMaskColumn++)
                // column is from left
                {
                    boundingRectColumn = subMaskColumn + maskOffset.X;
                    bitMaskRow = boundingRectRow;
                    bitMaskColumn = boundingRectColumn;
                    // When addOnly is true, zero source pixels leave existing mask pixels alone.
                    // This is what lets AddRegion lay two masks into one as a union.
                    if (mask[subMaskRow, subMaskColumn] != 0)
                        bitMask[bitMaskRow, bitMaskColumn] = 255;
                    else if (!addOnly)
                        bitMask[bitMaskRow, bitMaskColumn] = 0;
                }
            }
            OnBitMaskChanged();
        }

        /// <summary>
        /// Resets the bitmask of the Region, setting all pixels to 0.
        /// </summary>
        /// <param name="origin">New origin of Region.</param>
        /// <param name="size">New size of Region.</param>
        private void Init(Point origin, Size size)
        {
            // Widths are padded up to a multiple of 4, so the mask can be wider than requested.
            // For example, a requested width of 10 gives a 12-wide mask and an extraEdgeWidth of
            // 2. The height is never padded.
            boundingRect = MapRectToIntegerMultiples(origin, size);
            // This allocates a fresh all-zero mask, so anything earlier in bitMask is lost.
            // Callers that need the old pixels must keep a reference before calling Init.
            bitMask = new byte[boundingRect.Height, boundingRect.Width];
            // This records how many padding columns were added on the right. ShrinkToFit and
            // MoveToConstrained use it to tell padding apart from real content.
            extraEdgeWidth = boundingRect.Width - size.Width;
        }

        /// <summary>
        /// Initializes the Region to contain a user drawn polygon.
        /// </summary>
        /// <param name="userPolygon">Vertices of the user drawn polygon to insert into this Region.</param>
        private void Init(List<Point> userPolygon)
        {
            bitMask = null; // Clear out the bit mask.
            if (userPolygon.Count < 1)
                return;

            boundingRect = DrawingUtil.BoundsRect(userPolygon, true);
        }
       
        /// <summary>
        /// Extract all perimeters in a given mask.
        /// </summary>
        /// <param name="maskWithIsolatedPerimeters">Mask with a byte value for each 
        /// connected perimeter</param>
        /// <returns>A list with each element a list of points serving as the vertices of a perimeter polygon in the data</returns>
        private List<List<Point>> ExtractPerimeters(byte[,] maskWithIsolatedPerimeters)
        {
            System.Collections.Generic.List<System.Collections.Generic.List<Point>> ret =
                new System.Collections.Generic.List<System.Collections.Generic.List<Point>>();

            /* LabelByErosion Gets rid of the orphan pixels
             * Cleanup eliminates pixels that no longer connected
             */
            byte[,] erosionMask = null;
            // The edges come from erosion and cleanup, and each remaining connected outline is
            // then labelled separately.
            Edges.ByErosion(ref erosionMask, maskWithIsolatedPerimeters, true);
            Edges.Cleanup(ref erosionMask, erosionMask, maskWithIsolatedPerimeters);
            int[,] labeledMask = null;
            Segmentation.LabelImageWithBackground(ref labeledMask, erosionMask, (byte)0, true);
            Dictionary<int, Rectangle> minRects = null;
            Inspect.RegionBoundingRects(ref minRects, labeledMask);

            if (!minRects.Any())
                return ret;

            List<Point> toAppend = null;
            byte[,] labelMask = null;
            int[,] labelMaskSource = null;
            byte[,] sourceSubRegion = null;
            foreach (int key in minRects.Keys)
            {
                Rectangle rt = minRects[key];
                Extent.ExtractRegion(ref labelMaskSource, labeledMask, rt);
                Extent.ExtractRegion(ref sourceSubRegion, maskWithIsolatedPerimeters, rt);
                Select.PixelValue(ref labelMask, labelMaskSource, key);
                Size maskOrigin = DrawingUtil.ToSize(rt.Location);
                toAppend = null;
                // Outline pixels are used up path by path. Each traced path clears its distinct
                // pixels, and the loop ends when none are left.
                int numPerimeters = Inspect.PixelsAboveThresh(labelMask, (byte)0);
                while (numPerimeters > 0)
                {
                    Segmentation.ClosedPerimeterPath(ref toAppend, labelMask, sourceSubRegion);
                    // A closed path can visit a pixel twice, so only distinct points are
                    // subtracted from the count.
                    Point[] cpli = toAppend.Distinct().ToArray();
                    numPerimeters -= cpli.Length;
                    General.AssignValueToPixels(ref labelMask, cpli, (byte)0);

                    // Pruning happens after the pixels are cleared, so every traced pixel is still
                    // removed from the mask.
                    PruneRedundantLinePoints(toAppend);

                    // Points are shifted from the outline's box back into the coordinates of the
                    // mask passed in.
                    ret.Add(toAppend.Select(pt => pt + maskOrigin).ToList());
                }

            }

            return ret;
        }

        /// <summary>
        /// Simplifies a list of points by removing points where the step to the next 
        /// point equals the step from the previous point.
        /// </summary>
        /// <param name="theList">List of parameter points to prune..</param>
        private void PruneRedundantLinePoints(List<Point> theList)
        {
            // With fewer than 3 points there is no middle point to drop.
            if (theList.Count < 3)
                return;
            Point relativeP0 = theList[1] - new Size(theList[0]);
            List<int> toLyeOut = new List<int>();
            for (int i = 1; i < theList.Count - 1; i++)
            {
                Point relativeP1 = theList[i + 1] - new Size(theList[i]);
                // A point is dropped when the steps before and after it are equal. For example, in
                // (0,0),(1,0),(2,0),(2,1) the point (1,0) goes.
                if (relativeP1 == relativeP0)
                {
                    toLyeOut.Add(i);
                }
                relativeP0 = relativeP1;
            }
            // Indices are removed from last to first so the earlier indices stay correct.
            for (int i = toLyeOut.Count - 1; i >= 0; i--)
            {
                theList.RemoveAt(toLyeOut[i]);
            }
        }

        /// <summary>
        /// Create a rectangle that coincides with the byte bit mask of the Region.
        /// </summary>
        /// <param name="origin">Origin of the Region.</param>
        /// <param name="size">Size of the Region.</param>
        /// <returns>A rectangle describing the bounding rectangle of this 
        /// Region.</returns>
        private Rectangle MapRectToIntegerMultiples(Point origin, Size size)
        {
            int mapWidth = MapToIntegerMultiples(size.Width);
            return new Rectangle(origin.X, origin.Y, mapWidth, size.Height);
        }

        /// <summary>
        /// Clips the bitmask of the Region using the given rectangle.
        /// </summary>
        /// <param name="clipRect">Rectangle in which the Region lies.</param>
        private void MaskByRectangle(Rectangle clipRect)
        {
            // Don't clip anything if the rect isn't going to clip anything.
            if (clipRect.Contains(BoundingRect))
                return;

            int i, j;

            Point rel0, rel1, maskOffset;
            // The result is in this mask's coordinates. The kept band runs from the first point up
            // to, but not including, the second.
            GetIntersectionRelativeCoords(clipRect, BoundingRect, out rel0,
                out rel1, out maskOffset);
            // A rectangle that misses the Region would put these outside the mask.
            rel0 = new Point(Math.Min(rel0.X, BoundingRect.Width), Math.Min(rel0.Y, BoundingRect.Height));
            rel1 = new Point(Math.Max(rel1.X, 0), Math.Max(rel1.Y, 0));

            // Zero everything above the rectangle.
            for (i = 0; i < rel0.Y; i++)
                for (j = 0; j < BoundingRect.Width; j++)
                    bitMask[i, j] = 0;
            // Zero everything below the rectangle.
            for (i = rel1.Y; i < BoundingRect.Height; i++)
                for (j = 0; j < BoundingRect.Width; j++)
                    bitMask[i, j] = 0;
            // Zero everything left of the rectangle.
            for (i = 0; i < rel0.X; i++)
                for (j = 0; j < BoundingRect.Height; j++)
                    bitMask[j, i] = 0;
            // Zero everything right of the rectangle.
            for (i = rel1.X; i < BoundingRect.Width; i++)
                for (j = 0; j < BoundingRect.Height; j++)
                    bitMask[j, i] = 0;

            OnBitMaskChanged();
        }

        /// <summary>
        /// Rounds the number n up to a multiple of 4.
        /// </summary>
        /// <param name="n">Number to round.</param>
        /// <returns>Smallest multiple of 4 that is not less than n.</returns>
        private int MapToIntegerMultiples(int n)
        {
            int overlay = 4;
            // Integer division rounds up. For example, 0 stays 0, 1 to 4 become 4, and 5 becomes
            // 8. A negative n gives a result that is not a multiple of 4 above n.
            return overlay * ((n + 3) / 4);
        }

        /// <summary>
        /// Calculates the overlap of two rectangles in the coordinates of the second one.
        /// </summary>
        /// <param name="a">The first rectangle.</param>
        /// <param name="b">The second rectangle.</param>
        /// <param name="rel1">Top-left point of shared rectangle in terms of b.</param>
        /// <param name="rel0">Bottom-right point of shared rectangle, also in terms of b.</param>
        /// <param name="bmaskOffset">Offset of b relative to a.</param>
        private void GetIntersectionRelativeCoords(Rectangle a, Rectangle b,
            out Point rel1, out Point rel0, out Point bmaskOffset)
        {
            bmaskOffset = new Point();
            bmaskOffset.X = b.X - a.X;
            bmaskOffset.Y = b.Y - a.Y;
            rel1 = new Point();
            rel0 = new Point();
            // For example, take a at (10,10) with size 20x20 and b at (15,5) with size 10x10. The
            // offset is (5,-5), the top-left is (0,5) and the bottom-right is (min(10,15),
            // min(10,25)) = (10,10).
            rel1.X = Math.Max(0, -bmaskOffset.X);
            rel1.Y = Math.Max(0, -bmaskOffset.Y);
            // If the rectangles do not overlap, the bottom-right ends up at or before the
            // top-left. Loops written as i < end then run zero times.
            rel0.X = Math.Min(b.Width, a.Width - bmaskOffset.X);
            rel0.Y = Math.Min(b.Height, a.Height - bmaskOffset.Y);
        }

        /// <summary>
        /// Signal that the caches based upon the permiter mask have become invalid.  
        /// The operator has changed what was in the underlying mask shape.
        /// </summary>
        private void OnBitMaskChanged()
        {
            // Every cached value that is derived from the mask is dropped here, so later reads
            // rebuild it from the current pixels.
            this.innerBorderMask = null;
            this.perimeter = null;
            this.areaValid = false;
            this.interiorMostValid = false;
        }

        /// <summary>
        /// Serialize this region to bytes and write those to the provided Serializer.
        /// </summary>
        /// <param name="ser">Serializer to use for this operation.</param>
        public virtual void Serialize(Serializer ser)
        {
            // The version is written first so Deserialize can choose how to read the fields that
            // follow.
            ser.Serialize(1, VERSION_KEY);
            ser.Serialize(bitMask, BITMASK_KEY);
            ser.Serialize(innerBorderWidth, BORDERWIDTH_KEY);
            ser.Serialize(immutable, IMMUTABLE_KEY);
            ser.Serialize(moveable, MOVEABLE_KEY);
            ser.Serialize(perimeter, PERIMETER_KEY);
            ser.Serialize(boundingRect, BOUNDING_KEY);
            ser.Serialize(selected, SELECTED_KEY);
            ser.Serialize(extraEdgeWidth, XTRA_EDGE_KEY);
        }

        /// <summary>
        /// Deserialize bytes from the given Serializer into a region.
        /// </summary>
        /// <param name="ser">Serializer to use for this operation.</param>
        public virtual void Deserialize(Serializer ser)
        {
            int sv = ser.Deserialize<int>(VERSION_KEY);
            // Only version 1 is understood. Any other value throws before any field is changed.
            if (sv == 1)
            {
                bitMask = ser.Deserialize<byte[,]>(BITMASK_KEY);
                innerBorderWidth = ser.Deserialize<int>(BORDERWIDTH_KEY);
                immutable = ser.Deserialize<bool>(IMMUTABLE_KEY);
                moveable = ser.Deserialize<bool>(MOVEABLE_KEY);
                perimeter = ser.Deserialize<List<List<Point>>>(PERIMETER_KEY);
                boundingRect = ser.Deserialize<Rectangle>(BOUNDING_KEY);
                selected = ser.Deserialize<bool>(SELECTED_KEY);
                extraEdgeWidth = ser.Deserialize<int>(XTRA_EDGE_KEY);
            }
            else
            {
                throw new ArgumentOutOfRangeException(VERSION_KEY, string.Format("Serializer version {0} was not recognized.", sv));
            }
        }

        /// <summary>
        /// Clone this region.
        /// </summary>
        /// <returns>A Region that is a deep copy of this instance.</returns>
        public object Clone()
        {
            // Only the mask, or a drawn polygon's outline, and the location carry over. Flags such
            // as Immutable, Moveable, Selected and InnerBorderWidth start at their defaults.
            if (BitMask == null)
                return new Region(new List<Point>(perimeter[0]));
            return new Region(BitMask, BoundingRect.Location);
        }
    }
}
