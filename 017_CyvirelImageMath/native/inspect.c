/* Inspect: thresholds counts, min/max/mean, statistics, histograms, population limits, labels. */
#include "imagemath.h"

typedef struct { int X, Y, Width, Height; } DrawingRect; /* System.Drawing.Rectangle */

/* ---- counts above a threshold (all layers) ---- */
#define ABOVE(T) \
  EXPORT int PixelsAboveThresh##T(const T_##T *im, SizePI s, uint32_t layers, T_##T th) { \
    size_t n = npix(s) * layers; int c = 0; \
    for (size_t i = 0; i < n; i++) c += im[i] > th; \
    return c; } \
  EXPORT int AnyPixelsAboveThresh##T(const T_##T *im, SizePI s, uint32_t layers, T_##T th) { \
    size_t n = npix(s) * layers; \
    for (size_t i = 0; i < n; i++) if (im[i] > th) return 1; \
    return 0; }
ABOVE(B) ABOVE(W) ABOVE(S) ABOVE(I) ABOVE(U) ABOVE(F)

/* ---- min/max: out[2*l] = min, out[2*l+1] = max of layer l over masked pixels (0, 0 if none) ---- */
#define MINMAX(T) \
  EXPORT void MinMax##T(T_##T *out, const T_##T *im, const uint8_t *mask, SizePI s, uint32_t layers) { \
    size_t n = npix(s); \
    for (uint32_t l = 0; l < layers; l++) { \
      int any = 0; T_##T mn = 0, mx = 0; \
      for (size_t i = 0; i < n; i++) { \
        if (!in_mask(mask, i)) continue; \
        T_##T v = im[i * layers + l]; \
        if (!any || v < mn) mn = v; \
        if (!any || v > mx) mx = v; \
        any = 1; } \
      out[2 * l] = mn; out[2 * l + 1] = mx; } } \
  /* Over rect; mask (rect-sized) optional. out = mins of each layer, then maxes of each layer. */ \
  EXPORT void MinMaxForRegion##T(T_##T *out, const T_##T *im, SizePI s, uint32_t layers, RectanglePI r, const uint8_t *mask) { \
    RectanglePI c = r; \
    clip_rect(&c, s); \
    for (uint32_t l = 0; l < layers; l++) { \
      int any = 0; T_##T mn = 0, mx = 0; \
      for (int y = c.Y; y < c.Y + c.Height; y++) \
        for (int x = c.X; x < c.X + c.Width; x++) { \
          if (mask && !mask[(size_t)(y - r.Y) * r.Width + (x - r.X)]) continue; \
          T_##T v = im[((size_t)y * s.Width + x) * layers + l]; \
          if (!any || v < mn) mn = v; \
          if (!any || v > mx) mx = v; \
          any = 1; } \
      out[l] = mn; out[layers + l] = mx; } }
MINMAX(B) MINMAX(W) MINMAX(S) MINMAX(I) MINMAX(U) MINMAX(F)

/* Shared accumulator for min/mean/max and statistics. */
typedef struct { double n, sum, sum2, sumabs, mn, mx; } Acc;
static inline void acc_add(Acc *a, double v) {
  if (a->n == 0 || v < a->mn) a->mn = v;
  if (a->n == 0 || v > a->mx) a->mx = v;
  a->n += 1; a->sum += v; a->sum2 += v * v; a->sumabs += fabs(v);
}
/* STAT order: Mean, StdDev (population), Max, Min, Sum, PixCnt, SumSquared, MeanAbs. */
static void acc_stats(const Acc *a, double *st) {
  double mean = a->n > 0 ? a->sum / a->n : 0, var = a->n > 0 ? a->sum2 / a->n - mean * mean : 0;
  st[0] = mean; st[1] = var > 0 ? sqrt(var) : 0; st[2] = a->n > 0 ? a->mx : 0; st[3] = a->n > 0 ? a->mn : 0;
  st[4] = a->sum; st[5] = a->n; st[6] = a->sum2; st[7] = a->n > 0 ? a->sumabs / a->n : 0;
}

