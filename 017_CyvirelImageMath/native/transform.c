/* Transform: add/subtract/scale/clip/stretch, complement, distance transform, label attributes,
 * reorientation, sub-pixel shift, transpose, convolution. */
#include "imagemath.h"

/* res = clamp(im + adder, llim, ulim) / clamp(im - minus, llim, ulim); R result type, I input
 * type, A type of the constant. */
#define ADDSUB(N, R, I, A) \
  EXPORT void Add##N(T_##R *res, const T_##I *im, SizePI s, T_##A c, T_##R lo, T_##R hi) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) res[i] = sat_##R(clampd((double)im[i] + (double)c, lo, hi)); } \
  EXPORT void Subtract##N(T_##R *res, const T_##I *im, SizePI s, T_##A c, T_##R lo, T_##R hi) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) res[i] = sat_##R(clampd((double)im[i] - (double)c, lo, hi)); }
ADDSUB(B, B, B, B) ADDSUB(W, W, W, W) ADDSUB(S, S, S, S) ADDSUB(F, F, F, F) ADDSUB(U, U, U, U)
ADDSUB(WS, W, S, S) ADDSUB(SW, S, W, W)

/* res = clamp(im * num / den, llim, ulim), rounded when roundOutput, else truncated. */
#define SCALE(N, R, I, K, L) \
  EXPORT void Scale##N(T_##R *res, const T_##I *im, SizePI s, uint32_t layers, K num, K den, L lo, L hi, int rnd) { \
    size_t n = npix(s) * layers; \
    for (size_t i = 0; i < n; i++) { \
      double p = (double)im[i] * (double)num; \
      double v = den != 0 ? p / (double)den : (p > 0 ? INFINITY : p < 0 ? -INFINITY : 0); \
      v = clampd(v, lo, hi); \
      res[i] = rnd ? sat_##R(v) : trunc_##R(v); } }
SCALE(B, B, B, uint8_t, uint8_t) SCALE(W, W, W, uint16_t, uint16_t) SCALE(U, U, U, uint32_t, uint32_t)
SCALE(F, F, F, double, float) SCALE(WB, B, W, uint16_t, uint8_t) SCALE(BW, W, B, uint16_t, uint16_t)
SCALE(WF, F, W, double, float) SCALE(FS, S, F, double, int16_t) SCALE(SF, F, S, double, float)
SCALE(II, I, I, double, float)

#define CLIP(T) \
  EXPORT void Clip##T(T_##T *res, const T_##T *im, SizePI s, uint32_t layers, T_##T lo, T_##T hi) { \
    size_t n = npix(s) * layers; \
    for (size_t i = 0; i < n; i++) res[i] = im[i] < lo ? lo : im[i] > hi ? hi : im[i]; }
CLIP(B) CLIP(W) CLIP(I) CLIP(U) CLIP(F)

/* Linear map of [inMin, inMax] onto [outMin, outMax]. With clip the result is held inside the
 * output range, otherwise only inside the output type. double8 selects double arithmetic (float
 * otherwise). With several layers only layer subRow is stretched (all when subRow is negative). */
