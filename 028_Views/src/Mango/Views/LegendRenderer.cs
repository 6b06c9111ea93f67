using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using Mango.Serialization;
using Mango.Widgets;
using Mango.Data;

namespace Mango.Views
{
	/// <summary>
	/// Legend overlay drawn in the bottom-left of the view. Changing MaxTextLength, Visible or
	/// Alpha raises ViewSettingsChangedEvent so the view redraws; ShowIdNumbers and CacheType do
	/// not.
	/// </summary>
	[MangoSerialization( SerializeAs = "LegendRenderer" )]
	public class LegendRenderer : IOverlayRenderer<FieldVan>, IAlphaVisible, IMangoSerializable, IRenderer, IDisposable, IShowIdNumbers, IHaveCache
	{
		private bool m_alphaVisible;
		private byte m_alpha;
		private int m_maxTextLength;
		private bool m_showIDs;
		private CacheType m_cacheType;

		#region Construction
		/// <summary>
		/// Runs before any handler can be attached, so setting the default of 23 raises no event.
		/// </summary>
		private LegendRenderer() : base()
		{
			MaxTextLength = 23;
		}

		public LegendRenderer( bool visible ) : this()
		{
			Visible = visible;
		}
		#endregion // Construction

		/// <summary>
		/// The maximum length that we should show for the component name in the legend.  We'll truncate with ellipses if
		/// names get too long. 
		/// </summary>
		public int MaxTextLength
		{
			get
			{
				return m_maxTextLength;
			}
			set
			{
				if( value != m_maxTextLength )
				{
					m_maxTextLength = value;
					DoAlphaViewSettingsChanged();
				}
			}
		}
		/// <summary>
		/// Determines whether the overlay should be shown or not.
		/// </summary>
		public bool Visible
		{
			get
			{
				return m_alphaVisible;
			}
			set
			{
				if( value != m_alphaVisible )
				{
					m_alphaVisible = value;
					DoAlphaViewSettingsChanged();
				}
			}
		}
		/// <summary>
		/// The alpha is part of the AlphaVisible implementation.  It takes 0 - 255 as a valid range.
		/// </summary>
		public byte Alpha
		{
			get
			{
				return m_alpha;
			}
			set
			{
				if( value != m_alpha )
				{
					m_alpha = value;
					DoAlphaViewSettingsChanged();
				}
			}
		}
		/// <summary>
		/// Determines whether the overlay should use the ID numbers instead of the Quantitative Names.
		/// </summary>
		public bool ShowIdNumbers
		{
			get
			{
				return m_showIDs;
			}
			set
			{
				m_showIDs = value; 
			}
		}

		public CacheType CacheType
		{
			set { m_cacheType = value; }
		}
		private CacheType GetCacheType()
		{ return m_cacheType; }

		#region IRenderer Members
		public event ViewSettingsChangedHandler ViewSettingsChangedEvent;
		#endregion
		#region IOverlayRenderer<FieldVan> Members
		/// <summary>
		/// Draw the legend!
		/// </summary>
		/// <param name="g">The <see cref="Graphics"/> object to draw with.</param>
		/// <param name="destRect">The <see cref="Rectangle"/> in g's coordinate system into which to draw.</param>
		/// <param name="srcRect">The <see cref="Rectangle"/> in Overlay space that represents the <paramref name="destRect"/>.</param>
		/// <param name="van">We can draw a legend without having any data (although we won't show quant names).</param>
		/// <param name="settings">You might want to render a legend based on your settings...?</param>
		public void DrawTo( Graphics g, Rectangle destRect, Rectangle srcRect, FieldVan van, ImageViewTypeSettings settings )
		{
			if( settings.ShowLegend )
			{
				// Nothing is drawn unless settings is a CompositeImageViewSettings; the component
				// branch below runs only for settings that pass this check too.
				if( settings is CompositeImageViewSettings )
				{
					ComponentImageViewSettings compSettings = settings as ComponentImageViewSettings;
					CompositeImageViewSettings compositeSettings = settings as CompositeImageViewSettings;

					List<string> entries = new List<string>();
					List<Color> textColors = new List<Color>();
					Color bgColor;

					if( settings is ComponentImageViewSettings )
					{
						// A single component gives one entry, with text in the opposite shade to
						// its 192/255 opaque background.
						if( compSettings.DisplayMode == DisplayMode.edm_Absorptive )
						{
							textColors.Add( Color.White );
							bgColor = Color.FromArgb( 192, Color.Black );
						}
						else
						{
							textColors.Add( Color.Black );
							bgColor = Color.FromArgb( 192, Color.White );
						}
						entries.Add( compSettings.ComponentName );
					}
					else// it's a compositeSettings
					{
						switch( compositeSettings.DisplayMode )
						{
							case DisplayMode.edm_Absorptive:
								bgColor = Color.FromArgb( 160, Color.White );
								break;
							case DisplayMode.edm_Radiant:
								bgColor = Color.FromArgb( 160, Color.FromArgb( 64, 64, 64 ) );
								break;
							default:
								bgColor = Color.FromArgb( 160, Color.White );
								break;
						}
						IList<ComponentLayerInfo> layerInfos = compositeSettings.GetComponentLayerInfo();
						// Only editing-enabled layers are listed. Names and colours both come from
						// this one ordered array, so entries[i] and textColors[i] match.
						ComponentLayerInfo[] infos = layerInfos.Where( v => v.EditingEnabled )
							.OrderBy( v => v.Name, new AlphaDapiAFComparer() ).ToArray();
						entries.AddRange( infos.Select( a => a.Name ) );
						textColors.AddRange( GetTextColorArray( compositeSettings, infos ) );
					}

					// Needed because entries[0] and Max below would fail on an empty list.
					if( entries.Count == 0 )
						return;

					foreach( int i in Enumerable.Range( 0, entries.Count ) )
					{
						entries[i] = FenteRia.StringUtil.TruncateWithEllipses( entries[i], MaxTextLength, 1 );
					}

					// Layout is measured at 10pt as if the view were 800 wide, then scaled. A
					// 1600-wide view gives factor 2: 20pt font, 8 spacing, 20 side offset.
					float scaleFactorX = (destRect.Width / 800f);
					float fontSize;
					float entryHeightF;
					float entrySpacing;
					float rectSideOffset;
					RectangleF bgRect;

					// This font is only for measuring and is disposed before the scaled drawing
					// font is created.
					using( Font destF = new Font( FontFamily.GenericSansSerif, 10f, FontStyle.Bold ) )
					{
						float maxEntryWidth = entries.Max( a => g.MeasureString( a, destF ).Width );
						// Every row takes the height of the first entry.
						int entryHeight = (int)(Math.Ceiling( g.MeasureString( entries[0], destF ).Height ) );

						float legendWidthF = maxEntryWidth + 20;
						// Each row is its height plus 4, with 4 more at the end. Three rows of
						// height 16 give 3 * 20 + 4 = 64.
						int legendHeightI = entries.Count * (entryHeight + 4) + 4;
						fontSize = 10.0f * scaleFactorX;
						entryHeightF = entryHeight * scaleFactorX;
						entrySpacing = 4.0f * scaleFactorX;
						rectSideOffset = 10.0f * scaleFactorX;

						// X is measured from g's origin, not destRect.Left. The box bottom sits 10
						// scaled units above destRect.Bottom.
						bgRect = new RectangleF( rectSideOffset, 
							(destRect.Bottom - (legendHeightI + 10) * scaleFactorX),
							legendWidthF * scaleFactorX, legendHeightI * scaleFactorX);
					}

					using( Font legendFont = new Font( FontFamily.GenericSansSerif, fontSize, FontStyle.Bold ) )
					{
						using( Brush bgBrush = new SolidBrush( bgColor ) )
							g.FillRectangle( bgBrush, bgRect );
						// Text is inset by the side offset horizontally and by one spacing
						// vertically.
						PointF textPt = bgRect.Location + new SizeF( rectSideOffset, entrySpacing );

						for( int i = 0 ; i < entries.Count ; i++ )
						{
							using( Brush textBrush = new SolidBrush( textColors[i] ) )
								g.DrawString( entries[i], legendFont, textBrush, textPt.X, textPt.Y );
							textPt.Y += entryHeightF + entrySpacing;
						}
					}
				}
			}
		}

