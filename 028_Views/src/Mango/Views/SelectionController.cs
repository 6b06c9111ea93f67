using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Mango.Data;

namespace Mango.Views
{
    /// <summary>
    /// Default controller of an image view: a left click selects the view's entry in the view's
    /// selection manager and makes the training and process regions under the click the selected
    /// regions (a click on no region clears the selection).
    /// </summary>
    public class SelectionController : ViewController
    {
        public override Cursor Cursor
        {
            get { return Cursors.Default; }
        }

        public override object Clone()
        {
            return new SelectionController();
        }

        protected override void MouseDown(MouseEventArgs e)
        {
        }

        protected override void MouseMove(MouseEventArgs e)
        {
        }

        protected override void MouseUp(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            if (m_view.SelectionManager != null && m_view.DataEntry != null)
                m_view.SelectionManager.Select(m_view.DataEntry);

            ImageView view = ImageView;
            if (view == null)
                return;
            Point worldPoint = view.Space.DisplayToWorld(e.Location);
            bool changed = false;
            if (m_view.SnapshotData != null)
                changed |= SelectAt(m_view.SnapshotData.TrainingRegions, worldPoint);
            changed |= SelectAt(m_view.Data.ProcessRegions, worldPoint);
            if (changed)
                view.Draw();
        }

        protected override void MouseDoubleClick(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Selects the regions containing the point and deselects the others; true when any
        /// region changed.
        /// </summary>
        private static bool SelectAt<TRegion>(IEnumerable<TRegion> regions, Point worldPoint) where TRegion : RegionWrapper
        {
            if (regions == null)
                return false;
            bool changed = false;
            foreach (TRegion wrapper in regions)
            {
                if (wrapper == null || wrapper.Region == null)
                    continue;
                bool selected = wrapper.Region.Contains(worldPoint);
                if (wrapper.Region.Selected != selected)
                {
                    wrapper.Region.Selected = selected;
                    changed = true;
                }
            }
            return changed;
        }
    }
}
