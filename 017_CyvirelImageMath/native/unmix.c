/* Baseline subtraction, colour correction with gamma, and palette screen/multiply blending. */
#include "imagemath.h"

/* Baseline subtraction of a 2-D image. The baseline of a pixel is the minimum of its row over a
 * window of filterWidth pixels centred on it (0 when filterWidth is 0), times mask[i] when a mask
 * is given. result = in - baseline + finalOffset. When stretchMinMax is given with max > min and
 * stretchThreshold > 0, the result is mapped linearly from [min, max] onto [0, stretchThreshold].
 * minMaxOut (when given) receives the smallest and largest result before saturation to the type. */
#define BASELINE(T) \
  EXPORT void BaselineSubtract##T(const T_##T *in, T_##T *out, const float *mask, SizePI s, uint32_t fw, double thr, \
                                  const double *smm, double finalOffset, double *minMaxOut) { \
    int w = s.Width, h = s.Height, half = (int)fw / 2; size_t n = npix(s); \
    double *r = malloc(sizeof(double) * (n ? n : 1)), mn = 0, mx = 0; \
    for (int y = 0; y < h; y++) \
      for (int x = 0; x < w; x++) { \
        size_t i = (size_t)y * w + x; double base = 0; \
        if (fw > 0) { \
          base = in[i]; \
          for (int k = x - half; k <= x + half; k++) \
            if (k >= 0 && k < w && in[(size_t)y * w + k] < base) base = in[(size_t)y * w + k]; } \
        if (mask) base *= mask[i]; \
        double v = (double)in[i] - base + finalOffset; \
        if (smm && smm[1] > smm[0] && thr > 0) v = (v - smm[0]) * thr / (smm[1] - smm[0]); \
        if (i == 0 || v < mn) mn = v; \
        if (i == 0 || v > mx) mx = v; \
        r[i] = v; } \
    for (size_t i = 0; i < n; i++) out[i] = sat_##T(r[i]); \
    if (minMaxOut) { minMaxOut[0] = mn; minMaxOut[1] = mx; } \
    free(r); }
BASELINE(B) BASELINE(W) BASELINE(F)

/* Colour correction of 16-bit blue/green/red data into 8-bit BGR (BGRA when alphaIm is given).
 * Source: when imGreen is null, imBlue holds srcDims pixels of interleaved B, G, R words;
 * otherwise imBlue is the blue plane and imGreen the green plane followed directly (srcLength
 * bytes on) by the red plane. Per pixel (R', G', B') = matrix (3x3, row-major) times (R, G, B); each
 * is scaled from [0, maxValueOfInputData] onto the numLutEntries entries of its channel's LUT
 * (rounded, held in range) and the LUT value, saturated to 0..255, is the output. Alpha is
 * alphaIm * 255 / fullOpacity. */
EXPORT void ApplyColorCorrectionWithGammaWB(uint8_t *res, const uint8_t *imBlue, const uint8_t *imGreen, uint32_t srcLength,
                                            SizePI s, const uint16_t *bLut, const uint16_t *gLut, const uint16_t *rLut,
                                            uint32_t nLut, uint16_t maxIn, const double *m, const uint8_t *alpha, uint32_t fullOpacity) {
  size_t n = npix(s);
  const uint16_t *bp = (const uint16_t *)imBlue, *gp = (const uint16_t *)imGreen;
  const uint16_t *rp = imGreen ? (const uint16_t *)(imGreen + srcLength) : NULL;
  const uint16_t *luts[3] = {rLut, gLut, bLut};
  int ch = alpha ? 4 : 3;
  double scale = maxIn > 0 && nLut > 0 ? (double)(nLut - 1) / maxIn : 0;
  for (size_t i = 0; i < n; i++) {
    double rgb[3], o[3];
    if (imGreen) { rgb[0] = rp[i]; rgb[1] = gp[i]; rgb[2] = bp[i]; }
    else { rgb[0] = bp[3 * i + 2]; rgb[1] = bp[3 * i + 1]; rgb[2] = bp[3 * i]; }
    for (int c = 0; c < 3; c++) {
      o[c] = m[3 * c] * rgb[0] + m[3 * c + 1] * rgb[1] + m[3 * c + 2] * rgb[2];
      long k = nLut ? (long)floor(clampd(o[c] * scale, 0, nLut - 1) + 0.5) : 0;
      o[c] = nLut ? luts[c][k] : 0;
    }
    res[ch * i] = sat_B(o[2]); res[ch * i + 1] = sat_B(o[1]); res[ch * i + 2] = sat_B(o[0]);
    if (alpha) res[ch * i + 3] = sat_B(fullOpacity ? alpha[i] * 255.0 / fullOpacity : 255);
  }
}

/* Blends the palette colour (R, G, B tables indexed by the 8-bit im) of each pixel into the BGR
 * result (pelWidth bytes per pixel, rows colWidthOut bytes apart). screenmode 1: screen,
 * out = a + c - a c / one; 0: multiply, out = a c / one; one is the value of full intensity. */
EXPORT void MultiplyScreenB(uint8_t *res, const uint8_t *im, SizePI s, int pel, const uint8_t *R, const uint8_t *G,
                            const uint8_t *B, uint32_t colWidthOut, uint8_t one, int screen) {
  double o = one ? one : 255;
  for (int y = 0; y < s.Height; y++)
    for (int x = 0; x < s.Width; x++) {
      uint8_t v = im[(size_t)y * s.Width + x], col[3] = {B[v], G[v], R[v]};
      uint8_t *p = res + (size_t)y * colWidthOut + (size_t)x * pel;
      for (int c = 0; c < 3 && c < pel; c++) {
        double a = p[c], b = col[c];
        p[c] = sat_B(screen ? a + b - a * b / o : a * b / o);
      }
    }
}
