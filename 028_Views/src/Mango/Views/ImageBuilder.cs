/*
 * Keeps a rendered image in step with its data and display settings, and draws it on request.
 * Assigning Data or Settings moves event subscriptions from the old object to the new one. Data
 * changes, cart invalidations and settings changes clear the affected renderer caches, then raise
 * ImageUpdatedEvent with flags describing what changed. DrawTo hands the drawing work to the
 * settings object, and Dispose clears both properties so the builder unsubscribes from both
 * sources.
 */
using System;
using System.Drawing;

namespace Mango.Views
{
    public class ImageBuilder : IDisposable
    {
        public delegate void ImageUpdatedHandler(object sender, ViewChangeInfo change);

        public event ImageUpdatedHandler ImageUpdatedEvent;

        protected void SendImageUpdated(ViewChangeInfo change)
        {
            if (ImageUpdatedEvent != null)
            {
                ImageUpdatedEvent(this, change);
            }
        }

        protected Data.FieldVan m_data;
        protected ImageViewTypeSettings m_settings;

        public Data.FieldVan Data
        {
            get
            {
                return m_data;
            }
            set
            {
                AttachData(value);
            }
        }

        /// <summary>
        /// Unsubscribes from the old van before replacing it, so a van that is no longer shown
        /// stops calling into this builder. Passing null simply detaches.
        /// </summary>
        protected void AttachData(Data.FieldVan value)
        {
            if (m_data != null)
            {
                m_data.FieldVanChangedEvent -= OnFieldVanChanged;
                m_data.CartInvalidatedEvent -= OnCartInvalidated;
            }

            m_data = value;

            if (m_data != null)
            {
                m_data.FieldVanChangedEvent += OnFieldVanChanged;
                m_data.CartInvalidatedEvent += OnCartInvalidated;
            }
        }

        /// <summary>
        /// Removes only the change handler. The cart-invalidated subscription and m_data stay in
        /// place, and a later Data assignment still unsubscribes safely, because removing an absent
        /// delegate does nothing.
        /// </summary>
        public void DisconnectFromFieldVanChangedEvents()
        {
            if (m_data != null)
            {
                m_data.FieldVanChangedEvent -= OnFieldVanChanged;
            }
        }

        public virtual ImageViewTypeSettings Settings
        {
            get
            {
                return m_settings;
            }
            set
            {
                AttachSettings(value);
            }
        }

        private void AttachSettings(ImageViewTypeSettings value)
        {
            if (m_settings != null)
            {
                m_settings.ViewSettingsChangedEvent -= SettingsChanged;
            }
            m_settings = value;
            if (m_settings != null)
            {
                m_settings.ViewSettingsChangedEvent += SettingsChanged;
            }
        }

        protected void OnFieldVanChanged(Data.FieldVan sender, Data.FieldVanChangeType args)
        {
            if (Settings != null)
            {
                Data.SnapshotVan snapshot = sender as Data.SnapshotVan;
                if (snapshot != null)
                {
                    // && binds tighter than ||, so caches clear when the snapshot has no
                    // compartments, or when it has score info and a cart was added.
                    if (snapshot.GetCellCompartments() == null || snapshot.GetScoreInfo() != null && args.CartAdded())
                    {
                        InvalidateCompartmentRenderers();
                    }
                }

                // Updates are sent only if the picture renderer reports a change or a cart was
                // added, and never when the cube was removed.
                if (Settings.PictureRenderer.OnEntryChanged(sender, args) || args.CartAdded())
                {
                    if (!args.CubeRemoved())
                    {
                        // Flags start from the omnibus value and add detail: if both the cube and
                        // the components changed, the event carries omnibus | BitmapSizeChanged |
                        // ImageComponentChanged.
                        ViewChangeInfo imageUpdated = ViewChangeInfo.evci_ImageSettingsChangedOmnibus;

                        if (args.CubeChanged())
                        {
                            imageUpdated |= ViewChangeInfo.evci_BitmapSizeChanged;
                        }

                        if (args.ComponentsChanged())
                        {
                            imageUpdated |= ViewChangeInfo.evci_ImageComponentChanged;
                        }

                        SendImageUpdated(imageUpdated);
                    }
                }
            }
        }

