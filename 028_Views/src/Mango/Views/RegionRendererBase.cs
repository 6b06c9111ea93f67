using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
    /// <summary>
    /// Shared state of the overlay renderers: visibility, alpha, id numbers, the interior fill
    /// switch, change notification and a per-van cache of the last rendered overlay.
    /// </summary>
    public abstract class RegionRendererBase : IRenderer, IAlphaVisible, IShowIdNumbers, IHaveCache, IMangoSerializable, IDisposable
    {
        protected const string kSerializationVersionKey = "SerializationVersion";

        protected bool m_visible;
        protected byte m_alpha = 128;
        protected bool m_showIdNumbers;
        protected bool m_drawInterior = true;
        private CacheType m_cacheType = CacheType.cst_None;
        private WeakReference m_cachedVan;
        private byte[] m_cachedArray;

        protected RegionRendererBase()
        {
        }

        protected RegionRendererBase(byte alpha, bool drawInterior)
        {
            m_alpha = alpha;
            m_drawInterior = drawInterior;
        }

        public event ViewSettingsChangedHandler ViewSettingsChangedEvent;

        public bool Visible
        {
            get { return m_visible; }
            set
            {
                if (value == m_visible)
                    return;
                m_visible = value;
                OnSettingsChanged();
            }
        }

        public byte Alpha
        {
            get { return m_alpha; }
            set
            {
                if (value == m_alpha)
                    return;
                m_alpha = value;
                OnSettingsChanged();
            }
        }

        public bool ShowIdNumbers
        {
            get { return m_showIdNumbers; }
            set
            {
                if (value == m_showIdNumbers)
                    return;
                m_showIdNumbers = value;
                OnSettingsChanged();
            }
        }

        public bool DrawInterior
        {
            get { return m_drawInterior; }
            set
            {
                if (value == m_drawInterior)
                    return;
                m_drawInterior = value;
                OnSettingsChanged();
            }
        }

        public CacheType CacheType
        {
            set
            {
                m_cacheType = value;
                if ((value & CacheType.cst_Rendered) == 0)
                    ClearCache(CacheType.cst_Rendered);
            }
        }

        public virtual void ClearCache(CacheType typeToClear)
        {
            if ((typeToClear & CacheType.cst_Rendered) != 0)
            {
                m_cachedVan = null;
                m_cachedArray = null;
            }
        }

        /// <summary>
        /// Drops the cached rendering and tells listeners that the overlay must be redrawn.
        /// </summary>
        protected void OnSettingsChanged()
        {
            ClearCache(CacheType.cst_Rendered);
            if (ViewSettingsChangedEvent != null)
                ViewSettingsChangedEvent(this, ViewChangeInfo.evci_ImageOverlaysChanged);
        }

        /// <summary>
        /// The 32bpp ARGB rendering saved for this van, or null when rendered caching is off or
        /// the cache holds another van.
        /// </summary>
        protected byte[] CachedRendering(FieldVan van)
        {
            if ((m_cacheType & CacheType.cst_Rendered) == 0 || m_cachedVan == null || van == null)
                return null;
            return ReferenceEquals(m_cachedVan.Target, van) ? m_cachedArray : null;
        }

        protected void SaveArrayToCache(FieldVan van, byte[] array)
        {
            if ((m_cacheType & CacheType.cst_Rendered) == 0 || van == null)
                return;
            m_cachedVan = new WeakReference(van);
            m_cachedArray = array;
        }

        /// <summary>
        /// Draws a 32bpp ARGB buffer the size of dest at dest.
        /// </summary>
        protected void BlitRegionToSurface(Graphics g, Rectangle dest, Rectangle src, byte[] array)
        {
            if (!RenderHelper.BitmapArrayIsValidRgba(array, dest))
                return;
            using (var bmp = new Bitmap(dest.Width, dest.Height, PixelFormat.Format32bppArgb))
            {
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, dest.Width, dest.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < dest.Height; y++)
                        Marshal.Copy(array, y * dest.Width * 4, bd.Scan0 + y * bd.Stride, dest.Width * 4);
                }
                finally
                {
                    bmp.UnlockBits(bd);
                }
                g.DrawImageUnscaled(bmp, dest.Location);
            }
        }

        public virtual void Serialize(Serializer ser)
        {
            ser.Serialize(1, kSerializationVersionKey);
            ser.Serialize(m_visible, "Visible");
            ser.Serialize(m_alpha, "Alpha");
            ser.Serialize(m_showIdNumbers, "ShowIdNumbers");
            ser.Serialize(m_drawInterior, "DrawInterior");
        }

        public virtual void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>(kSerializationVersionKey);
            if (version != 1)
                throw SerializerUtilities.MakeBadVersionException(this, version, "RegionRendererBase");
            m_visible = ser.Deserialize<bool>("Visible");
            m_alpha = ser.Deserialize<byte>("Alpha");
            m_showIdNumbers = ser.Deserialize<bool>("ShowIdNumbers");
            m_drawInterior = ser.Deserialize<bool>("DrawInterior");
        }

        public virtual void Dispose()
        {
            ClearCache(CacheType.cst_Rendered);
        }
    }
}
