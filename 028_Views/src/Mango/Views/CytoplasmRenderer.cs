/*
 * Overlay renderer for cytoplasm compartments: it targets Cytoplasm compartments, reports black as
 * its target color and colors each region from its id number with the renderer's alpha.
 * Serialization writes version 1 followed by the base data.
 */
using System;
using System.Drawing;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views {
    [MangoSerialization(SerializeAs = "CytoplasmRenderer")]
    public partial class CytoplasmRenderer : CellCompartmentRenderer {
        /// <summary>
        /// Runs the parameterless constructor first, so visibility is applied on top of its setup.
        /// </summary>
        public CytoplasmRenderer(bool visible) : this() 
        {
            Visible = visible;
        }

        public override Color TargetColor {
            get {
                return Color.Black;
            }
        }

        public override CellCompartment.CompartmentType TargetCompartment {
            get {
                return CellCompartment.CompartmentType.Cytoplasm;
            }
        }

        protected override Color GetDefaultRegionColor(CellCompartment r) {
            return ColorGenerator.GetColor(r.IdNumber, this.Alpha);
        }

        public override void Serialize(Serializer ser) {
            ser.Serialize(1, ViewSerialization.k_version);
            base.Serialize(ser);
        }

        /// <summary>
        /// Any version other than 1 throws before the base data is read.
        /// </summary>
        public override void Deserialize(Serializer ser) {
            int version = ser.Deserialize<int>(ViewSerialization.k_version);
            switch(version) {
            case 1:
                base.Deserialize(ser);
                break;
            default:
                throw new ArgumentOutOfRangeException(
                    "Unknown/unsupported serialization version");
            }
        }
    }
}
