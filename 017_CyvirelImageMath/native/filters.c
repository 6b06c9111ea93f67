/* Nonlinear filters (rank order, ranked layer, 3x3 box dilate/erode) and edges. */
#include "imagemath.h"

/* Value of rank k (0-based, ascending) among v[0..n-1]; v is reordered (Wirth's selection). */
#define SELECT_K(T) \
  static T_##T select_k##T(T_##T *v, size_t n, size_t kk) { \
    long l = 0, m = (long)n - 1, k = (long)kk; \
    while (l < m) { \
      T_##T x = v[k]; long i = l, j = m; \
      do { \
        while (v[i] < x) i++; \
        while (x < v[j]) j--; \
        if (i <= j) { T_##T t = v[i]; v[i] = v[j]; v[j] = t; i++; j--; } \
      } while (i <= j); \
      if (j < k) l = i; \
      if (k < i) m = j; } \
    return v[k]; }

/* Rank-order filter. The neighbourhood is a disc (dx*dx + dy*dy <= r*(r+1), so radius 1 is the
 * full 3x3) or a (2r+1) square box; pixels outside the image take no part. rank is a fraction:
 * 0 gives the minimum, 1 the maximum, 0.5 the median (index rounded to nearest). filtered may be
 * the same buffer as image. */
#define RANK(T) SELECT_K(T) \
  EXPORT void RankOrderFilter##T(T_##T *out, const T_##T *im, SizePI s, int32_t r, float rank, int disc) { \
    int w = s.Width, h = s.Height; size_t n = npix(s); \
    if (n == 0) return; \
    if (r < 0) r = 0; \
    T_##T *src = malloc(sizeof(T_##T) * n), *v = malloc(sizeof(T_##T) * (size_t)(2 * r + 1) * (2 * r + 1)); \
    memcpy(src, im, sizeof(T_##T) * n); \
    double q = clampd(rank, 0, 1); \
    for (int y = 0; y < h; y++) \
      for (int x = 0; x < w; x++) { \
        size_t c = 0; \
        for (int dy = -r; dy <= r; dy++) { \
          int yy = y + dy; \
          if (yy < 0 || yy >= h) continue; \
          for (int dx = -r; dx <= r; dx++) { \
            int xx = x + dx; \
            if (xx < 0 || xx >= w || (disc && dx * dx + dy * dy > r * (r + 1))) continue; \
            v[c++] = src[(size_t)yy * w + xx]; } } \
        out[(size_t)y * w + x] = select_k##T(v, c, (size_t)(q * (c - 1) + 0.5)); } \
    free(src); free(v); }
RANK(B) RANK(W) RANK(I) RANK(U) RANK(F)

/* Per pixel, the value of 0-based rank `rank` (ascending) among its layers. */
#define RANKLAYER(T) \
  EXPORT void RankedLayer##T(T_##T *out, const T_##T *cube, SizePI s, uint32_t rank, uint32_t layers) { \
    size_t n = npix(s); \
    if (layers == 0) return; \
    if (rank >= layers) rank = layers - 1; \
    T_##T *v = malloc(sizeof(T_##T) * layers); \
    for (size_t i = 0; i < n; i++) { \
      memcpy(v, cube + i * layers, sizeof(T_##T) * layers); \
      out[i] = select_k##T(v, layers, rank); } \
    free(v); }
RANKLAYER(B) RANKLAYER(W)

/* In-place 3x3 maximum (dilate) / minimum (erode), image edges replicated. */
#define BOX(T) \
  static void box##T(T_##T *im, SizePI s, int wantMax) { \
    int w = s.Width, h = s.Height; size_t n = npix(s); \
    if (n == 0) return; \
    T_##T *src = malloc(sizeof(T_##T) * n); \
    memcpy(src, im, sizeof(T_##T) * n); \
    for (int y = 0; y < h; y++) \
      for (int x = 0; x < w; x++) { \
        T_##T b = src[(size_t)y * w + x]; \
        for (int dy = -1; dy <= 1; dy++) \
          for (int dx = -1; dx <= 1; dx++) { \
            int xx = x + dx, yy = y + dy; \
            if (xx < 0 || xx >= w || yy < 0 || yy >= h) continue; \
            T_##T v = src[(size_t)yy * w + xx]; \
            if (wantMax ? v > b : v < b) b = v; } \
        im[(size_t)y * w + x] = b; } \
    free(src); } \
  EXPORT void DilateBoxInPlace##T(T_##T *im, SizePI s) { box##T(im, s, 1); } \
  EXPORT void ErodeBoxInPlace##T(T_##T *im, SizePI s) { box##T(im, s, 0); }
BOX(B) BOX(W) BOX(F)

/* Edges by erosion: out = in - (3x3 minimum of in), pixels outside the image counting as 0, so a
 * binary mask gives its inner boundary. With clearFrameEdges the outermost rows and columns of
 * the result are set to 0. */
EXPORT void EdgesByErosionB(uint8_t *out, const uint8_t *in, SizePI s, int clearFrame) {
  int w = s.Width, h = s.Height;
  if (npix(s) == 0) return;
  uint8_t *src = malloc(npix(s));
  memcpy(src, in, npix(s));
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      uint8_t mn = src[(size_t)y * w + x];
      for (int dy = -1; dy <= 1; dy++)
        for (int dx = -1; dx <= 1; dx++) {
          int xx = x + dx, yy = y + dy;
          uint8_t v = (xx < 0 || xx >= w || yy < 0 || yy >= h) ? 0 : src[(size_t)yy * w + xx];
          if (v < mn) mn = v;
        }
      out[(size_t)y * w + x] = (uint8_t)(src[(size_t)y * w + x] - mn);
    }
  if (clearFrame)
    for (int y = 0; y < h; y++)
      for (int x = 0; x < w; x++)
        if (x == 0 || y == 0 || x == w - 1 || y == h - 1) out[(size_t)y * w + x] = 0;
  free(src);
}

/* Edge clean-up: nonzero edge pixels with no nonzero 8-neighbour (isolated specks) are removed;
 * buffer is scratch space of the image size. */
EXPORT void EdgeCleanupB(uint8_t *out, const uint8_t *in, uint8_t *buffer, SizePI s) {
  int w = s.Width, h = s.Height;
  memcpy(buffer, in, npix(s));
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      size_t i = (size_t)y * w + x;
      int nb = 0;
      for (int dy = -1; dy <= 1 && !nb; dy++)
        for (int dx = -1; dx <= 1; dx++) {
          int xx = x + dx, yy = y + dy;
          if ((dx || dy) && xx >= 0 && xx < w && yy >= 0 && yy < h && buffer[(size_t)yy * w + xx]) { nb = 1; break; }
        }
      out[i] = nb ? buffer[i] : 0;
    }
}
