using System;
using System.Drawing;

using Mango.Data;
using Mango.Serialization;

using System.Collections.Generic;
using System.Windows.Forms;

namespace Mango.Views
{
	/// <summary>
	/// This class contains all of the settings for a particular ImageViewType.  These settings
	/// include the PictureRenderer and OverlayRenderer settings, and also the shared view
	/// settings that determine overlay renderer visibility.
	/// </summary>
    [MangoSerializationAttribute(SerializeAs = "ImageViewTypeSettings")]
	public class ImageViewTypeSettings : IViewSettings, IDisposable, IMangoSerializable
	{
		/// <summary>
		/// IsDirty starts false. The shared settings from the field initializer are owned by this
		/// instance until they are replaced or taken, and are connected here like any assigned ones.
		/// </summary>
		private ImageViewTypeSettings()
		{
            m_zoomRectRenderer = new ZoomRectRenderer(new Rectangle());
			IsDirty = false;
            SetSharedSettingsConnection( true );
            SetOverlayConnection( true );
        }
        
        public ImageViewTypeSettings( ImageViewType type ) : this()
        {
            m_pictureRenderer = MakeDefaultPictureRenderer( type );

            // This hooks the new renderer's change events so they are passed on as changes to this
            // view.
            ConnectRenderer( m_pictureRenderer, true );
        }

        public SharedViewSettings SharedSettings
        {
            get { return m_sharedSettings; }
            // Both connections are undone before the swap and made again after it. Skipping that
            // would leave handlers on the old settings and would never attach to the new ones.
            set
            {
                SetSharedSettingsConnection( false );
                SetOverlayConnection( false );

                // Only the settings created by this instance are disposed here. Settings passed in
                // by a caller or given out through TakeSharedSettings are never disposed, because
                // the flag stays false after the first assignment.
                if ( m_deleteSharedSettings )
                {
                    if ( m_sharedSettings != null )
                    {
                        m_sharedSettings.Dispose();
                    }
                }

                m_deleteSharedSettings = false; 
                m_sharedSettings = value;

                SetSharedSettingsConnection( true );
                SetOverlayConnection( true );
            }
        }

        protected List<IOverlayRenderer<FieldVan>> OverlayRenderers
        {
            // This is null when there are no shared settings. SetOverlayConnection checks for
            // that; DrawTo, SetAllLayers and AddOverlayRenderer do not.
            get { return (SharedSettings == null) ? null : SharedSettings.OverlayRenderers; }
        }
        
        public bool IsDirty { get; set; }

        #region PictureRenderer Convenience Methods
		/// <summary>
		/// Used to set the brightness and contrast for all layers, not just 
		/// the current one.
		/// </summary>
		/// <param name="brightness"></param>
		/// <param name="contrast"></param>
		public void SetBrightnessContrastAllLayers( 
			float brightness, 
			float contrast )
		{
			(PictureRenderer as PictureRendererBase).SetBrightnessAndContrast( 
				brightness, contrast );
		}
        
        /// <summary>
        /// Gets the brightness for all layers.
        /// </summary>
        public float[] Brightness
        {
            // This and the other brightness, contrast and gamma members require a picture renderer
            // that derives from PictureRendererBase. Any other renderer makes the cast null, and
            // the call then throws.
            get { return (PictureRenderer as PictureRendererBase).Brightness; }
        }
        
        /// <summary>
        /// Gets the contrast for all layers.
        /// </summary>
        public float[] Contrast
        {
            get { return (PictureRenderer as PictureRendererBase).Contrast; }
        }

		/// <summary>
		/// Used to set the gamma for all layers, not just 
		/// the current one.
		/// </summary>
		/// <param name="gamma"></param>
		public void SetGammaAllLayers( 
			float gamma )
		{
			(PictureRenderer as PictureRendererBase).SetGamma( 
				gamma );
        }

        /// <summary>
        /// Gets the gamma for all layers.
        /// </summary>
        public float[] Gamma
        {
            get
            {
                return (PictureRenderer as PictureRendererBase).Gamma;
            }
        }

        #endregion

