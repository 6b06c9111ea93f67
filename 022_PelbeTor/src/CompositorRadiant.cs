/*
 * Builds each palette entry as the complement of the target colour scaled by the clamped step.
 * After all layers are blended, it complements the whole composite before the min and max are
 * measured.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cyvirel.ImageMath;
using FenteRia;

namespace PelbeTor
{
	public class CompositorRadiant : Compositor
	{
		public CompositorRadiant(IEnumerable<Color> componentColors, IEnumerable<double[]> layerMins, IEnumerable<double[]> layerMaxs, Type pixelElementType)
			: base(componentColors, layerMins, layerMaxs, pixelElementType)
		{
		}

		protected override Color CreatePaletteEntry(Color target, int i)
		{
			int bound = m_byteClipRange.Bound(i);
			return DrawingUtil.Complement(DrawingUtil.ScaleBy(target, (byte)bound));
		}
		
		protected override void PostCompositeTransform(byte[] result, Size size)
		{
			BitmapHelpers.TakeColorComplement(result, size);
		}
	}
}
