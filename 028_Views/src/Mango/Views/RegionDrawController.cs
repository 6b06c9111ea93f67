using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Mango.Data;
using Region = Mango.Data.Region;

namespace Mango.Views
{
    /// <summary>
    /// Mouse controller that lets the user draw a region freehand on an image view: the press
    /// starts a perimeter, moves extend it (shown as lines), and the release closes it into a
    /// Region that subclasses store.
    /// </summary>
    public abstract class RegionDrawController : ViewController
    {
        protected Region m_region;
        protected List<Point> m_perimeter;

        protected RegionDrawController()
        {
        }

        protected virtual bool CanDraw()
        {
            return true;
        }

        protected virtual void StartRegionDrawing(Region r)
        {
        }

        protected virtual void UpdateRegionDrawing(Region r)
        {
        }

        protected virtual void FinishRegionDrawing(Region r)
        {
        }

        /// <summary>
        /// Turns the drawn perimeter into a white-on-transparent bitmap and its origin.
        /// </summary>
        protected virtual void MakeBitmapRegionImpl(List<Point> perimeter, out Bitmap bmp, out Point origin)
        {
            ControllerHelper.CreateFilledRegionBitmap(perimeter, out bmp, out origin);
        }

        protected Region MakeBitmapRegion(List<Point> perimeter)
        {
            if (perimeter == null || perimeter.Count == 0)
                return null;
            Bitmap bmp;
            Point origin;
            MakeBitmapRegionImpl(perimeter, out bmp, out origin);
            if (bmp == null)
                return null;
            using (bmp)
                return new Region(bmp, origin);
        }

        private Point WorldPoint(Point displayPoint)
        {
            ImageView view = ImageView;
            return view == null ? displayPoint : view.Space.DisplayToWorld(displayPoint);
        }

        protected override void MouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !CanDraw())
            {
                m_perimeter = null;
                return;
            }
            m_region = null;
            m_perimeter = new List<Point> { WorldPoint(e.Location) };
            StartRegionDrawing(m_region);
        }

        protected override void MouseMove(MouseEventArgs e)
        {
            if (m_perimeter == null)
                return;
            Point p = WorldPoint(e.Location);
            if (p != m_perimeter[m_perimeter.Count - 1])
            {
                m_perimeter.Add(p);
                if (m_perimeter.Count > 1)
                    UpdateRegionDrawing(m_region);
            }
        }

        protected override void MouseUp(MouseEventArgs e)
        {
            if (m_perimeter == null)
                return;
            Point p = WorldPoint(e.Location);
            if (p != m_perimeter[m_perimeter.Count - 1])
                m_perimeter.Add(p);
            m_region = MakeBitmapRegion(m_perimeter);
            FinishRegionDrawing(m_region);
            m_perimeter = null;
        }

        protected override void MouseDoubleClick(MouseEventArgs e)
        {
        }
    }
}
