/*
 * Draws the component regions of a snapshot as an overlay, colouring and filtering each region by
 * the threshold parameters in the shared view settings. DrawTo with a van builds a colour map and
 * a visibility map keyed by component name. It then passes only the visible regions to the base
 * DrawTo. The colour map is filled just before that draw and cleared right after it, so
 * GetRegionColor has data only during a draw.
 */
namespace Mango.Views 
{
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Mango.Data;
using Mango.Serialization;

    // Class to render component region.
    [MangoSerializationAttribute(SerializeAs = "ComponentRegionRenderer")]
    public class ComponentRegionRenderer : RegionRenderer<Mango.Data.ComponentRegion>, IOverlayRenderer<Mango.Data.FieldVan>
    {
        private Dictionary<string, Color> m_colors = new Dictionary<string, Color>();

        public ComponentRegionRenderer(bool visible) : this()
        {
            Visible = visible;
        }

        public ComponentRegionRenderer() : base(75, true) { }

        public void DrawTo(Graphics g, Rectangle dest, Rectangle src, Mango.Data.FieldVan van, ImageViewTypeSettings settings)
        {
            if (!Visible)
            {
                return;
            }

            // Only snapshot vans carry component regions. Any other van, or a missing region
            // collection, draws nothing.
            SnapshotVan snapshotVan = van as SnapshotVan;
            if (null == snapshotVan)
            {
                return;
            }
            ComponentRegionCollection componentRegions = snapshotVan.GetComponentRegions();
            if (null == componentRegions)
            {
                return;
            }

            var thresholdMaskParameters = settings.SharedSettings.ThresholdParameters;
            m_colors.Clear();
            var visibilityLookup = new Dictionary<string, bool>();
            // Dictionary.Add throws if two threshold parameters share a component name.
            foreach (var p in thresholdMaskParameters)
            {
                m_colors.Add(p.ComponentName, p.MaskColor);
                // A component is shown only if it is visible and has a nonzero FullScale. For
                // example, FullScale 0 hides it even when Visible is true.
                visibilityLookup.Add(p.ComponentName, p.Visible && (p.FullScale != 0));
            }
            // Where is lazy, so the filter runs during the base DrawTo, before m_colors is
            // cleared. A region whose component has no threshold parameter makes the lookup
            // indexer throw KeyNotFoundException.
            DrawTo(g, dest, src, componentRegions.Where(a => visibilityLookup[a.Component]));
            m_colors.Clear();
        }

        protected override Color GetRegionColor(ComponentRegion r)
        {            
            // This depends on m_colors being filled by the outer DrawTo. A component missing from
            // the map throws.
            return m_colors[r.Component];
        }

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "SerializationVersion");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("SerializationVersion");
            base.Deserialize(ser);

            // The version is checked only after the base state has been read, so an unknown
            // version throws with the base already deserialized.
            if (version != 1)
            {
                throw new ArgumentOutOfRangeException("Deserialization Failed", string.Format("Unknown serialization version of ComponentRegionRenderer: {0}", version));
            }
        }
    }
}
