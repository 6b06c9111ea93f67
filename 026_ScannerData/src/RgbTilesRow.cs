/*
 * Holds one row of image tiles for each of the red, green and blue channels and checks that, taken
 * together, they cover an unbroken span of columns. SharedBoundaries combines the three channels'
 * tiles by index into one column range per position. ValidateContinuity then walks those ranges
 * from left to right, looking for a gap.
 */
using System;
using System.Drawing;
using System.Linq;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;

namespace Scanner.Data
{
    public class RgbTilesRow<T>
    {
        private ImageTile<T[]>[] _red;

        private ImageTile<T[]>[] _green;

        private ImageTile<T[]>[] _blue;

        /// <summary>
        /// The red, green and blue ranges at each index are combined through Bound. Green and blue
        /// need at least as many tiles as red, and the ranges are rebuilt on every read.
        /// </summary>
        public Range<int>[] SharedBoundaries
        {
            get
            {
                int i = 0;
                Range<int>[] redRanges = Red.Select<ImageTile<T[]>, Range<int>>(GetRedRange).ToArray();
                Range<int>[] greenRanges = Green.Select<ImageTile<T[]>, Range<int>>(GetGreenRange).ToArray();
                Range<int>[] blueRanges = Blue.Select<ImageTile<T[]>, Range<int>>(GetBlueRange).ToArray();
                Range<int>[] shared = new Range<int>[redRanges.Length];
                for (i = 0; i < redRanges.Length; i++)
                {
                    shared[i] = new Range<int>(new Range<int>(redRanges[i].Bound(greenRanges[i])).Bound(blueRanges[i]));
                }
                return shared;
            }
        }

        public ImageTile<T[]>[] Red => _red;

        public ImageTile<T[]>[] Green => _green;

        public ImageTile<T[]>[] Blue => _blue;

        public RgbTilesRow(ImageTile<T[]>[] red, ImageTile<T[]>[] green, ImageTile<T[]>[] blue)
        {
            SetRed(red);
            SetGreen(green);
            SetBlue(blue);
        }

        public void ValidateContinuity()
        {
            // Starting from the smallest Max means the leftmost range can never fail, and an empty
            // row makes Min throw. With [0,100], [90,200] and [250,300], coverage reaches 200, and
            // then 250 > 200 throws.
            int coveredTo = SharedBoundaries.Min(b => b.Max);
            Range<int>[] shared = SharedBoundaries;
            foreach (Range<int> item in shared.OrderBy(a => a.Min))
            {
                if (item.Min > coveredTo)
                {
                    throw new ImageStripRegistrationException("One or more RGB image strips did not fully overlap others when registered together. Please try again.");
                }
                coveredTo = Math.Max(coveredTo, item.Max);
            }
        }

        public ImageTile<T[]>[] GetTilesForColor(ColorWheelColor color)
        {
            switch (color)
            {
                case ColorWheelColor.Red:
                    return Red;
                case ColorWheelColor.Green:
                    return Green;
                case ColorWheelColor.Blue:
                    return Blue;
            }
            // Any value other than the three colors ends in the exception built by EnumUtils.
            throw EnumUtils.UnrecognizedException(color, "color scheme for RBG stack");
        }

        private void SetRed(ImageTile<T[]>[] a)
        {
            _red = a;
        }

        private void SetGreen(ImageTile<T[]>[] a)
        {
            _green = a;
        }

        private void SetBlue(ImageTile<T[]>[] a)
        {
            _blue = a;
        }

        /// <summary>
        /// Covers the columns from the tile's Origin.X to its Extent.Right.
        /// </summary>
        private Range<int> GetColumnRange(ImageTile<T[]> a)
        {
            return new Range<int>(a.Origin.X, a.Extent.Right);
        }

        private Range<int> GetRedRange(ImageTile<T[]> a)
        {
            return GetColumnRange(a);
        }

        private Range<int> GetGreenRange(ImageTile<T[]> a)
        {
            return GetColumnRange(a);
        }

        private Range<int> GetBlueRange(ImageTile<T[]> a)
        {
            return GetColumnRange(a);
        }
    }
}
