using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Cyvirel.ImageMath.Impl;
using FenteRia;

namespace Cyvirel.ImageMath
{
   using Util = Cyvirel.ImageMath.Impl.Util;

   /// <summary>
   /// Provides some nonlinear filters.
   /// </summary>
   public static class NonlinearFilters
   {
      #region Dllimports
            /// <summary>
            /// The native library exports these entry points with the cdecl convention, so every
            /// declaration here has to keep CallingConvention.Cdecl and the exact parameter order
            /// and types. Otherwise the stack is left unbalanced after the call. The suffix B, W,
            /// I, U or F selects byte, UInt16, Int32, UInt32 or float pixels.
            /// </summary>
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void RankOrderFilterB(byte* filtered, byte* image, SizePI imSize, Int32 radius, float rank, int doDisc);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void RankOrderFilterW(UInt16* filtered, UInt16* image, SizePI imSize, Int32 radius, float rank, int doDisc);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void RankOrderFilterI(Int32* filtered, Int32* image, SizePI imSize, Int32 radius, float rank, int doDisc);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void RankOrderFilterU(UInt32* filtered, UInt32* image, SizePI imSize, Int32 radius, float rank, int doDisc);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void RankOrderFilterF(float* filtered, float* image, SizePI imSize, Int32 radius, float rank, int doDisc);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void DilateBoxInPlaceB(byte* image, SizePI imSize);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void DilateBoxInPlaceW(UInt16* image, SizePI imSize);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void DilateBoxInPlaceF(float* image, SizePI imSize);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void ErodeBoxInPlaceW(UInt16* image, SizePI imSize);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void ErodeBoxInPlaceF(float* image, SizePI imSize);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void ModeW(UInt16* modeIm, UInt16* image, SizePI imSize, UInt16 bkVal, int size, int useDisk);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void ModeU(UInt32* modeIm, UInt32* image, SizePI imSize, UInt32 bkVal, int size, int useDisk);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void FastMedianFilterW(UInt16* median, UInt16* image, SizePI imSize, Int32 radius);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void FastMedianFilterF(float* median, float* image, SizePI imSize, Int32 radius);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void RankedLayerB(byte* ranked, byte* cube, SizePI imSize, UInt32 rank, UInt32 numLayers);
            [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe void RankedLayerW(UInt16* ranked, UInt16* cube, SizePI imSize, UInt32 rank, UInt32 numLayers);
      #endregion

      /// <overloads>Gives the pixel that whose rank is <paramref name="rank"/> percent higher than the value of every pixel
      /// inside the disk structuring element.
      /// </overloads>
      /// <summary>Gives the pixel that whose rank is <paramref name="rank"/> percent higher than the value of every pixel
      /// inside the disk structuring element.
      /// </summary>
      /// <param name="filtered">Output image. Can be equal to the same object as <paramref name="image"/>.</param>
      /// <param name="image">An image of type <see cref="Byte"/>, <see cref="UInt16"/>, <see cref="Int32"/>, 
      /// <see cref="UInt32"/> or <see cref="Single"/>.</param>
      /// <param name="radius">Radius of the structuring element (disk), including the center point.</param>
      /// <param name="rank">Relative rank, in percent. 0: the minimum in the window; 100: the maximum, 50: the median.</param>
         /// <remarks>The boundary is handled by considering all nonexisting pixels outside the boundary to have an intensity of -inf.</remarks>
      public static void DiscRankOrder(ref byte[,] filtered, byte[,] image, int radius, float rank)
      {
         doRankOrderFilter(ref filtered, image, radius, rank, true);
      }

      /// <summary>Gives the pixel that whose rank is <paramref name="rank"/> percent higher than the value of every pixel
      /// inside the disk structuring element.
      /// </summary>
      /// <param name="filtered">Output image. Can be equal to the same object as <paramref name="image"/>.</param>
      /// <param name="image">An image of type <see cref="Byte"/>, <see cref="UInt16"/>, <see cref="Int32"/>, 
      /// <see cref="UInt32"/> or <see cref="Single"/>.</param>
      /// <param name="radius">Radius of the structuring element (disk), including the center point.</param>
      /// <param name="rank">Relative rank, in percent. 0: the minimum in the window; 100: the maximum, 50: the median.</param>
         /// <remarks>The boundary is handled by considering all nonexisting pixels outside the boundary to have an intensity of -inf.</remarks>
      public static void DiscRankOrder(ref ushort[,] filtered, ushort[,] image, int radius, float rank)
      {
         doRankOrderFilter(ref filtered, image, radius, rank, true);
      }

      /// <summary>
      /// Overload that rank orders an image word (<see cref="UInt16"/>) to rank order in a disc.</summary>
      /// <param name="filtered">Output filtered image.</param>
      /// <param name="image">Input image.</param>
      /// <param name="imSize">Image size.</param>
      /// <param name="radius">Disc radius.</param>
      /// <param name="rank">Relative rank, in percent. 0: the minimum in the window; 100: the maximum, 50: the median.</param>
      public static void DiscRankOrderWord(ref byte[] filtered, byte[] image, Size imSize, int radius, float rank)
      {
         doRankOrderFilter(ref filtered, image, imSize, radius, rank, true);
      }

      /// <summary>Gives the pixel that whose rank is <paramref name="rank"/> percent higher than the value of every pixel
      /// inside the disk structuring element.
      /// </summary>
      /// <param name="filtered">Output image. Can be equal to the same object as <paramref name="image"/>.</param>
      /// <param name="image">An image of type <see cref="Byte"/>, <see cref="UInt16"/>, <see cref="Int32"/>, 
      /// <see cref="UInt32"/> or <see cref="Single"/>.</param>
      /// <param name="radius">Radius of the structuring element (disk), including the center point.</param>
      /// <param name="rank">Relative rank, in percent. 0: the minimum in the window; 100: the maximum, 50: the median.</param>
         /// <remarks>The boundary is handled by considering all nonexisting pixels outside the boundary to have an intensity of -inf.</remarks>
      public static void DiscRankOrder(ref Int32[,] filtered, Int32[,] image, int radius, float rank)
      {
         doRankOrderFilter(ref filtered, image, radius, rank, true);
      }

      /// <summary>Gives the pixel that whose rank is <paramref name="rank"/> percent higher than the value of every pixel
      /// inside the disk structuring element.
      /// </summary>
      /// <param name="filtered">Output image. Can be equal to the same object as <paramref name="image"/>.</param>
      /// <param name="image">An image of type <see cref="Byte"/>, <see cref="UInt16"/>, <see cref="Int32"/>, 
      /// <see cref="UInt32"/> or <see cref="Single"/>.</param>
      /// <param name="radius">Radius of the structuring element (disk), including the center point.</param>
      /// <param name="rank">Relative rank, in percent. 0: the minimum in the window; 100: the maximum, 50: the median.</param>
         /// <remarks>The boundary is handled by considering all nonexisting pixels outside the boundary to have an intensity of -inf.</remarks>
      public static void DiscRankOrder(ref UInt32[,] filtered, UInt32[,] image, int radius, float rank)
      {
         doRankOrderFilter(ref filtered, image, radius, rank, true);
      }

      /// <summary>Gives the pixel that whose rank is <paramref name="rank"/> percent higher than the value of every pixel
      /// inside the disk structuring element.
      /// </summary>
      /// <param name="filtered">Output image. Can be equal to the same object as <paramref name="image"/>.</param>
      /// <param name="image">An image of type <see cref="Byte"/>, <see cref="UInt16"/>, <see cref="Int32"/>, 
      /// <see cref="UInt32"/> or <see cref="Single"/>.</param>
      /// <param name="radius">Radius of the structuring element (disk), including the center point.</param>
      /// <param name="rank">Relative rank, in percent. 0: the minimum in the window; 100: the maximum, 50: the median.</param>
         /// <remarks>The boundary is handled by considering all nonexisting pixels outside the boundary to have an intensity of -inf.</remarks>
      public static void DiscRankOrder(ref float[,] filtered, float[,] image, int radius, float rank)
      {
         doRankOrderFilter(ref filtered, image, radius, rank, true);
      }


      /// <summary>Gives the pixel that whose rank is <paramref name="rank"/> percent higher than the value of every pixel
      /// inside the box shaped structuring element.
      /// </summary>
      /// <param name="filtered">Output image. Can be equal to the same object as <paramref name="image"/>.</param>
      /// <param name="image">An image of type <see cref="Byte"/>, <see cref="UInt16"/>, <see cref="Int32"/>, 
      /// <see cref="UInt32"/> or <see cref="Single"/>.</param>
      /// <param name="radius">Half the side of the box.</param>
      /// <param name="rank">Relative rank, in percent. 0: the minimum in the window; 100: the maximum, 50: the median.</param>
         /// <remarks>The boundary is handled by considering all nonexisting pixels outside the boundary to have an intensity of -inf.</remarks>
      public static void BoxRankOrder(ref byte[,] filtered, byte[,] image, int radius, float rank)
      {
         doRankOrderFilter(ref filtered, image, radius, rank, false);
      }

      /// <summary>Gives the pixel that whose rank is <paramref name="rank"/> percent higher than the value of every pixel
      /// inside the box shaped structuring element.
      /// </summary>
      /// <param name="filtered">Output image. Can be equal to the same object as <paramref name="image"/>.</param>
      /// <param name="image">An image of type <see cref="Byte"/>, <see cref="UInt16"/>, <see cref="Int32"/>, 
      /// <see cref="UInt32"/> or <see cref="Single"/>.</param>
      /// <param name="radius">Half the side of the box.</param>
      /// <param name="rank">Relative rank, in percent. 0: the minimum in the window; 100: the maximum, 50: the median.</param>
         /// <remarks>The boundary is handled by considering all nonexisting pixels outside the boundary to have an intensity of -inf.</remarks>
      public static void BoxRankOrder(ref ushort[,] filtered, ushort[,] image, int radius, float rank)
      {
         doRankOrderFilter(ref filtered, image, radius, rank, false);
      }

      /// <summary>
      /// Box rank order filtering of an image of type <see cref="UInt16"/> stored as a continguous byte array.
      /// </summary>
      /// <param name="filtered">Output filtered image.</param>
      /// <param name="image">Input image to filter.</param>
      /// <param name="imSize">Image size.</param>
      /// <param name="radius">Box radius.</param>
      /// <param name="rank">Relative rank, in percent. 0: the minimum in the window; 100: the maximum, 50: the median.</param>
      public static void BoxRankOrderWord(ref byte[] filtered, byte[] image, Size imSize, int radius, float rank)
      {
         doRankOrderFilter(ref filtered, image, imSize, radius, rank, false);
      }

      /// <summary>Gives the pixel that whose rank is <paramref name="rank"/> percent higher than the value of every pixel
      /// inside the box shaped structuring element.
      /// </summary>
      /// <param name="filtered">Output image. Can be equal to the same object as <paramref name="image"/>.</param>
      /// <param name="image">An image of type <see cref="Byte"/>, <see cref="UInt16"/>, <see cref="Int32"/>, 
      /// <see cref="UInt32"/> or <see cref="Single"/>.</param>
      /// <param name="radius">Half the side of the box.</param>
      /// <param name="rank">Relative rank, in percent. 0: the minimum in the window; 100: the maximum, 50: the median.</param>
         /// <remarks>The boundary is handled by considering all nonexisting pixels outside the boundary to have an intensity of -inf.</remarks>
      public static void BoxRankOrder(ref float[,] filtered, float[,] image, int radius, float rank)
      {
         doRankOrderFilter(ref filtered, image, radius, rank, false);
      }




      /// <summary>
      /// Validates the arguments, clamps the radius, and then either copies the image or hands the
      /// pinned buffers to the native byte filter. The native code receives the clamped radius,
      /// never the caller's value.
      /// </summary>
      private static unsafe void doRankOrderFilter(ref byte[,] filtered, byte[,] image, 
         int radius, float rank, bool doDisc)
      {
         InteropUtils.ValidateNotNull(image, "image", "Rank order filter");
         InteropUtils.ValidateNonNegative(radius, "radius", "Rank order filter");

         // The radius is capped at half the smaller image side. For a 7x10 image and a radius of
         // 5, r = min(5, 7 / 2) = min(5, 3) = 3. Radius 0 also gives r = 0, and so does any image
         // with a side of 1.
         int r = Math.Min(radius, Math.Min(image.Width(), image.Height()) / 2);
         // With r = 0 the result is the input itself. When the output is already the same array,
         // there is nothing to write, so the method returns before the output array is checked or
         // replaced.
         if (r == 0 && image == filtered)
            return;

         // The output has to be prepared before the copy and before pinning, because both steps
         // index filtered directly.
         Util.ValidateOutArray(ref filtered, image, true);
         // Buffer.BlockCopy counts bytes, not elements. For byte pixels the element count is also
         // the byte count.
         if (r == 0)
            Buffer.BlockCopy(image, 0, filtered, 0, filtered.Length);
         else
            fixed (byte* pFiltered = &filtered[0, 0], pImage = &image[0, 0])
               RankOrderFilterB(pFiltered, pImage, InteropUtils.Size(image), r, rank, InteropUtils.ToBoolPI(doDisc));
      }

      /// <summary>
      /// The same flow as the byte overload, routed to the UInt16 native filter.
      /// </summary>
      private static unsafe void doRankOrderFilter(ref ushort[,] filtered, ushort[,] image,
         int radius, float rank, bool doDisc)
      {
         InteropUtils.ValidateNotNull(image, "image", "Rank order filter");
         InteropUtils.ValidateNonNegative(radius, "radius", "Rank order filter");

         int r = Math.Min(radius, Math.Min(image.Width(), image.Height()) / 2);
         if (r == 0 && image == filtered)
            return;

         Util.ValidateOutArray(ref filtered, image, true);
         // Each UInt16 takes two bytes, so the byte count passed to BlockCopy is Length * 2. A 4x3
         // image copies 24 bytes.
         if (r == 0)
            Buffer.BlockCopy(image, 0, filtered, 0, filtered.Length*2);
         else
            fixed (ushort* pFiltered = &filtered[0, 0], pImage = &image[0, 0])
               RankOrderFilterW(pFiltered, pImage, InteropUtils.Size(image), r, rank, InteropUtils.ToBoolPI(doDisc));
      }

      /// <summary>
      /// A UInt16 image packed in a byte array, two bytes per pixel. The size cannot be read from a
      /// one-dimensional array, so it comes in through imSize and is checked against the length.
      /// </summary>
      private static unsafe void doRankOrderFilter(ref byte[] filtered, byte[] image, Size imSize,
         int radius, float rank, bool doDisc)
      {
         InteropUtils.ValidateNotNull(image, "image", "Rank order filter");
         InteropUtils.ValidateNonNegative(radius, "radius", "Rank order filter");
         // The buffer must hold exactly two bytes per pixel. A 4x3 image needs 4 * 3 * 2 = 24
         // bytes, and any other length is rejected before native code reads from it.
         if (image.Length != imSize.Width * imSize.Height * 2)
            throw new ArgumentException(
               "Inconsistency between image size and and number of elements in some word");

         // The clamp uses imSize because image.Length counts bytes, not pixels.
         var r = Math.Min(radius, Math.Min(imSize.Width, imSize.Height) / 2);
         if (r == 0 && image == filtered)
            return;

         Util.ValidateOutArray(ref filtered, image, true);
         // The buffer already holds bytes, so Length is the byte count and no multiplier is
         // needed.
         if (r == 0)
            Buffer.BlockCopy(image, 0, filtered, 0, filtered.Length);
         else
            fixed (byte* pImage = &image[0], pFiltered = &filtered[0])
               RankOrderFilterW((ushort*) pFiltered, (ushort*)pImage, 
                  InteropUtils.ToSizePI(imSize), r, rank, InteropUtils.ToBoolPI(doDisc));
      }

      /// <summary>
      /// The Int32 variant, routed to RankOrderFilterI. Here the output array is prepared before
      /// the radius is clamped.
      /// </summary>
      private static unsafe void doRankOrderFilter(ref int[,] filtered, int[,] image,
         int radius, float rank, bool doDisc)
      {
         InteropUtils.ValidateNotNull(image, "image", "Rank order filter");
         InteropUtils.ValidateNonNegative(radius, "radius", "Rank order filter");

         Util.ValidateOutArray(ref filtered, image, true);
         var r = Math.Min(radius, Math.Min(image.Width(), image.Height()) / 2);
         if (r == 0 && image == filtered)
            return;

         // Int32 pixels take four bytes each, so the copy length is Length * 4.
         if (r == 0)
            Buffer.BlockCopy(image, 0, filtered, 0, filtered.Length*4);
         else
            fixed (Int32* pFiltered = &filtered[0, 0], pImage = &image[0, 0])
               RankOrderFilterI(pFiltered, pImage, InteropUtils.Size(image), r, rank, InteropUtils.ToBoolPI(doDisc));
      }

      /// <summary>
      /// The UInt32 variant, routed to RankOrderFilterU.
      /// </summary>
      private static unsafe void doRankOrderFilter(ref uint[,] filtered, uint[,] image,
         int radius, float rank, bool doDisc)
      {
         InteropUtils.ValidateNotNull(image, "image", "Rank order filter");
         InteropUtils.ValidateNonNegative(radius, "radius", "Rank order filter");

         int r = Math.Min(radius, Math.Min(image.Width(), image.Height()) / 2);
         if (r == 0 && image == filtered)
            return;

         Util.ValidateOutArray(ref filtered, image, true);
         // UInt32 pixels take four bytes each, so the copy length is Length * 4.
         if (r == 0)
            Buffer.BlockCopy(image, 0, filtered, 0, filtered.Length*4);
         else
            fixed (uint* pFiltered = &filtered[0, 0], pImage = &image[0, 0])
               RankOrderFilterU(pFiltered, pImage, InteropUtils.Size(image), r, rank, InteropUtils.ToBoolPI(doDisc));
      }

      /// <summary>
      /// The float variant, routed to RankOrderFilterF.
      /// </summary>
      private static unsafe void doRankOrderFilter(ref float[,] filtered, float[,] image,
         int radius, float rank, bool doDisc)
      {
         InteropUtils.ValidateNotNull(image, "image", "Rank order filter");
         InteropUtils.ValidateNonNegative(radius, "radius", "Rank order filter");

         int r = Math.Min(radius, Math.Min(image.Width(), image.Height()) / 2);
         if (r == 0 && image == filtered)
            return;

         Util.ValidateOutArray(ref filtered, image, true);
         // Float pixels take four bytes each, so the copy length is Length * 4.
         if (r == 0)
            Buffer.BlockCopy(image, 0, filtered, 0, filtered.Length*4);
         else
            fixed (float* pFiltered = &filtered[0, 0], pImage = &image[0, 0])
               RankOrderFilterF(pFiltered, pImage, InteropUtils.Size(image), r, rank, InteropUtils.ToBoolPI(doDisc));
      }


      /// <summary>
      /// Dilates an image of type <see cref="UInt16"/> stored as a byte array.
      /// </summary>
      /// <param name="image">Word image stored as a byte array.</param>
      /// <param name="imSize">Width and height of <paramref name="image"/></param>
      public static unsafe void DilateBoxWordInPlace(ref byte[] image,  Size imSize)
      {
         InteropUtils.ValidateNotNull(image, "image", "Dilate box");
         // The length must equal two bytes per pixel of imSize. Otherwise the native code, which
         // writes in place, would walk past the end of the buffer.
         if (image.Length != imSize.Width*imSize.Height*2)
            throw new ArgumentException("The image size is consistent with the number of elements in the image");

         // Pinning keeps the garbage collector from moving the array while native code holds its
         // address. The result overwrites the input.
         fixed (byte* pImage = &image[0])
            DilateBoxInPlaceW((UInt16*) pImage, InteropUtils.ToSizePI(imSize));
      }

      /// <summary>
      /// Morphological dilation of an image using a square shape structuring element.
      /// </summary>
      /// <param name="image">Input image.</param>
      public static unsafe void DilateBoxInPlace(ref byte[,] image)
      {
         // Native code writes back into the same buffer, so no separate output array is created
         // and the input values are lost.
         InteropUtils.ValidateNotNull(image, "image", "Dilate box");
         fixed (byte* pImage = &image[0, 0])
            DilateBoxInPlaceB(pImage,  InteropUtils.Size(image));
      }

      /// <summary>
      /// Morphological dilation of an image using a square shape structuring element.
      /// </summary>
      /// <param name="image">Input image.</param>
      public static unsafe void DilateBoxInPlace(ref ushort[,] image)
      {
         // The in-place box dilation for UInt16 pixels. The input contents are replaced.
         InteropUtils.ValidateNotNull(image, "image", "Dilate box");
         fixed (UInt16* pImage = &image[0, 0])
            DilateBoxInPlaceW(pImage,  InteropUtils.Size(image));
      }

      /// <summary>
      /// Morphological dilation of an image using a square shape structuring element.
      /// </summary>
      /// <param name="image">Input image.</param>
      public static unsafe void DilateBoxInPlace(ref float[,] image)
      {
         // The in-place box dilation for float pixels. The input contents are replaced.
         InteropUtils.ValidateNotNull(image, "image", "Dilate box");
         fixed (float* pImage = &image[0, 0])
            DilateBoxInPlaceF(pImage,  InteropUtils.Size(image));
      }


      /// <summary>
      /// Morphological erosion (using a square shape structuring element) of an image of type <see cref="UInt16"/>.
      /// </summary>
      /// <param name="image">Input image.</param>
      public static unsafe void ErodeBoxInPlace(ref UInt16[,] image)
      {
         // The in-place box erosion for UInt16 pixels. The input contents are replaced.
         InteropUtils.ValidateNotNull(image, "image", "Erode box");
         fixed (UInt16* pImage = &image[0, 0])
            ErodeBoxInPlaceW(pImage, InteropUtils.Size(image));
      }


      /// <summary>Morphological erosion (using a square shape structuring element) of an image of type <see cref="Single"/>.
      /// </summary>
      /// <param name="image">Input image.</param>
      public static unsafe void ErodeBoxInPlace(ref Single[,] image)
      {
         // The in-place box erosion for float pixels. The input contents are replaced.
         InteropUtils.ValidateNotNull(image, "image", "Erode box");
         fixed (Single* pImage = &image[0, 0])
            ErodeBoxInPlaceF(pImage, InteropUtils.Size(image));
      }


      /// <summary>
      /// Performs a mode filter on an unsigned integer 16-bit image.
      /// Finds the mode inside a disk or a square shaped structuring element.
      /// </summary>
      /// <param name="modeIm">Output image.</param>
      /// <param name="image">Image to process.</param>
      /// <param name="bkVal">Value to use for points outside the borders.</param>
      /// <param name="size">Radius of the disk element, in the case that <paramref name="useDisk"/> is <c>true</c>.
      /// Half the length of the side of the square box when it is <c>false</c>.</param>
      /// <param name="useDisk">Chose between a disk or box shape for the structuring element.</param>
      public static unsafe void Mode(ref UInt16[,] modeIm, UInt16[,] image, byte bkVal, int size,  bool useDisk)
      {
         // Only the input is checked for null here. The output array is handled by
         // ValidateOutArray below.
         InteropUtils.ValidateNotNull(image, "image", "Mode");
         InteropUtils.ValidateNonNegative(size, "radius", "Rank order filter");

         // The output must be ready before both arrays are pinned together. The native call
         // receives separate input and output pointers.
         Util.ValidateOutArray(ref modeIm, image, true);

         fixed (UInt16* pImage = &image[0, 0], pModeIm = &modeIm[0, 0])
         {
            // bkVal is declared as byte and widens to UInt16 at the call, so the border value can
            // only be in the range 0 to 255. useDisk becomes an int for the native interface.
            ModeW(pModeIm, pImage, InteropUtils.Size(image), bkVal, size,  InteropUtils.ToBoolPI(useDisk));
         }
      }


      /// <summary>
      /// Performs a mode filter on an unsigned integer 32-bit image.
      /// Finds the mode inside a disk or a square shaped structuring element.
      /// </summary>
      /// <param name="modeIm">Output image.</param>
      /// <param name="image">Image to process.</param>
      /// <param name="bkVal">Value to use for points outside the borders.</param>
      /// <param name="size">Radius of the disk element, in the case that <paramref name="useDisk"/> is <c>true</c>.
      /// Half the length of the side of the square box when it is <c>false</c>.</param>
      /// <param name="useDisk">Chose between a disk or box shape for the structuring element.</param>
      public static unsafe void Mode(ref UInt32[,] modeIm, UInt32[,] image, byte bkVal, int size, bool useDisk)
      {
         // The same checks as the UInt16 mode filter. The size must be zero or more.
         InteropUtils.ValidateNotNull(image, "image", "Mode");
         InteropUtils.ValidateNonNegative(size, "radius", "Rank order filter");
         Util.ValidateOutArray(ref modeIm, image, true);

         fixed (UInt32* pImage = &image[0, 0], pModeIm = &modeIm[0, 0])
         {
            // bkVal widens from byte to UInt32, so the border value stays within 0 to 255.
            ModeU(pModeIm, pImage, InteropUtils.Size(image), bkVal, size,  InteropUtils.ToBoolPI(useDisk));
         }
      }


      /// <summary>
      /// Apply a median filter to an image using a disk shaped structuring element.
      /// </summary>
      /// <param name="median">Output image.</param>
      /// <param name="image">Input image.</param>
      /// <param name="radius">Disk radius. Same on the x and y axes within a pixel.</param>
      public static unsafe void FastMedian(ref UInt16[,] median, UInt16[,] image, int radius)
      {
         // Validates the arguments and then runs the native median over a disc of the given
         // radius. Unlike the rank-order filters, the radius is passed through without clamping.
         InteropUtils.ValidateNotNull(image, "image", "Mode");
         InteropUtils.ValidateNonNegative(radius, "radius", "Rank order filter");

         // This call passes false as the third argument, where the rank-order filters pass true.
         Util.ValidateOutArray(ref median, image, false);

         fixed (UInt16* pImage = &image[0, 0], pMedianIm = &median[0, 0])
         {
            // Both arrays stay pinned only for the duration of this call. The native code must not
            // keep the pointers afterwards.
            FastMedianFilterW(pMedianIm, pImage, InteropUtils.Size(image), radius);
         }
      }


      /// <summary>
      /// Apply a median filter to an image using a disk shaped structuring element. 
      /// </summary>
      /// <param name="median">Output image.</param>
      /// <param name="image">Input image.</param>
      /// <param name="radius">Disk radius. Same on the x and y axes within a pixel.</param>
      public static unsafe void FastMedian(ref Single[,] median, Single[,] image, int radius)
      {
         // The float counterpart of the UInt16 median, with the same checks and the same unclamped
         // radius.
         InteropUtils.ValidateNotNull(image, "image", "Mode");
         InteropUtils.ValidateNonNegative(radius, "radius", "Rank order filter");

         Util.ValidateOutArray(ref median, image, false);

         fixed (Single* pImage = &image[0, 0], pMedianIm = &median[0, 0])
         {
            FastMedianFilterF(pMedianIm, pImage, InteropUtils.Size(image), radius);
         }
      }
      

      /// <summary>
      /// Find the pixel with rank <paramref name="rank"/> across a 3D (stacked) image by considering each pixel of the 2D 
      /// projection of the same size.
      /// </summary>
      /// <param name="ranked">Output image with the same dimensions as 2D projection of <paramref name="cube"/></param>
      /// <param name="cube">3D image 'stack'.</param>
      /// <param name="rank">Rank of the intensity along the third dimension (z).</param>
      public static unsafe void RankedLayer(ref byte[,] ranked, byte[,,] cube, UInt32 rank)
      {
         // The ranked output is a 2D image sized to the cube's first two dimensions. Each output
         // pixel is the value of the given rank among that pixel's values across all layers.
         InteropUtils.ValidateNotNull(cube, "cube", "Ranked layer");

         UInt32 layers = InteropUtils.Layers(cube);
         // Ranks are zero-based, so for 5 layers the valid ranks are 0 through 4. Checking here
         // keeps an out-of-range rank from reaching native code.
         if (rank >= layers)
            throw new ArgumentOutOfRangeException(string.Format(
               "The rank ({0}) is greater than the number of layers minus one {1}.", rank, layers - 1));

         // The output is sized from the cube's 2D size, not from another image. This is why it
         // uses a different ValidateOutArray overload from the filters.
         Util.ValidateOutArray(ref ranked, ArrayUtil.Size(cube));
       
         // The cube is pinned from element [0, 0, 0], and the layer count is passed alongside the
         // 2D size so native code can step through the stack.
         fixed (byte* pRanked = &ranked[0, 0], pCube = &cube[0, 0, 0])
            RankedLayerB(pRanked, pCube, InteropUtils.Size(cube), rank, layers);
      }


      /// <summary>
      /// Find the pixel with rank <paramref name="rank"/> across a 3D (stacked) image by considering each pixel of the 2D 
      /// projection of the same size.
      /// </summary>
      /// <param name="ranked">Output image with the same dimensions as 2D projection of <paramref name="cube"/></param>
      /// <param name="cube">3D image 'stack'.</param>
      /// <param name="rank">Rank of the intensity along the third dimension (z).</param>
      public static unsafe void RankedLayer(ref UInt16[,] ranked, UInt16[,,] cube, UInt32 rank)
      {
         // The UInt16 version of RankedLayer, with the same zero-based rank rule.
         InteropUtils.ValidateNotNull(cube, "cube", "Ranked layer");

         UInt32 layers = InteropUtils.Layers(cube);
         // The rank must be below the layer count. For 3 layers, only ranks 0, 1 and 2 are
         // accepted.
         if (rank >= layers)
            throw new ArgumentOutOfRangeException(string.Format(
               "The rank ({0}) is greater than the number of layers minus one {1}.", rank, layers-1));

         Util.ValidateOutArray(ref ranked, ArrayUtil.Size(cube));

         // Both the output and the cube are pinned for the native call.
         fixed (UInt16* pRanked = &ranked[0, 0], pCube = &cube[0, 0, 0])
            RankedLayerW(pRanked, pCube, InteropUtils.Size(cube), rank, layers);
      }


      /// <summary>
      /// Find the median pixel across a 3D (stacked) image by considering each pixel of the 2D projection
      /// of the same size.
      /// </summary>
      /// <param name="median">Output image with the same dimensions as 2D projection of <paramref name="cube"/></param>
      /// <param name="cube">3D image 'stack'.</param>
      public static void MedianOfLayers(ref byte[,] median, byte[,,] cube)
      {
         // The null check comes first, because the cube is read to count its layers before
         // RankedLayer runs its own checks.
         InteropUtils.ValidateNotNull(cube, "cube", "Median of layers");

         // Integer division picks the middle layer. With 5 layers the rank is 2, the true median.
         // With 4 layers the rank is also 2, the upper of the two middle values, and no averaging
         // is done.
         var rank = InteropUtils.Layers(cube) / 2;
         RankedLayer(ref median, cube, rank);
      }


      /// <summary>
      /// Find the median pixel across a 3D (stacked) image by considering each pixel of the 2D projection
      /// of the same size.
      /// </summary>
      /// <param name="median">Output image with the same dimensions as 2D projection of <paramref name="cube"/></param>
      /// <param name="cube">3D image 'stack'.</param>
      public static void MedianOfLayers(ref UInt16[,] median, UInt16[,,] cube)
      {
         // The null check comes first because the layer count is read before RankedLayer validates
         // the cube.
         InteropUtils.ValidateNotNull(cube, "cube", "Median of layers");

         // The rank is the layer count divided by two, as integer division. For 6 layers it is 3,
         // the upper of the two middle values.
         var rank = InteropUtils.Layers(cube) / 2;
         RankedLayer(ref median, cube, rank);
      }
   }
}
