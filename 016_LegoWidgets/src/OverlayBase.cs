/*
 * Base for overlays drawn onto the live view; subclasses implement DrawTo and draw with m_color or
 * its alpha-blended form m_transparentColor. The cache, dispose and serialization members do
 * nothing here.
 */
using System;
using System.Drawing;
using Mango.Serialization;
using Mango.Views;
using Mango.Data;

namespace Lego.Widgets
{
    /// <summary>
    /// Base class for overlays
    /// </summary>
    public abstract class OverlayBase : IOverlayRenderer<FieldVan>
	{
		protected Color m_color;
		/// <summary>
		/// Derived from m_color and Alpha and recomputed only in the Alpha setter, so after
		/// changing m_color, Alpha must be set again.
		/// </summary>
		protected Color m_transparentColor;
		private byte m_alpha;

		protected OverlayBase(Color color, byte alpha)
		{
			m_color = color;

			// Assigned through the property so that m_transparentColor is computed; it must come
			// after m_color is set.
			Alpha = alpha;
		}

		#region IOverlayRenderer<FieldVan> Members

		public abstract void DrawTo(Graphics g, Rectangle destRact, Rectangle srcRect, FieldVan van, ImageViewTypeSettings settings);

		public event ViewSettingsChangedHandler ViewSettingsChangedEvent;

		public Byte Alpha
		{
			get { return m_alpha; }
			set 
			{ 
				m_alpha = value;

				// Red with alpha 128 gives ARGB (128,255,0,0); the color's own alpha is replaced.
				m_transparentColor = Color.FromArgb(m_alpha, m_color);
			}
		}

		public bool ShowIdNumbers { get; set; }

		public bool Visible { get; set; }

		#endregion

		#region IValidCache Members

		public void ClearCache(CacheType typeToClear)
		{
		}

		public CacheType CacheType
		{
			// Only this class can read it; others can only set it.
			private get;
			set;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion

		#region ISerialize Members

		public void Serialize(Serializer ser)
		{
		}

		public void Deserialize(Serializer ser)
		{
		}

		#endregion
	}
}
