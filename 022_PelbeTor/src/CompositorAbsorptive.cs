/*
 * Builds each palette entry by complementing the target colour, scaling it by the clamped step and
 * complementing it back; the blended composite is returned as it is, since the post-transform does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cyvirel.ImageMath;
using FenteRia;

namespace PelbeTor
{
	public class CompositorAbsorptive : Compositor
	{
		public CompositorAbsorptive(IEnumerable<Color> componentColors, IEnumerable<double[]> layerMins, IEnumerable<double[]> layerMaxs, Type pixelElementType)
			: base(componentColors, layerMins, layerMaxs, pixelElementType)
		{
		}

		protected override void PostCompositeTransform(byte[] array, Size size) { }

		protected override Color CreatePaletteEntry(Color target, int index)
		{
			int bound = m_byteClipRange.Bound(index);
			return DrawingUtil.Complement(DrawingUtil.ScaleBy(DrawingUtil.Complement(target), (byte)bound));
		}
	}
}