/* Accumulate the pixels of layer l inside rect r (clipped) whose rect-sized mask entry is nonzero. */
#define ACC_REGION(T) \
  static Acc acc_region##T(const T_##T *im, SizePI s, uint32_t layers, uint32_t l, RectanglePI r, const uint8_t *mask) { \
    Acc a = {0}; RectanglePI c = r; \
    if (!clip_rect(&c, s)) return a; \
    for (int y = c.Y; y < c.Y + c.Height; y++) \
      for (int x = c.X; x < c.X + c.Width; x++) \
        if (!mask || mask[(size_t)(y - r.Y) * r.Width + (x - r.X)]) \
          acc_add(&a, (double)im[((size_t)y * s.Width + x) * layers + l]); \
    return a; } \
  static Acc acc_mask##T(const T_##T *im, const uint8_t *mask, SizePI s) { \
    RectanglePI r = {0, 0, s.Width, s.Height}; \
    return acc_region##T(im, s, 1, 0, r, mask); }
ACC_REGION(B) ACC_REGION(W) ACC_REGION(I) ACC_REGION(F)

/* out = min, mean, max of the masked pixels (mean rounded to the pixel type). */
#define MMM(T) \
  EXPORT void MinMeanMax##T(T_##T *out, const T_##T *im, const uint8_t *mask, SizePI s) { \
    Acc a = acc_mask##T(im, mask, s); \
    out[0] = sat_##T(a.n ? a.mn : 0); out[1] = sat_##T(a.n ? a.sum / a.n : 0); out[2] = sat_##T(a.n ? a.mx : 0); }
MMM(B) MMM(W) MMM(I) MMM(F)

#define REGSTATS(T) \
  EXPORT void MinMeanMaxForRegion##T(float *out, const T_##T *im, SizePI s, RectanglePI r, const uint8_t *mask) { \
    Acc a = acc_region##T(im, s, 1, 0, r, mask); \
    out[0] = a.n ? a.mn : 0; out[1] = a.n ? a.sum / a.n : 0; out[2] = a.n ? a.mx : 0; } \
  EXPORT void MeanByLayerForRegion##T(float *out, const T_##T *im, SizePI s, uint32_t layers, RectanglePI r, const uint8_t *mask) { \
    for (uint32_t l = 0; l < layers; l++) { \
      Acc a = acc_region##T(im, s, layers, l, r, mask); \
      out[l] = a.n ? a.sum / a.n : 0; } } \
  EXPORT void StatisticsForRegion##T(double *out, const T_##T *im, SizePI s, RectanglePI r, const uint8_t *mask) { \
    Acc a = acc_region##T(im, s, 1, 0, r, mask); acc_stats(&a, out); } \
  EXPORT void Statistics##T(double *out, const T_##T *im, const uint8_t *mask, SizePI s) { \
    Acc a = acc_mask##T(im, mask, s); acc_stats(&a, out); } \
  EXPORT double PixelSumMask##T(const T_##T *im, const uint8_t *mask, SizePI s) { \
    return acc_mask##T(im, mask, s).sum; }
REGSTATS(B) REGSTATS(W) REGSTATS(F)

EXPORT void StatisticsForRegionG(float *out, const float *im, SizePI s, RectanglePI r, const uint8_t *mask) {
  double st[8];
  Acc a = acc_regionF(im, s, 1, 0, r, mask);
  acc_stats(&a, st);
  for (int i = 0; i < 8; i++) out[i] = (float)st[i];
}

