using System;

namespace Mango.Views
{
    /// <summary>
    /// Is a BcgLutMaker base class which can only be derived from.
    ///
    /// This base class contains a function which maps colors via the brightness, contast, and gamma of the image.
    /// </summary>
    public abstract class BcgLutMakerBase : IBcgLutMaker
    {
        /// <summary>
        /// To be overridden by derived classes, will map original colors to new colors.
        /// </summary>
        /// <param name="signal">The original color as a grayscale value (between 0 and 1 inclusive).</param>
        /// <param name="brightness">The brightness to be applied (between 0 and 1 inclusive).</param>
        /// <param name="contrast">The contrast to be applied (must be greater than 0).</param>
        /// <returns>The new color as a grayscale value (between 0 and 1 inclusive).</returns>
        protected abstract float BrightnessContrastResponse(float signal, float brightness, float contrast);

        /// <summary>
        /// Adjusts the signal gamma.
        /// </summary>
        /// <param name="gamma">The gamma level to adjust with (must be a positive number).</param>
        /// <param name="val">The current color value (between 0 and 1 inclusive).</param>
        /// <returns>The adjusted color value based on the specified gamma.</returns>
        protected float GammaTransform(float gamma, float val)
        {
            // The exponent is the reciprocal, so gamma above 1 brightens the mid-tones. For
            // example, gamma 2 makes this a square root, and 0.25 becomes 0.5. Gamma must be
            // positive, as the parameter notes.
            float exp = 1.0f / gamma;
            // A val of 0 or 1 always maps to itself for any positive gamma, so the table's end
            // points hold.
            return (float)Math.Pow(val, exp);
        }

        /// <summary>
        /// Gets the new lookup color table.
        /// </summary>
        /// <param name="brightness"> The brightness scalar. </param>
        /// <param name="contrast"> The contrast scalar. </param>
        /// <param name="gamma"> The gamma scalar. </param>
        /// <returns> The new LUT. </returns>
        public byte[] MakeBcgLut(float brightness, float contrast, float gamma)
        {
            // Make a 0-255 table
            int len = 256;
            // One entry per 8-bit input level. The index is the source byte and the value is the
            // output byte.
            byte[] map = new byte[len];

            // Convenience value: scale factor mapping (0 -> len-1) to (0 -> 1)
            float src2f = len - 1;

            // Dividing by 255 rather than 256 makes index 255 map to exactly 1.0. For example, i =
            // 128 gives about 0.502. The cast below truncates, so 255 × 0.999 becomes 254, and
            // only a full 1.0 gives 255.
            for (int i = 0; i < len; i++)
            {
                // Normalize the index to the range 0 to 1.
                float signal = i / src2f;

                // Modulate with the brightness and contrast.
                float sig1 = this.BrightnessContrastResponse(signal, brightness, contrast);

                // Modulate with the gamma correction
                float sig2 = this.GammaTransform(gamma, sig1);

                // Make the byte.
                map[i] = (byte)(255 * sig2);
            }

            return map;
        }
    }
}
