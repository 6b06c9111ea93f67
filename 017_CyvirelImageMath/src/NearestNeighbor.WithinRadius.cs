using System;
using Cyvirel.ImageMath.Impl;
using Cyvirel.ImageMath.Interop;

namespace Cyvirel.ImageMath {
  // Wrappers over the nearest-neighbour natives. The output starts as a copy of neighbors
  // (copyUnmasked) or all background; the mask (nonzero = pixel to fill) goes to the native routine
  // in its radiusSq buffer, which fills each masked pixel from the nearest neighbors pixel that is not
  // background, within radius pixels.
  public static partial class NearestNeighbor {
    public static void WithinRadiusCC(ref byte[,] outIm, byte[,] neighbors, byte[,] maskIm, int radius, byte background, bool copyUnmasked) {
      Fill(ref outIm, neighbors, maskIm, radius, background, copyUnmasked, true);
    }

    public static void WithinRadiusChooseBackground(ref byte[,] outIm, byte[,] neighbors, byte[,] maskIm, int radius, bool copyUnmasked = true, byte ReplaceBackgroundWith = 0) {
      Fill(ref outIm, neighbors, maskIm, radius, ReplaceBackgroundWith, copyUnmasked, false);
    }

    public static void WithinRadius(ref byte[,] outIm, byte[,] neighbors, byte[,] maskIm, int radius, bool copyUnmasked) {
      Fill(ref outIm, neighbors, maskIm, radius, (byte)0, copyUnmasked, false);
    }

    /// <summary>
    /// No radius limit (radiusThreshold) and background 0.
    /// </summary>
    public static void Simple(ref byte[,] outIm, byte[,] neighbors, byte[,] maskIm, bool copyUnmasked) {
      Fill(ref outIm, neighbors, maskIm, radiusThreshold, (byte)0, copyUnmasked, false);
    }

    static unsafe void Fill(ref byte[,] outIm, byte[,] neighbors, byte[,] maskIm, int radius, byte background, bool copyUnmasked, bool connected) {
      InteropUtils.ValidateNotNull(neighbors, "neighbors", "NearestNeighbor");
      InteropUtils.ValidateSizeMatches(neighbors, maskIm, "neighbors", "maskIm", "NearestNeighbor");
      InteropUtils.ValidateNonNegative(radius, "radius", "NearestNeighbor");
      var result = new byte[neighbors.GetLength(0), neighbors.GetLength(1)];
      if (copyUnmasked)
        Array.Copy(neighbors, result, neighbors.Length);
      else if (background != 0)
        for (int y = 0; y < result.GetLength(0); y++)
          for (int x = 0; x < result.GetLength(1); x++)
            result[y, x] = background;
      if (neighbors.Length != 0) {
        var radiusSq = (byte[,])maskIm.Clone();
        fixed (byte* pOut = &result[0, 0], pIn = &neighbors[0, 0])
        fixed (byte* pRadius = &radiusSq[0, 0]) {
          if (connected)
            NearestNeighborhoodWithinRadiusCCB(pOut, pIn, pRadius, neighbors.Size(), changeThreshold, background, radius);
          else
            NearestNeighborWithinRadiusChooseBackgroundB(pOut, pIn, pRadius, neighbors.Size(), changeThreshold, background, radius);
        }
      }
      outIm = result;
    }

    public static void WithinRadiusCC(ref ushort[,] outIm, ushort[,] neighbors, byte[,] maskIm, int radius, ushort background, bool copyUnmasked) {
      Fill(ref outIm, neighbors, maskIm, radius, background, copyUnmasked, true);
    }

    public static void WithinRadiusChooseBackground(ref ushort[,] outIm, ushort[,] neighbors, byte[,] maskIm, int radius, bool copyUnmasked = true, ushort ReplaceBackgroundWith = 0) {
      Fill(ref outIm, neighbors, maskIm, radius, ReplaceBackgroundWith, copyUnmasked, false);
    }

    public static void WithinRadius(ref ushort[,] outIm, ushort[,] neighbors, byte[,] maskIm, int radius, bool copyUnmasked) {
      Fill(ref outIm, neighbors, maskIm, radius, (ushort)0, copyUnmasked, false);
    }