		private IEnumerable<Color> GetTextColorArray( CompositeImageViewSettings compositeSettings,
			IEnumerable<ComponentLayerInfo> infos )
		{
			// Absorptive mode uses a light background, so pure white layer colours are drawn in
			// black to stay readable.
			bool useLightText = compositeSettings.DisplayMode == DisplayMode.edm_Absorptive;
			return infos
				.Select( a => {
					return (compositeSettings.UseAlternateColor) ? a.AlternateColor : a.Color;
				} )
				.Select( a => {
					if( useLightText && a.ToArgb() == Color.White.ToArgb() )
						return Color.Black;
					return a;
				} );
		}
		/// <summary>
		/// Clears the cache for this overlay.
		/// </summary>
		/// <param name="toClear"></param>
		public void ClearCache( CacheType toClear )
		{
			// noop
		}
		#endregion
		#region Private
		/// <summary>
		/// We invoke this after we change any of our settings so that the view will redraw when we change.
		/// </summary>
		private void DoAlphaViewSettingsChanged()
		{
			// With no handler attached, a settings change raises nothing.
			if( ViewSettingsChangedEvent != null )
				ViewSettingsChangedEvent( this, ViewChangeInfo.evci_ImageOverlaysChanged );
		}
		#endregion
		#region IDisposable Members
		/// <summary>
		/// Dispose();
		/// </summary>
		public void Dispose()
		{
			// nothing to do here
		}
		#endregion
		#region IMangoSerializable Members
		public void Serialize( Serializer ser )
		{
			// The version is written first because Deserialize reads it first to choose the
			// layout.
			ser.Serialize( 2, StringResources.GetString( 311636078 ) );
			ser.Serialize( MaxTextLength, StringResources.GetString( 311627857 ) );
			ser.Serialize( Alpha, StringResources.GetString( 311638379 ) );
			ser.Serialize( Visible, StringResources.GetString( 311638397 ) );
			ser.Serialize( GetCacheType(), StringResources.GetString( 311627845 ) );
			ser.Serialize( ShowIdNumbers, StringResources.GetString( 311627825 ) );
		}
		public void Deserialize( Serializer ser )
		{
			int version = ser.Deserialize<int>( StringResources.GetString( 311636078 ) );
			// Version 1 data has no MaxTextLength, so the current value is kept. Fields are set
			// directly, so no change event fires while loading.
			switch( version )
			{
				case 1:
					break;
				case 2:
					m_maxTextLength = ser.Deserialize<int>( StringResources.GetString( 311627857 ) );
					break;
				default:
					throw SerializerUtilities.MakeBadVersionException( this, version, StringResources.GetString( 311627813 ) );
			}

			m_alpha = ser.Deserialize<byte> ( StringResources.GetString( 311638379 ) );
			m_alphaVisible = ser.Deserialize<bool> ( StringResources.GetString( 311638397 ) );
			CacheType = ser.Deserialize<CacheType>( StringResources.GetString( 311627845 ) );
			ShowIdNumbers = ser.Deserialize<bool>( StringResources.GetString( 311627825 ) );
		}
		#endregion
	}
}