        #region ISignalScalable Convenience Methods
        public ScalingType ScalingType
        {
            get
            {
                return (PictureRenderer as ISignalScalable<FieldVan>).ScalingType;
            }
            set
            {
                ISignalScalable<FieldVan> isc = PictureRenderer as ISignalScalable<FieldVan>;
                // The write is made only when the value differs, so setting the same value does
                // not touch the renderer.
                if( value != isc.ScalingType )
                {
                    isc.ScalingType = value;
                }
            }            
        }

        public bool ScaleAcrossLayers
        {
            get
            {
                return ( PictureRenderer as ISignalScalable<FieldVan> ).ScaleAcrossLayers ;
            }
            set
            {
                ISignalScalable<FieldVan> isc = PictureRenderer as ISignalScalable<FieldVan>;
                if( value != isc.ScaleAcrossLayers )
                {
                    isc.ScaleAcrossLayers = value ;
                }
            }
        }

        public SerializableRange<decimal>[] RawScaleLimits
        {
            get
            {
                return ( PictureRenderer as ISignalScalable<FieldVan> ).RawScaleLimits ;
            }
            set
            {
                ISignalScalable<FieldVan> isc = PictureRenderer as ISignalScalable<FieldVan>;
                if( value != isc.RawScaleLimits )
                {
                    isc.RawScaleLimits = value;
                }
            }
        }

        public SerializableRange<decimal>[] CustomScaleLimits
        {
            get
            {
                return (PictureRenderer as ISignalScalable<FieldVan>).CustomScaleLimits;
            }
            set
            {
                ISignalScalable<FieldVan> isc = PictureRenderer as ISignalScalable<FieldVan>;
                if (value != isc.CustomScaleLimits)
                {
                    isc.CustomScaleLimits = value;
                }
            }
        }
        #endregion

		/// <summary>
		/// Contains information such as thresholds that are relevant to 
		/// all overlay layers. 
		/// </summary>
        public ScoreViewSettings ScoreViewSettings
		{
            get { return (SharedSettings == null) ? null : SharedSettings.ScoreViewSettings; }
		}

		public IPictureRenderer<FieldVan> PictureRenderer
		{
			get { return m_pictureRenderer; }
		}

        #region ZoomRect Convenience Methods
        public Rectangle ZoomRectangle
        {
            set { m_zoomRectRenderer.ZoomRectangle = value; }
        }
        #endregion

        #region Name Methods
        public string Name
		{
			get { return m_name; }
			set 
			{ 
				// The change event is raised only when the name actually changes.
				if( value != Name )
				{
					m_name = value; 
					SendViewSettingsChanged( this, ViewChangeInfo.evci_None );
				}	 
			}
		}
        #endregion

        #region PictureRenderer Convenience Methods
        public bool ShowTrainingRegions
        {
            get { return GetVisibility(typeof(TrainingRegionRenderer)); }
            set { SetVisibility(typeof(TrainingRegionRenderer), value); }
        }

        public bool ShowProcessRegions
        {
            get { return GetVisibility(typeof(ProcessRegionRenderer)); }
            set { SetVisibility(typeof(ProcessRegionRenderer), value); }
        }

        public bool ShowSpectralRegions
        {
            get { return GetVisibility(typeof(SpectralRegionRenderer)); }
            set { SetVisibility(typeof(SpectralRegionRenderer), value); }
        }

        public bool ShowClassMask
        {
            get { return GetVisibility(typeof(ClassMapRenderer)); }
            set { SetVisibility(typeof(ClassMapRenderer), value); }
        }

        public bool ShowNuclei
        {
            get { return GetVisibility(typeof(NuclearRenderer)); }
            set { SetVisibility(typeof(NuclearRenderer), value); }
        }

        public bool ShowCytoplasm
        {
            get { return GetVisibility(typeof(CytoplasmRenderer)); }
            set { SetVisibility(typeof(CytoplasmRenderer), value); }
        }

        public bool ShowMembrane
        {
            get { return GetVisibility(typeof(MembraneRenderer)); }
            set { SetVisibility(typeof(MembraneRenderer), value); }
        }

        public bool ShowPhenotypes
        {
            get { return GetVisibility(typeof(PhenotypeRenderer)); }
            set { SetVisibility(typeof(PhenotypeRenderer), value); }
        }

        public bool ShowTrainingPhenotypes
        {
            get { return GetVisibility(typeof(PhenotypeTrainingRenderer)); }
            set { SetVisibility(typeof(PhenotypeTrainingRenderer), value); }
        }

