using System;
using System.Drawing;
using System.Windows.Forms;
using Mango.Data;
using FenteRia;

namespace Mango.Views
{
    /// <summary>
    /// PanController is used to move preview regions as well as
    /// pan the current display.
    /// </summary>
    public class PanController : PreviewPanController
    {
        protected Point m_point;
        protected bool m_inBounds = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PanController()
        {
        }

        /// <summary>
        /// False if panning preview, true if panning other.
        /// </summary>
        private bool bIsPanView
        {
            get
            {
                return !PanningPreviewRegion;
            }
        }

        /// <summary>
        /// Returns a unique cursor signaling this tool allows panning.
        /// </summary>
        public override Cursor Cursor
        {
            get
            {
                return Cursors.Hand;
            }
        }

        /// <summary>
        /// Creates a new pan tool.
        /// </summary>
        /// <returns>Clone of this tool.</returns>
        public override object Clone()
        {
            return new PanController();
        }

        /// <summary>
        /// Remembers where the mouse was pressed so that when it is
        /// moved the view can be scrolled by the desired amount.
        /// </summary>
        /// <param name="e">Mouse event.</param>
        protected override void MouseDown(MouseEventArgs e)
        {
            base.MouseDown(e);

            // While the preview region is being panned, the base class handles the mouse and this
            // class does nothing.
            if (!bIsPanView)
                return;

            if (e.Button == MouseButtons.Left)
            {
                m_point = e.Location;
                // A new press always resets the anchor and the in-bounds state.
                m_inBounds = true;
            }
        }

        /// <summary>
        /// As the mouse moves, the view is scrolled correspondingly.
        /// </summary>
        /// <param name="e">Mouse event.</param>
        protected override void MouseMove(MouseEventArgs e)
        {
            base.MouseMove(e);

            if (!bIsPanView)
                return;

            // Pan view (if mouse is captured).
            if (e.Button == MouseButtons.Left && Active)
            {
                ImageView view = this.ImageView;
                if (view == null)
                    return;

                DisplaySpace s = view.Space;
                if (s.DisplayRectangle.Contains(e.Location))
                {
                    // After the pointer leaves the display and comes back, the anchor is reset
                    // instead of panning by the distance moved outside.
                    if (!m_inBounds)
                    {
                        m_inBounds = true;
                        m_point = e.Location;
                    }
                    else
                    {
                        // Both points go through the same space before the view rectangle changes,
                        // so the offset is in world units.
                        Point cur = s.DisplayToWorld(e.Location);
                        Point last = s.DisplayToWorld(m_point);
                        Point offset = cur - last.ToSize();

                        // The rectangle is captured before the pan so the real shift after
                        // clamping can be measured.
                        Rectangle rectBefore = s.ViewRectangle;
                        // Apply pan
                        s.ViewRectangle = ImageViewUtils.KeepRectangleWithin(
                                                                        s.ViewRectangle.RelativeTo(offset), 
                                                                        s.WorldRectangle
                                                                        );
                        // Only if control key scroll handles or created preview region
                        if (IsControlKeyMove && this.ImageView.Data.PreviewResult != null)
                        {
                            // After clamping, the shift can be smaller than the drag. For example
                            // a before X of 100 and an after X of 80 gives dragFinal X = 20, and
                            // the region moves with the view.
                            Rectangle rectAfter = s.ViewRectangle;
                            Point dragFinal = 
                                new Point(rectBefore.X - rectAfter.X, rectBefore.Y - rectAfter.Y);
                            // Do control key drag movement
                            MovePreviewRegion(dragFinal);
                        }
                        // Writes the modified space back through the property so the view takes
                        // the new rectangle.
                        view.Space = s;
                        // Moving the anchor to the current point keeps each move incremental.
                        m_point = e.Location;
                    }
                }
                else
                {
                    m_inBounds = false;
                }
            }
        }

        /// <summary>
        /// Moves the preview region by the drag amount, constrained to the image.
        /// </summary>
        /// <param name="dragFinal">Amount the view was dragged.</param>
        private void MovePreviewRegion(Point dragFinal)
        {
            // The new origin is clamped to the full image rectangle.
            Mango.Data.Region region = this.ImageView.Data.PreviewResult.PreviewRegion.Region;
            Point rclOrigin = region.Origin - dragFinal.ToSize();
            Size imageSize = this.ImageView.Data.GetCubeInfo().ImageSize;
            region.MoveToConstrained(rclOrigin, new Rectangle(Point.Empty, imageSize));
        }

        /// <summary>
        /// When the mouse is released, the view stops scrolling.
        /// </summary>
        /// <param name="e">Mouse event.</param>
        protected override void MouseUp(MouseEventArgs e)
        {
            // The base release runs only for preview-region panning or a control-key move with a
            // preview result. A plain view pan only clears the anchor.
            if (!PanningPreviewRegion
                && IsControlKeyMove
                && this.ImageView.Data.PreviewResult != null)
            {
                base.MouseUp(e);
                m_point = new Point();
            }
            else
            {
                if (PanningPreviewRegion)
                    base.MouseUp(e);
                else
                    m_point = new Point();
            }
        }

        /// <summary>
        /// Forbid mouse wheel action during middle of pan mistaken double click actions.
        /// </summary>
        protected override void MouseWheel(MouseEventArgs e)
        {
            // The wheel is ignored while an anchor is set, between press and release. A press at
            // (0,0) leaves the point empty, so the wheel is not blocked then.
            if (m_point.IsEmpty)
                base.MouseWheel(e);
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="e">Mouse event.</param>
        protected override void MouseDoubleClick(MouseEventArgs e)
        {
        }
    }
}
