using System;

namespace Cyvirel.ImageMath {
  public static partial class Morphology {
    /// <summary>
    /// Dilation by a structuring element of the given radius (see DiscDilation).
    /// </summary>
    public static void Dilate(ref byte[,] dil, byte[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) { DiscDilation(ref dil, im, radius, se); }
    public static void Dilate(ref ushort[,] dil, ushort[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) { DiscDilation(ref dil, im, radius, se); }

    /// <summary>
    /// Float dilation: a disc or a box (square of side 2 * radius + 1) through the rank-order filters.
    /// </summary>
    public static void Dilate(ref float[,] dil, float[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      if (se == MORPHO_SE.Disc)
        DiscDilation(ref dil, im, radius);
      else if (se == MORPHO_SE.Box)
        NonlinearFilters.BoxRankOrder(ref dil, im, radius, 1.0f);
      else
        throw new ArgumentException("Float dilation supports the Disc and Box elements only.", "se");
    }
  }
}