        public bool ShowExtractedSignalMask
        {
            get { return GetVisibility(typeof(ExtractedSignalRenderer)); }
            set { SetVisibility(typeof(ExtractedSignalRenderer), value); }
        }

        /// <summary>
        /// Show whether the legend is visible.
        /// </summary>
        public bool ShowLegend
        {
            get { return GetVisibility( typeof( LegendRenderer ) ); }
            set { SetVisibility( typeof( LegendRenderer ), value ); }
        }
        #endregion

        #region Score View Settings Convenience methods
        public bool ShowScoreThresholds
        {
            get { return SharedSettings.ShowScoreThresholds; }
            set { SharedSettings.ShowScoreThresholds = value; }
        }
        
        #endregion

        #region View Settings Changed Methods
        /// <summary>
		/// Notifies people that observe these view settings that some change has happened.
		/// </summary>
		public event ViewSettingsChangedHandler ViewSettingsChangedEvent;

        protected void SendViewSettingsChanged(object obj, ViewChangeInfo info)
        {
            if( ViewSettingsChangedEvent != null )
            {
                ViewSettingsChangedEvent(obj, info);
            }
        }
        #endregion

        #region Other Methods
        public IAlphaVisible FindOverlay(Type overlayType)
        {
            return this.SharedSettings.FindOverlay(overlayType);
        }

        /// <summary>
        /// Draws the picture and, if it was drawn, the overlays and the zoom rectangle.
        /// </summary>
        public SerializableRange<decimal>[] DrawTo( Graphics g, Rectangle dest, Rectangle src, FieldVan van )
        {
            SerializableRange<decimal>[] limits = null;

            // When there is no picture renderer, or it is hidden, the area is filled black and the
            // limits stay null.
            if( m_pictureRenderer != null && m_pictureRenderer.Visible )
            {
                limits = PictureRenderer.DrawTo( g, dest, src, van );
            }
            else
            {
                g.FillRectangle( Brushes.Black, dest );
            }

            // Overlays and the zoom rectangle are drawn only when the picture renderer returned
            // limits, so a failed or skipped picture leaves no overlays on the black area.
            if( limits != null )
            {
                foreach( IOverlayRenderer<FieldVan> overlay in OverlayRenderers )
                {
                    overlay.DrawTo( g, dest, src, van, this );
                }

                if( m_zoomRectRenderer != null )
                {
                    m_zoomRectRenderer.DrawTo( g, dest, src, van, this );
                }
            }

            return limits;
        }

        public byte[,,] DrawToBgrArray( FieldVan van )
        {
            // Only RGB views can give BGR data, because the cast below needs the renderer to be an
            // RgbRenderer.
            if( !(this is RgbImageViewSettings) )
            {
                throw new InvalidOperationException( StringResources.GetString( 311635484 ) );
            }

            return ((RgbRenderer)PictureRenderer).GetRgbData( van );
        }

        public virtual bool CompatibleWith( FieldVan van )
        {
            if( m_pictureRenderer == null )
            {
                return false;
            }

            return m_pictureRenderer.CompatibleWith( van );
        }

        public void SetVisibility( Type rendererType, bool visible )
        {
            SharedSettings.SetVisibility( rendererType, visible );
        }

        public bool GetVisibility( Type rendererType )
        {
            return SharedSettings.GetVisibility( rendererType );
        }
        #endregion

        #region Convenience Methods for Multiple Regions
        public void SetAllLayersOff()
        {
            SetAllLayers( false );
        }

        public void SetAllLayers(bool visible)
        {
            foreach (IOverlayRenderer<FieldVan> ov in OverlayRenderers)
            {
                // set each overlay that is present
                if (ov != null)
                {
                    ov.Visible = visible;
                }
            }
        }
        #endregion

        #region IDisposable
        virtual public void Dispose()
        {
            if (m_pictureRenderer != null)
            {
                // The renderer is disconnected before it is disposed, so a late event from it
                // cannot reach this object.
                ConnectRenderer(m_pictureRenderer, false);

                m_pictureRenderer.Dispose(); 
                m_pictureRenderer = null;
            }

            // Setting the property to null disconnects the shared settings and disposes them only
            // if this instance still owns them.
            SharedSettings = null;
        }
        #endregion
        #region Top-level Serialization Methods

