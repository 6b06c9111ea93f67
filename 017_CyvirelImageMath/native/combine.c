/* Combine: masking, two-image arithmetic, strips, normalisation, correlation. */
#include "imagemath.h"

/* out = in where the mask is nonzero (zero when complement), 0 elsewhere; one mask for all layers. */
#define MASK(T) \
  EXPORT void Mask##T(T_##T *out, const T_##T *in, const uint8_t *mask, SizePI s, uint32_t layers, int comp) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) { \
      int keep = (mask[i] != 0) != (comp != 0); \
      for (uint32_t l = 0; l < layers; l++) out[i * layers + l] = keep ? in[i * layers + l] : (T_##T)0; } } \
  /* The region-sized mask sits at region; outside it the mask counts as 0. */ \
  EXPORT void MaskRegion##T(T_##T *out, const T_##T *in, SizePI s, const uint8_t *mask, RectanglePI r, uint32_t layers, int comp) { \
    for (int y = 0; y < s.Height; y++) \
      for (int x = 0; x < s.Width; x++) { \
        int inR = x >= r.X && x < r.X + r.Width && y >= r.Y && y < r.Y + r.Height; \
        int m = inR && mask[(size_t)(y - r.Y) * r.Width + (x - r.X)] != 0; \
        int keep = m != (comp != 0); \
        size_t i = (size_t)y * s.Width + x; \
        for (uint32_t l = 0; l < layers; l++) out[i * layers + l] = keep ? in[i * layers + l] : (T_##T)0; } }
MASK(B) MASK(W) MASK(U) MASK(I) MASK(F)

/* Two-image arithmetic over region (in a's coordinates): out = clamp(a op b, llim, ulim) with b
 * read at the same point moved by offset. out has a's size and is a copy of a outside region
 * (or where the moved point leaves b). Division by 0 gives ulim (0/0 gives llim). */
static inline double op_add(double a, double b) { return a + b; }
static inline double op_sub(double a, double b) { return a - b; }
static inline double op_mul(double a, double b) { return a * b; }
static inline double op_div(double a, double b) { return b != 0 ? a / b : (a != 0 ? INFINITY : -INFINITY); }
#define ARITH(OP, NAME, T) \
  EXPORT void NAME##T##T(T_##T *out, const T_##T *a, SizePI as, const T_##T *b, SizePI bs, RectanglePI r, PointPI off, T_##T lo, T_##T hi) { \
    size_t n = npix(as); \
    if (out != a) memcpy(out, a, sizeof(T_##T) * n); \
    if (!clip_rect(&r, as)) return; \
    for (int y = r.Y; y < r.Y + r.Height; y++) \
      for (int x = r.X; x < r.X + r.Width; x++) { \
        int bx = x + off.X, by = y + off.Y; \
        if (bx < 0 || bx >= bs.Width || by < 0 || by >= bs.Height) continue; \
        size_t i = (size_t)y * as.Width + x; \
        out[i] = sat_##T(clampd(OP((double)a[i], (double)b[(size_t)by * bs.Width + bx]), lo, hi)); } }
ARITH(op_add, Add, B) ARITH(op_add, Add, W) ARITH(op_add, Add, F) ARITH(op_add, Add, I) ARITH(op_add, Add, U)
ARITH(op_sub, Subtract, B) ARITH(op_sub, Subtract, W) ARITH(op_sub, Subtract, I) ARITH(op_sub, Subtract, F)
ARITH(op_mul, Multiply, B) ARITH(op_mul, Multiply, W) ARITH(op_mul, Multiply, F)
ARITH(op_div, Divide, B) ARITH(op_div, Divide, W) ARITH(op_div, Divide, F)

#define MINMAXOF(T) \
  EXPORT void GreaterOf##T##T(T_##T *out, const T_##T *a, const T_##T *b, SizePI s) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) out[i] = a[i] > b[i] ? a[i] : b[i]; } \
  EXPORT void LesserOf##T##T(T_##T *out, const T_##T *a, const T_##T *b, SizePI s) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) out[i] = a[i] < b[i] ? a[i] : b[i]; } \
  EXPORT void AbsDifference##T(T_##T *out, const T_##T *a, const T_##T *b, SizePI s, uint32_t layers, T_##T lo, T_##T hi) { \
    size_t n = npix(s) * layers; \
    for (size_t i = 0; i < n; i++) out[i] = sat_##T(clampd(fabs((double)a[i] - (double)b[i]), lo, hi)); }
MINMAXOF(B) MINMAXOF(W) MINMAXOF(U) MINMAXOF(F)

/* Adds tile (tileSize) into the strip with tile column 0 at strip column firstPixel. Only strip
 * columns whose weight is still below maxTileCount take part, and their weight goes up by one. */
#define STRIPACC(N, S) \
  EXPORT void StripAccumulate##N(T_##S *strip, uint8_t *colW, SizePI ss, const uint16_t *tile, SizePI ts, int first, uint8_t maxCount) { \
    for (int tx = 0; tx < ts.Width; tx++) { \
      int sx = first + tx; \
      if (sx < 0 || sx >= ss.Width || colW[sx] >= maxCount) continue; \
      for (int y = 0; y < ts.Height && y < ss.Height; y++) \
        strip[(size_t)y * ss.Width + sx] = sat_##S((double)strip[(size_t)y * ss.Width + sx] + tile[(size_t)y * ts.Width + tx]); \
      colW[sx]++; } }
STRIPACC(UW, U) STRIPACC(W, W)

/* out = strip / weight of its column (ByColumn) or row (ByRow); a zero weight gives 0. */
#define STRIPNORM(N, O, S, WT, BYROW) \
  EXPORT void StripNormalizeBy##N(T_##O *out, const T_##S *strip, const WT *wts, SizePI s) { \
    for (int y = 0; y < s.Height; y++) \
      for (int x = 0; x < s.Width; x++) { \
        double wt = wts[BYROW ? y : x]; size_t i = (size_t)y * s.Width + x; \
        out[i] = wt != 0 ? sat_##O(strip[i] / wt) : (T_##O)0; } }
STRIPNORM(ColumnW, W, W, uint8_t, 0) STRIPNORM(ColumnWU, W, U, uint8_t, 0)
STRIPNORM(ColumnF, F, F, float, 0) STRIPNORM(RowF, F, F, float, 1)

/* Flat-field normalisation: out = (in - inImOffset) * normScale / normalizeBy, element by element
 * over all layers (0 where normalizeBy is 0), saturated. */
#define NORMOFF(N, O, NB) \
  EXPORT void NormalizeWithOffset##N(T_##O *out, const T_##O *in, T_##O off, const T_##NB *by, SizePI s, uint32_t layers, T_##NB scale) { \
    size_t n = npix(s) * layers; \
    for (size_t i = 0; i < n; i++) \
      out[i] = by[i] != 0 ? sat_##O(((double)in[i] - (double)off) * (double)scale / (double)by[i]) : (T_##O)0; }
NORMOFF(WB, W, B) NORMOFF(BB, B, B) NORMOFF(WW, W, W) NORMOFF(FF, F, F)

/* The single plane image is normalised in place by plane planeIndex of the normalizeBy cube. */
EXPORT void NormalizePlaneByCubeWithOffsetWW(uint16_t *im, uint16_t off, SizePI s, uint32_t layers, uint32_t plane,
                                             const uint16_t *by, uint16_t scale) {
  size_t n = npix(s);
  if (plane >= layers) return;
  for (size_t i = 0; i < n; i++) {
    double d = by[i * layers + plane];
    im[i] = d != 0 ? sat_W(((double)im[i] - off) * scale / d) : 0;
  }
}

/* Pearson correlation helper. */
typedef struct { double n, sa, sb, saa, sbb, sab; } Corr;
static inline void corr_add(Corr *c, double a, double b) { c->n++; c->sa += a; c->sb += b; c->saa += a * a; c->sbb += b * b; c->sab += a * b; }
static double corr_val(const Corr *c) {
  if (c->n < 2) return 0;
  double va = c->saa - c->sa * c->sa / c->n, vb = c->sbb - c->sb * c->sb / c->n, cov = c->sab - c->sa * c->sb / c->n;
  return (va > 0 && vb > 0) ? cov / sqrt(va * vb) : 0;
}
static double bilinear_b(const uint8_t *im, SizePI s, double x, double y, int *ok) {
  int x0 = (int)floor(x), y0 = (int)floor(y);
  double fx = x - x0, fy = y - y0;
  int x1 = fx > 0 ? x0 + 1 : x0, y1 = fy > 0 ? y0 + 1 : y0;
  *ok = x0 >= 0 && y0 >= 0 && x1 < s.Width && y1 < s.Height;
  if (!*ok) return 0;
  return (1 - fy) * ((1 - fx) * im[(size_t)y0 * s.Width + x0] + fx * im[(size_t)y0 * s.Width + x1]) +
         fy * ((1 - fx) * im[(size_t)y1 * s.Width + x0] + fx * im[(size_t)y1 * s.Width + x1]);
}

/* Correlation coefficient of A(x, y) with B(x + offX, y + offY) (bilinear) over the overlap. With
 * symmetric the offset is split: A is read at -off/2 and B at +off/2. */
#define CORRAT(T) \
  EXPORT double CorrelationAtOffset##T(const T_##T *a, const T_##T *b, SizePI s, double ox, double oy, int sym) { \
    Corr c = {0}; \
    double ax = sym ? -ox / 2 : 0, ay = sym ? -oy / 2 : 0, bx = sym ? ox / 2 : ox, by = sym ? oy / 2 : oy; \
    for (int y = 0; y < s.Height; y++) \
      for (int x = 0; x < s.Width; x++) { \
        int oka, okb; \
        double va = sample##T(a, s, x + ax, y + ay, &oka), vb = sample##T(b, s, x + bx, y + by, &okb); \
        if (oka && okb) corr_add(&c, va, vb); } \
    return corr_val(&c); }
static double sampleB(const uint8_t *im, SizePI s, double x, double y, int *ok) { return bilinear_b(im, s, x, y, ok); }
CORRAT(B)

/* results[l] = correlation coefficient of plane l with weightImage over the masked pixels. */
EXPORT void CorrelationByPlaneF(double *res, const float *cube, const float *wt, const uint8_t *mask, SizePI s, uint32_t layers) {
  size_t n = npix(s);
  for (uint32_t l = 0; l < layers; l++) {
    Corr c = {0};
    for (size_t i = 0; i < n; i++) if (in_mask(mask, i)) corr_add(&c, cube[i * layers + l], wt[i]);
    res[l] = corr_val(&c);
  }
}

/* The 16-bit and float forms of CorrelationAtOffset (bilinear sampling as for bytes). */
#define BILIN(T) \
  static double sample##T(const T_##T *im, SizePI s, double x, double y, int *ok) { \
    int x0 = (int)floor(x), y0 = (int)floor(y); \
    double fx = x - x0, fy = y - y0; \
    int x1 = fx > 0 ? x0 + 1 : x0, y1 = fy > 0 ? y0 + 1 : y0; \
    *ok = x0 >= 0 && y0 >= 0 && x1 < s.Width && y1 < s.Height; \
    if (!*ok) return 0; \
    return (1 - fy) * ((1 - fx) * im[(size_t)y0 * s.Width + x0] + fx * im[(size_t)y0 * s.Width + x1]) + \
           fy * ((1 - fx) * im[(size_t)y1 * s.Width + x0] + fx * im[(size_t)y1 * s.Width + x1]); }
BILIN(W) BILIN(F)
CORRAT(W) CORRAT(F)

/* Cube flat-field normalisation: out = (in - inImOffset) * normScale[layer] / normalizeBy, with
 * normalizeBy a cube of the same shape (0 where it is 0), saturated. out may be in. */
EXPORT void NormalizeCubeWithOffsetWW(uint16_t *out, const uint16_t *in, uint16_t off, SizePI s, uint32_t layers,
                                      const uint16_t *by, const uint16_t *scale) {
  size_t n = npix(s);
  for (size_t i = 0; i < n; i++)
    for (uint32_t l = 0; l < layers; l++) {
      size_t k = i * layers + l;
      out[k] = by[k] != 0 ? sat_W(((double)in[k] - (double)off) * (double)scale[l] / (double)by[k]) : 0;
    }
}

/* For each horizontal offset d = offsets[k], results[k] is the correlation coefficient of tile A
 * at (x, y) with tile B at (x + d, y) (16-bit tiles of tileSize), over calcWidth columns starting
 * at max(0, -offsets[0]) so that every offset stays inside B, sampling every sampleStride-th row and
 * column (offsets ascending). Returns the largest of the results. */
EXPORT double StripCorrelationSeriesW(double *results, const uint8_t *tileA, const uint8_t *tileB, SizePI ts,
                                      const int32_t *offsets, uint32_t count, int32_t stride, uint32_t calcWidth) {
  const uint16_t *a = (const uint16_t *)tileA, *b = (const uint16_t *)tileB;
  int x0 = count && offsets[0] < 0 ? -offsets[0] : 0, st = stride > 0 ? stride : 1;
  double best = 0;
  for (uint32_t k = 0; k < count; k++) {
    Corr c = {0};
    for (int y = 0; y < ts.Height; y += st)
      for (int x = x0; x < x0 + (int)calcWidth && x < ts.Width; x += st) {
        int bx = x + offsets[k];
        if (bx < 0 || bx >= ts.Width) continue;
        corr_add(&c, a[(size_t)y * ts.Width + x], b[(size_t)y * ts.Width + bx]);
      }
    results[k] = corr_val(&c);
    if (k == 0 || results[k] > best) best = results[k];
  }
  return best;
}
