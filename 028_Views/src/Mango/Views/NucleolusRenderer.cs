using System;
using System.Drawing;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
    /// <summary>
    /// Overlay of the simulated pathology view: the nucleus compartments drawn in a haematoxylin
    /// purple, the way nuclei look in a stained section. Settings saved before overlays were
    /// stored as objects bring it back from their "show simulated pathology" flag.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "NucleolusRenderer")]
    public class NucleolusRenderer : CellCompartmentRenderer
    {
        public NucleolusRenderer()
        {
        }

        public NucleolusRenderer(bool visible) : this() { Visible = visible; }

        public override Color TargetColor { get { return Color.FromArgb(72, 36, 120); } }

        public override CellCompartment.CompartmentType TargetCompartment { get { return CellCompartment.CompartmentType.Nucleus; } }

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            if (version != 1)
                throw SerializerUtilities.MakeBadVersionException(this, version, "NucleolusRenderer");
            base.Deserialize(ser);
        }
    }
}
