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

/* Edges by erosion: out = in - (3x3 minimum of in), so a binary mask gives its inner boundary.
 * With clearFrameEdges pixels outside the image count as 0 (clear), so mask pixels on the frame
 * are edges; without it they take no part. */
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
          uint8_t v = (xx < 0 || xx >= w || yy < 0 || yy >= h) ? (clearFrame ? 0 : mn) : src[(size_t)yy * w + xx];
          if (v < mn) mn = v;
        }
      out[(size_t)y * w + x] = (uint8_t)(src[(size_t)y * w + x] - mn);
    }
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

/* Median over the disc of the given radius (the rank-order filter at rank 0.5). */
EXPORT void FastMedianFilterW(uint16_t *out, const uint16_t *im, SizePI s, int32_t r) { RankOrderFilterW(out, im, s, r, 0.5f, 1); }
EXPORT void FastMedianFilterF(float *out, const float *im, SizePI s, int32_t r) { RankOrderFilterF(out, im, s, r, 0.5f, 1); }

/* Mode filter: the most frequent value in the disc (dx*dx + dy*dy <= r*(r+1)) or (2r+1) box
 * around each pixel, points outside the image counting as bkVal; a tie goes to the smaller value.
 * modeIm may be image. */
#define MODE(T) \
  EXPORT void Mode##T(T_##T *out, const T_##T *im, SizePI s, T_##T bk, int32_t r, int disc) { \
    int w = s.Width, h = s.Height; size_t n = npix(s); \
    if (n == 0) return; \
    if (r < 0) r = 0; \
    T_##T *src = malloc(sizeof(T_##T) * n), *v = malloc(sizeof(T_##T) * (size_t)(2 * r + 1) * (2 * r + 1)); \
    memcpy(src, im, sizeof(T_##T) * n); \
    for (int y = 0; y < h; y++) \
      for (int x = 0; x < w; x++) { \
        size_t c = 0; \
        for (int dy = -r; dy <= r; dy++) \
          for (int dx = -r; dx <= r; dx++) { \
            if (disc && dx * dx + dy * dy > r * (r + 1)) continue; \
            int xx = x + dx, yy = y + dy; \
            v[c++] = (xx < 0 || xx >= w || yy < 0 || yy >= h) ? bk : src[(size_t)yy * w + xx]; } \
        qsort(v, c, sizeof(T_##T), cmp_##T); \
        T_##T best = v[0]; size_t bestRun = 0; \
        for (size_t i = 0; i < c;) { \
          size_t j = i; while (j < c && v[j] == v[i]) j++; \
          if (j - i > bestRun) { bestRun = j - i; best = v[i]; } \
          i = j; } \
        out[(size_t)y * w + x] = best; } \
    free(src); free(v); }
MODE(W) MODE(U)

/* ---- edge detection ---- */
static inline double pxc(const double *a, int w, int h, int x, int y) {
  x = x < 0 ? 0 : (x >= w ? w - 1 : x); y = y < 0 ? 0 : (y >= h ? h - 1 : y);
  return a[(size_t)y * w + x];
}
/* Separable Gaussian blur in place (radius ceil(3 sigma), edges replicated); sigma <= 0: none. */
static void gauss_blur(double *a, int w, int h, double sigma) {
  if (!(sigma > 0) || w <= 0 || h <= 0) return;
  int r = (int)ceil(3 * sigma);
  double *k = malloc(sizeof(double) * (2 * r + 1)), sum = 0, *t = malloc(sizeof(double) * (size_t)w * h);
  for (int i = -r; i <= r; i++) { k[i + r] = exp(-(double)i * i / (2 * sigma * sigma)); sum += k[i + r]; }
  for (int i = 0; i <= 2 * r; i++) k[i] /= sum;
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double acc = 0;
      for (int i = -r; i <= r; i++) acc += k[i + r] * pxc(a, w, h, x + i, y);
      t[(size_t)y * w + x] = acc;
    }
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double acc = 0;
      for (int i = -r; i <= r; i++) acc += k[i + r] * pxc(t, w, h, x, y + i);
      a[(size_t)y * w + x] = acc;
    }
  free(k); free(t);
}

/* 2x2 Hessian by central second differences. */
static inline void hessian_at(const double *a, int w, int h, int x, int y, double *xx, double *xy, double *yy) {
  double c = pxc(a, w, h, x, y);
  *xx = pxc(a, w, h, x + 1, y) - 2 * c + pxc(a, w, h, x - 1, y);
  *yy = pxc(a, w, h, x, y + 1) - 2 * c + pxc(a, w, h, x, y - 1);
  *xy = (pxc(a, w, h, x + 1, y + 1) - pxc(a, w, h, x - 1, y + 1) - pxc(a, w, h, x + 1, y - 1) + pxc(a, w, h, x - 1, y - 1)) / 4;
}

/* The image is smoothed by a Gaussian of gausSigma (none when <= 0), then by filterChoice:
 * 1 Sobel, 2 Prewitt, 4 Scharr: gradient magnitude; 7 Hessian vesselness: the larger-magnitude
 * Hessian eigenvalue where it is negative (bright ridges), 0 elsewhere. These are scaled so the
 * image's largest value is 255 and, when thrCheck is nonzero, made binary: 255 where the scaled
 * value is nonzero and >= thrSlider. 3 Canny: Sobel magnitude scaled to 255, thinned by non-maximum
 * suppression, then hysteresis (strong >= thrSlider, weak >= thrSlider / 2, weak pixels kept when
 * 8-connected to strong ones), 255 on edges. 5 / 6 Laplacian zero crossings: 255 where the
 * 4-neighbour Laplacian is positive (5) or negative (6) and a 4-neighbour's has the other sign.
 * Other values act as Sobel. Image edges are replicated. */
static void edge_detect(uint8_t *out, double *a, int w, int h, int f, double sigma, double thr, int thrCheck) {
  size_t n = (size_t)w * h;
  if (n == 0) return;
  gauss_blur(a, w, h, sigma);
  double *m = malloc(sizeof(double) * n), mx = 0;
  if (f == 5 || f == 6) {
    for (int y = 0; y < h; y++)
      for (int x = 0; x < w; x++)
        m[(size_t)y * w + x] = pxc(a, w, h, x + 1, y) + pxc(a, w, h, x - 1, y) + pxc(a, w, h, x, y + 1) + pxc(a, w, h, x, y - 1) - 4 * pxc(a, w, h, x, y);
    double sg = f == 5 ? 1 : -1;
    for (int y = 0; y < h; y++)
      for (int x = 0; x < w; x++) {
        double l = sg * m[(size_t)y * w + x];
        int cross = 0;
        if (l > 0) {
          if (x > 0 && sg * m[(size_t)y * w + x - 1] < 0) cross = 1;
          if (x + 1 < w && sg * m[(size_t)y * w + x + 1] < 0) cross = 1;
          if (y > 0 && sg * m[(size_t)(y - 1) * w + x] < 0) cross = 1;
          if (y + 1 < h && sg * m[(size_t)(y + 1) * w + x] < 0) cross = 1;
        }
        out[(size_t)y * w + x] = cross ? 255 : 0;
      }
    free(m);
    return;
  }
  double e = 1, c = 2;
  if (f == 2) c = 1;
  else if (f == 4) { e = 3; c = 10; }
  double *dir = f == 3 ? malloc(sizeof(double) * n) : NULL;
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double v;
      if (f == 7) {
        double xx, xy, yy;
        hessian_at(a, w, h, x, y, &xx, &xy, &yy);
        double mean = (xx + yy) / 2, d = sqrt((xx - yy) * (xx - yy) / 4 + xy * xy);
        double l1 = mean + d, l2 = mean - d, big = fabs(l1) > fabs(l2) ? l1 : l2;
        v = big < 0 ? -big : 0;
      } else {
        double gx = e * (pxc(a, w, h, x + 1, y - 1) - pxc(a, w, h, x - 1, y - 1)) + c * (pxc(a, w, h, x + 1, y) - pxc(a, w, h, x - 1, y)) +
                    e * (pxc(a, w, h, x + 1, y + 1) - pxc(a, w, h, x - 1, y + 1));
        double gy = e * (pxc(a, w, h, x - 1, y + 1) - pxc(a, w, h, x - 1, y - 1)) + c * (pxc(a, w, h, x, y + 1) - pxc(a, w, h, x, y - 1)) +
                    e * (pxc(a, w, h, x + 1, y + 1) - pxc(a, w, h, x + 1, y - 1));
        v = sqrt(gx * gx + gy * gy);
        if (dir) dir[(size_t)y * w + x] = atan2(gy, gx);
      }
      m[(size_t)y * w + x] = v;
      if (v > mx) mx = v;
    }
  for (size_t i = 0; i < n; i++) m[i] = mx > 0 ? m[i] * 255.0 / mx : 0;
  if (f != 3) {
    for (size_t i = 0; i < n; i++) out[i] = thrCheck ? (m[i] > 0 && m[i] >= thr ? 255 : 0) : sat_B(m[i]);
    free(m);
    return;
  }
  /* Canny: non-maximum suppression along the gradient, then hysteresis. */
  double *nms = malloc(sizeof(double) * n);
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      size_t i = (size_t)y * w + x;
      double ang = dir[i] * 45.0 / atan(1.0); if (ang < 0) ang += 180;
      int dx, dy;
      if (ang < 22.5 || ang >= 157.5) { dx = 1; dy = 0; }
      else if (ang < 67.5) { dx = 1; dy = 1; }
      else if (ang < 112.5) { dx = 0; dy = 1; }
      else { dx = -1; dy = 1; }
      double v = m[i], p = pxc(m, w, h, x + dx, y + dy), q = pxc(m, w, h, x - dx, y - dy);
      nms[i] = (v > 0 && v >= p && v >= q) ? v : 0;
    }
  double lo = thr / 2;
  size_t *stack = malloc(sizeof(size_t) * n), sp = 0;
  for (size_t i = 0; i < n; i++) {
    out[i] = 0;
  }
  for (size_t i = 0; i < n; i++)
    if (nms[i] > 0 && nms[i] >= thr && !out[i]) {
      out[i] = 255; stack[sp++] = i;
      while (sp) {
        size_t k = stack[--sp]; int kx = (int)(k % w), ky = (int)(k / w);
        for (int dy = -1; dy <= 1; dy++)
          for (int dx = -1; dx <= 1; dx++) {
            int xx = kx + dx, yy = ky + dy;
            if (xx < 0 || xx >= w || yy < 0 || yy >= h) continue;
            size_t j = (size_t)yy * w + xx;
            if (!out[j] && nms[j] > 0 && nms[j] >= lo) { out[j] = 255; stack[sp++] = j; }
          }
      }
    }
  free(stack); free(nms); free(dir); free(m);
}
#define EDGEDET(T) \
  EXPORT void EdgeDetect##T(uint8_t *out, const T_##T *im, SizePI s, int filter, double sigma, double thr, uint8_t thrCheck) { \
    size_t n = npix(s); \
    if (n == 0) return; \
    double *a = malloc(sizeof(double) * n); \
    for (size_t i = 0; i < n; i++) a[i] = im[i]; \
    edge_detect(out, a, s.Width, s.Height, filter, sigma, thr, thrCheck); \
    free(a); }
