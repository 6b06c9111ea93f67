/*
 * Holds an image array with the pixel position of its upper-left corner, and derives the tile's
 * rectangle from that origin and the size each subclass reports.
 */
using System.Drawing;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using FenteRia;

namespace Mango.Data
{
    // Class to hold a tile of an image on the slide
    public abstract class ImageTile<TArray>
    {
        TArray image;
        Point origin;

        protected ImageTile(TArray image, Point ulhc)
        {
            SetImage(image);
            SetOrigin(ulhc);
        }

        public TArray Image => image;
        void SetImage(TArray a) => image = a;

        public Point Origin => origin;
        void SetOrigin(Point a) => origin = a;

        /// <summary>
        /// Built anew on each read, so it always uses the current Size from the subclass.
        /// </summary>
        public Rectangle Extent =>

            new Rectangle(Origin, Size);

        public abstract Size Size { get; }
    }
}
