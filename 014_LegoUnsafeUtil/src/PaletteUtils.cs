/*
 * Builds a palette that maps every byte value from 0 to 255 to a colour, used to draw byte images
 * through a lookup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Cyvirel.ImageMath;
using Mango.Data;
using FenteRia;
using Mango.Tiff;
using Mango.Views;


namespace Lego.UnsafeUtil
{
    public static class PaletteUtils
    {
        public static Dictionary<byte, Color> MakeLut(Color color, float scaleFactor, int maxAlpha = 255, bool makeBinary = true)
        {
            return Enumerable.Range(0, 256).Select(val => (byte) val)
                .ToDictionary(index => index, index =>
                {
                    // Index 0 is fully transparent, so zero pixels leave whatever is beneath them
                    // visible.
                    int alpha = index == 0 ? 0 : maxAlpha;
                    // Gray is the index scaled and clamped at 255: with scaleFactor 2, index 100
                    // gives 200 and index 200 gives 255.
                    float gray = index*scaleFactor;
                    if (gray>255)
                        gray = 255.0F;
                    // In binary mode every non-zero index takes the given colour, and gray is
                    // ignored.
                    if (makeBinary && alpha == maxAlpha)
                    {
                        return Color.FromArgb(maxAlpha, color.R, color.G, color.B);
                    }
                    else
                    {
                        
                        return Color.FromArgb(alpha, (int) gray, (int) gray, (int) gray);
                    }
                });
        }
    }
}
