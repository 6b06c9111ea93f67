using System;
using System.Runtime.InteropServices;

namespace Cyvirel.ImageMath {
	/// <summary>
	/// The numbering starts at 1, and the values are passed to the native edge routines as
	/// integers. New members must keep the same order and values as the native definition.
	/// </summary>
	public enum FILTERTYPES {
		EDGE_SOBEL = 1,
		EDGE_PREWITT,
		EDGE_CANNY,
		EDGE_SCHARR,
		EDGE_LAPLACIAN_POS_Z,
		EDGE_LAPLACIAN_NEG_Z,
		EDGE_HESSIAN_VESSEL_NESS,
		Sobel = EDGE_SOBEL
	} ;

	/// <summary>
	/// Methods for edge detection and edge generation from byte arrays
	/// </summary>
	public static partial class Edges {

		/// <summary>
		/// A standard clean-up operation to eliminate edge artifacts in channel images before feature
		/// locating.
		/// </summary>
		/// <param name="imOut">Out edge cleaned up image, allocated if null</param>
		/// <param name="imIn">Input edge image</param>
		/// <param name="tmpBuffer">working buffer used by the native routine</param>
		public static unsafe void CleanupEdges(ref byte[,] imOut, byte[,] imIn, byte[,] tmpBuffer) {
			// Both arrays are pinned below and indexed at [0, 0], so they must be non-null and
			// non-empty. The native routine receives only the size of imIn, so tmpBuffer and imOut
			// must be at least that large.
			InteropUtils.ValidateNotNull(imIn, "imIn", "Edges.CleanupEdges");
			InteropUtils.ValidateNotNull(tmpBuffer, "tmpBuffer", "Edges.CleanupEdges");
			Impl.Util.ValidateOutArray(ref imOut, imIn, false);
			// Pinning keeps the managed arrays from moving while the native code writes through
			// the raw pointers. The pointers are valid only inside this block.
			fixed (byte* pOutByte = &imOut[0, 0], pInByte = &imIn[0, 0], pTmpBufferByte = &tmpBuffer[0, 0]) {
				EdgeCleanupB_bga8(pOutByte, pInByte, pTmpBufferByte, InteropUtils.Size(imIn));
			}
		}

		/// <summary>
		/// Applies a complex edge detection algorithm to extract the edges from a byte image.
		/// </summary>
		/// <param name="outIm">Out edge detected image, allocated if null</param>
		/// <param name="inIm">Input image</param>
		public static unsafe void ByErosion(ref byte[,] outIm, byte[,] inIm, bool clearFrameEdges = false) {
			InteropUtils.ValidateNotNull(inIm, "imIn", "Edges.ErosionEdge");
			Impl.Util.ValidateOutArray(ref outIm, inIm, false);		

			fixed (byte* pOutByte = &outIm[0, 0], pInByte = &inIm[0, 0]) {
				// The native side takes an integer flag rather than a bool, so the value is
				// converted before the call.
				EdgesByErosionB_bga8(pOutByte, pInByte, InteropUtils.Size(inIm), InteropUtils.ToBoolPI(clearFrameEdges));
			}
		}

		/// <summary>
		/// Applies a complex edge detection algorithm to extract the edges from a uint32 image. Look at _cleanEdges
		/// for cleaning up the results.  Typically this version is better used when the intensity data is rich such 
		/// as with DAPI, SYTO or HOECHST images.
		/// </summary>
		/// <param name="imOut">Out edge detected image, allocated if null</param>
		/// <param name="imIn">Input image</param>
		public static unsafe void EdgeByTypeU(ref byte[,] imOut, uint[,] imIn) {
			InteropUtils.ValidateNotNull(imIn, "imIn", "Edges.EdgeByTypeU");
			Impl.Util.ValidateOutArray(ref imOut, imIn, false);

			fixed (byte* pOutByte = &imOut[0, 0])
			fixed (uint* pInUInt32 = &imIn[0, 0]) {
				// The Scharr filter runs with a Gaussian sigma of 3, thrSlider 32 and thrCheck 0.
				// The int and byte variants pass the same values, so all three produce comparable
				// edge images.
				EdgeDetectU_bgau32(pOutByte, pInUInt32, InteropUtils.Size(imIn), FILTERTYPES.EDGE_SCHARR, 3, 0x20, 0);
			}
		}

		/// <summary>
		/// Applies a complex edge detection algorithm to extract the edges from a int32 image. Look at _cleanEdges
		/// for cleaning up the results.  Typically this version is better used when the intensity data is rich such 
		/// as with DAPI, SYTO or HOECHST images.
		/// </summary>
		/// <param name="imOut">Out edge detected image, allocated if null</param>
		/// <param name="imIn">Input image</param>
		public static unsafe void EdgeByTypeI(ref byte[,] imOut, int[,] imIn) {
			InteropUtils.ValidateNotNull(imIn, "imIn", "Edges.EdgeByTypeI");
			Impl.Util.ValidateOutArray(ref imOut, imIn, false);

			fixed (byte* pOutByte = &imOut[0, 0])
			fixed (int* pInInt32 = &imIn[0, 0]) {
				// The parameters are the same as in the uint variant, with signed 32-bit input.
				EdgeDetectI_bgai32(pOutByte, pInInt32, InteropUtils.Size(imIn), FILTERTYPES.EDGE_SCHARR, 3, 0x20, 0);
			}
		}

