/*
 * Composite renderer that remaps custom scale limits onto its component layers, applies no
 * brightness/contrast/gamma to components, and writes a version tag ahead of the base
 * serialization data.
 */
using Mango.Serialization;
using Mango.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Mango.Views;

[MangoSerializationAttribute(SerializeAs = "ComponentRenderer")]
internal sealed class ComponentRenderer : CompositeRenderer
{
    public override SerializableRange<Decimal>[] CustomScaleLimits
    {
        set
        {
            // Remapping happens only when the array length differs from the component count. Each
            // component picks the entry at its ComponentIndex, so three limits with components
            // indexed 2 and 0 become [value[2], value[0]].
            if (value != null && this.ComponentInfo != null && value.Length != this.ComponentInfo.Count<ComponentLayerInfo>())
            {
                var c = this.ComponentInfo;
                value = c.Select(x => value[x.ComponentIndex]).ToArray<SerializableRange<Decimal>>();
            }
            base.CustomScaleLimits = value;
        }
    }

    protected override void ApplyBcgToComponents(IList<ComponentLayerInfo> components)
    {
    }

    public override void Serialize(Serializer s)
    {
        int SerialVersion = 1;
        s.Serialize(SerialVersion, "SerialVersion");
        base.Serialize(s);
    }

    public override void Deserialize(Serializer s)
    {
        // The tag is read before the base data to mirror Serialize, and any version other than 1
        // is rejected.
        int SerialVersion = s.Deserialize<int>("SerialVersion");
        if (SerialVersion != 1)
            throw new ArgumentOutOfRangeException("SerialVersion");
        base.Deserialize(s);
    }
}
