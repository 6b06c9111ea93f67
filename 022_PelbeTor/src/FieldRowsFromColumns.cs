/*
 * Reassembles a grid of field columns into one in-memory image and re-emits it as horizontal
 * strips of a fixed size. Each enumeration first calls PrepThings. It reads every column, takes
 * Bps and Spp from the first column, and copies every field into rawImage on a grid of full-extent
 * cells. The enumerator then slices that buffer into rowSize strips from the top, each wrapped as
 * a row of a single field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;

namespace PelbeTor
{
    public class FieldRowsFromColumns : FieldRowSource, IDisposable
    {
        private readonly FieldColumnSource colSource;
        private readonly Size rowSize;

        private byte[] rawImage;
        private Size rawSize;
        private int bps, spp;
        private TypeCode typeCode;

        private Point start = Point.Empty;
        private Size imageSize;
        public FieldRowsFromColumns(FieldColumnSource colSource, Size rowSize)
            : base(null)
        {
            this.colSource = colSource;
            this.rowSize = rowSize;
        }

        public override string PipelineDescription
        {
            get
            {
                // Chains the column source's pipeline description with this stage's own, one per
                // line.
                return colSource.PipelineDescription + "\n" + Description;
            }
        }


        public override IEnumerator<FieldRow> GetEnumerator()
        {
            // Read all the input columns into a big byte array.
            // First, we need to calculate some things on the dimensions,
            // and dagnose any problems.
            PrepThings();
            // Resetting start makes each new enumeration begin at the top; PrepThings also
            // rebuilds the buffer every time.
            start = Point.Empty;




            while (start.Y < imageSize.Height)
            {
                var range = new Rectangle(start, rowSize);
                // The valid range clips the strip to the image: with image height 1000 and row
                // height 256, strips start at 0, 256, 512 and 768, and the last has valid height
                // 232.
                var validRange = Rectangle.Intersect(range, new Rectangle(Point.Empty, imageSize));

                // It starts null and is passed by ref, so the buffer comes from ExtractRegion, and
                // the Field below is given no pool.
                byte[] croppedPixels = null;

                // Crop out a region of the big array which is the range we want.
                Extent.ExtractRegion(ref croppedPixels, rawImage, rawSize, spp * bps, range, Cyvirel.ImageMath.BORDER.ZEROFILL);

                // Make a field out of that range. Don't allocate a new byter array; they're already allocated.
                var field = new Field(croppedPixels, range, validRange, spp, bps, typeCode, null);


                // Make a row out of that field.
                FieldRow row = new FieldRow(new List<Field>() { field });

                // Move start forward by rowSize.
                start.Y += rowSize.Height;

                yield return row;
            }

        }

        private void PrepThings()
        {
            Size fullExtent = System.Drawing.Size.Empty;

            // The whole column source is materialized, and every field stays in memory until it
            // has been copied.
            var columns = colSource.ToList();
            int totalWidth = 0;
            int totalHeight = 0;
            for (int c = 0; c < columns.Count; c++)
            {
                if (c == 0)
                {
                    var col1 = columns[c];
                    bps = col1.Bps;
                    spp = col1.Spp;
                    typeCode = MathFromBps(bps);
                }

                var column = columns[c].ToList();

                // Total height and the cell grid come from the first column alone, while the width
                // sums every column's valid width.
                if (c == 0) totalHeight = column.Sum(f => f.ValidExtent.Height);


                for (int r = 0; r < column.Count; r++)
                {
                    var field = column[r];
                    if (c == 0 && r == 0)
                    {
                        fullExtent = field.FullExtent.Size;
                        // The raw size is the first field's full size times the grid; for example,
                        // 3 columns of 4 fields of 512x512 give 1536x2048. It uses full extents,
                        // so it can exceed imageSize, which uses valid extents.
                        rawSize = fullExtent.MultiplyBy(new Size(columns.Count, column.Count));

                        int size_includ = bps * spp * rawSize.Area();

                        rawImage = new byte[size_includ];
                    }

                    // Each field lands in cell (c, r) of that grid at its full size.
                    Point location = new Point(c * fullExtent.Width, r * fullExtent.Height);
                    Cyvirel.ImageMath.Insert.Region(rawImage, field.Image, rawSize, spp * bps, new Rectangle(location, fullExtent));
                }
                totalWidth += columns[c].ValidExtent.Width;
            }
            imageSize = new Size(totalWidth, totalHeight);
        }

        /// <summary>
        /// Maps bytes per sample to an element type: 1 gives Byte, 2 gives UInt16 and 4 gives
        /// Single, and 3 or any other value throws.
        /// </summary>
        private TypeCode MathFromBps(int bps)
        {
            switch (bps)
            {
                case 1: return TypeCode.Byte;
                case 2: return TypeCode.UInt16;
                case 4: return TypeCode.Single;

                // Update these comments if you add more supported formats.
                case 3: default:
                    throw new ArgumentOutOfRangeException("FieldRowsFromColumns only supports 1, 2, or 4 bytes per sample.");

            }
        }


        /// <summary>
        /// Drops the reference to the big buffer so it can be collected, then calls
        /// MemUtil.ReleaseMemory.
        /// </summary>
        public void Dispose()
        {
            if (rawImage != null)
            {
                rawImage = null;
            }

            MemUtil.ReleaseMemory();
        }


    }
}