/* out[row, 3] per label value 0..rows-1: min, mean, max of data under that label (masked pixels). */
#define MMMLABEL(D, L) \
  EXPORT void MinMeanMaxByLabel##D##L(float *out, const T_##D *data, const T_##L *lab, const uint8_t *mask, SizePI s, uint32_t rows) { \
    size_t n = npix(s); \
    double *cnt = calloc(rows ? rows : 1, sizeof(double)); \
    for (size_t i = 0; i < n; i++) { \
      if (!in_mask(mask, i) || (double)lab[i] < 0 || (double)lab[i] >= rows) continue; \
      size_t k = (size_t)lab[i]; float v = (float)data[i]; \
      if (cnt[k] == 0 || v < out[3 * k]) out[3 * k] = v; \
      if (cnt[k] == 0 || v > out[3 * k + 2]) out[3 * k + 2] = v; \
      out[3 * k + 1] = cnt[k] == 0 ? v : out[3 * k + 1] + v; \
      cnt[k] += 1; } \
    for (uint32_t k = 0; k < rows; k++) if (cnt[k] > 0) out[3 * k + 1] = (float)(out[3 * k + 1] / cnt[k]); \
    free(cnt); }
MMMLABEL(F, I) MMMLABEL(B, W)

/* ---- histograms ---- */
/* out[l * bins + (v - min[l])] counts the masked pixels of layer l with min[l] <= v <= max[l]. */
#define HIST(T) \
  EXPORT void Histogram##T(int32_t *out, const T_##T *im, const uint8_t *mask, SizePI s, uint32_t layers, \
                           const T_##T *mn, const T_##T *mx, int bins) { \
    size_t n = npix(s); \
    memset(out, 0, sizeof(int32_t) * (size_t)bins * layers); \
    for (size_t i = 0; i < n; i++) { \
      if (!in_mask(mask, i)) continue; \
      for (uint32_t l = 0; l < layers; l++) { \
        T_##T v = im[i * layers + l]; \
        if (v < mn[l] || v > mx[l]) continue; \
        long b = (long)floor((double)v - (double)mn[l]); \
        if (b >= bins) b = bins - 1; \
        out[(size_t)l * bins + b]++; } } } \
  /* Bins of width binSize[l] starting at min[l]; values in [min, max] only; the last bin also \
   * takes anything that would fall past it. */ \
  EXPORT void HistogramSelectBin##T(int32_t *out, const T_##T *im, const uint8_t *mask, SizePI s, uint32_t layers, \
                                    const T_##T *mn, const T_##T *mx, const T_##T *bin, int bins) { \
    size_t n = npix(s); \
    memset(out, 0, sizeof(int32_t) * (size_t)bins * layers); \
    for (size_t i = 0; i < n; i++) { \
      if (!in_mask(mask, i)) continue; \
      for (uint32_t l = 0; l < layers; l++) { \
        T_##T v = im[i * layers + l]; \
        if (v < mn[l] || v > mx[l] || !(bin[l] > 0)) continue; \
        long b = (long)floor(((double)v - (double)mn[l]) / (double)bin[l]); \
        if (b >= bins) b = bins - 1; \
        out[(size_t)l * bins + b]++; } } } \
  EXPORT void HistogramRegion##T(int32_t *out, const T_##T *im, SizePI s, RectanglePI r, T_##T mn, T_##T mx, int bins) { \
    T_##T one = 1; \
    HistogramRegionSelectBin##T(out, im, s, 1, r, mn, mx, one, bins); } \
  EXPORT void HistogramRegionSelectBin##T(int32_t *out, const T_##T *im, SizePI s, uint32_t layers, RectanglePI r, \
                                          T_##T mn, T_##T mx, T_##T bin, int bins) { \
    memset(out, 0, sizeof(int32_t) * (size_t)bins * layers); \
    if (!clip_rect(&r, s) || !(bin > 0)) return; \
    for (int y = r.Y; y < r.Y + r.Height; y++) \
      for (int x = r.X; x < r.X + r.Width; x++) \
        for (uint32_t l = 0; l < layers; l++) { \
          T_##T v = im[((size_t)y * s.Width + x) * layers + l]; \
          if (v < mn || v > mx) continue; \
          long b = (long)floor(((double)v - (double)mn) / (double)bin); \
          if (b >= bins) b = bins - 1; \
          out[(size_t)l * bins + b]++; } }
#define HISTDECL(T) EXPORT void HistogramRegionSelectBin##T(int32_t *, const T_##T *, SizePI, uint32_t, RectanglePI, T_##T, T_##T, T_##T, int);
HISTDECL(B) HISTDECL(W) HISTDECL(F)
HIST(B) HIST(W) HIST(F)

