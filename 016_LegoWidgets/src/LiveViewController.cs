/*
 * Turns mouse presses on an image view into requests to recenter the live view. MouseDown records
 * the press point, and MouseUp sorts the gesture by how far the pointer moved. A click asks to
 * center on the clicked point. A drag shifts the display center by the reverse of the pointer
 * motion. CenterOn maps the display point to world space and raises CenterLiveViewEvent with its
 * offset from the world rectangle's center; move, double-click and wheel input are ignored.
 */
using System;
using System.Drawing;
using Mango.Data;
using Mango.Serialization;
using Mango.Views;

namespace Lego.Widgets
{
    public class LiveViewController : ViewController
	{
		private Point m_startLocation = Point.Empty;
		/// <summary>
		/// Lets IsMouseDrag treat a release without a recorded press as a click.
		/// </summary>
		private bool m_mouseDownRecorded = false;

		public LiveViewController()
		{
		}

		public override System.Windows.Forms.Cursor Cursor
		{
			get { return System.Windows.Forms.Cursors.Default; }
		}

		/// <summary>
		/// The new instance copies neither a pending press nor event subscribers.
		/// </summary>
		public override object Clone()
		{
			return new LiveViewController();
		}

		protected override void MouseMove(System.Windows.Forms.MouseEventArgs e)
		{
		}

		protected override void MouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
		{
		}

		protected override void MouseWheel(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public event Action<Point> CenterLiveViewEvent;

		protected override void MouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			m_startLocation = e.Location;
			m_mouseDownRecorded = true;
		}

		protected override void MouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			if (ImageView != null)
			{
				if (IsMouseDrag(e.Location))
				{
					Drag(e.Location);
				}
				else
				{
					CenterOn(e.Location);
				}
			}

			// Reset so a later release without a press is not measured against a stale start
			// point.
			m_mouseDownRecorded = false;
		}

		private bool IsMouseDrag(Point endPoint)
		{
			if (!m_mouseDownRecorded)
			{
				return false;
			}

			// The comparison is strict, so a distance of exactly 3 still counts as a click.
			const int intDragTheshold = 3;

			return Math.Abs(FenteRia.DrawingUtil.DistanceTo(m_startLocation, endPoint)) > intDragTheshold;
		}

		private void Drag(Point endPoint)
		{
			// Pressing at (100,50) and releasing at (120,50) gives diff (-20,0), which asks for a
			// center 20 pixels left of the current one.
			Point diff = new Point(m_startLocation.X - endPoint.X, m_startLocation.Y - endPoint.Y);
			Point center = FenteRia.DrawingUtil.Center(ImageView.Space.DisplayRectangle);
			Point newCenter = new Point(center.X + diff.X, center.Y + diff.Y);

			CenterOn(newCenter);
		}

		private void CenterOn(Point mousePoint)
		{
			DisplaySpace space = ImageView.Space;
			// Points outside the display rectangle are ignored, including drag targets pushed past
			// an edge.
			if (space.DisplayRectangle.Contains(mousePoint))
			{
				Point newPoint = space.DisplayToWorld(mousePoint);
				Point newCenter = FenteRia.DrawingUtil.Center(space.WorldRectangle);

				if (CenterLiveViewEvent != null)
				{
					// If the world center is (500,500) and the click maps to (520,480), the event
					// carries (20,-20).
					CenterLiveViewEvent(newPoint - FenteRia.DrawingUtil.ToSize(newCenter));
				}
			}
		}
	}
}