		/// <summary>
		/// Applies a complex edge detection algorithm to extract the edges from a byte image. This version is designed to
		/// complement the UInt32 version when working with a single channel image such as from DAPI.  Tuned for byte[] (feature) images
		/// by default.
		/// </summary>
		/// <param name="imOut">Out edge detected image, allocated if null</param>
		/// <param name="imIn">Input image</param>
		public static unsafe void EdgeByTypeB(ref byte[,] imOut, byte[,] imIn) {
			InteropUtils.ValidateNotNull(imIn, "imIn", "Edges.EdgeByTypeB");
			Impl.Util.ValidateOutArray(ref imOut, imIn, false);

			fixed (byte* pOutByte = &imOut[0, 0])
			fixed (byte* pInByte = &imIn[0, 0]) {
				// The parameters are the same as in the 32-bit variants, applied to 8-bit input.
				EdgeDetectB_bga8(pOutByte, pInByte, InteropUtils.Size(imIn), FILTERTYPES.EDGE_SCHARR, 3, 0x20, 0);
			}
		}

		/// <summary>
		/// Find edges that touch other edges and removes islands that are not touching an existing edge
		/// </summary>
		/// <param name="imOut">Out label image, allocated if null</param>
		/// <param name="imIn">Input edge image</param>
		/// <param name="touchFrameEdges">Whether labels may touch the frame edges</param>
		/// <param name="minAreaChange">Minimum area for a change</param>
		public static unsafe void LabelsTouchBU(ref uint[,] imOut, byte[,] imIn, bool touchFrameEdges, ushort minAreaChange = 10) {
			InteropUtils.ValidateNotNull(imIn, "imIn", "Edges.ComputeModeLabelsTouchBU");
			Impl.Util.ValidateOutArray(ref imOut, imIn, false);

			fixed (uint* pOutUInt32 = &imOut[0, 0])
			fixed (byte* pInByte = &imIn[0, 0]) {
				// This native routine takes the input pointer first and the output second, the
				// reverse of the other imports. minAreaChange is widened from ushort to uint to
				// match the import.
				LabelsTouchUB_bgau32(pInByte, pOutUInt32, InteropUtils.Size(imIn), 
					touchFrameEdges, minAreaChange);
			}
		}

		/// <summary>
		/// Calculate the hessian of Gaussian that is a tensor (2d Matrix per pixel) that is encoded as
		/// single precision float values from a grayscale source.
		/// </summary>
		/// <param name="imOut">hessian of Gaussian matrix per pixel, allocated if null [m,n,4]</param>
		/// <param name="imIn">grayscale input image [m,n]</param>
		/// <param name="sigma">blur kernel sigma size</param>
		public static unsafe void HessianOfGaussianW(ref float[,,] imOut, ushort[,] imIn, double sigma) {
			// When no output is given, it is allocated as [rows, cols, 4], one 2x2 matrix per
			// pixel.
			if(imOut == null) {
				var x = imIn.GetLength(0);
				var y = imIn.GetLength(1);
				imOut = new float[x, y, 4];
			}
			InteropUtils.ValidateNotNull(imIn, "imIn", "Edges.HessianOfGaussianW");
			// The native routine writes four floats per input pixel, so any caller-supplied buffer
			// must have exactly the input's first two dimensions and a depth of 4.
			if(imOut == null ||
				(imIn.GetLength(0) != imOut.GetLength(0) ||
				imIn.GetLength(1) != imOut.GetLength(1) ||
				imOut.GetLength(2) != 4))
				throw new ArgumentException("imOut missing, wrong dimensions, too small, " +
				                            "or not equal to 4 in third dimension to image input");
		
			fixed (float* pOutFloat = &imOut[0, 0, 0])
			fixed (ushort* pInUInt16 = &imIn[0, 0]) {
				HessianOfGaussianW_fgaw16(pOutFloat, pInUInt16, InteropUtils.Size(imIn), sigma);
			}
		}

		#region Imported prototypes   - should follow parameter signature in cpp file

		/// <summary>
		/// Each entry point name, parameter order and Cdecl convention must match the exported
		/// function in the native library. A mismatch corrupts the stack or passes the wrong
		/// buffers.
		/// </summary>
		[DllImport("ImageMathNative", EntryPoint = "EdgeCleanupB", CallingConvention = CallingConvention.Cdecl)] 
		private static extern unsafe void EdgeCleanupB_bga8(byte* po_edgeCleanedUp8A, byte* pi_edged8A, byte* pbg_buffer,
								SizePI size);
		[DllImport("ImageMathNative", EntryPoint = "EdgesByErosionB", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void EdgesByErosionB_bga8(byte* imOut, byte* imIn, SizePI size, int clearFrameEdges);

		[DllImport("ImageMathNative", EntryPoint = "EdgeDetectU", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void EdgeDetectU_bgau32(byte* imOut, uint* imIn, SizePI size,
													FILTERTYPES filterChoice, double gausSigma, double thrSlider, byte thrCheck);
		[DllImport("ImageMathNative", EntryPoint = "EdgeDetectI", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void EdgeDetectI_bgai32(byte* imOut, int* imIn, SizePI size,
													FILTERTYPES filterChoice, double gausSigma, double thrSlider, byte thrCheck);
		[DllImport("ImageMathNative", EntryPoint = "EdgeDetectB", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void EdgeDetectB_bga8(byte* imOut, byte* imIn, SizePI size,
													FILTERTYPES filterChoice, double gausSigma, double thrSlider, byte thrCheck);

		[DllImport("ImageMathNative", EntryPoint = "LabelsTouchUB", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void LabelsTouchUB_bgau32(byte* imIn, uint* imOut, SizePI size, bool touchFrameEdges, uint minAreaForChange);

		[DllImport("ImageMathNative", EntryPoint = "HessianOfGaussianW", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void HessianOfGaussianW_fgaw16(float* matrixA, ushort* imB, SizePI size, double sigma);

		#endregion
	}
}