        protected void OnCartInvalidated(Data.AbstractDataVan van, Data.AbstractDataCart cart)
        {
            Data.SnapshotVan snapshot = van as Data.SnapshotVan;
            {
                // Unlike OnFieldVanChanged, this clears caches only when compartments are present.
                if (Settings != null && snapshot != null && snapshot.GetCellCompartments() != null)
                {
                    InvalidateCompartmentRenderers();
                }
            }
        }

        private void InvalidateCompartmentRenderers()
        {
            GetCompartmentRenderer<NuclearRenderer>().ClearCache(CacheType.cst_Rendered);
            GetCompartmentRenderer<CytoplasmRenderer>().ClearCache(CacheType.cst_Rendered);
            GetCompartmentRenderer<MembraneRenderer>().ClearCache(CacheType.cst_Rendered);
        }

        /// <summary>
        /// The overlay found for typeof(T) is cast to T, so an overlay registered under that type
        /// but of another class throws InvalidCastException.
        /// </summary>
        private CellCompartmentRenderer GetCompartmentRenderer<T>()
            where T : CellCompartmentRenderer
        {
            CellCompartmentRenderer renderer = (T)Settings.SharedSettings.FindOverlay(typeof(T));
            return renderer;
        }

        protected void SettingsChanged(object sender, ViewChangeInfo changeType)
        {
            // Any one of these four flags clears the rendered cache of every overlay renderer.
            if ((changeType & ViewChangeInfo.evci_ImageCubeChanged) == ViewChangeInfo.evci_ImageCubeChanged ||
                (changeType & ViewChangeInfo.evci_ScoreThresholdChanged) == ViewChangeInfo.evci_ScoreThresholdChanged ||
                (changeType & ViewChangeInfo.evci_NewSettingsObject) == ViewChangeInfo.evci_NewSettingsObject ||
                (changeType & ViewChangeInfo.evci_ScoreDisplayChanged) == ViewChangeInfo.evci_ScoreDisplayChanged)
            {
                // Cube, thresholds, or score settings changed. Invalidate everything.
                ClearOverlayCaches(CacheType.cst_Rendered);
            }

            // These flags affect only the base picture, so only its cache is cleared. For example,
            // a lone ImageColorChanged leaves the overlays cached and still raises the event
            // below.
            if ((changeType & ViewChangeInfo.evci_ImageBcgChanged) == ViewChangeInfo.evci_ImageBcgChanged ||
                (changeType & ViewChangeInfo.evci_ImageColorChanged) == ViewChangeInfo.evci_ImageColorChanged ||
                (changeType & ViewChangeInfo.evci_ImageScalingChanged) == ViewChangeInfo.evci_ImageScalingChanged ||
                (changeType & ViewChangeInfo.evci_ImageComponentChanged) == ViewChangeInfo.evci_ImageComponentChanged)
            {
                // The rendered image has to be rebuilt if any of these things change color, background, scaling, or which channels are displayed
                if (Settings.PictureRenderer != null)
                {
                    Settings.PictureRenderer.ClearCache(CacheType.cst_Rendered);
                }
            }

            // The incoming flags are forwarded unchanged whether or not any cache was cleared.
            SendImageUpdated(changeType);
        }

        public void DrawTo(Graphics g, Rectangle destRect, Rectangle srcRect)
        {
            if (Settings == null)
            {
                return;
            }
            
            // Half pixel offset combined with nearest-neighbour interpolation keeps each source
            // pixel as a sharp block aligned to pixel centres when the image is zoomed, instead of
            // blending neighbouring pixels.
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            Settings.DrawTo(g, destRect, srcRect, Data);
        }

        private void ClearOverlayCaches(CacheType cacheType)
        {
            foreach (IOverlayRenderer<Data.FieldVan> renderer in Settings.SharedSettings.OverlayRenderers)
            {
                renderer.ClearCache(cacheType);
            }
        }

        virtual public void Dispose()
        {
            // Going through the property setters runs AttachData and AttachSettings, which remove
            // this builder's handlers from both sources.
            Data = null;
            Settings = null;
        }
    }
}
