/*
 * Outlines cell nuclei in lime. Before drawing, it forces a one-pixel inner border on every
 * nucleus region and paints that border in translucent black.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Mango.Data;
using Mango.Properties;
using Mango.Serialization;

namespace Mango.Views
{
	[MangoSerializationAttribute(SerializeAs="NuclearRenderer")]
	public partial class NuclearRenderer : CellCompartmentRenderer
	{
		public NuclearRenderer(bool visible) : this() { Visible = visible; }

		public override Color TargetColor { get { return Color.Lime ; }}
		public override CellCompartment.CompartmentType TargetCompartment { get { return CellCompartment.CompartmentType.Nucleus; } }

        protected override void PreprocessCompartments(IEnumerable<CellCompartment> compartments)
        {
            // Only the first compartment that has a region is inspected. If its border is already
            // 1, the others are assumed to match and the loop is skipped.
            CellCompartment nuc = compartments.FirstOrDefault(a => a.Region != null);
            if (nuc == null || nuc.Region.InnerBorderWidth == 1)
                return;

            foreach(CellCompartment cc in compartments.Where(a => a.Region != null))
                cc.Region.InnerBorderWidth = 1;
        }

        protected override Color GetInnerBorderColor(Color baseColor)
        {
            // The base color is ignored, and the border is always black at alpha 128.
            return Color.FromArgb(128, 0, 0, 0);
        }

		public override void Serialize(Serializer ser)
		{
			ser.Serialize(1, "Version");
            base.Serialize(ser);
		}

		public override void Deserialize(Serializer ser)
		{
			int ser_v = ser.Deserialize<int>("Version");
			base.Deserialize(ser);
			if (ser_v == 1)
			{
                // After base deserialization, version 1 overrides whatever alpha and interior
                // setting the base read, forcing 128 and interior drawing on.
                m_alpha = 128;
				m_drawInterior = true;
			}
			else
				throw new ArgumentOutOfRangeException("B_MaskRenderer_UnexpectedSerializationVersion");
		}
	}
}
