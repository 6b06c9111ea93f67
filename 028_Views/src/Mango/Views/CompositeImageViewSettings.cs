/*
 * Holds the settings for the composite image view type, mostly by reading and writing the
 * CompositeRenderer behind PictureRenderer. Construction applies renderer defaults and creates an
 * empty per-component colour map. After that, component layer info, visibility, scale factors and
 * colour inversion pass through to the renderer. Info and visibility changes are announced through
 * SendViewSettingsChanged. Serialize writes version 4 with the colour map. Deserialize accepts
 * versions 1 to 4, reading a legacy scaling flag from versions 1 and 2 and the colour map only
 * from version 4.
 */
namespace Mango.Views {
using FenteRia;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Mango.Serialization;

    [MangoSerializationAttribute( SerializeAs = "CompositeImageViewSettings" )]
    public class CompositeImageViewSettings : ImageViewTypeSettings, IMangoSerializable {
        public CompositeImageViewSettings() : this(ImageViewType.EImageView_Composite) { }


        protected CompositeImageViewSettings( ImageViewType type ) : base( type ) {
            Name = "Composite";
            // This runs after base(type), so the renderer it configures must already exist as a
            // CompositeRenderer, or the call throws.
            InitializeDefaults(this);
            SpectralComponentColors = new Dictionary<string,Color>();
        }

        public bool Abundance
        {
            // Abundance is another name for ScaleAcrossLayers. ComponentScalingTool's "Best"
            // button sets it to true.
            get { return ScaleAcrossLayers; }
            set { ScaleAcrossLayers = value; }
        }
        internal bool UsesLegacyScaling()
        {
            // This is true only when a version 1 or 2 stream stored it. Otherwise the field keeps
            // its default of false.
            return m_scaleAcrossImagesLegacy;
        }
        protected bool m_scaleAcrossImagesLegacy;

        public Dictionary<string, Color> SpectralComponentColors
        {
            get { return m_componentColors; }
            set { m_componentColors = value; }
        }

        private Dictionary<string, Color> m_componentColors;

        public virtual void SetComponentInfo(IList<ComponentLayerInfo> componentInfo )
        {
            (this.PictureRenderer as IComponentSelectable).ComponentInfo = componentInfo;
            // Unlike SetComponentInfoWithDefaultScaleFactors, this keeps the existing scale
            // factors and raises a change notification.
            this.SendViewSettingsChanged(this, ViewChangeInfo.evci_ImageComponentChanged);
        }

        public void SetComponentInfoWithDefaultScaleFactors(IList<ComponentLayerInfo> componentInfos)
        {
            var renderer = (CompositeRenderer)this.PictureRenderer;
            using (new BeginEndProperty(renderer))
            {
                // Each component gets one factor of 1.0, so three layers give {1.0, 1.0, 1.0}.
                // Inside the BeginEndProperty scope, the factors are set before the info.
                decimal[] factors = Enumerable.Repeat(1.0m, componentInfos.Count()).ToArray();
                renderer.ScaleWindowFactor = factors;
                renderer.ComponentInfo = componentInfos;
            }
        }

        public virtual DisplayMode DisplayMode 
        {
            get 
            {
                // The getter throws if the renderer isn't IDisplayModeSelectable, while the setter
                // skips that case.
                return (this.PictureRenderer as IDisplayModeSelectable).DisplayMode;
            }
            set 
            {
                var picture = this.PictureRenderer as IDisplayModeSelectable;
                if (picture != null) {
                    picture.DisplayMode = value;
                }
            }
        }

        public virtual IList<ComponentLayerInfo> GetComponentLayerInfo()
        {
            IComponentSelectable picture = this.PictureRenderer as IComponentSelectable;
            if (picture == null || picture.ComponentInfo == null) 
            {
                // A new empty list is returned instead of null, so callers can iterate it
                // directly. Edits to that list don't reach the renderer.
                return new List<ComponentLayerInfo>();
            }
            return picture.ComponentInfo;
        }

        public bool UseAlternateColor
        {
            get { 
                return ((CompositeRenderer)this.PictureRenderer).GetInvertColors();
            }
            set {
                ((CompositeRenderer)this.PictureRenderer).SetInvertColors(value);
            }
        }

        public decimal[] ScaleWindowFactor
        {
            get { 
                return ((CompositeRenderer)this.PictureRenderer).ScaleWindowFactor ;
            }
            set {
                ((CompositeRenderer)this.PictureRenderer).ScaleWindowFactor = value;
            } 
        }

        public void SetComponentVisibility(ComponentLayerInfo entry, bool visible)
        {
            entry.Visible = visible;
            // The notification is sent after the write, so listeners read the new visibility.
            this.SendViewSettingsChanged(this, ViewChangeInfo.evci_ImageComponentChanged);
        }

        public void FalseColorsChanged()
        {
            ((CompositeRenderer)this.PictureRenderer).InvalidatePalettes();
        }


        internal static void InitializeDefaults(CompositeImageViewSettings that)
        {
            var renderer = that.PictureRenderer as CompositeRenderer;
            renderer.ScalingType = ScalingType.est_ClipStretch;
            renderer.SetBcg(new float[1], new float[1], new float[] { 1F });
            renderer.ScaleAcrossLayers = true;
            renderer.CacheType = CacheType.cst_Scaled | CacheType.cst_Rendered;
            // With no component info yet, the factors are set to null. Otherwise each layer gets a
            // factor of 1, so four layers give {1, 1, 1, 1}.
            if (renderer.ComponentInfo != null)
            {
                decimal[] factors = new decimal[renderer.ComponentInfo.Count];
                ArrayUtil.AssignAll(factors, 1M);
                renderer.ScaleWindowFactor = factors;
            }
            else
            {
                renderer.ScaleWindowFactor = null;
            }
        }

        public override void Serialize( Serializer ser ) 
        {
            // If you change anything serialized in this, change SerializationVersion 
            // and serialize accordingly.

            ser.Serialize(4, "SerializationVersion");

            base.Serialize(ser);
            // Deserialize reads this same key, and only for version 4.
            ser.Serialize(this.SpectralComponentColors, "m_componentColors");            
        }

        public override void Deserialize( Serializer ser ) 
        {
            int serializationVersion = ser.Deserialize<int>("SerializationVersion");        
            // The version is read before the base, so the read order matches Serialize: version,
            // base data, then this type's fields.
            base.Deserialize(ser);

            switch (serializationVersion)
            {
                case 4:
                    // Only version 4 restores the colours. Other versions keep whatever map the
                    // object already holds.
                    this.SpectralComponentColors = ser.Deserialize<Dictionary<string,Color>>("m_componentColors");
                    break;
                case 1:
                case 2:
                    // Versions 1 and 2 stored the old scaling flag, which only UsesLegacyScaling
                    // exposes.
                    m_scaleAcrossImagesLegacy = ser.Deserialize<bool>("m_scaleAcrossImages");
                    break;
                case 3:  
                    break;
                default:
                    // An unknown version throws after the base has already been read.
                    throw new ArgumentOutOfRangeException( "Deserialization Failed", string.Format( "Unknown serialization version of CompositeImageViewSettings: {0}",serializationVersion) );                        
            }          
        }
    }
}
