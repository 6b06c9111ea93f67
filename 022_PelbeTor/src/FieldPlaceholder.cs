/*
 * A Field that owns no pixels but reports the extents and sample layout of the field it stands in
 * for. Extracting from it writes zeros over the part of the window it covers and returns that
 * overlap, so a column can be assembled before the real data arrives.
 */
using Cyvirel.ImageMath;
using FenteRia;
using System;
using System.Drawing;


namespace PelbeTor
{
    ///<summary>A FieldPlaceholder is used to hold space on deck while other fields are loaded off document.</summary>
    public class FieldPlaceholder: Field
    {
        public FieldPlaceholder(Rectangle fullExtent, Rectangle validExtent, int spp, int bps, TypeCode typeCode)
            : base(null, fullExtent, validExtent, spp, bps, typeCode)
        {
        }

        public override Rectangle ExtractTo(byte[] dest, Rectangle window)
        {
            if (IntersectionIsEmpty(window, ValidExtent))
                return Rectangle.Empty;
            // An exact match of window with both extents returns at once, without writing to dest.
            if (window.Equals(FullExtent) && window.Equals(ValidExtent))
                return window;

            Rectangle inner = Rectangle.Intersect(window, ValidExtent);
            // Window (40,10,20,20) with ValidExtent (50,0,100,100) gives inner (50,10,10,20) and
            // innerInDest (10,0,10,20).
            Rectangle innerInDest = inner.RelativeTo(window.Location);

            if (inner.Equals(window))
                //The field covers the window completely.
                dest.AssignAll((byte)0);
            else
            {
                // A new array is all zeros, so inserting it blanks just the overlap and leaves the
                // rest of dest untouched.
                byte[] temp = new byte[innerInDest.Size.Area() * Spp * Bps];
                Insert.Region(dest, temp, window.Size, Spp * Bps, innerInDest);
            }
            return inner;
        }

        /// <summary>
        /// Left empty: a placeholder carries no image to check against its extent.
        /// </summary>
        protected override void ValidateImageAndExtent(byte[] image, Rectangle fullExtent, int spp, int bps) { }
    }
}
