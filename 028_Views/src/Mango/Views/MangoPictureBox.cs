/*
 * Picture box that sizes and centres itself inside its parent's client area to fit its image,
 * keeping the image's aspect ratio. It draws pixels as sharp blocks. It can take focus when the
 * mouse enters, and a click on an inactive window only activates that window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Mango.Widgets;

namespace Mango.Views
{
	public class MangoPictureBox : PictureBox
	{
		/// <summary>
		/// Win32 message and reply values. MA_ACTIVATEANDEAT activates the window and discards the
		/// mouse message that caused the activation.
		/// </summary>
		private const int WM_MOUSEACTIVATE = 0x21;
		private const int MA_ACTIVATE = 1;
		private const int MA_ACTIVATEANDEAT = 2;

		private Size? m_referenceSize;
		private bool m_grabFocus = true;

		#region Constructor
		public MangoPictureBox()
			: base()
		{
			MouseEnter += OnMouseEnter;
			SetStyle( ControlStyles.StandardDoubleClick, true );
		}
		#endregion

		#region Properties
		/// <summary>
		/// The change check stops the same handler from being added twice.
		/// </summary>
		public bool GrabFocus // this is a hack to allow us to have control over whether a picturebox grabs focus.  (Ideally this property wouldn't be a hack.)
		{
			set
			{
				if( value != m_grabFocus )
				{
					m_grabFocus = value;
					if( m_grabFocus )
						MouseEnter += OnMouseEnter;
					else
						MouseEnter -= OnMouseEnter;
				}
			}
		}

		/// <summary>
		/// Changing the reference size resizes the control right away when an image is present.
		/// </summary>
		public Size? ReferenceSize { 
			set
			{
				if( m_referenceSize == value )
					return;
				m_referenceSize = value;
				this.Resize();
			}
		}
		#endregion // Properties

		#region Methods
		public void Resize()
		{
			if( this.Image != null )
				this.ResizeForImage( this.Image );
		}
		public void ResizeForImage( Image image )
		{
			ResizeForImage( image.Size );
		}
		/// <summary>
		/// This needs a non-null Parent. The parent's bottom margin is taken off the height that is
		/// available.
		/// </summary>
		public void ResizeForImage( Size imageSize )
		{
			Size outerBounds = this.Parent.ClientSize;
			outerBounds.Height -= this.Margin.Bottom;

			Size actualBounds;
			// Example: the parent is 400x300, the reference size is 200x100 and the image is
			// 100x100. FitSize gives 400x200, scaled by the smaller factor 2. The width then
			// becomes 400*100/200=200 and the height 200*100/100=200, so the result is 200x200.
			if( this.m_referenceSize == null || this.m_referenceSize.Value == imageSize )
			{
				actualBounds = FitSize( outerBounds, imageSize );
			}
			else
			{
				// We use m_referenceSize to determine our size, but we need to keep
				// the same aspect ratio as the image.
				if( imageSize.Width > m_referenceSize.Value.Width || imageSize.Height > m_referenceSize.Value.Height )
				{
					// big image.  This shouldn't usually happen, but here are it's handled.
					return;
				}

				// calculate fit with fake image size
				actualBounds = FitSize( outerBounds, this.m_referenceSize.Value );

				// adjust to correct aspect ratio
				actualBounds = new Size( 
					actualBounds.Width * imageSize.Width / m_referenceSize.Value.Width,
					actualBounds.Height * imageSize.Height / m_referenceSize.Value.Height );
			}

			this.ClientSize = actualBounds;
			// The control is centred in the parent. In the example above it is placed at (100,
			// 50).
			this.Location = new Point(( outerBounds.Width - actualBounds.Width ) / 2,
				( outerBounds.Height - actualBounds.Height ) / 2);
		}

		/// <summary>
		/// Both sizes are scaled by the smaller ratio, so the inner size fits inside the outer
		/// bounds. The results are truncated to whole pixels.
		/// </summary>
		private Size FitSize( Size outerBounds, Size innerSize )
		{
			double xFactor = (double)outerBounds.Width / innerSize.Width;
			double yFactor = (double)outerBounds.Height / innerSize.Height;
			double xyFactor = xFactor < yFactor ? xFactor : yFactor;
			return new Size( (int)(innerSize.Width * xyFactor), (int)(innerSize.Height * xyFactor) );
		}
		#endregion // Methods

		#region Rendering
		protected override void OnPaint( PaintEventArgs e )
		{
			if( this.Image != null )
			{
				// When scaling, each pixel is shown as a block instead of being blended. The Half
				// offset lines pixel centres up with the block edges.
				e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
				e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
			}
			base.OnPaint( e );
		}
		#endregion // Rendering

		#region Event handling
		private void OnMouseEnter( object sender, EventArgs e )
		{
			if(Widgets.ControlExtensions.IsActive(this))
			{
				this.Focus();
			}
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc( ref m );
			// Base runs first, so m.Result already holds the default reply. That reply is only
			// changed while the window is inactive.
			if( !Widgets.ControlExtensions.IsActive(this) )
			{
				if( m.Msg == WM_MOUSEACTIVATE && m.Result == ( IntPtr )MA_ACTIVATE )
				{
					m.Result = ( IntPtr )MA_ACTIVATEANDEAT;
				}
			}
		}
		#endregion // Event handling
	}
}
