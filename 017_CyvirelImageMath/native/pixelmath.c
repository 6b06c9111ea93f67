/* PixelMath: spectral dot products, unmixing by weights, optical density, plane sums and the
 * camera frame unpackers. */
#include "imagemath.h"

/* result = sum over layers l < nW of (cube[l] + offset) * weights[l]. */
#define SDP(T) \
  EXPORT void SpectralDotProductCube##T##F(float *res, const T_##T *cube, SizePI s, uint32_t layers, uint32_t nW, double off, const double *w) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) { \
      double acc = 0; \
      for (uint32_t l = 0; l < nW && l < layers; l++) acc += ((double)cube[i * layers + l] + off) * w[l]; \
      res[i] = (float)acc; } } \
  EXPORT void SpectralDotProduct##T##F(float *res, const T_##T *im, SizePI s, uint32_t nW, double off, const double *w) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) { \
      double acc = 0; \
      for (uint32_t l = 0; l < nW; l++) acc += ((double)im[i * nW + l] + off) * w[l]; \
      res[i] = (float)acc; } } \
  /* lengths = sqrt(sum over layers of ((cube + offset) * weight)^2), weight 1 when weights is null. */ \
  EXPORT void CartesianLength##T(float *len, const T_##T *cube, SizePI s, int32_t layers, double off, const double *w) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) { \
      double acc = 0; \
      for (int32_t l = 0; l < layers; l++) { \
        double v = ((double)cube[i * layers + l] + off) * (w ? w[l] : 1.0); acc += v * v; } \
      len[i] = (float)sqrt(acc); } }
SDP(B) SDP(W) SDP(F)