EDGEDET(B) EDGEDET(I) EDGEDET(U)

/* Hessian of the Gaussian-smoothed image (sigma <= 0: unsmoothed): four floats per pixel, d2/dx2,
 * d2/dxdy, d2/dydx, d2/dy2, by central second differences with edges replicated. */
EXPORT void HessianOfGaussianW(float *out, const uint16_t *im, SizePI s, double sigma) {
  int w = s.Width, h = s.Height; size_t n = npix(s);
  if (n == 0) return;
  double *a = malloc(sizeof(double) * n);
  for (size_t i = 0; i < n; i++) a[i] = im[i];
  gauss_blur(a, w, h, sigma);
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double xx, xy, yy; size_t i = (size_t)y * w + x;
      hessian_at(a, w, h, x, y, &xx, &xy, &yy);
      out[4 * i] = (float)xx; out[4 * i + 1] = (float)xy; out[4 * i + 2] = (float)xy; out[4 * i + 3] = (float)yy;
    }
  free(a);
}

/* Labels the edges: the 8-connected groups of nonzero pixels of the edge image become labels 1, 2,
 * ... in raster order of their first pixel. Groups smaller than minAreaForChange pixels (isolated
 * islands) are removed, and so are groups touching the image frame unless touchFrameEdges. */
EXPORT void LabelsTouchUB(const uint8_t *in, uint32_t *out, SizePI s, int touchFrame, uint32_t minArea) {
  int w = s.Width, h = s.Height; size_t n = npix(s);
  if (n == 0) return;
  size_t *stack = malloc(sizeof(size_t) * n), *members = malloc(sizeof(size_t) * n);
  uint32_t next = 0;
  memset(out, 0, sizeof(uint32_t) * n);
  uint8_t *seen = calloc(n, 1);
  for (size_t i = 0; i < n; i++) {
    if (!in[i] || seen[i]) continue;
    size_t sp = 0, cnt = 0; int frame = 0;
    seen[i] = 1; stack[sp++] = i;
    while (sp) {
      size_t k = stack[--sp]; int kx = (int)(k % w), ky = (int)(k / w);
      members[cnt++] = k;
      if (kx == 0 || ky == 0 || kx == w - 1 || ky == h - 1) frame = 1;
      for (int dy = -1; dy <= 1; dy++)
        for (int dx = -1; dx <= 1; dx++) {
          int xx = kx + dx, yy = ky + dy;
          if (xx < 0 || xx >= w || yy < 0 || yy >= h) continue;
          size_t j = (size_t)yy * w + xx;
          if (in[j] && !seen[j]) { seen[j] = 1; stack[sp++] = j; }
        }
    }
    if (cnt < minArea || (frame && !touchFrame)) continue;
    next++;
    for (size_t k = 0; k < cnt; k++) out[members[k]] = next;
  }
  free(stack); free(members); free(seen);
}
