/* ImageMathNative: the native pixel routines behind Cyvirel.ImageMath (017).
 *
 * Conventions shared with the C# declarations:
 *  - every export is cdecl (the default on Linux);
 *  - images are row-major [row, col] or [row, col, layer] arrays, layers interleaved, so pixel
 *    (x, y) of layer l is at ((y * width) + x) * layers + l;
 *  - SizePI, PointPI, RectanglePI (and FPointPI) are passed by value as the structs below;
 *  - a C# bool without MarshalAs is a 4-byte int;
 *  - type letters: B uint8, W uint16, S int16, I int32, U uint32, F float, D double.
 * Integer results are rounded to nearest and saturated to the target type unless a routine says
 * otherwise.
 */
#ifndef IMAGEMATH_H
#define IMAGEMATH_H

#include <stdint.h>
#include <stddef.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct { int Width, Height; } SizePI;
typedef struct { int X, Y; } PointPI;
typedef struct { float X, Y; } FPointPI;
typedef struct { int X, Y, Width, Height; } RectanglePI;

typedef uint8_t  T_B;
typedef uint16_t T_W;
typedef int16_t  T_S;
typedef int32_t  T_I;
typedef uint32_t T_U;
typedef float    T_F;
typedef double   T_D;

/* Lowest and highest value of each type, as doubles. */
#define LO_B 0.0
#define HI_B 255.0
#define LO_W 0.0
#define HI_W 65535.0
#define LO_S (-32768.0)
#define HI_S 32767.0
#define LO_I (-2147483648.0)
#define HI_I 2147483647.0
#define LO_U 0.0
#define HI_U 4294967295.0
#define LO_F (-3.402823466e38)
#define HI_F 3.402823466e38
#define LO_D (-1.7976931348623157e308)
#define HI_D 1.7976931348623157e308
#define ISINT_B 1
#define ISINT_W 1
#define ISINT_S 1
#define ISINT_I 1
#define ISINT_U 1
#define ISINT_F 0
#define ISINT_D 0

/* sat_T(v): v rounded (integer types) and clamped into type T. NaN gives 0. */
#define DEF_SAT(T) \
  static inline T_##T sat_##T(double v) { \
    if (v != v) return (T_##T)0; \
    if (ISINT_##T) v = floor(v + 0.5); \
    if (v < LO_##T) v = LO_##T; \
    if (v > HI_##T) v = HI_##T; \
    return (T_##T)v; }
DEF_SAT(B) DEF_SAT(W) DEF_SAT(S) DEF_SAT(I) DEF_SAT(U) DEF_SAT(F) DEF_SAT(D)

/* trunc_T(v): like sat_T but truncating toward zero instead of rounding. */
#define DEF_TRUNC(T) \
  static inline T_##T trunc_##T(double v) { \
    if (v != v) return (T_##T)0; \
    if (ISINT_##T) v = trunc(v); \
    if (v < LO_##T) v = LO_##T; \
    if (v > HI_##T) v = HI_##T; \
    return (T_##T)v; }
DEF_TRUNC(B) DEF_TRUNC(W) DEF_TRUNC(S) DEF_TRUNC(I) DEF_TRUNC(U) DEF_TRUNC(F) DEF_TRUNC(D)

static inline double clampd(double v, double lo, double hi) { return v < lo ? lo : (v > hi ? hi : v); }
static inline size_t npix(SizePI s) { return (s.Width > 0 && s.Height > 0) ? (size_t)s.Width * (size_t)s.Height : 0; }
static inline int in_mask(const uint8_t *mask, size_t i) { return mask == NULL || mask[i] != 0; }

/* Clip rectangle r to an image of size s; returns 0 when nothing is left. */
static inline int clip_rect(RectanglePI *r, SizePI s) {
  int x0 = r->X < 0 ? 0 : r->X, y0 = r->Y < 0 ? 0 : r->Y;
  int x1 = r->X + r->Width, y1 = r->Y + r->Height;
  if (x1 > s.Width) x1 = s.Width;
  if (y1 > s.Height) y1 = s.Height;
  r->X = x0; r->Y = y0; r->Width = x1 - x0; r->Height = y1 - y0;
  return r->Width > 0 && r->Height > 0;
}

/* Type lists for instantiating one generic body per pixel type. */
#define ALL_TYPES(X) X(B) X(W) X(S) X(I) X(U) X(F) X(D)

/* cmp_T: qsort/bsearch comparators. */
#define CMP(T) \
  static inline int cmp_##T(const void *a, const void *b) { \
    T_##T x = *(const T_##T *)a, y = *(const T_##T *)b; return (x > y) - (x < y); }
ALL_TYPES(CMP)

#endif
