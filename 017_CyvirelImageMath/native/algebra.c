/* Algebra: vectors and small dense matrices (row-major). */
#include "imagemath.h"

#define VEC(T) \
  EXPORT T_##T DotProduct##T(const T_##T *a, const T_##T *b, uint32_t n) { \
    double acc = 0; \
    for (uint32_t i = 0; i < n; i++) acc += (double)a[i] * (double)b[i]; \
    return (T_##T)acc; } \
  /* sum[i] += sum over the nVecs consecutive vectors of length len starting at vecs. */ \
  EXPORT void VectorSum##T(T_##T *sum, const T_##T *vecs, uint32_t len, uint32_t nVecs) { \
    for (uint32_t k = 0; k < nVecs; k++) \
      for (uint32_t i = 0; i < len; i++) sum[i] += vecs[(size_t)k * len + i]; } \
  /* result = m0 (r x n) times m1 (n x c). */ \
  EXPORT void MatrixMultiply##T(const T_##T *m0, const T_##T *m1, T_##T *res, uint32_t r, uint32_t n, uint32_t c) { \
    for (uint32_t i = 0; i < r; i++) \
      for (uint32_t j = 0; j < c; j++) { \
        double acc = 0; \
        for (uint32_t k = 0; k < n; k++) acc += (double)m0[(size_t)i * n + k] * m1[(size_t)k * c + j]; \
        res[(size_t)i * c + j] = (T_##T)acc; } } \
  /* result = a scaled to unit length: norm 0 chessboard (max |a|), 1 Manhattan, 2 Euclidean; \
   * a zero vector is copied unchanged. */ \
  EXPORT void NormalizeLength##T(const T_##T *a, T_##T *res, uint32_t n, int norm) { \
    double len = 0; \
    for (uint32_t i = 0; i < n; i++) { \
      double v = fabs((double)a[i]); \
      if (norm == 0) { if (v > len) len = v; } else if (norm == 1) len += v; else len += v * v; } \
    if (norm == 2) len = sqrt(len); \
    for (uint32_t i = 0; i < n; i++) res[i] = (T_##T)(len > 0 ? a[i] / len : a[i]); }
VEC(D) VEC(F)
EXPORT int32_t DotProductI(const int32_t *a, const int32_t *b, uint32_t n) {
  int64_t acc = 0;
  for (uint32_t i = 0; i < n; i++) acc += (int64_t)a[i] * b[i];
  return (int32_t)acc;
}

EXPORT void ElementProduct(const double *a, const double *b, double *r, uint32_t n) { for (uint32_t i = 0; i < n; i++) r[i] = a[i] * b[i]; }
EXPORT void ElementProductF(const float *a, const float *b, float *r, uint32_t n) { for (uint32_t i = 0; i < n; i++) r[i] = a[i] * b[i]; }

/* result (nRows) = m (nRows x nCols) times v (nCols). The C# side declares this symbol for double
 * and for float; the double form is the one exported under this name, the float form is
 * MatrixVectorMultiplyF. */
EXPORT void MatrixVectorMultiply(const double *m, const double *v, double *r, uint32_t nCols, uint32_t nRows) {
  for (uint32_t i = 0; i < nRows; i++) {
    double acc = 0;
    for (uint32_t j = 0; j < nCols; j++) acc += m[(size_t)i * nCols + j] * v[j];
    r[i] = acc;
  }
}
EXPORT void MatrixVectorMultiplyF(const float *m, const float *v, float *r, uint32_t nCols, uint32_t nRows) {
  for (uint32_t i = 0; i < nRows; i++) {
    double acc = 0;
    for (uint32_t j = 0; j < nCols; j++) acc += (double)m[(size_t)i * nCols + j] * v[j];
    r[i] = (float)acc;
  }
}

/* cov[i * stride + j] += sum over rows r of (a[r, i] - mean[i]) * (a[r, j] - mean[j]). */
EXPORT void AccumulateCovariance(double *cov, const double *a, const double *mean, uint32_t stride, uint32_t nCols, uint32_t nRows) {
  for (uint32_t r = 0; r < nRows; r++)
    for (uint32_t i = 0; i < nCols; i++) {
      double di = a[(size_t)r * nCols + i] - mean[i];
      for (uint32_t j = 0; j < nCols; j++) cov[(size_t)i * stride + j] += di * (a[(size_t)r * nCols + j] - mean[j]);
    }
}

/* Symmetric eigen-decomposition by cyclic Jacobi rotations. Eigenvalues descending; eigenvector k
 * is column k of evec (n x n). cov is overwritten. */
EXPORT void EigenStatesAndValues(double *a, double *eval, double *evec, uint32_t n) {
  for (uint32_t i = 0; i < n; i++)
    for (uint32_t j = 0; j < n; j++) evec[(size_t)i * n + j] = i == j;
  for (int sweep = 0; sweep < 100; sweep++) {
    double off = 0;
    for (uint32_t p = 0; p < n; p++)
      for (uint32_t q = p + 1; q < n; q++) off += a[(size_t)p * n + q] * a[(size_t)p * n + q];
    if (off < 1e-30) break;
    for (uint32_t p = 0; p < n; p++)
      for (uint32_t q = p + 1; q < n; q++) {
        double apq = a[(size_t)p * n + q];
        if (fabs(apq) < 1e-300) continue;
        double theta = (a[(size_t)q * n + q] - a[(size_t)p * n + p]) / (2 * apq);
        double t = (theta >= 0 ? 1 : -1) / (fabs(theta) + sqrt(theta * theta + 1));
        double c = 1 / sqrt(t * t + 1), s = t * c;
        for (uint32_t k = 0; k < n; k++) {
          double akp = a[(size_t)k * n + p], akq = a[(size_t)k * n + q];
          a[(size_t)k * n + p] = c * akp - s * akq; a[(size_t)k * n + q] = s * akp + c * akq;
        }
        for (uint32_t k = 0; k < n; k++) {
          double apk = a[(size_t)p * n + k], aqk = a[(size_t)q * n + k];
          a[(size_t)p * n + k] = c * apk - s * aqk; a[(size_t)q * n + k] = s * apk + c * aqk;
        }
        for (uint32_t k = 0; k < n; k++) {
          double vkp = evec[(size_t)k * n + p], vkq = evec[(size_t)k * n + q];
          evec[(size_t)k * n + p] = c * vkp - s * vkq; evec[(size_t)k * n + q] = s * vkp + c * vkq;
        }
      }
  }
  for (uint32_t i = 0; i < n; i++) eval[i] = a[(size_t)i * n + i];
  for (uint32_t i = 0; i < n; i++) { /* selection sort, descending, columns follow */
    uint32_t b = i;
    for (uint32_t j = i + 1; j < n; j++) if (eval[j] > eval[b]) b = j;
    if (b == i) continue;
    double t = eval[i]; eval[i] = eval[b]; eval[b] = t;
    for (uint32_t k = 0; k < n; k++) { t = evec[(size_t)k * n + i]; evec[(size_t)k * n + i] = evec[(size_t)k * n + b]; evec[(size_t)k * n + b] = t; }
  }
}

/* Moore-Penrose pseudo-inverse of the n x n matrix (rows lda apart), in place: one-sided Jacobi
 * SVD A = U S V^T, then A+ = V S+ U^T, singular values below n * eps * max dropped. */
static void pinv(double *m, int n, int lda) {
  size_t nn = (size_t)n * n;
  double *u = malloc(sizeof(double) * nn), *v = malloc(sizeof(double) * nn), *sv = malloc(sizeof(double) * n);
  for (int i = 0; i < n; i++)
    for (int j = 0; j < n; j++) { u[(size_t)i * n + j] = m[(size_t)i * lda + j]; v[(size_t)i * n + j] = i == j; }
  for (int sweep = 0; sweep < 100; sweep++) {
    double rot = 0;
    for (int p = 0; p < n; p++)
      for (int q = p + 1; q < n; q++) {
        double al = 0, be = 0, ga = 0;
        for (int k = 0; k < n; k++) {
          double up = u[(size_t)k * n + p], uq = u[(size_t)k * n + q];
          al += up * up; be += uq * uq; ga += up * uq;
        }
        if (fabs(ga) <= 1e-15 * sqrt(al * be) || ga == 0) continue;
        rot += 1;
        double zeta = (be - al) / (2 * ga), t = (zeta >= 0 ? 1 : -1) / (fabs(zeta) + sqrt(1 + zeta * zeta));
        double c = 1 / sqrt(1 + t * t), s = c * t;
        for (int k = 0; k < n; k++) {
          double up = u[(size_t)k * n + p], uq = u[(size_t)k * n + q];
          u[(size_t)k * n + p] = c * up - s * uq; u[(size_t)k * n + q] = s * up + c * uq;
          double vp = v[(size_t)k * n + p], vq = v[(size_t)k * n + q];
          v[(size_t)k * n + p] = c * vp - s * vq; v[(size_t)k * n + q] = s * vp + c * vq;
        }
      }
    if (rot == 0) break;
  }
  double smax = 0;
  for (int j = 0; j < n; j++) {
    double s = 0;
    for (int k = 0; k < n; k++) s += u[(size_t)k * n + j] * u[(size_t)k * n + j];
    sv[j] = sqrt(s);
    if (sv[j] > smax) smax = sv[j];
  }
  double tol = n * 2.2e-16 * smax;
  for (int i = 0; i < n; i++)
    for (int j = 0; j < n; j++) {
      double acc = 0; /* (V S+ U^T)[i, j] = sum_k v[i,k] / s_k^2 * u[j,k] (u columns are U * s) */
      for (int k = 0; k < n; k++) if (sv[k] > tol) acc += v[(size_t)i * n + k] * u[(size_t)j * n + k] / (sv[k] * sv[k]);
      m[(size_t)i * lda + j] = acc;
    }
  free(u); free(v); free(sv);
}
EXPORT void PseudoInvertD(double *m, double *work, int n, int lda) { (void)work; if (n > 0) pinv(m, n, lda); }
EXPORT void PseudoInvertF(float *m, float *work, int n, int lda) {
  (void)work;
  if (n <= 0) return;
  double *d = malloc(sizeof(double) * (size_t)n * n);
  for (int i = 0; i < n; i++) for (int j = 0; j < n; j++) d[(size_t)i * n + j] = m[(size_t)i * lda + j];
  pinv(d, n, n);
  for (int i = 0; i < n; i++) for (int j = 0; j < n; j++) m[(size_t)i * lda + j] = (float)d[(size_t)i * n + j];
  free(d);
}