    /// <summary>
    /// No radius limit (radiusThreshold) and background 0.
    /// </summary>
    public static void Simple(ref ushort[,] outIm, ushort[,] neighbors, byte[,] maskIm, bool copyUnmasked) {
      Fill(ref outIm, neighbors, maskIm, radiusThreshold, (ushort)0, copyUnmasked, false);
    }

    static unsafe void Fill(ref ushort[,] outIm, ushort[,] neighbors, byte[,] maskIm, int radius, ushort background, bool copyUnmasked, bool connected) {
      InteropUtils.ValidateNotNull(neighbors, "neighbors", "NearestNeighbor");
      InteropUtils.ValidateSizeMatches(neighbors, maskIm, "neighbors", "maskIm", "NearestNeighbor");
      InteropUtils.ValidateNonNegative(radius, "radius", "NearestNeighbor");
      var result = new ushort[neighbors.GetLength(0), neighbors.GetLength(1)];
      if (copyUnmasked)
        Array.Copy(neighbors, result, neighbors.Length);
      else if (background != 0)
        for (int y = 0; y < result.GetLength(0); y++)
          for (int x = 0; x < result.GetLength(1); x++)
            result[y, x] = background;
      if (neighbors.Length != 0) {
        var radiusSq = (byte[,])maskIm.Clone();
        fixed (ushort* pOut = &result[0, 0], pIn = &neighbors[0, 0])
        fixed (byte* pRadius = &radiusSq[0, 0]) {
          if (connected)
            NearestNeighborhoodWithinRadiusCCW(pOut, pIn, pRadius, neighbors.Size(), changeThreshold, background, radius);
          else
            NearestNeighborWithinRadiusChooseBackgroundW(pOut, pIn, pRadius, neighbors.Size(), changeThreshold, background, radius);
        }
      }
      outIm = result;
    }

    public static void WithinRadiusCC(ref uint[,] outIm, uint[,] neighbors, byte[,] maskIm, int radius, uint background, bool copyUnmasked) {
      Fill(ref outIm, neighbors, maskIm, radius, background, copyUnmasked, true);
    }

    public static void WithinRadiusChooseBackground(ref uint[,] outIm, uint[,] neighbors, byte[,] maskIm, int radius, bool copyUnmasked = true, uint ReplaceBackgroundWith = 0) {
      Fill(ref outIm, neighbors, maskIm, radius, ReplaceBackgroundWith, copyUnmasked, false);
    }

    public static void WithinRadius(ref uint[,] outIm, uint[,] neighbors, byte[,] maskIm, int radius, bool copyUnmasked) {
      Fill(ref outIm, neighbors, maskIm, radius, (uint)0, copyUnmasked, false);
    }

    /// <summary>
    /// No radius limit (radiusThreshold) and background 0.
    /// </summary>
    public static void Simple(ref uint[,] outIm, uint[,] neighbors, byte[,] maskIm, bool copyUnmasked) {
      Fill(ref outIm, neighbors, maskIm, radiusThreshold, (uint)0, copyUnmasked, false);
    }

    static unsafe void Fill(ref uint[,] outIm, uint[,] neighbors, byte[,] maskIm, int radius, uint background, bool copyUnmasked, bool connected) {
      InteropUtils.ValidateNotNull(neighbors, "neighbors", "NearestNeighbor");
      InteropUtils.ValidateSizeMatches(neighbors, maskIm, "neighbors", "maskIm", "NearestNeighbor");
      InteropUtils.ValidateNonNegative(radius, "radius", "NearestNeighbor");
      var result = new uint[neighbors.GetLength(0), neighbors.GetLength(1)];
      if (copyUnmasked)
        Array.Copy(neighbors, result, neighbors.Length);
      else if (background != 0)
        for (int y = 0; y < result.GetLength(0); y++)
          for (int x = 0; x < result.GetLength(1); x++)
            result[y, x] = background;
      if (neighbors.Length != 0) {
        var radiusSq = (byte[,])maskIm.Clone();
        fixed (uint* pOut = &result[0, 0], pIn = &neighbors[0, 0])
        fixed (byte* pRadius = &radiusSq[0, 0]) {
          if (connected)
            NearestNeighborhoodWithinRadiusCCU(pOut, pIn, pRadius, neighbors.Size(), changeThreshold, background, radius);
          else
            NearestNeighborWithinRadiusChooseBackgroundU(pOut, pIn, pRadius, neighbors.Size(), changeThreshold, background, radius);
        }
      }
      outIm = result;
    }

  }
}