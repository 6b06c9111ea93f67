/* Select and SelectObject: pixel selection by value, by label lookup and by region size.
 * A selected pixel is written as "true": 255 in a byte output, the input value in a same-type
 * output. keepTrue false swaps selected and unselected. Pixels outside the optional mask (inIm2,
 * zero entries) and unselected pixels get backGround. */
#include "imagemath.h"

#define TRUE_OF(O, v) ((O) ? (v) : 255)

/* N name, O output type, I input type, SAME 1 when the output keeps the input value, EXC 1 for
 * "Except" (select pixels != val). */
#define PIXVAL(N, O, I, SAME, EXC) \
  EXPORT void N(T_##O *out, const T_##I *in, const uint8_t *mask, SizePI s, T_##I val, int keepTrue, T_##O bg) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) { \
      int sel = (in[i] == val) != (EXC); \
      if (!keepTrue) sel = !sel; \
      out[i] = (sel && in_mask(mask, i)) ? (T_##O)TRUE_OF(SAME, in[i]) : bg; } }
PIXVAL(PixelValueBB, B, B, 1, 0) PIXVAL(PixelValueUU, U, U, 1, 0) PIXVAL(PixelValueBW, B, W, 0, 0)
PIXVAL(PixelValueBI, B, I, 0, 0) PIXVAL(PixelValueBU, B, U, 0, 0) PIXVAL(PixelValueBF, B, F, 0, 0)
PIXVAL(PixelValueExceptBB, B, B, 1, 1) PIXVAL(PixelValueExceptWW, W, W, 1, 1) PIXVAL(PixelValueExceptII, I, I, 1, 1)
PIXVAL(PixelValueExceptUU, U, U, 1, 1) PIXVAL(PixelValueExceptFF, F, F, 1, 1) PIXVAL(PixelValueExceptUB, B, U, 0, 1)
PIXVAL(PixelValueExceptIB, B, I, 0, 1) PIXVAL(PixelValueExceptWB, B, W, 0, 1) PIXVAL(PixelValueExceptFB, B, F, 0, 1)

/* Label lookup: ranges holds numRanges ascending label values and rangeIndexInArray an index per
 * label; a pixel whose label is not listed takes backgroundLutIndex. The pixel is selected when
 * its index equals pixelIndexToSet. */
#define PIXIDX(N, O, I, X, SAME) \
  EXPORT void PixelIndexRange##N(T_##O *out, const T_##I *in, const uint8_t *mask, SizePI s, const T_##I *ranges, \
                                 const X *idx, uint32_t nr, int32_t toSet, int32_t bgIdx, int keepTrue, uint8_t bg) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) { \
      const T_##I *f = bsearch(&in[i], ranges, nr, sizeof(T_##I), cmp_##I); \
      int64_t k = f ? (int64_t)idx[f - ranges] : bgIdx; \
      int sel = k == toSet; \
      if (!keepTrue) sel = !sel; \
      out[i] = (sel && in_mask(mask, i)) ? (T_##O)TRUE_OF(SAME, in[i]) : (T_##O)bg; } }
PIXIDX(WB, B, W, int32_t, 0) PIXIDX(IB, B, I, int32_t, 0) PIXIDX(UB, B, U, int32_t, 0) PIXIDX(UU, U, U, uint32_t, 1)

/* Region size filters on label images (label 0 is background and never selected). Areas count
 * masked pixels. Byte outputs are 255 for kept pixels; same-type outputs keep the label, or 1
 * when binarize. LargerThan keeps areas >= minSize, SmallerThan areas < maxSize. */
#define AREAS(I) \
  static size_t *areas##I(const T_##I *im, const uint8_t *mask, SizePI s, T_##I **labs, size_t *nl) { \
    size_t n = npix(s), k = 0, d = 0; \
    T_##I *v = malloc(sizeof(T_##I) * (n ? n : 1)); \
    size_t *a = calloc(n ? n : 1, sizeof(size_t)); \
    for (size_t i = 0; i < n; i++) if (in_mask(mask, i) && im[i] != 0) v[k++] = im[i]; \
    qsort(v, k, sizeof(T_##I), cmp_##I); \
    for (size_t i = 0; i < k; i++) { if (d == 0 || v[i] != v[d - 1]) { v[d] = v[i]; a[d] = 0; d++; } a[d - 1]++; } \
    *labs = v; *nl = d; return a; }
AREAS(W) AREAS(I) AREAS(U)

#define SIZESEL(N, O, I, LARGER, BIN) \
  EXPORT void N(T_##O *out, const T_##I *im, const uint8_t *mask, SizePI s, int lim BIN) { \
    size_t n = npix(s), nl; T_##I *labs; \
    size_t *a = areas##I(im, mask, s, &labs, &nl); \
    for (size_t i = 0; i < n; i++) { \
      T_##I *f = (im[i] != 0 && in_mask(mask, i)) ? bsearch(&im[i], labs, nl, sizeof(T_##I), cmp_##I) : NULL; \
      int keep = f && ((LARGER) ? a[f - labs] >= (size_t)(lim < 0 ? 0 : lim) : (lim > 0 && a[f - labs] < (size_t)lim)); \
      out[i] = keep ? (T_##O)SIZEVAL_##O##I(im[i]) : (T_##O)0; } \
    free(labs); free(a); }
#define NOBIN
#define WITHBIN , int binarize
#define SIZEVAL_BW(v) 255
#define SIZEVAL_BI(v) 255
#define SIZEVAL_BU(v) 255
#define SIZEVAL_UU(v) (binarize ? 1 : (v))
#define SIZEVAL_II(v) (binarize ? 1 : (v))
#define SIZEVAL_WW(v) (binarize ? 1 : (v))
SIZESEL(LargerThanUB, B, U, 1, NOBIN) SIZESEL(LargerThanIB, B, I, 1, NOBIN)
SIZESEL(LargerThanUU, U, U, 1, WITHBIN) SIZESEL(LargerThanII, I, I, 1, WITHBIN)
SIZESEL(SmallerThanIB, B, I, 0, NOBIN) SIZESEL(SmallerThanWB, B, W, 0, NOBIN)
SIZESEL(SmallerThanDD, U, U, 0, WITHBIN) SIZESEL(SmallerThanWW, W, W, 0, WITHBIN)
