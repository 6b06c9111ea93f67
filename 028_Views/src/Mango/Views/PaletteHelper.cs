using System.Collections.Generic;
using System.Drawing;
using Mango.Data;
using FenteRia;

namespace Mango.Views
{
    /// <summary>
    /// PaletteHelper is a namespace-scope class to encapsulate useful misc colors
    /// </summary>
    public static partial class PaletteHelper
    {
        /// <summary>
        /// Parula red, green, blue table, one row 
        /// for every four palette entries.
        /// </summary>
        static double[,] parulaRGB;

        /// <summary>
        /// Makes the brightness, contrast, gamma LUT.
        /// </summary>
        public static IBcgLutMaker m_lutMaker;

        /// <summary>
        /// m_lutMaker is a public static that must be assigned before any palette call, otherwise
        /// this throws NullReferenceException.
        /// </summary>
        public static byte[] MakeBcgLut(float brightness, float contrast, float gamma)
        {
            return m_lutMaker.MakeBcgLut(brightness, contrast, gamma);
        }

        /// <summary>
        /// Make the view's color palette from brightness, contrast, and gamma.
        /// Used by ImageView to implement its Palette.
        /// </summary>
        /// <param name="targetColor">The color that grayscale is projected onto</param>
        /// <param name="mode">Whether absorptive or emissive</param>
        /// <returns></returns>
        public static Dictionary<byte, Color> MakeColorPalette(
            DisplayMode mode,
            Color targetColor,
            float brightness,
            float contrast,
            float gamma
            )
        {
            Dictionary<byte, Color> palette;
            Color[] colorMap;
            byte[] lut;
            int i, sign;

            // Make base hue palette.
            colorMap = BuildPaletteColors(targetColor, mode);

            // method brightness is calc'd with negative sign.
            sign = (mode == DisplayMode.edm_Absorptive) ? 1 : -1;

            // Make LUT.
            lut = m_lutMaker.MakeBcgLut(brightness * sign, contrast, gamma);

            // Make the color palette by "color" + "brightness" => ApplyLut.
            palette = new Dictionary<byte, Color>();
            // The brightness passed to the LUT was negated for emissive mode (sign -1) and kept
            // for absorptive. colorMap has 256 entries, so a LUT longer than 256 would index past
            // it.
            for (i = 0; i < lut.Length; i++)
            {
                palette[(byte)i] = DrawingUtil.ApplyLut(colorMap[i], lut);
            }

            return palette;
        }

        /// <summary>
        /// Helper for MakeColorPalette, returns the *base* palette.
        /// For absorptive we scale the hue and take the complement.
        /// For emissive we scale the complement and take its complement.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        internal static Color[] BuildPaletteColors(Color c, DisplayMode mode)
        {
            const int Size = 256;
            int i;
            Color[] cmap;

            cmap = new Color[Size];
            if (mode == DisplayMode.edm_Absorptive)
            {
                for (i = 0; i < Size; i++)
                {
                    cmap[i] = c.ScaleBy((byte)i).Complement();
                }
            }
            else
            {
                Color tc;
                // Color == also compares known-color state, so only a known White matches here; a
                // white built with FromArgb takes the complement branch.
                if (c == System.Drawing.Color.White)
                {
                    tc = System.Drawing.Color.White;
                }
                else
                {
                    tc = c.Complement();
                }
                for (i = 0; i < Size; i++)
                {
                    cmap[i] = tc.ScaleBy((byte)i).Complement();
                }
            }
            return cmap;
        }

