/*
 * Turns a set of single-channel layers into one image with three bytes per pixel. The constructor
 * builds a 256-entry palette for each component colour through the subclass's CreatePaletteEntry.
 * Compose checks the layers and stretches each one to the 0..255 byte range using that layer's
 * limits. It blends each stretched layer, through its palette, into a composite that starts white.
 * It then lets the subclass transform the result and widens the running per-channel min and max
 * exposed by ResultMins and ResultMaxs.
 */
using Cyvirel.ImageMath;
using FenteRia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace PelbeTor
{
	public abstract class Compositor
	{
		/// <summary>
		/// The base constructor calls this for steps 0 to 255, so an override runs before any
		/// derived constructor body and can rely only on base-class state such as m_byteClipRange.
		/// </summary>
		protected abstract Color CreatePaletteEntry(Color target, int step);
		protected Range<int> m_byteClipRange = new Range<int>(0, 255);
		/// <summary>
		/// Palette i is used for layers[i], so Compose requires as many layers as component
		/// colours.
		/// </summary>
		private List<Dictionary<byte, Color>> m_componentPalettes;
		/// <summary>
		/// Per-layer limits: only element [0] of each array is read, and StretchByte ignores the
		/// minimum.
		/// </summary>
		private List<double[]> m_layerMins;
		private List<double[]> m_layerMaxs;
		private double[] m_resultMins;
		private double[] m_resultMaxs;
		private readonly Type m_pixelElementType;
		protected Compositor(IEnumerable<Color> componentColors, IEnumerable<double[]> layerMins, IEnumerable<double[]> layerMaxs, Type pixelElementType)
		{
			this.m_componentPalettes = (from cc in componentColors
				select this.GetPalette(cc)).ToList<Dictionary<byte, Color>>();
			this.m_pixelElementType = pixelElementType;
			this.m_layerMins = layerMins.ToList<double[]>();
			this.m_layerMaxs = layerMaxs.ToList<double[]>();
			// Mins start at 255 and maxs at 0, so the first composite's values replace them; later
			// calls only widen the range, and it is never reset.
			this.SetResultMins(new double[]
			{
				255.0,
				255.0,
				255.0
			});
			this.SetResultMaxs(new double[3]);
		}
		/// <summary>
		/// Returns the live array, so a caller holding it sees later Compose updates.
		/// </summary>
		public double[] ResultMins
		{
			get
			{
				return this.m_resultMins;
			}
		}
		private void SetResultMins(double[] value)
		{
			this.m_resultMins = value;
		}
		public double[] ResultMaxs
		{
			get
			{
				return this.m_resultMaxs;
			}
		}
		private void SetResultMaxs(double[] value)
		{
			this.m_resultMaxs = value;
		}
		protected abstract void PostCompositeTransform(byte[] array, Size size);
		public byte[] Compose(List<byte[]> layers, int numPixels)
		{
			if (layers.Count != this.m_componentPalettes.Count)
			{
				throw new ArgumentException("layers");
			}
			// Each layer needs numPixels elements, so 100 float pixels need at least 400 bytes.
			if (layers.Any((byte[] l) => l.Length < numPixels * Marshal.SizeOf(this.m_pixelElementType)))
			{
				throw new ArgumentException("layers");
			}
			if (this.m_pixelElementType != typeof(byte) && this.m_pixelElementType != typeof(float) && this.m_pixelElementType != typeof(ushort) && this.m_pixelElementType != typeof(short))
			{
				throw new NotImplementedException();
			}
			// For float layers, both limit lists must be non-null and non-empty, and every array
			// in them must hold exactly one value.
			if (this.m_pixelElementType == typeof(float) && !(this.m_layerMins != null && this.m_layerMins.Count != 0 && !this.m_layerMins.Any((double[] limins) => limins.Length != 1) && this.m_layerMaxs != null && this.m_layerMaxs.Count != 0 && !this.m_layerMaxs.Any((double[] limaxs) => limaxs.Length != 1)))
			{
				throw new InvalidOperationException("MinMax must have ComponentCount of Values for floating point images.");
			}
			byte[] composite = new byte[numPixels * 3];
			// The composite starts at 255 in every channel before any layer is blended in.
			General.SetAll(ref composite, byte.MaxValue);
			Size size = new Size(numPixels, 1);
			for (int i = 0; i < layers.Count; i++)
			{
				byte[] stretched = null;
				switch (Type.GetTypeCode(this.m_pixelElementType))
				{
				case TypeCode.Byte:
				{
					stretched = this.StretchByte(layers[i], i);
					break;
				}
				case TypeCode.Int16:
				{
					stretched = this.StretchShort(layers[i], i);
					break;
				}
				case TypeCode.UInt16:
				{
					stretched = this.StretchWord(layers[i], i);
					break;
				}
				case TypeCode.Single:
				{
					stretched = this.StretchFloat(layers[i], i);
					break;
				}
				default:
				{
					throw new ArgumentException("Pixel byte array must be either short, ushort, byte or float");
				}
				}
				// The layer may run past numPixels (a short last strip); only numPixels are blended.
				Array.Resize(ref stretched, numPixels);
				BitmapHelpers.MultiplyScreen(composite, stretched, size, this.m_componentPalettes[i]);
			}
			// The subclass transform runs before UpdateMinMaxResults, so the reported ranges
			// describe the final output.
			this.PostCompositeTransform(composite, size);
			this.UpdateMinMaxResults(composite);
			return composite;
		}
		private Dictionary<byte, Color> GetPalette(Color target)
		{
			int paletteSize = 256;
			Dictionary<byte, Color> palette = new Dictionary<byte, Color>();
			for (int i = 0; i < paletteSize; i++)
			{
				palette[(byte)i] = this.CreatePaletteEntry(target, i);
			}
			return palette;
		}
		private void UpdateMinMaxResults(byte[] result)
		{
			byte[] minMax = null;
			Size size = new Size(result.Length / 3, 1);
			Rectangle rectangle = new Rectangle(Point.Empty, size);
			Inspect.MinMaxForRegion(ref minMax, result, size, 3, rectangle, null);
			for (int i = 0; i < 3; i++)
			{
				this.m_resultMins[i] = Math.Min(this.m_resultMins[i], minMax[i]);
				// minMax holds the three channel minima followed by the three maxima, hence the i
				// + 3 offset.
				this.m_resultMaxs[i] = Math.Max(this.m_resultMaxs[i], minMax[i + 3]);
			}
		}
		/// <summary>
		/// Byte layers are scaled by their maximum only; a max that rounds to exactly 255 gives an
		/// unchanged copy.
		/// </summary>
		private byte[] StretchByte(byte[] layer, int i)
		{
			// With a max above 255, the scale factor is 255/max: max 510 gives 0.5, so the numerator is 128.
			int max = (int)Math.Round(this.m_layerMaxs[i][0]);
			byte[] result = null;
			if (max > 255)
			{
				double scale = 255.0 / this.m_layerMaxs[i][0];
				byte numerator = (byte)Math.Round(255.0 * scale);
				Transform.ScaleAsByte(ref result, layer, numerator, byte.MaxValue, 0, byte.MaxValue, true);
			}
			else
			{
				if (max < 255)
				{
					// Below 255 the pair passed is 255 and max, so the ratio is 255 over max; a
					// max of 128 gives about 1.99.
					Transform.ScaleAsByte(ref result, layer, byte.MaxValue, (byte)max, 0, byte.MaxValue, true);
				}
				else
				{
					result = new byte[layer.Length];
					Buffer.BlockCopy(layer, 0, result, 0, layer.Length);
				}
			}
			return result;
		}
		private byte[] StretchWord(byte[] layer, int i)
		{
			byte[] result = null;
			// The limits are cast to the layer's element type, which truncates any fraction.
			Transform.StretchAsWordDouble(ref result, layer, 0, byte.MaxValue, (ushort)this.m_layerMins[i][0], (ushort)this.m_layerMaxs[i][0], true);
			return result;
		}
		private byte[] StretchShort(byte[] layer, int i)
		{
			byte[] result = null;
			Transform.StretchAsShortDouble(ref result, layer, 0, byte.MaxValue, (short)this.m_layerMins[i][0], (short)this.m_layerMaxs[i][0], true);
			return result;
		}
		private byte[] StretchFloat(byte[] layer, int i)
		{
			byte[] result = null;
			Transform.StretchAsFloatDouble(ref result, layer, 0, byte.MaxValue, (float)this.m_layerMins[i][0], (float)this.m_layerMaxs[i][0], true);
			return result;
		}
	}
}