/* ---- population limits: out[2l], out[2l+1] = values at fractions lowerPop and upperPop of the
 *      sorted masked population of layer l (index rounded to nearest) ---- */
#define POPLIM(T) \
  EXPORT void PopulationLimits##T(T_##T *out, const T_##T *im, const uint8_t *mask, SizePI s, uint32_t layers, float lo, float hi) { \
    size_t n = npix(s); \
    T_##T *v = malloc(sizeof(T_##T) * (n ? n : 1)); \
    for (uint32_t l = 0; l < layers; l++) { \
      size_t k = 0; \
      for (size_t i = 0; i < n; i++) if (in_mask(mask, i)) v[k++] = im[i * layers + l]; \
      if (k == 0) { out[2 * l] = out[2 * l + 1] = 0; continue; } \
      qsort(v, k, sizeof(T_##T), cmp_##T); \
      out[2 * l] = v[(size_t)(clampd(lo, 0, 1) * (k - 1) + 0.5)]; \
      out[2 * l + 1] = v[(size_t)(clampd(hi, 0, 1) * (k - 1) + 0.5)]; } \
    free(v); }
POPLIM(B) POPLIM(W) POPLIM(F)

/* ---- optimum threshold over a 256-bin histogram of the masked pixels between their min and max.
 *      type 0 (Optimal): iterative intermeans (Ridler-Calvard); type 1: Otsu. Pixels above the
 *      returned value (the largest value of the lower class) are the foreground. ---- */
static double thresh_from_hist(const double *h, int nb, int type) {
  double tot = 0, sum = 0;
  for (int i = 0; i < nb; i++) { tot += h[i]; sum += i * h[i]; }
  if (tot == 0) return 0;
  if (type == 1) {
    double w0 = 0, s0 = 0, best = -1; int bt = 0;
    for (int t = 0; t < nb; t++) {
      w0 += h[t]; s0 += t * h[t];
      double w1 = tot - w0;
      if (w0 == 0 || w1 == 0) continue;
      double m0 = s0 / w0, m1 = (sum - s0) / w1, bv = w0 * w1 * (m0 - m1) * (m0 - m1);
      if (bv > best) { best = bv; bt = t; }
    }
    return bt;
  }
  double t = sum / tot, prev = -1;
  for (int it = 0; it < 1000 && fabs(t - prev) > 0.5; it++) {
    double w0 = 0, s0 = 0, w1 = 0, s1 = 0;
    for (int i = 0; i < nb; i++) { if (i <= t) { w0 += h[i]; s0 += i * h[i]; } else { w1 += h[i]; s1 += i * h[i]; } }
    prev = t;
    t = ((w0 ? s0 / w0 : t) + (w1 ? s1 / w1 : t)) / 2;
  }
  return floor(t);
}
#define OPTTH(T) \
  EXPORT T_##T OptimumThresholdMask##T(const T_##T *im, const uint8_t *mask, SizePI s, int type) { \
    size_t n = npix(s); double h[256] = {0}; \
    Acc a = acc_mask##T(im, mask, s); \
    if (a.n == 0) return 0; \
    double step = (a.mx - a.mn) / 255.0; \
    if (step <= 0) return (T_##T)a.mn; \
    for (size_t i = 0; i < n; i++) if (in_mask(mask, i)) h[(int)floor((im[i] - a.mn) / step)]++; \
    double t = thresh_from_hist(h, 256, type), best = a.mn; \
    for (size_t i = 0; i < n; i++) \
      if (in_mask(mask, i) && floor((im[i] - a.mn) / step) <= t && im[i] > best) best = im[i]; \
    return (T_##T)best; }
OPTTH(B) OPTTH(W) OPTTH(F)

/* ---- projections: Row (0) gives one sum per row, Column (1) one per column ---- */
#define ROWCOL(T) \
  EXPORT void RowColumnSum##T(double *out, const T_##T *im, SizePI s, int proj) { \
    int len = proj == 0 ? s.Height : s.Width; \
    for (int k = 0; k < len; k++) out[k] = 0; \
    for (int y = 0; y < s.Height; y++) \
      for (int x = 0; x < s.Width; x++) out[proj == 0 ? y : x] += im[(size_t)y * s.Width + x]; }
ROWCOL(B) ROWCOL(W) ROWCOL(F)

/* First brightest pixel in scan order. */
#define BRIGHT(T) \
  EXPORT PointPI BrightestPixel##T(const T_##T *im, SizePI s) { \
    PointPI p = {0, 0}; size_t n = npix(s), b = 0; \
    for (size_t i = 1; i < n; i++) if (im[i] > im[b]) b = i; \
    if (n) { p.X = (int)(b % s.Width); p.Y = (int)(b / s.Width); } \
    return p; }
BRIGHT(B) BRIGHT(W) BRIGHT(F)

/* Per pixel: brightest (0), dimmest (1) or median (2, lower middle) value across the layers. */
#define SELCH(T) \
  EXPORT void SelectChannel##T(T_##T *out, const T_##T *cube, SizePI s, uint32_t layers, int type) { \
    size_t n = npix(s); \
    T_##T *v = malloc(sizeof(T_##T) * (layers ? layers : 1)); \
    for (size_t i = 0; i < n && layers; i++) { \
      memcpy(v, cube + i * layers, sizeof(T_##T) * layers); \
      qsort(v, layers, sizeof(T_##T), cmp_##T); \
      out[i] = type == 0 ? v[layers - 1] : type == 1 ? v[0] : v[(layers - 1) / 2]; } \
    free(v); }
SELCH(B) SELCH(W) SELCH(F)

/* Smallest rectangle inside region holding every nonzero mask pixel (all zero when none). */
EXPORT RectanglePI BoundingRectB(const uint8_t *mask, RectanglePI r, SizePI s) {
  RectanglePI o = {0, 0, 0, 0};
  int x0 = 0, y0 = 0, x1 = -1, y1 = -1, any = 0;
  if (!clip_rect(&r, s)) return o;
  for (int y = r.Y; y < r.Y + r.Height; y++)
    for (int x = r.X; x < r.X + r.Width; x++)
      if (mask[(size_t)y * s.Width + x]) {
        if (!any) { x0 = x1 = x; y0 = y1 = y; any = 1; }
        if (x < x0) x0 = x;
        if (x > x1) x1 = x;
        if (y > y1) y1 = y;
      }
  if (any) { o.X = x0; o.Y = y0; o.Width = x1 - x0 + 1; o.Height = y1 - y0 + 1; }
  return o;
}

/* ---- labels ---- */
#define LABELS(T) \
  EXPORT RectanglePI LabelBoundingRect##T(const T_##T *im, SizePI s, T_##T label) { \
    RectanglePI o = {0, 0, 0, 0}; int x0 = 0, y0 = 0, x1 = -1, y1 = -1, any = 0; \
    for (int y = 0; y < s.Height; y++) \
      for (int x = 0; x < s.Width; x++) \
        if (im[(size_t)y * s.Width + x] == label) { \
          if (!any) { x0 = x1 = x; y0 = y1 = y; any = 1; } \
          if (x < x0) x0 = x; \
          if (x > x1) x1 = x; \
          y1 = y; } \
    if (any) { o.X = x0; o.Y = y0; o.Width = x1 - x0 + 1; o.Height = y1 - y0 + 1; } \
    return o; } \
  /* Sorted distinct values of the pixels counted (mask nonzero or absent; bkgVal left out when \
   * ignoreBkg); returns how many, areas[k] gets the pixel count of labels[k]. */ \
  static size_t distinct##T(T_##T **vals, size_t **areas, const T_##T *im, const uint8_t *mask, SizePI s, int ign, T_##T bk) { \
    size_t n = npix(s), k = 0, d = 0; \
    T_##T *v = malloc(sizeof(T_##T) * (n ? n : 1)); \
    size_t *a = calloc(n ? n : 1, sizeof(size_t)); \
    for (size_t i = 0; i < n; i++) if (in_mask(mask, i) && !(ign && im[i] == bk)) v[k++] = im[i]; \
    qsort(v, k, sizeof(T_##T), cmp_##T); \
    for (size_t i = 0; i < k; i++) { \
      if (i == 0 || v[i] != v[d - 1]) { v[d] = v[i]; a[d] = 0; d++; } \
      a[d - 1]++; } \
    *vals = v; *areas = a; return d; } \
  EXPORT uint32_t DistinctLabelCount##T(const T_##T *im, const uint8_t *mask, SizePI s, int ign, T_##T bk) { \
    T_##T *v; size_t *a; size_t d = distinct##T(&v, &a, im, mask, s, ign, bk); \
    free(v); free(a); return (uint32_t)d; } \
  EXPORT int LabelArea##T(T_##T *labels, int32_t *areas, const T_##T *im, const uint8_t *mask, SizePI s, int ign, T_##T bk) { \
    T_##T *v; size_t *a; size_t d = distinct##T(&v, &a, im, mask, s, ign, bk); \
    for (size_t k = 0; k < d; k++) { labels[k] = v[k]; areas[k] = (int32_t)a[k]; } \
    free(v); free(a); return (int)d; } \
  /* Bounding rectangles of the nonzero labels (ascending), skipping pixels whose mask is nonzero; \
   * at most cap entries are written; returns the number of labels found. */ \
  EXPORT int RegionBoundingRectsMask##T(T_##T *labels, DrawingRect *rects, uint32_t cap, const T_##T *im, const uint8_t *mask, SizePI s) { \
    size_t n = npix(s); \
    T_##T *v; size_t *a; \
    uint8_t *inv = malloc(n ? n : 1); \
    for (size_t i = 0; i < n; i++) inv[i] = mask ? !mask[i] : 1; \
    size_t d = distinct##T(&v, &a, im, inv, s, 1, (T_##T)0); \
    for (size_t k = 0; k < d && k < cap; k++) { labels[k] = v[k]; rects[k].Width = -1; } \
    for (int y = 0; y < s.Height; y++) \
      for (int x = 0; x < s.Width; x++) { \
        size_t i = (size_t)y * s.Width + x; \
        if (!inv[i] || im[i] == 0) continue; \
        T_##T *f = bsearch(&im[i], v, d < cap ? d : cap, sizeof(T_##T), cmp_##T); \
        if (!f) continue; \
        DrawingRect *r = &rects[f - v]; \
        if (r->Width < 0) { r->X = x; r->Y = y; r->Width = r->Height = 1; continue; } \
        if (x < r->X) { r->Width += r->X - x; r->X = x; } \
        if (x >= r->X + r->Width) r->Width = x - r->X + 1; \
        if (y >= r->Y + r->Height) r->Height = y - r->Y + 1; } \
    free(v); free(a); free(inv); return (int)d; }
LABELS(B) LABELS(W) LABELS(I) LABELS(U)

/* Sum over all layers of |v(x, y) - v(x + 1, y)| + |v(x, y) - v(x, y + 1)| for every pair of
 * horizontally or vertically adjacent pixels that are both inside the mask (no mask: all). */
#define ABSND(T) \
  EXPORT double AbsoluteNeighborDifference##T(const T_##T *cube, const uint8_t *mask, SizePI s, uint32_t layers) { \
    double acc = 0; int w = s.Width, h = s.Height; \
    for (int y = 0; y < h; y++) \
      for (int x = 0; x < w; x++) { \
        size_t i = (size_t)y * w + x; \
        if (!in_mask(mask, i)) continue; \
        int right = x + 1 < w && in_mask(mask, i + 1), down = y + 1 < h && in_mask(mask, i + w); \
        for (uint32_t l = 0; l < layers; l++) { \
          double v = cube[i * layers + l]; \
          if (right) acc += fabs(v - (double)cube[(i + 1) * layers + l]); \
          if (down) acc += fabs(v - (double)cube[(i + w) * layers + l]); } } \
    return acc; }
ABSND(B) ABSND(W) ABSND(F)
