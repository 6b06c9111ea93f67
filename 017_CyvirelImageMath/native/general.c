/* General: copy/convert, planes, masks, regions, pixel lists. */
#include "imagemath.h"

typedef struct { int X, Y; } DrawingPoint; /* System.Drawing.Point */

/* CopyImage<in><out>: per-element conversion, rounded and saturated to the output type. */
#define COPY(A, B) \
  EXPORT void CopyImage##A##B(T_##B *out, const T_##A *in, SizePI s, uint32_t layers) { \
    size_t n = npix(s) * layers; \
    for (size_t i = 0; i < n; i++) out[i] = sat_##B((double)in[i]); }
#define COPY_FROM(A) COPY(A,B) COPY(A,W) COPY(A,S) COPY(A,I) COPY(A,U) COPY(A,F) COPY(A,D)
ALL_TYPES(COPY_FROM)

/* Planes of a cube with interleaved layers. */
#define PLANES(T) \
  EXPORT void ExtractPlane##T(T_##T *plane, const T_##T *cube, SizePI s, uint32_t layers, uint32_t ndx) { \
    size_t n = npix(s); \
    if (ndx >= layers) return; \
    for (size_t i = 0; i < n; i++) plane[i] = cube[i * layers + ndx]; } \
  EXPORT void InsertPlane##T(T_##T *cube, const T_##T *plane, SizePI s, uint32_t layers, uint32_t ndx) { \
    size_t n = npix(s); \
    if (ndx >= layers) return; \
    for (size_t i = 0; i < n; i++) cube[i * layers + ndx] = plane[i]; } \
  /* Layer l of the output cube comes from planes[l]. */ \
  EXPORT void CubeFromPlanes##T(T_##T *cube, T_##T *const *planes, SizePI s, uint32_t layers) { \
    size_t n = npix(s); \
    for (uint32_t l = 0; l < layers; l++) \
      for (size_t i = 0; i < n; i++) cube[i * layers + l] = planes[l][i]; } \
  /* Output layer k is input layer ndx[k], for k < nOut. */ \
  EXPORT void ExtractCube##T(T_##T *out, const T_##T *in, SizePI s, uint32_t layers, uint32_t nOut, const int32_t *ndx) { \
    size_t n = npix(s); \
    for (uint32_t k = 0; k < nOut; k++) { \
      if (ndx[k] < 0 || (uint32_t)ndx[k] >= layers) continue; \
      for (size_t i = 0; i < n; i++) out[i * nOut + k] = in[i * layers + ndx[k]]; } }
PLANES(B) PLANES(W) PLANES(S) PLANES(F)

/* SetAllMask: val where the mask is nonzero (zero when invert); a null mask selects every pixel.
 */
#define SETALL(T) \
  EXPORT void SetAllMask##T(T_##T *im, const uint8_t *mask, SizePI s, T_##T val, int invert) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) \
      if (mask == NULL || ((mask[i] != 0) != (invert != 0))) im[i] = val; } \
  EXPORT void SetAllRegion##T(T_##T *im, SizePI s, RectanglePI r, T_##T val) { \
    if (!clip_rect(&r, s)) return; \
    for (int y = r.Y; y < r.Y + r.Height; y++) \
      for (int x = r.X; x < r.X + r.Width; x++) im[(size_t)y * s.Width + x] = val; }
SETALL(B) SETALL(W) SETALL(I) SETALL(U) SETALL(F)

/* Cube forms: layer l of a selected pixel gets vals[l]. */
#define SETALLCUBE(T) \
  EXPORT void SetAllMaskCube##T(T_##T *im, const uint8_t *mask, SizePI s, uint32_t layers, const T_##T *vals, int invert) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) \
      if (mask == NULL || ((mask[i] != 0) != (invert != 0))) \
        for (uint32_t l = 0; l < layers; l++) im[i * layers + l] = vals[l]; } \
  EXPORT void SetAllRegionCube##T(T_##T *im, SizePI s, uint32_t layers, RectanglePI r, const T_##T *vals) { \
    if (!clip_rect(&r, s)) return; \
    for (int y = r.Y; y < r.Y + r.Height; y++) \
      for (int x = r.X; x < r.X + r.Width; x++) \
        for (uint32_t l = 0; l < layers; l++) im[((size_t)y * s.Width + x) * layers + l] = vals[l]; }