        /// <summary>
        /// Ownership passes to the caller. Later replacing the settings or disposing this object
        /// will not dispose them.
        /// </summary>
        internal SharedViewSettings TakeSharedSettings()
        {
            m_deleteSharedSettings = false;
            return SharedSettings;
        }

        protected void AddOverlayRenderer( IOverlayRenderer<FieldVan> renderer )
        {
            // Adding the same overlay twice would subscribe it twice and draw it twice.
            if( OverlayRenderers.Contains(renderer))
            {
                throw new ArgumentException( "Can't add an overlay twice.");
            }

            ConnectRenderer( renderer, true );
            OverlayRenderers.Add( renderer );
        }

        internal void SetOverlayConnection( bool connect )
        {
            if( OverlayRenderers == null )
            {
                return;
            }

            foreach( IOverlayRenderer<FieldVan> o in OverlayRenderers)
            {
                ConnectRenderer( o, connect );
            }
        }
        
        protected void ConnectRenderer( IRenderer renderer, bool connect )
        {
            if ( renderer == null )
            {
                return;
            }

            if( connect )
            {
                renderer.ViewSettingsChangedEvent += new ViewSettingsChangedHandler( OnSubRendererViewSettingsChanged );
            }
            else
            {
                // Removing with a new delegate works because delegates over the same method and
                // target compare equal.
                renderer.ViewSettingsChangedEvent -= new ViewSettingsChangedHandler(OnSubRendererViewSettingsChanged);
            }
        }

        internal void SetSharedSettingsConnection( bool connect )
        {
            if( SharedSettings == null )
            {
                return;
            }

            if( connect )
            {
                SharedSettings.ViewSettingsChangedEvent += new ViewSettingsChangedHandler(SendViewSettingsChanged);
            }
            else
            {
                SharedSettings.ViewSettingsChangedEvent -= new ViewSettingsChangedHandler(SendViewSettingsChanged);
            }
        }

        private void OnSubRendererViewSettingsChanged(object obj, ViewChangeInfo info)
        {
            this.SendViewSettingsChanged(this, info);
        }

        private IPictureRenderer<FieldVan> MakeDefaultPictureRenderer( ImageViewType type )
        {
            switch( type )
            {
                case ImageViewType.EImageView_Composite:
                    return new CompositeRenderer();
                
                case ImageViewType.EImageView_Component:
                    return new ComponentRenderer();

                case ImageViewType.EImageView_Cube:
                    return new CubeRenderer();

                case ImageViewType.EImageView_RGB:
                    return new RgbRenderer();

                case ImageViewType.EImageView_Mono:
                    return new MonoRenderer();
                case ImageViewType.EImageView_Pseudocolor:
                    return new PseudocolorRenderer();
                default:
                    throw new ArgumentOutOfRangeException( "type" );
            }
        }

        /// <summary>
		/// Serializes the current settings into the given serializer.
		/// </summary>
		/// <param name="ser"></param>
		virtual public void Serialize(Mango.Serialization.Serializer ser)
		{
			// must always change in sync with the Deserialize function

			ser.Serialize(KVersion, "ver" );
			ser.Serialize(Name, "name");
			ser.Serialize(SharedSettings, "sharedOver");
            ser.Serialize(m_pictureRenderer, "PictureRend");
		}