/* out[i] = sum over k < M of sigVects[k] * planes[k][i], for the N pixels, saturated. */
#define UNMIXPL(T) \
  EXPORT void UnmixPlanes##T##T(T_##T *out, T_##T *const *planes, uint32_t M, uint32_t N, const double *w) { \
    for (uint32_t i = 0; i < N; i++) { \
      double acc = 0; \
      for (uint32_t k = 0; k < M; k++) acc += w[k] * planes[k][i]; \
      out[i] = sat_##T(acc); } }
UNMIXPL(B) UNMIXPL(W)

/* Sum of the planes of each pixel, saturated to the output type. */
#define SUMPL(N, O, I) \
  EXPORT void SumPlanes##N(T_##O *sum, const T_##I *cube, SizePI s, uint32_t layers) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) { \
      double acc = 0; \
      for (uint32_t l = 0; l < layers; l++) acc += cube[i * layers + l]; \
      sum[i] = sat_##O(acc); } }
SUMPL(WW, W, W) SUMPL(BW, W, B) SUMPL(WU, U, W)

/* Optical density od = log10((reference - dark) / (signal - dark)). Sp: one reference per layer;
 * Im: one reference per element, same shape as the source. With a reference given, the double
 * argument is the dark level; without one (null rOrigin) it is the full-scale reference and the
 * dark level is 0. A signal below 1 (integer data) or below 1e-6 of the reference (float data)
 * counts as that floor. */
static inline float od_of(double v, double ref, int isint) {
  double floorv = isint ? 1.0 : ref * 1e-6;
  if (v < floorv) v = floorv;
  if (ref <= 0) return 0;
  return (float)log10(ref / v);
}
#define TOOD(T) \
  EXPORT void ConvertToOdSp##T##F(float *od, const T_##T *src, SizePI s, uint32_t layers, const T_##T *r0, double d) { \
    size_t n = npix(s); double dark = r0 ? d : 0; \
    for (size_t i = 0; i < n; i++) \
      for (uint32_t l = 0; l < layers; l++) \
        od[i * layers + l] = od_of(src[i * layers + l] - dark, (r0 ? (double)r0[l] : d) - dark, ISINT_##T); }
TOOD(B) TOOD(W) TOOD(F)
EXPORT void ConvertToOdImBF(float *od, const uint8_t *src, SizePI s, uint32_t layers, const uint8_t *r0, double d) {
  size_t n = npix(s) * layers; double dark = r0 ? d : 0;
  for (size_t i = 0; i < n; i++) od[i] = od_of(src[i] - dark, (r0 ? (double)r0[i] : d) - dark, 1);
}

/* Back from density: signal = fullScale * 10^(-od / unitOD), saturated. */
#define FROMOD(N, O, I) \
  EXPORT void SignalFromOd##N(T_##O *sig, const T_##I *od, SizePI s, uint32_t layers, T_##O fs, float unit) { \
    size_t n = npix(s) * layers; \
    for (size_t i = 0; i < n; i++) sig[i] = sat_##O((double)fs * pow(10.0, -(double)od[i] / (unit != 0 ? unit : 1))); }
FROMOD(B, B, F) FROMOD(BS, B, S) FROMOD(W, W, F)

/* ---- camera frames. Word input is big-endian 16-bit; packed 12-bit input holds two pixels in
 *      three bytes (first pixel: byte0 high 8 bits, low nibble of byte1 low 4 bits; second pixel:
 *      byte2 high 8 bits, high nibble of byte1 low 4 bits). Every unpacker also turns the frame by
 *      180 degrees (the sensor is read out upside down), so pixel i goes to n - 1 - i. ---- */
static inline uint16_t raw_pixel(const uint16_t *from, size_t i, int packed) {
  if (packed) {
    const uint8_t *b = (const uint8_t *)from + (i / 2) * 3;
    return (i & 1) ? (uint16_t)((b[2] << 4) | (b[1] >> 4)) : (uint16_t)((b[0] << 4) | (b[1] & 0x0F));
  }
  const uint8_t *b = (const uint8_t *)(from + i);
  return (uint16_t)((b[0] << 8) | b[1]);
}

/* Word output: byte-swapped word shifted right by shiftCount (or the 12-bit value). */
EXPORT void ByteSwapShiftAndRotateW(uint16_t *to, const uint16_t *from, SizePI s, uint32_t shift, int packed) {
  size_t n = npix(s);
  for (size_t i = 0; i < n; i++) to[n - 1 - i] = (uint16_t)(raw_pixel(from, i, packed) >> (packed ? 0 : shift));
}

/* Byte output: the most significant byte of each word (the top 8 of the 12 bits when packed). */
EXPORT void TakeMSByteRotateAndPackW(uint8_t *to, const uint16_t *from, SizePI s, int packed) {
  size_t n = npix(s);
  for (size_t i = 0; i < n; i++) to[n - 1 - i] = (uint8_t)(raw_pixel(from, i, packed) >> (packed ? 4 : 8));
}

/* Split-gain (HDR) frames hold two samples per output pixel along each row: even columns the
 * high-gain sample, odd columns the low-gain one. splitImDims is the raw (double-width) size.
 * The high-gain value (sample >> shift, minus offsetHighGain) is used while the raw sample is
 * below fullScaleRaw; otherwise the low-gain value (minus offsetLowGain) times gain. The result is
 * held to [0, fullScaleResult] and the frame is turned by 180 degrees. */
EXPORT void MergeSplitGainImageW(uint16_t *to, const uint16_t *from, SizePI s, uint32_t shift, double gain,
                                 uint16_t offLow, uint16_t offHigh, uint16_t fsResult, uint16_t fsRaw, int packed) {
  size_t n = npix(s) / 2;
  for (size_t i = 0; i < n; i++) {
    uint16_t hi = (uint16_t)(raw_pixel(from, 2 * i, packed) >> (packed ? 0 : shift));
    uint16_t lo = (uint16_t)(raw_pixel(from, 2 * i + 1, packed) >> (packed ? 0 : shift));
    double v = hi < fsRaw ? (double)hi - offHigh : ((double)lo - offLow) * gain;
    to[n - 1 - i] = sat_W(clampd(v, 0, fsResult));
  }
}

/* ---- look-up tables ---- */
/* out = lut[in]; lut has 65536 entries. out may be in. */
EXPORT void ApplyLutWW(const uint16_t *in, uint16_t *out, SizePI s, const uint16_t *lut) {
  size_t n = npix(s);
  for (size_t i = 0; i < n; i++) out[i] = lut[in[i]];
}

/* Cube forms, every layer through one table. BB: lut has 256 entries; maxIn > 0 limits the table to
 * entries 0..maxIn, and an input above maxIn gives 0 when mask is set, lut[maxIn] otherwise (maxIn
 * 0 uses the whole table). WF: lut has lutLength entries; an input past its end gives defaultOut
 * when mask is set, the last entry otherwise. uniformity takes no part. out may be in (BB). */
EXPORT void ApplyLutCubeBB(const uint8_t *in, uint8_t *out, SizePI s, uint32_t layers, const uint8_t *lut,
                           uint8_t maxIn, uint32_t uniformity, int mask) {
  size_t n = npix(s) * layers;
  int top = maxIn ? maxIn : 255;
  (void)uniformity;
  for (size_t i = 0; i < n; i++) out[i] = in[i] <= top ? lut[in[i]] : (mask ? 0 : lut[top]);
}
EXPORT void ApplyLutCubeWF(float *out, const uint16_t *in, SizePI s, uint32_t layers, const float *lut, uint32_t lutLength,
                           uint16_t defaultOut, uint32_t uniformity, int mask) {
  size_t n = npix(s) * layers;
  (void)uniformity;
  for (size_t i = 0; i < n; i++)
    out[i] = in[i] < lutLength ? lut[in[i]] : (mask || lutLength == 0 ? (float)defaultOut : lut[lutLength - 1]);
}

/* Spectral angle: each of the total values, a cosine of two spectra, becomes acos(value) in
 * radians (values held to [-1, 1] first; NaN stays NaN). */
#define SDPOST(T) \
  EXPORT void SpectralDistancePostProcess##T(T_##T *d, uint32_t total) { \
    for (uint32_t i = 0; i < total; i++) { double v = d[i]; if (v == v) d[i] = (T_##T)acos(clampd(v, -1, 1)); } }
SDPOST(F) SDPOST(D)

/* ---- unmixing with fit error ----
 * Per pixel, the cube spectrum in unmixing units y[p] = (image[p] + targets[0]) * scales[p] is fit
 * by sum over m of c[m] s_m[p], where s_m[p] = (spectra[m][p] + targets[1 + m]) * sigVects[m][p]
 * (spectra and sigVects are M x P, row-major), minimising sum over p of weights[p] * residual[p]^2.
 * With allowNegativeCoeffs the fit is plain weighted least squares; otherwise the coefficients are
 * held >= 0 (Lawson-Hanson active set, tolerance error). out gets c (M per pixel); fitError (when
 * given) the residual y - fit (P per pixel); scaledSpectra (when given) s (M x P); meanError the
 * mean over pixels of the weighted RMS residual. Returns 0, with zero coefficients and residual y,
 * when the weighted spectra are linearly dependent (the fit has no unique answer), else 1. */
static int solve_sym(double *A, double *b, int k) { /* Gaussian elimination, partial pivoting; A k x k, b -> x */
  double mx = 0;
  for (int i = 0; i < k; i++) if (fabs(A[i * k + i]) > mx) mx = fabs(A[i * k + i]);
  for (int c = 0; c < k; c++) {
    int p = c;
    for (int r = c + 1; r < k; r++) if (fabs(A[r * k + c]) > fabs(A[p * k + c])) p = r;
    if (!(fabs(A[p * k + c]) > 1e-12 * (mx > 0 ? mx : 1))) return 0;
    if (p != c) {
      for (int j = 0; j < k; j++) { double t = A[c * k + j]; A[c * k + j] = A[p * k + j]; A[p * k + j] = t; }
      double t = b[c]; b[c] = b[p]; b[p] = t;
    }
    for (int r = c + 1; r < k; r++) {
      double f = A[r * k + c] / A[c * k + c];
      for (int j = c; j < k; j++) A[r * k + j] -= f * A[c * k + j];
      b[r] -= f * b[c];
    }
  }
  for (int r = k - 1; r >= 0; r--) {
    double acc = b[r];
    for (int j = r + 1; j < k; j++) acc -= A[r * k + j] * b[j];
    b[r] = acc / A[r * k + r];
  }
  return 1;
}

/* Solves G_PP z = b_P over the passive set act[] (flags), z zero elsewhere. */
static int solve_passive(const double *G, const double *b, const int *act, int M, double *z, double *A, double *r, int *idx) {
  int k = 0;
  for (int m = 0; m < M; m++) if (act[m]) idx[k++] = m;
  for (int i = 0; i < k; i++) {
    r[i] = b[idx[i]];
    for (int j = 0; j < k; j++) A[i * k + j] = G[idx[i] * M + idx[j]];
  }
  for (int m = 0; m < M; m++) z[m] = 0;
  if (k == 0) return 1;
  if (!solve_sym(A, r, k)) return 0;
  for (int i = 0; i < k; i++) z[idx[i]] = r[i];
  return 1;
}

/* Non-negative least squares on the normal equations G c = b (Lawson-Hanson). */
static void nnls(const double *G, const double *b, int M, double tol, double *c, double *z, double *wv, double *A, double *r, int *idx, int *act) {
  for (int m = 0; m < M; m++) { c[m] = 0; act[m] = 0; }
  double bmax = 0;
  for (int m = 0; m < M; m++) if (fabs(b[m]) > bmax) bmax = fabs(b[m]);
  double eps = (tol > 0 ? tol : 1e-12) * (bmax > 1 ? bmax : 1);
  for (int outer = 0; outer < 3 * M + 3; outer++) {
    int jmax = -1; double wmax = eps;
    for (int m = 0; m < M; m++) {
      double g = b[m];
      for (int j = 0; j < M; j++) g -= G[m * M + j] * c[j];
      wv[m] = g;
      if (!act[m] && g > wmax) { wmax = g; jmax = m; }
    }
    if (jmax < 0) return;
    act[jmax] = 1;
    for (int inner = 0; inner < 3 * M + 3; inner++) {
      if (!solve_passive(G, b, act, M, z, A, r, idx)) { act[jmax] = 0; return; }
      int allPos = 1;
      for (int m = 0; m < M; m++) if (act[m] && z[m] <= 0) allPos = 0;
      if (allPos) { for (int m = 0; m < M; m++) c[m] = z[m]; break; }
      double alpha = 1;
      for (int m = 0; m < M; m++)
        if (act[m] && z[m] <= 0) { double a = c[m] / (c[m] - z[m]); if (a < alpha) alpha = a; }
      for (int m = 0; m < M; m++) {
        c[m] += alpha * (z[m] - c[m]);
        if (act[m] && c[m] <= eps * 1e-6) { c[m] = 0; act[m] = 0; }
      }
    }
  }
}

#define UNMIXFIT(T) \
  EXPORT int UnmixWithFitError##T(float *out, float *fitError, float *scaledSpectra, const float *spectra, const T_##T *im, \
                                  uint32_t M, SizePI s, uint32_t P, const double *scales, const double *sig, const double *wts, \
                                  const double *targets, double error, int allowNeg, double *meanError) { \
    return unmix_fit(out, fitError, scaledSpectra, spectra, im, #T[0], M, s, P, scales, sig, wts, targets, \
                     error, allowNeg, meanError); }

static double read_px(const void *im, char t, size_t i) {
  switch (t) {
    case 'B': return ((const uint8_t *)im)[i];
    case 'W': return ((const uint16_t *)im)[i];
    default: return ((const float *)im)[i];
  }
}

static int unmix_fit(float *out, float *fitError, float *scaledSpectra, const float *spectra, const void *im, char t,
                     uint32_t M, SizePI s, uint32_t P, const double *scales, const double *sig, const double *wts,
                     const double *targets, double error, int allowNeg, double *meanError) {
  size_t n = npix(s);
  double *S = malloc(sizeof(double) * (M * P + 1)), *G = malloc(sizeof(double) * (M * M + 1)), *Ginv = malloc(sizeof(double) * (M * M + 1));
  double *y = malloc(sizeof(double) * (P + 1)), *b = malloc(sizeof(double) * (M + 1)), *c = malloc(sizeof(double) * (M + 1));
  double *z = malloc(sizeof(double) * (M + 1)), *wv = malloc(sizeof(double) * (M + 1)), *A = malloc(sizeof(double) * (M * M + 1));
  double *r = malloc(sizeof(double) * (M + 1));
  int *idx = malloc(sizeof(int) * (M + 1)), *act = malloc(sizeof(int) * (M + 1));
  double wsum = 0, errAcc = 0;
  for (uint32_t p = 0; p < P; p++) wsum += wts[p];
  for (uint32_t m = 0; m < M; m++)
    for (uint32_t p = 0; p < P; p++) {
      S[m * P + p] = ((double)spectra[m * P + p] + targets[1 + m]) * sig[m * P + p];
      if (scaledSpectra) scaledSpectra[m * P + p] = (float)S[m * P + p];
    }
  for (uint32_t i = 0; i < M; i++)
    for (uint32_t j = 0; j < M; j++) {
      double acc = 0;
      for (uint32_t p = 0; p < P; p++) acc += wts[p] * S[i * P + p] * S[j * P + p];
      G[i * M + j] = acc;
    }
  /* The inverse of G, column by column; failure means no unique fit. */
  int ok = 1;
  for (uint32_t j = 0; j < M && ok; j++) {
    memcpy(A, G, sizeof(double) * M * M);
    for (uint32_t i = 0; i < M; i++) r[i] = i == j;
    ok = solve_sym(A, r, (int)M);
    for (uint32_t i = 0; i < M; i++) Ginv[i * M + j] = r[i];
  }
  for (size_t i = 0; i < n; i++) {
    for (uint32_t p = 0; p < P; p++) y[p] = (read_px(im, t, i * P + p) + targets[0]) * scales[p];
    for (uint32_t m = 0; m < M; m++) {
      double acc = 0;
      for (uint32_t p = 0; p < P; p++) acc += wts[p] * S[m * P + p] * y[p];
      b[m] = acc;
    }
    if (!ok) for (uint32_t m = 0; m < M; m++) c[m] = 0;
    else {
      for (uint32_t m = 0; m < M; m++) {
        double acc = 0;
        for (uint32_t j = 0; j < M; j++) acc += Ginv[m * M + j] * b[j];
        c[m] = acc;
      }
      int neg = 0;
      for (uint32_t m = 0; m < M; m++) if (c[m] < 0) neg = 1;
      if (!allowNeg && neg) nnls(G, b, (int)M, error, c, z, wv, A, r, idx, act);
    }
    double se = 0, su = 0;
    for (uint32_t p = 0; p < P; p++) {
      double f = 0;
      for (uint32_t m = 0; m < M; m++) f += c[m] * S[m * P + p];
      double res = y[p] - f;
      if (fitError) fitError[i * P + p] = (float)res;
      se += wts[p] * res * res; su += res * res;
    }
    errAcc += wsum > 0 ? sqrt(se / wsum) : (P ? sqrt(su / P) : 0);
    for (uint32_t m = 0; m < M; m++) out[i * M + m] = (float)c[m];
  }
  if (meanError) *meanError = n ? errAcc / n : 0;
  free(S); free(G); free(Ginv); free(y); free(b); free(c); free(z); free(wv); free(A); free(r); free(idx); free(act);
  return ok;
}
UNMIXFIT(B) UNMIXFIT(W) UNMIXFIT(F)
