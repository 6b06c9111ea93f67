using System;
using System.Runtime.InteropServices;
using Cyvirel.ImageMath.Interop;

namespace Cyvirel.ImageMath {
	public static partial class Edges {
		/// <summary>
		/// Edge image of imIn by the chosen filter.
		/// </summary>
		public static unsafe void Detect(ref byte[,] imOut, byte[,] imIn, FILTERTYPES filterChoice, double gausSigma, double thrSlider, byte thrCheck) {
			InteropUtils.ValidateNotNull(imIn, "imIn", "Edges.Detect");
			Impl.Util.ValidateOutArray(ref imOut, imIn, false);
			if (imIn.Length == 0) return;
			fixed (byte* pOut = &imOut[0, 0])
			fixed (byte* pIn = &imIn[0, 0])
				EdgeDetectB_bga8(pOut, pIn, imIn.Size(), filterChoice, gausSigma, thrSlider, thrCheck);
		}

		/// <summary>
		/// Edge image of imIn by the chosen filter.
		/// </summary>
		public static unsafe void Detect(ref byte[,] imOut, int[,] imIn, FILTERTYPES filterChoice, double gausSigma, double thrSlider, byte thrCheck) {
			InteropUtils.ValidateNotNull(imIn, "imIn", "Edges.Detect");
			Impl.Util.ValidateOutArray(ref imOut, imIn, false);
			if (imIn.Length == 0) return;
			fixed (byte* pOut = &imOut[0, 0])
			fixed (int* pIn = &imIn[0, 0])
				EdgeDetectI_bgai32(pOut, pIn, imIn.Size(), filterChoice, gausSigma, thrSlider, thrCheck);
		}

		/// <summary>
		/// Edge image of imIn by the chosen filter.
		/// </summary>
		public static unsafe void Detect(ref byte[,] imOut, uint[,] imIn, FILTERTYPES filterChoice, double gausSigma, double thrSlider, byte thrCheck) {
			InteropUtils.ValidateNotNull(imIn, "imIn", "Edges.Detect");
			Impl.Util.ValidateOutArray(ref imOut, imIn, false);
			if (imIn.Length == 0) return;
			fixed (byte* pOut = &imOut[0, 0])
			fixed (uint* pIn = &imIn[0, 0])
				EdgeDetectU_bgau32(pOut, pIn, imIn.Size(), filterChoice, gausSigma, thrSlider, thrCheck);
		}

		/// <summary>
		/// Edge clean-up of imIn (see CleanupEdges) with reference as the working image; the caller's
		/// reference array is left unchanged.
		/// </summary>
		public static void Cleanup(ref byte[,] imOut, byte[,] imIn, byte[,] reference) {
			InteropUtils.ValidateNotNull(imIn, "imIn", "Edges.Cleanup");
			InteropUtils.ValidateSizeMatches(imIn, reference, "imIn", "reference", "Edges.Cleanup");
			var work = (byte[,])reference.Clone();
			if (ReferenceEquals(imOut, imIn)) {
				byte[,] result = null;
				CleanupEdges(ref result, imIn, work);
				imOut = result;
			} else {
				CleanupEdges(ref imOut, imIn, work);
			}
		}
	}
}