/*
 * Chains two DisplaySpace mappings, so points and rectangles go from slide coordinates through
 * image coordinates to the screen and back. World-to-display applies SlideToImageSpace first, if
 * it is set, then ImageToScreenSpace. Display-to-world undoes them in reverse order. The integer
 * overloads wrap their input in the double types and convert back.
 */
using System.Drawing;

using FenteRia;
using Mango.Tiff;

namespace Mango.Views
{
    public class VectraDisplaySpace
    {
        public VectraDisplaySpace()
        {
            SlideToImageSpace = new DisplaySpace();
            ImageToScreenSpace = new DisplaySpace();
        }

        public DisplaySpace SlideToImageSpace { get; set; }
        public DisplaySpace ImageToScreenSpace { get; set; }

        public Rectangle WorldToDisplay( Rectangle rect )
        {
            return WorldToDisplay( new RectangleD( rect ) ).ToRectangle;
        }

        public Point WorldToDisplay( Point pt )
        {
            return WorldToDisplay( new PointD( pt ) ).ToPoint;
        }

        public Rectangle DisplayToWorld( Rectangle rect )
        {
            return DisplayToWorld( new RectangleD( rect ) ).ToRectangle;
        }

        public Point DisplayToWorld( Point pt )
        {
            return DisplayToWorld( new PointD( pt ) ).ToPoint;
        }

        public RectangleD WorldToDisplay( RectangleD rect )
        {
            Rectangle temp = rect.ToRectangle;
            // A null SlideToImageSpace treats slide and image coordinates as the same, leaving
            // only the screen mapping.
            if ( SlideToImageSpace != null )
                temp = SlideToImageSpace.WorldToDisplay( temp );
            return new RectangleD( ImageToScreenSpace.WorldToDisplay( temp ) );
        }

        public PointD WorldToDisplay( PointD pt )
        {
            // The point is converted to an integer Point before mapping, so any fractional part is
            // not carried through.
            Point temp = pt.ToPoint;
            if ( SlideToImageSpace != null )
                temp = SlideToImageSpace.WorldToDisplay( temp );
            return new PointD( ImageToScreenSpace.WorldToDisplay( temp ) );
        }

        public RectangleD DisplayToWorld( RectangleD rect )
        {
            Rectangle temp = rect.ToRectangle;
            // The screen mapping is undone first because it was applied last on the way to the
            // display.
            temp = ImageToScreenSpace.DisplayToWorld( temp );
            if ( SlideToImageSpace != null )
                temp = SlideToImageSpace.DisplayToWorld( temp );
            return new RectangleD( temp );
        }

        public PointD DisplayToWorld( PointD pt )
        {
            Point temp = pt.ToPoint;
            temp = ImageToScreenSpace.DisplayToWorld( temp );
            if ( SlideToImageSpace != null )
                temp = SlideToImageSpace.DisplayToWorld( temp );
            return new PointD( temp );
        }

    }
}
