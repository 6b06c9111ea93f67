/* Stand-in for the outside SMIL morphology library ("SmilNative"): the four dilation and four
 * erosion calls that Cyvirel.ImageMath.Morphology (017) imports. Real grey-level dilation/erosion.
 *
 * Dilate<T>/Erode<T>(out, in, size, radius, se): the structuring element se (MORPHO_SE: 0 Disc,
 * 1 Hex, 2 Hex0, 3 Box, 4 Box0, 5 Cross, 6 HorLine, 7 VertLine) is applied `radius` times, as SMIL
 * does for an element of size n. Box is the 3x3 square, Cross the centre and its 4 neighbours,
 * HorLine/VertLine the centre and its 2 horizontal/vertical neighbours, Hex the centre and its 6
 * neighbours on a hexagonal grid whose odd rows are shifted right by half a pixel; Box0 and Hex0
 * leave out the centre. Disc is the union of Box and Cross steps alternating (an octagon). Pixels
 * outside the image take no part. Images are row-major, one value per pixel; cdecl. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int Width, Height; } SizePI;
typedef struct { int dx, dy; } Off;

/* Offsets of an element for a pixel on row y (hexagonal elements depend on the row parity). */
static int se_offsets(unsigned se, int y, int step, Off *o) {
  static const Off box[] = {{0,0},{-1,-1},{0,-1},{1,-1},{-1,0},{1,0},{-1,1},{0,1},{1,1}};
  static const Off cross[] = {{0,0},{0,-1},{-1,0},{1,0},{0,1}};
  static const Off hor[] = {{0,0},{-1,0},{1,0}}, ver[] = {{0,0},{0,-1},{0,1}};
  static const Off hexEven[] = {{0,0},{-1,0},{1,0},{-1,-1},{0,-1},{-1,1},{0,1}};
  static const Off hexOdd[] = {{0,0},{-1,0},{1,0},{0,-1},{1,-1},{0,1},{1,1}};
  const Off *src; int n;
  switch (se) {
    case 0: if (step & 1) { src = cross; n = 5; } else { src = box; n = 9; } break;
    case 1: case 2: src = (y & 1) ? hexOdd : hexEven; n = 7; break;
    case 3: case 4: src = box; n = 9; break;
    case 5: src = cross; n = 5; break;
    case 6: src = hor; n = 3; break;
    case 7: src = ver; n = 3; break;
    default: src = box; n = 9; break;
  }
  int skipCentre = se == 2 || se == 4;
  int k = 0;
  for (int i = skipCentre ? 1 : 0; i < n; i++) o[k++] = src[i];
  return k;
}

#define MORPH(T, N) \
  static void morph##N(T *out, const T *in, SizePI s, unsigned radius, unsigned se, int dilate) { \
    int w = s.Width, h = s.Height; \
    size_t n = (w > 0 && h > 0) ? (size_t)w * h : 0; \
    if (n == 0) return; \
    T *cur = malloc(sizeof(T) * n), *nxt = malloc(sizeof(T) * n); \
    memcpy(cur, in, sizeof(T) * n); \
    Off o[9]; \
    for (unsigned step = 0; step < radius; step++) { \
      for (int y = 0; y < h; y++) { \
        int k = se_offsets(se, y, (int)step, o); \
        for (int x = 0; x < w; x++) { \
          int any = 0; T b = cur[(size_t)y * w + x]; \
          for (int i = 0; i < k; i++) { \
            int xx = x + o[i].dx, yy = y + o[i].dy; \
            if (xx < 0 || xx >= w || yy < 0 || yy >= h) continue; \
            T v = cur[(size_t)yy * w + xx]; \
            if (!any || (dilate ? v > b : v < b)) b = v; \
            any = 1; } \
          nxt[(size_t)y * w + x] = b; } } \
      T *t = cur; cur = nxt; nxt = t; } \
    memcpy(out, cur, sizeof(T) * n); \
    free(cur); free(nxt); } \
  void Dilate##N(T *out, const T *in, SizePI s, unsigned radius, unsigned se) { morph##N(out, in, s, radius, se, 1); } \
  void Erode##N(T *out, const T *in, SizePI s, unsigned radius, unsigned se) { morph##N(out, in, s, radius, se, 0); }
MORPH(uint8_t, B) MORPH(uint16_t, W) MORPH(int32_t, I) MORPH(uint32_t, U)
