/*
 * Outlines cell membranes in red. All drawing and most state come from the compartment renderer
 * base, and this class only adds its own version number around the base serialization.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Mango;
using Mango.Data;
using Mango.Properties;
using Mango.Serialization;

namespace Mango.Views
{
    [MangoSerializationAttribute(SerializeAs = "MembraneRenderer")]
    public partial class MembraneRenderer : CellCompartmentRenderer
    {
        public MembraneRenderer(bool visible) : this() { Visible = visible; }
        public override Color TargetColor { get { return Color.Red; } }
        public override CellCompartment.CompartmentType TargetCompartment { get { return CellCompartment.CompartmentType.Membrane; } }
        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
        }
        public override void Deserialize(Serializer ser)
        {
            // The base state is read before the version is checked, so an unknown version throws
            // only after the base fields have already been consumed.
            int ser_v = ser.Deserialize<int>("Version");
            base.Deserialize(ser);
            if (ser_v != 1)
                throw new ArgumentOutOfRangeException("B_MaskRenderer_UnexpectedSerializationVersion");
        }
    }
}