#define STRETCH(N, R, I) \
  EXPORT void Stretch##N(T_##R *res, const T_##I *im, SizePI s, uint32_t layers, int sub, T_##R oMin, T_##R oMax, \
                         T_##I iMin, T_##I iMax, int clip, int d8) { \
    size_t n = npix(s); \
    double lo = (double)oMin < (double)oMax ? oMin : oMax, hi = (double)oMin < (double)oMax ? oMax : oMin; \
    double gain = (double)iMax != (double)iMin ? ((double)oMax - (double)oMin) / ((double)iMax - (double)iMin) : 0; \
    for (uint32_t l = 0; l < layers; l++) { \
      if (layers > 1 && sub >= 0 && (uint32_t)sub < layers && l != (uint32_t)sub) continue; \
      for (size_t i = 0; i < n; i++) { \
        double x = (double)im[i * layers + l], v; \
        if ((double)iMax == (double)iMin) v = x > (double)iMax ? oMax : oMin; \
        else if (d8) v = (double)oMin + (x - (double)iMin) * gain; \
        else v = (float)((float)oMin + ((float)x - (float)iMin) * (float)gain); \
        if (clip) v = clampd(v, lo, hi); \
        res[i * layers + l] = sat_##R(v); } } }
STRETCH(BB, B, B) STRETCH(WB, B, W) STRETCH(SB, B, S) STRETCH(FB, B, F) STRETCH(FW, W, F) STRETCH(FF, F, F)
STRETCH(BD, D, B) STRETCH(WD, D, W) STRETCH(FD, D, F) STRETCH(DD, D, D)

/* res = complementVal - im, saturated. */
#define COMPL(T) \
  EXPORT void ComplementOf##T(T_##T *res, const T_##T *im, SizePI s, T_##T c) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) res[i] = sat_##T((double)c - (double)im[i]); }
COMPL(B) COMPL(W) COMPL(F)

/* ---- distance transform: pixels equal to bkgVal get their distance to the nearest pixel that is
 *      not bkgVal; every other pixel gets 0. So with bkgVal 0 the background is measured out to
 *      the mask (MaskInflate), and with bkgVal 255 a thresholded mask is measured in to its
 *      background (MaskDeflate). Pixels outside the image take no part. normType 0 chessboard,
 *      1 Manhattan (exact two-pass chamfer), 2 Euclidean (exact, separable lower-envelope method).
 *      When every pixel is bkgVal, every distance is width + height. ---- */
static void edt1d(const double *f, int n, double *d, int *v, double *z) {
  int k = 0;
  v[0] = 0; z[0] = -INFINITY; z[1] = INFINITY;
  for (int q = 1; q < n; q++) {
    double sq = ((f[q] + (double)q * q) - (f[v[k]] + (double)v[k] * v[k])) / (2.0 * q - 2.0 * v[k]);
    while (sq <= z[k]) {
      k--;
      sq = ((f[q] + (double)q * q) - (f[v[k]] + (double)v[k] * v[k])) / (2.0 * q - 2.0 * v[k]);
    }
    k++; v[k] = q; z[k] = sq; z[k + 1] = INFINITY;
  }
  k = 0;
  for (int q = 0; q < n; q++) {
    while (z[k + 1] < q) k++;
    d[q] = (double)(q - v[k]) * (q - v[k]) + f[v[k]];
  }
}

EXPORT void DistanceTransformBF(float *dt, const uint8_t *mask, SizePI s, uint8_t bk, int norm) {
  int w = s.Width, h = s.Height, m = w > h ? w : h;
  size_t n = npix(s);
  double big = (double)w + h, inf = 1e20;
  if (n == 0) return;
  int anySeed = 0;
  for (size_t i = 0; i < n; i++) anySeed |= mask[i] != bk;
  if (!anySeed) { for (size_t i = 0; i < n; i++) dt[i] = (float)big; return; }
  if (norm == 2) {
    double *g = malloc(sizeof(double) * n), *f = malloc(sizeof(double) * (m + 1)), *d = malloc(sizeof(double) * (m + 1));
    double *z = malloc(sizeof(double) * (m + 2));
    int *v = malloc(sizeof(int) * (m + 1));
    for (int x = 0; x < w; x++) {
      for (int y = 0; y < h; y++) f[y] = mask[(size_t)y * w + x] != bk ? 0 : inf;
      edt1d(f, h, d, v, z);
      for (int y = 0; y < h; y++) g[(size_t)y * w + x] = d[y];
    }
    for (int y = 0; y < h; y++) {
      for (int x = 0; x < w; x++) f[x] = g[(size_t)y * w + x];
      edt1d(f, w, d, v, z);
      for (int x = 0; x < w; x++) dt[(size_t)y * w + x] = (float)sqrt(d[x]);
    }
    free(g); free(f); free(d); free(z); free(v);
    return;
  }
  /* chamfer: diagonal step costs 1 (chessboard) or 2 (Manhattan) */
  double diag = norm == 0 ? 1 : 2, *a = malloc(sizeof(double) * n);
  for (size_t i = 0; i < n; i++) a[i] = mask[i] != bk ? 0 : inf;
#define RELAX(xx, yy, c) if ((xx) >= 0 && (xx) < w && (yy) >= 0 && (yy) < h && a[(size_t)(yy) * w + (xx)] + (c) < *p) *p = a[(size_t)(yy) * w + (xx)] + (c)
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double *p = &a[(size_t)y * w + x];
      RELAX(x - 1, y, 1); RELAX(x, y - 1, 1); RELAX(x - 1, y - 1, diag); RELAX(x + 1, y - 1, diag);
    }
  for (int y = h - 1; y >= 0; y--)
    for (int x = w - 1; x >= 0; x--) {
      double *p = &a[(size_t)y * w + x];
      RELAX(x + 1, y, 1); RELAX(x, y + 1, 1); RELAX(x + 1, y + 1, diag); RELAX(x - 1, y + 1, diag);
    }
#undef RELAX
  for (size_t i = 0; i < n; i++) dt[i] = (float)a[i];
  free(a);
}

/* ---- label attributes: out = attributes[k] where im == labels[k] (and the mask is nonzero or
 *      absent); other pixels become 0. ---- */
#define LABATT(N, O, L) \
  typedef struct { T_##L lab; T_##O att; } LA##N; \
  static int cmpLA##N(const void *a, const void *b) { return cmp_##L(&((const LA##N *)a)->lab, &((const LA##N *)b)->lab); } \
  EXPORT void AssignLabelAttributes##N(T_##O *out, const T_##L *im, const uint8_t *mask, SizePI s, \
                                       const T_##L *labels, const T_##O *atts, uint32_t nl) { \
    size_t n = npix(s); \
    LA##N *t = malloc(sizeof(LA##N) * (nl ? nl : 1)); \
    for (uint32_t k = 0; k < nl; k++) { t[k].lab = labels[k]; t[k].att = atts[k]; } \
    qsort(t, nl, sizeof(LA##N), cmpLA##N); \
    for (size_t i = 0; i < n; i++) { \
      LA##N key, *f; key.lab = im[i]; \
      f = in_mask(mask, i) ? bsearch(&key, t, nl, sizeof(LA##N), cmpLA##N) : NULL; \
      out[i] = f ? f->att : (T_##O)0; } \
    free(t); }
LABATT(BB, B, B) LABATT(WB, B, W) LABATT(UU, U, U) LABATT(IW, W, I) LABATT(IF, F, I) LABATT(II, I, I)

/* ---- reorientation: 0 rotate 180, 1 rotate 90 clockwise, 2 rotate 90 counter-clockwise,
 *      3 mirror left-right, 4 mirror top-bottom. 90-degree turns give a height x width result. ---- */
#define REORIENT(T) \
  EXPORT void Reorient##T(T_##T *res, const T_##T *im, SizePI s, uint32_t layers, int type) { \
    int w = s.Width, h = s.Height; size_t n = npix(s) * layers; \
    T_##T *src = malloc(sizeof(T_##T) * (n ? n : 1)); \
    memcpy(src, im, sizeof(T_##T) * n); \
    for (int y = 0; y < h; y++) \
      for (int x = 0; x < w; x++) { \
        int ox = x, oy = y, ow = w; \
        switch (type) { \
          case 0: ox = w - 1 - x; oy = h - 1 - y; break; \
          case 1: ox = h - 1 - y; oy = x; ow = h; break; \
          case 2: ox = y; oy = w - 1 - x; ow = h; break; \
          case 3: ox = w - 1 - x; break; \
          case 4: oy = h - 1 - y; break; } \
        for (uint32_t l = 0; l < layers; l++) \
          res[((size_t)oy * ow + ox) * layers + l] = src[((size_t)y * w + x) * layers + l]; } \
    free(src); }
REORIENT(B) REORIENT(W) REORIENT(F)

/* ---- shift layers [from, from + count) by (dx, dy) with bilinear interpolation; pixels whose
 *      source falls outside the image become 0. ---- */
#define SHIFT(T) \
  EXPORT void ShiftInPlace##T(T_##T *im, SizePI s, uint32_t layers, double dx, double dy, uint32_t from, uint32_t count) { \
    int w = s.Width, h = s.Height; size_t n = npix(s); \
    double *src = malloc(sizeof(double) * (n ? n : 1)); \
    for (uint32_t l = from; l < layers && l - from < count; l++) { \
      for (size_t i = 0; i < n; i++) src[i] = im[i * layers + l]; \
      for (int y = 0; y < h; y++) \
        for (int x = 0; x < w; x++) { \
          double sx = x - dx, sy = y - dy, v = 0; \
          int x0 = (int)floor(sx), y0 = (int)floor(sy); \
          double fx = sx - x0, fy = sy - y0; \
          for (int j = 0; j < 2; j++) \
            for (int i = 0; i < 2; i++) { \
              int xx = x0 + i, yy = y0 + j; \
              double wt = (i ? fx : 1 - fx) * (j ? fy : 1 - fy); \
              if (wt == 0) continue; \
              if (xx < 0 || xx >= w || yy < 0 || yy >= h) { v = NAN; break; } \
              v += wt * src[(size_t)yy * w + xx]; } \
          im[((size_t)y * w + x) * layers + l] = v == v ? sat_##T(v) : (T_##T)0; } } \
    free(src); }
SHIFT(B) SHIFT(W) SHIFT(F)

/* result (s.Height wide, s.Width high) = transpose of im. Result rows are bytesPerRowResult apart
 * when that is at least a packed row (s.Height elements); smaller values (the wrappers pass 1)
 * mean packed rows. */
#define TRANSPOSE(T) \
  EXPORT void TransposeImage##T(T_##T *res, const T_##T *im, SizePI s, uint32_t bytesPerRow) { \
    size_t stride = bytesPerRow / sizeof(T_##T); \
    if (stride < (size_t)s.Height) stride = (size_t)s.Height; \
    for (int y = 0; y < s.Height; y++) \
      for (int x = 0; x < s.Width; x++) res[(size_t)x * stride + y] = im[(size_t)y * s.Width + x]; }
TRANSPOSE(F) TRANSPOSE(D)

/* res = 255 - im when constant255, otherwise (image maximum) - im. */
EXPORT void Invert255(uint8_t *res, const uint8_t *im, SizePI s, int c255) {
  size_t n = npix(s); uint8_t mx = 0;
  for (size_t i = 0; i < n; i++) if (im[i] > mx) mx = im[i];
  if (c255 || mx == 0) mx = 255;
  for (size_t i = 0; i < n; i++) res[i] = im[i] > mx ? 0 : (uint8_t)(mx - im[i]);
}

/* Renumbers the labels of im as 1, 2, 3 ... in ascending order of the old value (0 stays 0). */
EXPORT void DenseRelabelU(uint32_t *out, const uint32_t *im, SizePI s) {
  size_t n = npix(s), k = 0, d = 0;
  uint32_t *v = malloc(sizeof(uint32_t) * (n ? n : 1));
  for (size_t i = 0; i < n; i++) if (im[i]) v[k++] = im[i];
  qsort(v, k, sizeof(uint32_t), cmp_U);
  for (size_t i = 0; i < k; i++) if (d == 0 || v[i] != v[d - 1]) v[d++] = v[i];
  for (size_t i = 0; i < n; i++) {
    uint32_t *f = im[i] ? bsearch(&im[i], v, d, sizeof(uint32_t), cmp_U) : NULL;
    out[i] = f ? (uint32_t)(f - v) + 1 : 0;
  }
  free(v);
}

/* ---- convolution (kernel centred, edges replicated). 2-D kernels are used as given; separable
 *      integer kernels are divided by their sum (when it is not 0), float ones used as given. ---- */
static inline int clampi(int v, int lo, int hi) { return v < lo ? lo : v > hi ? hi : v; }
#define CONV(N, T, K) \
  EXPORT void ConvolveImage##N(T_##T *res, const T_##T *im, SizePI s, const T_##K *ker, SizePI ks) { \
    int w = s.Width, h = s.Height, rx = ks.Width / 2, ry = ks.Height / 2; \
    double *out = malloc(sizeof(double) * (npix(s) ? npix(s) : 1)); \
    for (int y = 0; y < h; y++) \
      for (int x = 0; x < w; x++) { \
        double acc = 0; \
        for (int j = 0; j < ks.Height; j++) \
          for (int i = 0; i < ks.Width; i++) \
            acc += ker[(size_t)j * ks.Width + i] * (double)im[(size_t)clampi(y + j - ry, 0, h - 1) * w + clampi(x + i - rx, 0, w - 1)]; \
        out[(size_t)y * w + x] = acc; } \
    for (size_t i = 0; i < npix(s); i++) res[i] = sat_##T(out[i]); \
    free(out); } \
  /* kernel along x, then kernelYZ (or kernel, when null) along y, per layer; buffer is scratch \
   * space the size of the image. */ \
  EXPORT void ConvolveSeparable##N(T_##T *res, T_##T *buffer, const T_##T *im, SizePI s, uint32_t layers, \
                                   const T_##K *kx, uint8_t nx, const T_##K *ky, uint8_t ny) { \
    int w = s.Width, h = s.Height; size_t n = npix(s) * layers; \
    double sx = 0, sy = 0; \
    (void)buffer; \
    if (!ky) { ky = kx; ny = nx; } \
    for (int i = 0; i < nx; i++) sx += kx[i]; \
    for (int i = 0; i < ny; i++) sy += ky[i]; \
    if (!ISINT_##K || sx == 0) sx = 1; \
    if (!ISINT_##K || sy == 0) sy = 1; \
    double *t = malloc(sizeof(double) * (n ? n : 1)); \
    for (int y = 0; y < h; y++) \
      for (int x = 0; x < w; x++) \
        for (uint32_t l = 0; l < layers; l++) { \
          double acc = 0; \
          for (int i = 0; i < nx; i++) acc += kx[i] * (double)im[((size_t)y * w + clampi(x + i - nx / 2, 0, w - 1)) * layers + l]; \
          t[((size_t)y * w + x) * layers + l] = acc / sx; } \
    for (int y = 0; y < h; y++) \
      for (int x = 0; x < w; x++) \
        for (uint32_t l = 0; l < layers; l++) { \
          double acc = 0; \
          for (int j = 0; j < ny; j++) acc += ky[j] * t[((size_t)clampi(y + j - ny / 2, 0, h - 1) * w + x) * layers + l]; \
          res[((size_t)y * w + x) * layers + l] = sat_##T(acc / sy); } \
    free(t); }
CONV(BI, B, I) CONV(WI, W, I) CONV(BF, B, F) CONV(WF, W, F) CONV(FF, F, F)
