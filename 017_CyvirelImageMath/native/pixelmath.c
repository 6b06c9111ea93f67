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
