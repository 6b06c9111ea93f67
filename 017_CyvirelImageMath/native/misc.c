/* Bitmap helpers, quadratic-distortion warp and nearest-neighbour fill. */
#include "imagemath.h"

/* Copies rows of imageSize.Width bytes into rows widthEvenDwordBytes apart (DWORD-aligned bitmap
 * rows), zeroing the padding. */
EXPORT void QuadAlignB(uint8_t *quads, const uint8_t *triples, SizePI s, uint32_t stride) {
  for (int y = 0; y < s.Height; y++) {
    memcpy(quads + (size_t)y * stride, triples + (size_t)y * s.Width, (size_t)s.Width);
    if (stride > (uint32_t)s.Width) memset(quads + (size_t)y * stride + s.Width, 0, stride - s.Width);
  }
}

/* 255 - v for the colour bytes of each pixel (the first three of each pixelStride bytes; a fourth,
 * alpha, byte is left alone). Rows are widthBytes apart. */
EXPORT void TakeColorComplementB(uint8_t *p, SizePI s, uint32_t widthBytes, uint8_t stride) {
  int colours = stride < 3 ? stride : 3;
  for (int y = 0; y < s.Height; y++)
    for (int x = 0; x < s.Width; x++)
      for (int c = 0; c < colours; c++) {
        uint8_t *q = p + (size_t)y * widthBytes + (size_t)x * stride + c;
        *q = (uint8_t)(255 - *q);
      }
}

/* Quadratic (barrel/pincushion) distortion correction with rotation and stretch. Output pixel
 * (u, v) from the output centre reads the input at centre + R(theta) (u, v) s / (1 + k1 r^2),
 * r^2 = (u^2 + v^2) / (outWidth / 2)^2, bilinear; outside the input gives 0. */
#define WARP(T) \
  EXPORT void WarpQuadraticDistortion##T(T_##T *out, SizePI os, const T_##T *in, SizePI is, double k1, double stretch, double theta, int interp) { \
    double ocx = os.Width / 2, ocy = os.Height / 2, icx = is.Width / 2, icy = is.Height / 2; \
    double R2 = ocx > 0 ? ocx * ocx : 1, c = cos(theta), sn = sin(theta); \
    (void)interp; \
    for (int y = 0; y < os.Height; y++) \
      for (int x = 0; x < os.Width; x++) { \
        double u = x - ocx, v = y - ocy, f = (1 + k1 * (u * u + v * v) / R2) / (stretch != 0 ? stretch : 1); \
        double sx = icx + (c * u - sn * v) / f, sy = icy + (sn * u + c * v) / f; \
        int x0 = (int)floor(sx), y0 = (int)floor(sy); \
        double fx = sx - x0, fy = sy - y0, val = 0; \
        int ok = x0 >= 0 && y0 >= 0 && x0 < is.Width && y0 < is.Height; \
        if (ok) { \
          int x1 = x0 + 1 < is.Width ? x0 + 1 : x0, y1 = y0 + 1 < is.Height ? y0 + 1 : y0; \
          val = (1 - fy) * ((1 - fx) * in[(size_t)y0 * is.Width + x0] + fx * in[(size_t)y0 * is.Width + x1]) + \
                fy * ((1 - fx) * in[(size_t)y1 * is.Width + x0] + fx * in[(size_t)y1 * is.Width + x1]); } \
        out[(size_t)y * os.Width + x] = sat_##T(val); } }
WARP(B) WARP(W)

/* Nearest-neighbour fill: pixels whose radiusSq (mask) entry is nonzero take the value of the
 * nearest neighborIm pixel (masked or not) that is not backgroundValue, found by breadth-first
 * search with 8-connected steps (chessboard distance) of at most radiusThreshold. The plain form may
 * step over any pixel; the CC form only through masked pixels (the fill stays connected).
 * Masked pixels with no such neighbour keep their output value. changeThreshold is not used. */
#define NNFILL(T) \
  static void nnfill##T(T_##T *out, const T_##T *nb, const uint8_t *mask, SizePI s, T_##T bk, int radius, int cc) { \
    int w = s.Width, h = s.Height; size_t n = npix(s), head = 0, tail = 0; \
    if (n == 0) return; \
    int32_t *dist = malloc(sizeof(int32_t) * n); size_t *src = malloc(sizeof(size_t) * n), *q = malloc(sizeof(size_t) * n); \
    for (size_t i = 0; i < n; i++) { \
      dist[i] = -1; \
      if (nb[i] != bk) { dist[i] = 0; src[i] = i; q[tail++] = i; } } \
    while (head < tail) { \
      size_t i = q[head++]; int x = (int)(i % w), y = (int)(i / w); \
      if (dist[i] >= radius) continue; \
      for (int dy = -1; dy <= 1; dy++) \
        for (int dx = -1; dx <= 1; dx++) { \
          int xx = x + dx, yy = y + dy; \
          if ((!dx && !dy) || xx < 0 || xx >= w || yy < 0 || yy >= h) continue; \
          size_t j = (size_t)yy * w + xx; \
          if (dist[j] >= 0 || (cc && !mask[j])) continue; \
          dist[j] = dist[i] + 1; src[j] = src[i]; q[tail++] = j; } } \
    for (size_t i = 0; i < n; i++) if (mask[i] && dist[i] >= 0) out[i] = nb[src[i]]; \
    free(dist); free(src); free(q); } \
  EXPORT void NearestNeighborWithinRadiusChooseBackground##T(T_##T *out, const T_##T *nb, const uint8_t *mask, SizePI s, int chg, T_##T bk, int radius) { \
    (void)chg; nnfill##T(out, nb, mask, s, bk, radius, 0); } \
  EXPORT void NearestNeighborhoodWithinRadiusCC##T(T_##T *out, const T_##T *nb, const uint8_t *mask, SizePI s, int chg, T_##T bk, int radius) { \
    (void)chg; nnfill##T(out, nb, mask, s, bk, radius, 1); }
NNFILL(B) NNFILL(W) NNFILL(U)