        /// <summary>
        /// Returns the scheme's scalar color map 
        /// for applying to currently displayed image or tiff value
        /// ARGB values of the full on extreme scaling to use.
        /// </summary>
        public static Color[] MakeLut(
            this PseudocolorScheme scheme
            )
        {
            int i;
            Color[] cmap;

            // Make LUT based on ps_XXX scheme
            cmap = new Color[256];
            // Every scheme fills exactly 256 entries. Integer division truncates, e.g. Jet at i=32
            // gives g = 32*255/63 = 129.
            for ( i = 0; i < 256; i++ )
            {
                int r, g, b;
                switch ( scheme ) 
                {
                    case PseudocolorScheme.ps_GrayWithSaturation:
                        // Only the top entry (255) becomes pure red. All other entries are plain
                        // gray.
                        if (i != 255)
                            goto case PseudocolorScheme.ps_Gray;
                        r = 255; g = 0; b = 0;
                        break;
                    case PseudocolorScheme.ps_Gray:
                        r = i; g = i; b = i;
                        break;
                    case PseudocolorScheme.ps_Jet:
                        // The bands meet without jumps: i=63 gives g=255, and i=64 gives b =
                        // 63*255/64 = 251.
                        if (i < 64) { r = 0; g = i*255/63; b = 255; }
                        else if (i < 128) { r = 0; g = 255; b = (127 - i)*255/64; }
                        else if (i < 192) { r = (i - 127)*255/64; g = 255; b = 0; }
                        else { r = 255; g = (255 - i)*255/64; b = 0; }
                        break;
                    case PseudocolorScheme.ps_Spectrum:
                        // Spectrum bands are about 42–43 wide. For example i=43 gives r =
                        // (85-43)*255/42 = 255, continuing the first band.
                        if (i < 43) { r = 255; b = 0; g = i*255/43; }
                        else if (i < 85) { r = (85 - i)*255/42; g = 255; b = 0; }
                        else if (i < 128) { r = 0; g = 255; b = (i - 85)*255/42; }
                        else if (i < 171) { r = 0; g = (171 - i)*255/43; b = 255; }
                        else if (i < 213) { r = (i - 171)*255/42; g = 0; b = 255; }
                        else { r = 255; g = 0; b = (255 - i)*255/42; }
                        break;
                    case PseudocolorScheme.ps_Parula:
                        double red, green, blue;
                        {
                            const int steps = 64;
                            const int substeps = 256 / steps;
                            double[,] w = parulaRGB;
                            // Each table row covers 4 entries. For example i=10 gives row 2,
                            // offset 2, and a half-and-half blend of rows 2 and 3. Components are
                            // scaled by 255 and truncated.
                            int i1 = i / substeps;
                            int i2 = i % substeps;
                            red = w[i1, 0];
                            green = w[i1, 1];
                            blue = w[i1, 2];

                            // Entries in the last row (i1 = row count − 1) are not blended because
                            // there is no next row.
                            if (i2 != 0 && i1 < w.GetLength(0) - 1)
                            {
                                i1++;
                                red = (red * (substeps - i2) + w[i1, 0] * i2) / substeps;
                                green = (green * (substeps - i2) + w[i1, 1] * i2) / substeps;
                                blue = (blue * (substeps - i2) + w[i1, 2] * i2) / substeps;
                            }
                            r = (int)(red * 255); g = (int)(green * 255); b = (int)(blue * 255);
                            break;
                        }
                    case PseudocolorScheme.ps_PassFailHiLow:
                        // Values 64 through 192 inclusive are green. Only values below 64 or above
                        // 192 get the two outer colors.
                        if (i < 64) { r = 33; g = 102; b = 172; }
                        else if (i > 192) { r = 239; g = 138; b = 98; }
                        else { r = 0; g = 255; b = 0; }
                        break;
                    case PseudocolorScheme.ps_Divergent7Steps:
                        if (i < 36) { r = 33; g = 102; b = 172; }
                        else if (i < 73) { r = 103; g = 169; b = 207; }
                        else if (i < 109) { r = 209; g = 229; b = 240; }
                        else if (i < 146) { r = 247; g = 247; b = 247; }
                        else if (i < 182) { r = 253; g = 219; b = 199; }
                        else if (i < 219) { r = 239; g = 138; b = 98; }
                        else { r = 178; g = 24; b = 43; }
                        break;
                    default:
                        // Any scheme not listed here throws.
                        throw EnumUtils.UnrecognizedException(scheme, "scheme");
                }
                cmap[i] = Color.FromArgb(r, g, b);
            }
            return cmap;
        }
    }
}