		/// <summary>
		/// Serialize always writes the current version, but this also reads versions 1 to 5.
		/// Versions 1 and 2 hold only six flags and get a fixed overlay set. Version 3 holds an
		/// overlay list. Version 4 and later hold shared settings. Only version 5 holds a name.
		/// </summary>
		virtual public void Deserialize(Mango.Serialization.Serializer ser)
		{
			// must always change in sync with the Serialize function
            int version = ser.Deserialize<int>("ver");
            IsDirty = false;

            // This branch reads no picture renderer and returns before the overlay connection
            // step, so the rebuilt overlays are connected only through AddOverlayRenderer.
            if (version == 1 || version == 2)
            {
                // The flags rebuild the overlays, so the list is emptied first; otherwise
                // AddOverlayRenderer would find a renderer already present and throw on a second
                // load.
                OverlayRenderers.Clear();
                bool showClassMask = ser.Deserialize<bool>(StringResources.GetString(311639414));
                bool showCytoplasm = ser.Deserialize<bool>(StringResources.GetString(311639402));
                // Version 1 never wrote the membrane flag, so it is read only from version 2 on
                // and is false for version 1. The && keeps the read from happening when the
                // version is 1.
                bool showMembrane = version != 1 && ser.Deserialize<bool>(StringResources.GetString(311639390));
                bool showNuclei = ser.Deserialize<bool>(StringResources.GetString(311639347));
                bool showProcessRegions = ser.Deserialize<bool>(StringResources.GetString(311639330));
                bool showTrainingRegions = ser.Deserialize<bool>(StringResources.GetString(311639325));
                // The order of these calls fixes the order in which overlays draw, since DrawTo
                // walks OverlayRenderers in list order.
                AddOverlayRenderer(new ClassMapRenderer(showClassMask));
                AddOverlayRenderer(new TrainingRegionRenderer(showTrainingRegions));
                AddOverlayRenderer(new NuclearRenderer(showNuclei));
                AddOverlayRenderer(new CytoplasmRenderer(showCytoplasm));
                AddOverlayRenderer(new MembraneRenderer(showMembrane));
                AddOverlayRenderer(new ProcessRegionRenderer(showProcessRegions));
                return;
            }

            // Versions 1 and 2 have already returned above, so this rejects zero, negatives and
            // versions newer than KVersion.
            if (version < 1 || version > KVersion)
            {
                throw SerializerUtilities.MakeBadVersionException(this, version,
                    string.Format(StringResources.GetString(311632552), version));
            }

            // Only the current version carries a name. Names from older versions stay at their
            // default.
            if (version == KVersion)
            {
                m_name = ser.Deserialize<string>("name");
            }

            if (version >= 4)
            {
                // Assigning through the property detaches the old shared settings and disposes
                // them if they are still owned here, then connects to the new ones.
                SharedSettings = ser.Deserialize<SharedViewSettings>("sharedOver");
            }

            m_pictureRenderer = ser.Deserialize<IPictureRenderer<FieldVan>>("PictureRend");

            // Before version 4 the overlays were stored with the view rather than in shared
            // settings, so they are moved into the shared list here.
            if (version < 4)
            {
                // deserialize the list of overlays, setup the OverlayRenderers list, and operate
                // on that...
                List<IOverlayRenderer<FieldVan>> oldOverlays = ser.Deserialize<List<IOverlayRenderer<FieldVan>>>("Renderers");
                // The process region renderer is moved to the end so it draws on top of the other
                // overlays.
                OverlayHelpers.MakeProcessRendererLastToDraw(oldOverlays);
                OverlayRenderers.Clear();
                OverlayRenderers.AddRange(oldOverlays); 
            }

            // Connecting happens last, after the renderers are in place. From version 4 on the
            // SharedSettings setter has already connected the overlays, so only overlays moved in
            // from an older version are connected here, once.
            if (version < 4)
            {
                SetOverlayConnection( true );
            }
            ConnectRenderer(m_pictureRenderer, true);
		}

        /// <summary> 
        /// Make sure to update this when you update the "Serialize" method.
        /// </summary>
        private const int KVersion = 5;
		#endregion

        #region Private Fields
        protected IPictureRenderer<FieldVan> m_pictureRenderer = null;

        /// <summary>
        /// Our zoom rectangle that can be called up separately from the image.
        /// </summary>
        IZoomRectRenderer<FieldVan> m_zoomRectRenderer;

        string m_name;

        SharedViewSettings m_sharedSettings = new SharedViewSettings();

        bool m_deleteSharedSettings = true;
		#endregion
    }

    public static class ImageViewTypeSettingsExtensions 
    {
        public static float GetGamma(this ImageViewTypeSettings settings, bool isExtended )
        {
            // An extended view uses a gamma of 1, and any other view uses 1.8.
            return ( isExtended ) ? 1f : 1.8f;
        }

        public static bool IsEnhancedContrast(this ImageViewTypeSettings settings) 
        {
            // Only the first layer's gamma is checked. Enhanced contrast means that gamma is
            // exactly 1.0, the value GetGamma gives for extended views.
            return settings.Gamma[0] == 1.0f;
        }
    }
}
