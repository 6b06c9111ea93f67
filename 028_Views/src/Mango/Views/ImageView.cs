/*
 * Shows a data entry's image in a zoomable picture box. Assigning a new entry discards every
 * builder, creates or reuses the builder for the current view type, allocates a 24-bit bitmap the
 * size of the data and resets the display space to the whole image. Draw asks the active builder
 * to render the world and view rectangles into that bitmap and then hands the bitmap to the
 * picture box; if the view is hidden, the work is deferred until the next paint. Builders are
 * keyed by view type, and only the active one is subscribed to image-updated events, which refresh
 * the title, reallocate the bitmap or redraw. Display-space changes reach linked views when Shift
 * is held, and AttachController routes picture-box mouse events to the controller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;


using Mango.Data;
using Norvevik.Data;
using Mango.Data.FileTypes;

using FenteRia;

namespace Mango.Views
{
    public partial class ImageView : ViewBase
    {
        #region Members
        /// <summary>
        /// Render target for the active builder, owned by this view; SetBitmapAndSpaceToMatch
        /// disposes and reallocates it whenever the data size changes.
        /// </summary>
        protected Bitmap m_bitmap;
        /// <summary>
        /// Holds the world, view and display rectangles; Draw passes world and view to the builder,
        /// and DrawLines uses them to map points.
        /// </summary>
        protected DisplaySpace m_displaySpace = new DisplaySpace();
        protected Point m_menuClickPointWorld;
        /// <summary>
        /// Set when Draw runs while the view is hidden, so that OnPaint later redraws and refits
        /// the display rectangle.
        /// </summary>
        private bool m_needsResize;
        /// <summary>
        /// One builder per view type, created lazily by InstallViewType and all disposed by
        /// RemoveAllBuilders.
        /// </summary>
        private Dictionary<ImageViewType, ImageBuilder> m_builders;
        private ImageBuilder m_activeBuilder;
        /// <summary>
        /// Holds -1 after RemoveAllBuilders, meaning no builder is active.
        /// </summary>
        private ImageViewType m_activeType;
        /// <summary>
        /// May contain nulls or this view itself; the Space setter skips both.
        /// </summary>
        private ImageView[] m_linkedViews;
        #endregion

        #region Constructor
        public ImageView()
        {
            m_viewSettings = new ViewSettings();

            // The dictionary must exist before anything can call AttachSettings or
            // InstallViewType, which enumerate it.
            m_builders = new Dictionary<ImageViewType, ImageBuilder>();

            // Creates pictureBox, which the following lines and the menus depend on.
            InitializeComponent();
            InitializeMenuContainer();
            Controller = new SelectionController();
            // Zoom scales the bitmap to fit the box while keeping its aspect ratio.
            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            // Clicks on the picture box raise the click notification as well, because the box
            // covers the control and this view's own OnMouseDown would not see them.
            pictureBox.MouseDown += OnPictureBoxMouseDown;
        }
        #endregion

        #region Public properties
        public override FieldVanListEntry DataEntry
        {
            get
            {
                return base.DataEntry;
            }

            set
            {
                // Reassigning the current entry does nothing, so its builders and bitmap survive;
                // any different entry, null included, is rebuilt through GetNewImage.
                if( value != DataEntry )
                {
                    GetNewImage(value);
                }
            }
        }

        public override bool GrabFocus
        {
            set
            {
                if( pictureBox != null )
                {
                    pictureBox.GrabFocus = value;
                }
            }
        }

        protected override ViewSettings.ViewType ViewType
        {
            get { return ViewSettings.ViewType.EView_Image; }
        }
        #endregion

        #region LinkedView properties
        /// <summary>
        /// Image views linked to this viewer.
        /// </summary>
        public ImageView[] LinkedViews
        {
            get
            {
                return m_linkedViews;
            }
            set
            {
                m_linkedViews = value;
            }
        }

        public DisplaySpace Space
        {
            get
            {
                return m_displaySpace;
            }
            set
            {
                // This view redraws first; linked views then receive the same value only when
                // PropagateDisplaySpace allows it.
                SetSpace(value);

                if( LinkedViews != null && PropagateDisplaySpace() )
                {
                    foreach( ImageView view in LinkedViews )
                    {
                        if( view != null && view != this )
                        {
                            view.SetSpace(value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if linked views should be zoomed to match this image.
        /// Usually determined by shift key status.
        /// </summary>
        protected virtual bool PropagateDisplaySpace()
        {
            // ModifierKeys reads the keyboard state at the moment of the call, not at the time of
            // the triggering event.
            return (ModifierKeys & Keys.Shift) != 0;
        }

        private void SetSpace( DisplaySpace space )
        {
            m_displaySpace = space;
            Draw();
        }
        #endregion

        public Rectangle ZoomRectangle
        {
            set
            {
                // Draw still runs when no per-type settings exist, so the enabled state of the
                // picture box is updated anyway.
                if( ImageViewSettings != null &&
                    ImageViewSettings.CurrentSettings != null )
                {
                    ImageViewSettings.CurrentSettings.ZoomRectangle = value;
                }
                Draw();
            }
        }

        public Point PictureBoxLocation
        {
            get
            {
                return pictureBox.Location;
            }
        }

        protected ImageViewSettings ImageViewSettings
        {
            get
            {
                // Derived from Settings on every access, so it is null whenever no suitable
                // settings are attached.
                return ImageViewSettings.GetImageViewSettings(Settings);
            }
        }

        /// <summary>
        /// This override returns the settings associated with the current component of an image
        /// instead of the ViewSettings field that would normally be returned.
        /// </summary>
        protected override IViewSettings ActiveSettings
        {
            get
            {
                // Returns the settings of the current view type rather than the base ViewSettings.
                if( ImageViewSettings != null )
                {
                    return ImageViewSettings.CurrentSettings;
                }
                return null;
            }
        }

        protected ImageViewTypeSettings ActiveImageSettings
        {
            get
            {
                // Null when the current settings are not ImageViewTypeSettings.
                return ActiveSettings as ImageViewTypeSettings;
            }
        }

        public ImageBuilder ActiveBuilder
        {
            get
            {
                return m_activeBuilder;
            }
            protected set
            {
                m_activeBuilder = value;
            }
        }

        protected ImageViewType ActiveViewType
        {
            get
            {
                return m_activeType;
            }
        }

        public PictureBox PictureBox
        {
            get
            {
                return pictureBox;
            }
        }

        public override void AttachSettings(ViewSettings settings)
        {
            base.AttachSettings(settings);
            // Each existing builder is rebound to the settings for its own type key; null settings
            // clear the settings of every builder.
            foreach( var kvp in m_builders )
            {
                if( settings == null )
                {
                    kvp.Value.Settings = null;
                    continue;
                }
                kvp.Value.Settings = ImageViewSettings.GetForType(kvp.Key);
            }
        }

        public void ZoomToFullImage()
        {
            Space.ViewRectangle = Space.WorldRectangle;
            // Assigning Space to itself goes through the setter, which redraws this view and, with
            // Shift held, its linked views.
            Space = Space;
        }

        /// <summary>
        /// Returns true when the active type changed. For example, switching from type A to an
        /// uncreated type B builds and activates a B builder and returns true; staying on A only
        /// rebinds A's settings if they changed and returns false. With no image settings, every
        /// builder is removed and the method returns true.
        /// </summary>
        public override bool InstallViewType()
        {
            ImageViewType prevType = ActiveViewType;

            if( ImageViewSettings == null )
            {
                RemoveAllBuilders();
                return true;
            }

            ImageViewType newType = ImageViewSettings.CurrentType;

            if( !BuilderExists(newType) )
            {
                ImageViewTypeSettings imageSettings = ImageViewSettings.GetForType(newType);
                ImageBuilder builder = new ImageBuilder();
                // A builder receives Data only when it is created; GetNewImage clears all builders
                // first, so a new entry always gets fresh builders.
                builder.Data = Data;
                builder.Settings = imageSettings;
                AddBuilder(builder, newType);
            }
            else
            {
                ImageViewTypeSettings oldSettings = ImageViewSettings.GetForType(newType);
                ImageBuilder builder = BuilderForType(newType);
                if( builder.Settings != oldSettings )
                {
                    builder.Settings = oldSettings;
                }
            }

            MakeBuilderTypeActive(newType);

            return prevType != ActiveViewType;
        }

        protected void MakeBuilderTypeActive(ImageViewType type)
        {
            // The old builder is unsubscribed before the switch, so its updates no longer redraw
            // this view and its cached rendering is released.
            BindBuilderEvent(ActiveBuilder, false);
            m_activeType = type;
            ActiveBuilder = BuilderForType(type);
            BindBuilderEvent(ActiveBuilder, true);
            FileNameLabel = GetDisplayTitle();
        }

        private void BindBuilderEvent(ImageBuilder builder, bool bind)
        {
            if( bind )
            {
                if( builder != null )
                {
                    builder.ImageUpdatedEvent += OnBuilderImageUpdated;
                }
            }
            else
            {
                if( builder != null )
                {
                    builder.ImageUpdatedEvent -= OnBuilderImageUpdated;
                    // Unbinding also frees the renderer's in-memory rendered cache.
                    if( builder.Settings != null && builder.Settings.PictureRenderer != null )
                    {
                        // Clear out any memory-cached rendered channel
                        builder.Settings.PictureRenderer.ClearCache(CacheType.cst_Rendered);
                    }
                }
            }
        }

        protected bool BuilderExists(ImageViewType type)
        {
            return m_builders.ContainsKey(type);
        }

        protected void AddBuilder(ImageBuilder builder, ImageViewType type)
        {
            // The indexer overwrites an existing entry without disposing it.
            m_builders[type] = builder;
        }

        protected ImageBuilder BuilderForType(ImageViewType type)
        {
            if( BuilderExists(type) )
            {
                return m_builders[type];
            }
            // Null when no builder exists for the type.
            return null;
        }

        protected void RemoveAllBuilders()
        {
            // Unsubscribes before disposal; setting the type to -1 makes the next InstallViewType
            // report a change.
            BindBuilderEvent(ActiveBuilder, false);
            foreach( ImageBuilder builder in m_builders.Values )
            {
                builder?.Dispose();
            }
            m_builders.Clear();
            m_activeType = (ImageViewType)(-1);
            ActiveBuilder = null;
        }

        #region Drawing
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if( pictureBox != null )
            {
                // The picture box is resized first so that ClientSize reflects the new layout
                // before the display rectangle copies it.
                pictureBox.Resize();
                Rectangle rect = new Rectangle(new Point(0, 0), pictureBox.ClientSize);
                m_displaySpace.DisplayRectangle = rect;
            }
        }

        #region Mouse handlers
        protected override void AttachController()
        {
            if( pictureBox != null )
            {
                // The cursor starts as the controller's current cursor; later changes arrive
                // through CursorChanged.
                pictureBox.Cursor = Controller.Cursor;
                Controller.CursorChangedEvent += CursorChanged;
                pictureBox.MouseDown += Controller.OnMouseDown;
                pictureBox.MouseMove += Controller.OnMouseMove;
                pictureBox.MouseUp += Controller.OnMouseUp;
                pictureBox.MouseEnter += Controller.OnMouseEnter;
                pictureBox.MouseLeave += Controller.OnMouseLeave;
                pictureBox.MouseDoubleClick += Controller.OnMouseDoubleClick;
                pictureBox.MouseWheel += Controller.OnMouseWheel;
            }
        }

        protected override void RemoveController()
        {
            if( pictureBox != null )
            {
                pictureBox.MouseDown -= Controller.OnMouseDown;
                pictureBox.MouseMove -= Controller.OnMouseMove;
                pictureBox.MouseUp -= Controller.OnMouseUp;
                pictureBox.MouseEnter -= Controller.OnMouseEnter;
                pictureBox.MouseLeave -= Controller.OnMouseLeave;
                pictureBox.MouseDoubleClick -= Controller.OnMouseDoubleClick;
                pictureBox.MouseWheel -= Controller.OnMouseWheel;
                Controller.CursorChangedEvent -= CursorChanged;
                // Restores the default cursor once no controller drives the picture box.
                pictureBox.Cursor = Cursors.Default;
            }
        }

        private void CursorChanged(Cursor pictureCursor)
        {
            // A null cursor means "revert to the controller's cursor".
            if( pictureCursor == null )
            {
                pictureBox.Cursor = Controller.Cursor;
            }
            else
            {
                pictureBox.Cursor = pictureCursor;
            }
        }
        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            // Completes a draw that was deferred while the view was hidden.
            if( m_needsResize )
            {
                Draw();
                FitSpaceToScreen();
            }
            base.OnPaint(e);
        }

        public override void Draw()
        {
            // The picture box is enabled only when entry, settings, image data, active builder and
            // bitmap all exist.
            if( DataEntry == null || ImageViewSettings == null || DataEntry.Data == null || !DataEntry.Data.HasImageData || ActiveBuilder == null || m_bitmap == null )
            {
                pictureBox.Enabled = false;
            }
            else
            {
                pictureBox.Enabled = true;
            }
            // Without image data the box is cleared; m_needsResize is left unchanged.
            if( DataEntry == null || ImageViewSettings == null || DataEntry.Data == null || !DataEntry.Data.HasImageData )
            {
                pictureBox.Image = null;
                pictureBox.Update();
                return;
            }

            // While hidden, the box is sized for the bitmap and its image detached, but nothing is
            // rendered until OnPaint sees the flag.
            if( !Visible )
            {
                if( m_bitmap != null )
                {
                    pictureBox.ResizeForImage(m_bitmap);
                    pictureBox.Image = null;
                }
                m_needsResize = true;
                return;
            }
            ImageBuilder builder = ActiveBuilder;
            if( builder != null && m_bitmap != null )
            {
                pictureBox.ResizeForImage(m_bitmap);
                // The builder paints straight into m_bitmap; the Graphics is disposed before the
                // bitmap is shown.
                using( Graphics graphics = Graphics.FromImage(m_bitmap) )
                {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    builder.DrawTo(graphics, m_displaySpace.WorldRectangle, m_displaySpace.ViewRectangle);
                }
                pictureBox.Image = m_bitmap;
                pictureBox.Update();
            }
            m_needsResize = false;
        }

        public static float GetPenWidth( double width )
        {
            // Math.Round rounds halves to even: width 1000 gives 1256/256 = 4.9, so 5; width 384
            // gives 2.5, so 2; width 0 gives 1.
            float penWidth = (float)Math.Round((width + 256) / 256);
            return penWidth;
        }

        /// <summary>
        /// Maps points from view to world coordinates by subtracting the view origin and scaling by
        /// the world-to-view width ratio for both axes. Example: view at (100,50), 200 wide, world
        /// 800 wide, so scale is 4; the point (150,60) becomes (50,10) and then (200,40).
        /// </summary>
        public override void DrawLines(List<Point> perimeter, Color color)
        {
            // Scale to whole image
            Rectangle viewRect = m_displaySpace.ViewRectangle;
            Rectangle worldRect = m_displaySpace.WorldRectangle;

            var translation = new Size(viewRect.Location);
            float scale = worldRect.Width / (float)viewRect.Width;

            Point[] points = new Point[perimeter.Count];
            // Works on a copy so the caller's list is left unchanged.
            perimeter.CopyTo(points);
            for( int i = 0; i < points.Length; ++i )
            {
                var size = new Size(points[ i ] - translation);
                points[ i ] = new Point(DrawingUtil.MultiplyBy(size, scale));
            }

            // Lines go straight into m_bitmap, so m_bitmap must already exist; Invalidate makes
            // the box repaint them.
            using( var graphics = Graphics.FromImage(m_bitmap) )
            {
                using( Pen pen = new Pen(color, GetPenWidth(m_bitmap.Width)) )
                {
                    graphics.DrawLines(pen, points);
                    pictureBox.Invalidate();
                }
            }
        }
        #endregion

        #region Display methods
        /// <summary>
        /// Returns the distinct class names in sorted order; null regions give an empty list.
        /// </summary>
        protected List<String> UniqueClassNames(TrainingRegionCollection regions)
        {
            List<String> uniqueClassNames = new List<string>();

            if( regions != null )
            {
                foreach( var className in regions.Select(tr => tr.ClassInfo.Name) )
                {
                    if( !uniqueClassNames.Contains(className) )
                    {
                        uniqueClassNames.Add(className);
                    }
                }
                uniqueClassNames.Sort();
            }

            return uniqueClassNames;
        }

        protected virtual String GetDisplayTitle()
        {
            // Empty when there is no data or no cube info.
            return Data != null && Data.GetCubeInfo() != null ? Data.GetCubeInfo().Name : string.Empty;
        }

        private void OnBuilderImageUpdated(object sender, ViewChangeInfo changes)
        {
            // Any of these three flags refreshes the title.
            if( ( changes & ViewChangeInfo.evci_ImageComponentChanged ) == ViewChangeInfo.evci_ImageComponentChanged ||
                ( changes & ViewChangeInfo.evci_ImageNameChanged ) == ViewChangeInfo.evci_ImageNameChanged ||
                ( changes & ViewChangeInfo.evci_NewSettingsObject ) == ViewChangeInfo.evci_NewSettingsObject )
            {
                FileNameLabel = GetDisplayTitle();
            }

            // A size change reallocates the bitmap and resets the space, which already draws, so
            // returning avoids a second Draw.
            if( ( changes & ViewChangeInfo.evci_BitmapSizeChanged ) == ViewChangeInfo.evci_BitmapSizeChanged )
            {
                SetBitmapAndSpaceToMatch(Data);

                FileNameLabel = GetDisplayTitle();
                return;
            }

            Draw();
        }
        #endregion

        #region Menu handling
        protected override void OnMouseDown( MouseEventArgs e )
        {
            base.OnMouseDown( e );
            // Notifies listeners on every mouse press on the control itself.
            FireClickNotifyEvent();
        }

        private void OnPictureBoxMouseDown( object sender, MouseEventArgs e )
        {
            FireClickNotifyEvent();
        }

        private void GetNewImage( FieldVanListEntry value )
        {
            // This would happen when a new image is loaded
            RemoveAllBuilders();

            base.DataEntry = value;
            if( DataEntry == null )
            {
                // A null entry clears the shown image; the old bitmap is kept.
                pictureBox.Image = null;
            }
            else
            {
                if( Data != null )
                {
                    InstallViewType();
                    // Without image data the previous bitmap and display space are kept.
                    if( Data.HasImageData )
                    {
                        SetBitmapAndSpaceToMatch(Data);
                    }
                }
            }

            FileNameLabel = GetDisplayTitle();
        }

        protected void SetBitmapAndSpaceToMatch( FieldVan data )
        {
            // The check uses the view's Data property, not the parameter.
            if( !Data.HasImageData )
            {
                return;
            }

            // The bitmap is reallocated only when its size differs; it is detached from the box
            // before disposal so the box never shows a disposed bitmap.
            if( m_bitmap == null || m_bitmap.Size != Data.Size )
            {
                if( m_bitmap != null )
                {
                    pictureBox.Image = null;
                    m_bitmap.Dispose();
                    m_bitmap = null;
                }
                var size = Data.Size;
                m_bitmap = new Bitmap( size.Width, size.Height, PixelFormat.Format24bppRgb );
            }
            // All three rectangles cover the full data size, so the whole image is in view;
            // FitSpaceToScreen then narrows the display rectangle to the box.
            m_displaySpace.WorldRectangle = new Rectangle( new Point( 0, 0 ), Data.Size );
            m_displaySpace.ViewRectangle = new Rectangle( new Point( 0, 0 ), Data.Size );
            m_displaySpace.DisplayRectangle = new Rectangle( new Point( 0, 0 ), Data.Size );


            Draw();
            FitSpaceToScreen();
        }

        private void FitSpaceToScreen()
        {
            // Display coordinates become the picture box's client area.
            m_displaySpace.DisplayRectangle = new Rectangle( new Point( 0, 0 ), pictureBox.ClientSize );
        }

        private void InitializeComponent()
        {
            pictureBox = new MangoPictureBox();
            m_containingPanel.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)pictureBox ).BeginInit();
            SuspendLayout();
            // 
            // containingPanel
            // 
            m_containingPanel.Controls.Add( pictureBox );
            // 
            // pictureBox
            // 
            pictureBox.Anchor =  ( (AnchorStyles)( ( ( AnchorStyles.Top | AnchorStyles.Bottom ) | AnchorStyles.Left | AnchorStyles.Right ) ) );
            pictureBox.Location = new Point( 0, -3 );
            pictureBox.Margin = new Padding( 0 );
            pictureBox.Name = "pictureBox";
            pictureBox.Size = new Size( 225, 225 );
            pictureBox.TabIndex = 1;
            pictureBox.TabStop = false;
            // 
            // ImageView
            // 
            AutoScaleDimensions = new SizeF( 6F, 13F );
            AutoScaleMode = AutoScaleMode.Font;
            Name = "ImageView";
            m_containingPanel.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)pictureBox ).EndInit();
            ResumeLayout( false );
            PerformLayout();
        }

        #region Menus
        private System.ComponentModel.IContainer components;
        internal MangoPictureBox pictureBox;

        private void InitializeMenuContainer()
        {
            // Subclasses add their menus to this container by overriding InitializeMenus.
            components = new System.ComponentModel.Container();
            InitializeMenus( components );
        }

        protected virtual void InitializeMenus( System.ComponentModel.IContainer container )
        {
        }

        public override void ShowContextMenu(Point location)
        {
        }

        public virtual void ShowPhenotypeMenu( Point location, IEnumerable<PhenotypeResult> choices, Phenotype selection, bool isTrainingCell )
        {
        }

        protected override void ShowMenu( ContextMenuStrip menu, Point location )
        {
			// Adds the picture box offset, because menu locations are in picture-box coordinates
			// but the menu is shown relative to this control.
			menu.Show(this, location + DrawingUtil.ToSize(PictureBox.Location));
        }

        protected void OnSaveMenuClick( object sender, EventArgs e )
        {
            String filename;

            using( SaveFileDialog dialog = FileUtils.GetSaveFileDialog( FileType.ImageJpg ) )
            {
                // Replaces the dialog's default filter; the index is restored from the last saved
                // choice, and the chosen filter is saved again after OK.
                dialog.Filter = "SVS files|*.svs|TIF files|*.tif|JPG files|*.jpg|PNG files|*.png|All files|*.*";
                dialog.FilterIndex = FileUtils.GetFilterIndexForFilterChoice( FileUtils.GetRGBSaveAsFilter(), "JPG files|*.jpg" );
                if( FileUtils.ShowDialogWithDefaultLocation( dialog, FileUtils.DefaultDirectoryType.ddt_General ) == DialogResult.OK )
                {
                    filename = dialog.FileName;
                    FileUtils.SetRGBSaveAsFilter( FileUtils.GetFilterChoiceForFilterIndex( dialog.FilterIndex, dialog.Filter ) );
                    SaveImage( filename );
                }
            }
        }

        public void SaveImage( String filename )
        {
            // Saves whatever the box shows, including lines drawn by DrawLines, in the format
            // given by the file extension; the box must hold an image.
            pictureBox.Image.Save( filename, FileUtils.GetImageFormatForFilename( filename ) );
        }

        protected void CopyImageToClipboard()
        {
            // Copies the currently displayed image, drawn lines included.
            Clipboard.SetImage(pictureBox.Image);
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                // Disposing the container also disposes the menus that InitializeMenus added to
                // it.
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion
        #endregion
    }

}
