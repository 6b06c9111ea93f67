/*
 * Settings for the cube image view, an RGB view whose picture renderer also selects a cube color
 * weighting rule. The weighting is kept on the renderer rather than in a field, so PictureRenderer
 * must implement ICubeMappingSelectable or the property casts throw. Serialize writes format 3;
 * Deserialize accepts formats 1 to 3, and format 1 goes through an older layout that carries its
 * own nested version number and rebuilds the renderer and overlays itself.
 */
using System;
using System.Collections.Generic;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views {
    [MangoSerialization(SerializeAs = "CubeImageViewSettings")]
    public class CubeImageViewSettings : RgbImageViewSettings {
        /// <summary>
        /// New settings start with equal RGB weighting and the name "Cube".
        /// </summary>
        public CubeImageViewSettings() : base(ImageViewType.EImageView_Cube) {
            this.ColorWeighting = new EqualRgbRules();
            this.Name = "Cube";
        }

        public ICubeWeightingRules ColorWeighting {
            get {
                return ((ICubeMappingSelectable)this.PictureRenderer).CubeWeightingRules;
            }
            // Null is ignored and the renderer's current rule is not reassigned to itself, so
            // setting null keeps the existing rule.
            set {
                ICubeMappingSelectable renderer = (ICubeMappingSelectable)this.PictureRenderer;
                if (value != null && value != renderer.CubeWeightingRules) {
                    renderer.CubeWeightingRules = value;
                }
            }
        }

        /// <summary>
        /// The write order (version, base data, weighting) has to match what Deserialize reads
        /// back.
        /// </summary>
        public override void Serialize(Serializer ser) {
            ser.Serialize(3, ViewSerialization.k_version);
            base.Serialize(ser);
            ser.Serialize(ColorWeighting, ViewSerialization.k_color_weighting);
        }

        public override void Deserialize(Serializer ser) {
            int version = ser.Deserialize<int>(ViewSerialization.k_version);
            switch(version) {
            case 1:
                DeserializeVersion1(ser);
                break;
            case 2:
            case 3:
                base.Deserialize(ser);
                // Format 2 data has no weighting entry, so none is read and the renderer keeps
                // whatever rule it already has.
                if (version > 2) {
                    ColorWeighting = ser.Deserialize<CubeWeightingBase>(
                        ViewSerialization.k_color_weighting);
                }
                break;
            default:
                throw new ArgumentOutOfRangeException(
                    ViewSerialization.k_version,
                    String.Format(
                        ViewSerialization.k_unknown_version_err_fmt,
                        version));
            }
        }

        /// <summary>
        /// Reads a second, nested version number. Sub-versions 1 and 2 rebuild a fixed set of six
        /// overlays from boolean flags, while sub-version 3 reads the base picture renderer and the
        /// overlay list directly.
        /// </summary>
        private void DeserializeVersion1(Serializer ser) {
            int version = ser.Deserialize<int>(ViewSerialization.k_version);
            switch(version) {
            case 1:
            case 2:
                // These versions are nearly identical.
                OverlayRenderers.Clear();
                bool show_class_overlay =
                    ser.Deserialize<bool>(ViewSerialization.k_show_class_overlay);
                bool show_cytoplasm_overlay =
                    ser.Deserialize<bool>(ViewSerialization.k_show_cytoplasm_overlay);
                // The && short-circuits, so for sub-version 1, which has no such entry, the
                // nuclear flag is never read and stays false.
                bool show_nuclear_overlay = (version != 1) &&
                    ser.Deserialize<bool>(ViewSerialization.k_show_nuclear_overlay);
                bool show_nuclear_overlay_new =
                    ser.Deserialize<bool>(ViewSerialization.k_show_nuclear_overlay_new);
                bool show_process_regions =
                    ser.Deserialize<bool>(ViewSerialization.k_show_process_regions);
                bool use_alt_cell_class_cmap =
                    ser.Deserialize<bool>(ViewSerialization.k_use_alt_cell_class_cmap);
                AddOverlayRenderer(new ClassMapRenderer(show_class_overlay));
                AddOverlayRenderer(new TrainingRegionRenderer(use_alt_cell_class_cmap));
                AddOverlayRenderer(new NuclearRenderer(show_nuclear_overlay_new));
                AddOverlayRenderer(new CytoplasmRenderer(show_cytoplasm_overlay));
                // The older show_nuclear_overlay flag drives MembraneRenderer, while the newer
                // flag drives NuclearRenderer.
                AddOverlayRenderer(new MembraneRenderer(show_nuclear_overlay));
                AddOverlayRenderer(new ProcessRegionRenderer(show_process_regions));
                break;
            case 3:
                m_pictureRenderer = ser.Deserialize<IPictureRenderer<FieldVan>>(ViewSerialization.k_base_picture);
                // The restored renderer is connected right away, before the overlays are replaced.
                ConnectRenderer(m_pictureRenderer, true);
                List<IOverlayRenderer<FieldVan>> overlays =
                    ser.Deserialize<List<IOverlayRenderer<FieldVan>>>(ViewSerialization.k_overlays);
                // The deserialized list is reordered before it replaces the current overlays, and
                // the overlay connections are re-established afterwards.
                OverlayHelpers.MakeProcessRendererLastToDraw(overlays);
                OverlayRenderers.Clear();
                OverlayRenderers.AddRange(overlays);
                SetOverlayConnection(true);
                break;
            default:
                throw new ArgumentOutOfRangeException(
                    ViewSerialization.k_version,
                    String.Format(
                        "Unknown version number: {0}",
                        version));
            }
        }
    }
}
