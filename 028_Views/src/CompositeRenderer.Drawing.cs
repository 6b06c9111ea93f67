using System;
using System.Collections.Generic;
using System.Drawing;
using Mango.Data;
using Mango.Views;

partial class CompositeRenderer
{
    /// <summary>The scaled image the cached rendered bytes were made from.</summary>
    private ImageScalingResult renderedScaling;

    /// <summary>
    /// Composites the visible component layers: each scaled layer value picks a colour from the
    /// layer's palette and the colours are multiplied, starting from white. In the radiant
    /// (emissive) mode the product is complemented, so no signal shows black.
    /// </summary>
    public override SerializableRange<decimal>[] DrawTo(Graphics g, Rectangle destRect, Rectangle srcRect, FieldVan van)
    {
        if (!Visible || ComponentInfo == null || ComponentInfo.Count == 0)
            return null;
        ImageScalingResult scaling = GetImageScalingResult(van);
        if (scaling == null || scaling.ScaledImage == null)
            return null;
        byte[,,] scaled = scaling.ScaledImage;
        int rows = scaled.GetLength(0), cols = scaled.GetLength(1), layers = Math.Min(scaled.GetLength(2), ComponentInfo.Count);

        byte[] rendered = GetRenderedBytes(van);
        // The cached bytes are stale once the palettes (brightness, contrast, gamma) or the scaling change.
        if (rendered == null || rendered.Length != rows * cols * 3 || cachedPalettes.Count == 0 || !ReferenceEquals(scaling, renderedScaling))
        {
            _RefreshPalettes();
            var composite = new double[rows * cols * 3];
            for (int i = 0; i < composite.Length; i++)
                composite[i] = 1.0;
            for (int k = 0; k < layers; k++)
            {
                if (!ComponentInfo[k].Visible)
                    continue;
                Dictionary<byte, Color> palette = cachedPalettes[k];
                var table = new Color[256];
                for (int v = 0; v < 256; v++)
                    table[v] = palette[(byte)v];
                for (int y = 0; y < rows; y++)
                    for (int x = 0; x < cols; x++)
                    {
                        Color c = table[scaled[y, x, k]];
                        int p = (y * cols + x) * 3;
                        composite[p] *= c.B / 255.0;
                        composite[p + 1] *= c.G / 255.0;
                        composite[p + 2] *= c.R / 255.0;
                    }
            }
            bool complement = DisplayMode != DisplayMode.edm_Absorptive;
            rendered = new byte[composite.Length];
            for (int i = 0; i < composite.Length; i++)
            {
                int value = (int)Math.Round(composite[i] * 255.0);
                rendered[i] = (byte)(complement ? 255 - value : value);
            }
            CacheRenderedBytes(van, rendered);
            renderedScaling = scaling;
        }

        var bgr = new byte[rows, cols, 3];
        Buffer.BlockCopy(rendered, 0, bgr, 0, rendered.Length);
        RenderHelper.RenderRgbBitmap(g, bgr, destRect, srcRect);
        return scaling.ScaleRanges;
    }
}
