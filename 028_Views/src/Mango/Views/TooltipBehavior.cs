/*
 * Places hover tooltips over an ImageView and supplies the pieces of text they show.
 * TooltipControllerHelper is driven by the view's mouse events. MouseEnter resets the remembered
 * position, and MouseLeave hides the tip. MouseMove maps the cursor to world coordinates and hides
 * the tip when it is off the image; otherwise it asks a caller-supplied TooltipStringFunction for
 * the text and shows it beside the cursor. TooltipControllerUtils holds static formatters for
 * positions, component values, colors, cell statistics, phenotypes and threshold regions, which
 * callers can join into that text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

using FenteRia;
using Mango.Data;
using Cyvirel.ImageMath;

namespace Mango.Views
{
    public class TooltipControllerHelper
    {
        /// <summary>
        /// Receives the view and the world-space point under the cursor, and returns the whole
        /// tooltip text.
        /// </summary>
        public delegate string TooltipStringFunction( ImageView view, Point location );

        public TooltipControllerHelper()
        {
        }

        public void MouseEnter()
        {
            // Forget the last known mouse position so the next move is always handled.
            m_lastMoveX = m_lastMoveY = -1;
        }

        public void MouseLeave( ImageView view )
        {
            // Immediately remove the tooltip if it's up
            m_tooltip.Hide( view );
        }

        public void MouseMove( MouseEventArgs e, ImageView view, TooltipStringFunction getTipStr )
        {
            // Repeated move events at the same display point are ignored, so the tooltip is not
            // rebuilt while the mouse stays still.
            if ( e.X == m_lastMoveX && e.Y == m_lastMoveY )
                return;

            m_lastMoveX = e.X;
            m_lastMoveY = e.Y;

            // If there's no image, don't bother proceeding.
            if ( view == null )
                return;
            if ( !view.Data.HasImageData )
                return;

            // Compute location in the world
            Point loc = view.Space.DisplayToWorld( e.Location );

            // First determine if we're in a position to display the tool tip (i.e.,
            // are we over the image?)
            if ( !IsTooltipAtValidLocation( view, loc ) )
            {
                m_tooltip.Hide( view );
                return;
            }

            // Ok, we're over something and want to show a tooltip; compute the rectangle we will display it in.
            Point location = GetLocation( view, e.X, e.Y );

            // Get the string to display
            string tip = getTipStr( view, loc );

            // In owner-draw mode the tip is hidden and shown again on each move; otherwise Show is
            // called directly with the new text and position.
            if ( m_tooltip.OwnerDraw == false )
            {
                m_tooltip.Show( tip, view, location.X, location.Y );
            }
            else
            {
                m_tooltip.Hide( view );
                m_tooltip.Show( tip, view, location.X, location.Y );
            }
        }

        private bool IsTooltipAtValidLocation( ImageView view, Point location )
        {
            // Bounds are half-open in world pixels: with an image 100 wide, x from 0 to 99 passes
            // and x of 100 fails.
            if ( location.X >= 0 && location.X < view.Data.Size.Width && location.Y >= 0 && location.Y < view.Data.Size.Height )
                return true;
            else
                return false;
        }

        private Point GetLocation( ImageView view, int mouseX, int mouseY )
        {
            Point loc = view.PictureBoxLocation;
            // The tip sits 25 pixels right of and below the cursor, shifted by the picture box
            // offset and clamped at zero; for mouse (10,20) and offset (-40,5), x = max(0,-5) = 0
            // and y = 50.
            int x = Math.Max( 0, mouseX + loc.X + 25 );
            int y = Math.Max( 0, mouseY + loc.Y + 25 );
            return new Point( x, y );
        }

        /// <summary>
        /// A single ToolTip belongs to this helper and is used for every view passed to it.
        /// </summary>
        protected ToolTip m_tooltip = new ToolTip();

        /// <summary>
        /// A value of -1 means no position is remembered (see MouseEnter).
        /// </summary>
        int m_lastMoveX = -1;
        int m_lastMoveY = -1;
    }

    public static class TooltipControllerUtils
    {
        public static string FormatPosition( Point p )
        {
            return string.Format( "x,y: {0},{1}", p.X, p.Y );
        }

        public static string FormatComponent( IComponentImage component, Point location )
        {
            // Reads the component's value at the world point and formats it to 3 significant
            // digits through StringUtil.
            string val = StringUtil.FormatSignificant( component.GetValueAt( location ), 3 );
            return string.Format( "{0}: {1}", component.Name, val );
        }

        public static string FormatAllComponentValues( IEnumerable<IComponentImage> components, Point location )
        {
            IEnumerable<string> list = components.Select( ( component ) => TooltipControllerUtils.FormatComponent( component, location ) );
            // Produces one line per component with no leading newline; an empty sequence gives an
            // empty string.
            return string.Join( "\n", list );
        }

        public static string FormatColor( Color c )
        {
            return string.Format( "C: [{0},{1},{2}]", c.R, c.G, c.B );
        }

        public static string FormatCellComponentStat( string component, CellCompartment cell, Dictionary<string, Dictionary<CellCompartment.CompartmentType, Dictionary<int, float[]>>> cellStats, STAT stat )
        {
            // Looks up the component, then the compartment type, then the cell id, then the stat's
            // slot in the array; a missing key throws KeyNotFoundException, and a stat past the
            // array's end throws IndexOutOfRangeException.
            float value = cellStats[ component ][ cell.Type ][ cell.IdNumber ][ (int) stat ];
            return string.Format( "{0}: {1}", component, StringUtil.FormatSignificant( value, 3 ) );
        }

        public static string FormatCellStatInfo( CellCompartment cell, Dictionary<string, Dictionary<CellCompartment.CompartmentType, Dictionary<int, float[]>>> cellStats, STAT stat )
        {
            string s = string.Empty;

            // Every line starts with a newline, so a non-empty result begins with one and can be
            // appended below other text.
            foreach ( string component in cellStats.Keys.InAlphaDapiAFOrder() )
            {
                s += string.Format( "\n{0}", TooltipControllerUtils.FormatCellComponentStat( component, cell, cellStats, stat ) );
            }


            if ( cellStats.Keys.Any() )
            {
                // The area comes from the first component's statistics only, and it is printed
                // without significant-digit formatting.
                float area = cellStats[ cellStats.Keys.First() ][ cell.Type ][ cell.IdNumber ][ (int) STAT.AREA ];
                s += string.Format( "\nA: {0}", area );
            }


            return s;
        }

        public static string FormatPhenotype( IEnumerable<PhenotypeResult> phenotypes, CellCompartment cell )
        {
            string s = string.Empty;
            // Only the first result whose CellId matches is used; if none matches, an empty string
            // comes back.
            PhenotypeResult pr = phenotypes.FirstOrDefault( result => result.CellId == cell.IdNumber );
            if ( pr != null )
            {
                // E3 prints the confidence in scientific notation with three decimals; for
                // example, 0.01234 becomes 1.234E-002.
                s = string.Format( "\nPheno: {0} ({1})", pr.Phenotype.Name, pr.Confidence.ToString( "E3" ) );
            }
            return s;
        }

        public static string FormatThresholdRegions( ComponentRegionCollection regions, Point location )
        {
            string s = string.Empty;
            // Every region whose shape contains the point adds a line, so all overlapping regions
            // appear.
            var contained = regions.Where( region => region.Region.Contains( location ) );
            foreach ( ComponentRegion region in contained )
            {
                s += string.Format( "\nR{0}: {1}", region.IdNumber + 1, region.Component );    // add 1 to display region's Id number rather than index
            }
            return s;
        }
    } // end class
}
