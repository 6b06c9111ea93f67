/*
 * Derives a repeatable color from an integer index by cycling each channel through a different
 * modulus.
 */
using System.Drawing;

internal sealed class ColorGenerator
{
	internal static Color GetColor(int index, int alpha)
	{
		byte red = (byte)(index % 12 * 20 + 10);
		byte green = (byte)(index % 4 * 50 + 55);
		return Color.FromArgb(alpha, red, green, (byte)(index % 15 * 14 + 40));
	}
}
