/*
 * Static helpers that edit byte masks and ushort label images by chaining labeling, selection and
 * combining calls. Flood keeps the connected region containing a given point. The hole routines
 * find background regions cut off from the image edge and merge them into the mask.
 * FillSmallHolesInLabels passes those holes, with the label image, to NearestNeighbor.Simple.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Cyvirel.ImageMath {
	public class ModifyObject {
		public static void Flood(ref byte[,] filled, byte[,] perimeter, Point fillPoint) {
			byte[,] perimeterTwoD					= null;
			General.SetAllMask(ref perimeterTwoD, perimeter, (byte)255, true);

			ushort[,] Label							= null;
			Segmentation.LabelImage(ref Label, perimeterTwoD, false);

			// Label is indexed [row, column], so fillPoint.Y comes first, and every pixel sharing
			// the label found there is selected.
			Select.PixelValue(ref filled, Label, Label[fillPoint.Y, fillPoint.X]);
			}

		public static void FillSmallHolesInLabels(ref ushort[,] outLabel, ushort[,] inLabel) {
			byte[,] inMask							= null;
			Segmentation.Threshold(ref inMask, inLabel, (ushort)0);

			byte[,] outMask							= null;
			ModifyObject.FindSmallHoles(ref outMask, inMask);

			NearestNeighbor.Simple(ref outLabel, inLabel, outMask, true);
			}

		public static void FillSmallHoles(ref byte[,] outMask, byte[,] inMask, int maxSize) {
			byte[,] holes							= null;
			Transform.Invert(ref holes, inMask, false);

			ushort[,] ComplementLabel				= null;
			Segmentation.LabelImageWithBackground(ref ComplementLabel, holes, (byte)0, true);

			// Only the hole regions smaller than maxSize are kept, and GreaterOf then joins them
			// with the original mask.
			SelectObject.SmallerThan(ref holes, ComplementLabel, maxSize);
			Combine.GreaterOf(ref outMask, holes, inMask);
			}

		public static void FillSmallHoles(ref byte[,] outMask, byte[,] inMask) {
			byte[,] holes							= null;
			ModifyObject.FindSmallHoles(ref holes, inMask);

			Combine.GreaterOf(ref outMask, inMask, holes);
			}

		public static void FindSmallHoles(ref byte[,] holes, byte[,] inMask) {
			byte[,] padded							= null;
			// The one-pixel zero border lets every background area that touches the image edge
			// join into one region around the mask.
			Extent.AddBorder(ref padded, inMask, new Size(1, 1), BORDER.Zero);

			ushort[,] ComplementLabel				= null;
			Transform.ComplementOf(ref padded, padded, (byte)255);
			Segmentation.LabelImageWithBackground(ref ComplementLabel, padded, (byte)0, true);

			// That surrounding outer region is taken to be the largest label, so every other label
			// counts as an enclosed hole.
			ushort backgroundColor					= _getBackgroundColor(ComplementLabel);
			byte[,] mask							= null;
			Select.ExceptPixelValue(ref mask, ComplementLabel, backgroundColor);

			var size								= new Size(inMask.GetLength(1), inMask.GetLength(0));
			// Taking an area of the original size at offset (1,1) removes the added border, so
			// holes matches inMask in size.
			var innerSelection						= new Rectangle(new Point(1, 1), size);
			Extent.ExtractRegion(ref holes, mask, innerSelection, BORDER.Zero);
			}

		/// <summary>
		/// Returns the label with the most pixels. On a tie the first label seen is kept, and an
		/// empty table gives 0.
		/// </summary>
		private static ushort _getBackgroundColor(ushort[,] labeledImage) {
			Dictionary<ushort, int> sizes			= null;
			Inspect.RegionSizes(ref sizes, labeledImage, true, (ushort)0);
			int backgroundSize						= 0;
			int backgroundColorAsInt				= 0;
			foreach (var kvp in sizes) {
				if (kvp.Value > backgroundSize) {
					backgroundSize					= kvp.Value;
					backgroundColorAsInt			= kvp.Key;
					}
				}
			return (ushort)backgroundColorAsInt;
			}
		}
	}
