/*
 * Reports the spectrum at the pixel under the cursor through LiveSpectraChangedEvent while the
 * mouse hovers over the image without a button held, and reports null when the mouse leaves. It
 * relies on its base pan controller for dragging with the left button.
 */
using System;
using System.Windows.Forms;
using Mango.Data;
using System.Drawing;

namespace Mango.Views
{
	public class LiveSpectraController : PanController
	{
		public event Action<SpectralLibraryElement> LiveSpectraChangedEvent;
		public override Cursor Cursor { get { return Cursors.Default; } }
		public override bool FilterMouseMove { get { return false; } }

		Point m_lastPoint = new Point( -1, -1 );

		public LiveSpectraController()
		{
		}
		protected override void MouseMove( MouseEventArgs e )
		{
			// A left-button drag only pans, so no spectrum is sent for it.
			if( e.Button == MouseButtons.Left )
			{
				base.MouseMove( e );
				return;
			}
			base.MouseMove( e );

			if( PanningPreviewRegion )
			{
				return;
			}

			var element = default( SpectralLibraryElement );
			// We don't do anything unless we're listening
			if( LiveSpectraChangedEvent == null )
				return;

			// With any other button held, listeners get null, since the default of this reference
			// type is null.
			if( e.Button != MouseButtons.None )
			{
				LiveSpectraChangedEvent( element );
				return;
			}

			// Mouse moves that report the same point are ignored, so the cube is not sampled
			// again.
			if( m_lastPoint == e.Location ) // same location, don't recalculate
				return;

			m_lastPoint = e.Location;

			if( ImageView != null )
			{
				if( m_view.Data.HasImageData )
				{
					Point p = ImageView.Space.DisplayToWorld( e.Location );
					{
						// If the point falls outside the image bounds, the element stays null. The
						// event at 397 still fires, which clears the listener's display.
						if( p.X >= 0 && p.X < m_view.Data.Size.Width )
						{
							if( p.Y >= 0 && p.Y < m_view.Data.Size.Height )
							{
								element = SpectralHelpers.ExtractSpectralElement(
									m_view.SnapshotData.GetCube(), p );
							}
						}
					}

					LiveSpectraChangedEvent( element );
				}
			}
		}

		protected override void MouseLeave( EventArgs e )
		{
			if( LiveSpectraChangedEvent != null )
				LiveSpectraChangedEvent( null );
		}

		public override object Clone()
		{
			return new LiveSpectraController();
		}
	}
}