SETALLCUBE(B) SETALLCUBE(W) SETALLCUBE(F)

/* Zero the outermost rows and columns. */
EXPORT void ClearPerimeterB(uint8_t *mask, SizePI s) {
  if (npix(s) == 0) return;
  for (int x = 0; x < s.Width; x++) { mask[x] = 0; mask[(size_t)(s.Height - 1) * s.Width + x] = 0; }
  for (int y = 0; y < s.Height; y++) { mask[(size_t)y * s.Width] = 0; mask[(size_t)y * s.Width + s.Width - 1] = 0; }
}

/* 3-layer images: layers 0 and 2 trade places (in and out may be the same buffer). */
#define SWAPRB(T) \
  EXPORT void SwapRedAndBlue##T##T(T_##T *out, const T_##T *in, SizePI s) { \
    size_t n = npix(s); \
    for (size_t i = 0; i < n; i++) { \
      T_##T r = in[3 * i], g = in[3 * i + 1], b = in[3 * i + 2]; \
      out[3 * i] = b; out[3 * i + 1] = g; out[3 * i + 2] = r; } }
SWAPRB(B) SWAPRB(W)

/* Coordinates of the nonzero mask pixels, in row-major scan order. */
EXPORT void PixelsFromMask(DrawingPoint *pixels, const uint8_t *mask, SizePI s) {
  size_t k = 0;
  for (int y = 0; y < s.Height; y++)
    for (int x = 0; x < s.Width; x++)
      if (mask[(size_t)y * s.Width + x]) { pixels[k].X = x; pixels[k].Y = y; k++; }
}

/* Sets the listed pixels (those inside the image) to val; other pixels are left as they are. */
EXPORT void AssignValueToPixels(uint8_t *im, SizePI s, const DrawingPoint *pixels, uint32_t n, uint8_t val) {
  for (uint32_t k = 0; k < n; k++)
    if (pixels[k].X >= 0 && pixels[k].X < s.Width && pixels[k].Y >= 0 && pixels[k].Y < s.Height)
      im[(size_t)pixels[k].Y * s.Width + pixels[k].X] = val;
}

/* A mask of size s that is maskSetVal at the listed pixels and 0 elsewhere. */
EXPORT void MaskFromPixels(uint8_t *mask, SizePI s, const DrawingPoint *pixels, uint32_t n, uint8_t val) {
  memset(mask, 0, npix(s));
  AssignValueToPixels(mask, s, pixels, n, val);
}

/* InsertRegion: the inSize image (same layer count as the output) goes to the output with its
 * top-left corner at origin, clipped to the output. With a mask (inSize, one per pixel) only
 * masked pixels are copied; with insertOnly only input pixels that differ from bkgVal are. */
#define INSREG(T, BK) \
  EXPORT void InsertRegion##T(T_##T *out, const T_##T *in, SizePI outSize, uint32_t layers, SizePI inSize, \
                              PointPI org, const uint8_t *mask, int insertOnly, BK bkgVal) { \
    for (int y = 0; y < inSize.Height; y++) { \
      int oy = y + org.Y; \
      if (oy < 0 || oy >= outSize.Height) continue; \
      for (int x = 0; x < inSize.Width; x++) { \
        int ox = x + org.X; \
        size_t ii = (size_t)y * inSize.Width + x; \
        if (ox < 0 || ox >= outSize.Width || !in_mask(mask, ii)) continue; \
        for (uint32_t l = 0; l < layers; l++) { \
          T_##T v = in[ii * layers + l]; \
          if (insertOnly && v == (T_##T)bkgVal) continue; \
          out[((size_t)oy * outSize.Width + ox) * layers + l] = v; } } } }
INSREG(B, uint8_t) INSREG(W, uint16_t) INSREG(S, uint16_t) INSREG(F, float) INSREG(I, int32_t) INSREG(U, uint32_t)
