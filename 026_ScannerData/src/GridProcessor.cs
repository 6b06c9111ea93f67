using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;

namespace Scanner.Data
{
	/// <summary>
	/// Base class for all surface generating Processors. Provides constraints and
	/// grid layout for derived classes.
	/// </summary>
	public abstract partial class GridProcessor : InstrumentTaskWithProgress
	{
		//Region is an active sub-section of the entire stage safe imaging area.
		protected RectangleD Region { get; private set; }
		protected byte[,] Mask { get; private set; }
		protected int SampleMaskBorder { get; private set; }
		public RectangleD MosaicExtent { get; protected set; }
		protected SizeD TileSize { get; private set; }
		public Size MosaicGrid { get; private set; }
		protected int GroupSize { get; set; }
		protected int NumberOfGroups { get; set; }

		protected GridProcessor(RectangleD region, byte[,] mask, SizeD tileSize, RectangleD stageConstraint, SizeD objectiveOffset,
			int sampleMaskBorder, string name, string description)
			: base(InstrumentTaskType.Processing, name, description)
		{
			Region = region;
			TileSize = tileSize;
			Mask = mask;
			SampleMaskBorder = sampleMaskBorder;

			// Must run after Region, TileSize, Mask and SampleMaskBorder are set, because the
			// validation reads them.
			ValidateConstraints(stageConstraint, objectiveOffset);
		}

		protected virtual void Finish()
		{ }

		private void ValidateConstraints(RectangleD safeZone, SizeD objectiveOffset)
		{
			// The Mask defines a sample area. If no sample mask exists, assume the entire physical
			// scannable area is to be mapped.

			var constrainedSample = Region;
			if (Mask != null)
			{
				// Bounds and border are in mask pixels, not stage units. Intersecting with the
				// mask rectangle keeps the inflated box inside the mask.
				var mIndicies = Inspect.BoundingRect(Mask);
				if (SampleMaskBorder > 0)
				{
					// Inflate the specified amount of space, clipping to the edge of the Mask.
					mIndicies.Inflate(SampleMaskBorder, SampleMaskBorder);
					mIndicies.Intersect(Mask.Rectangle());
				}

				// Mask pixel corners are mapped into Region coordinates to give the sample
				// rectangle in stage units.
				var start = mIndicies.Location.MapToSample(Mask.Size(), Region);
				var end = mIndicies.Corner().MapToSample(Mask.Size(), Region);
				constrainedSample = new RectangleD(start, end - start);
			}

			Size gSize;
			RectangleD mosaicRect;
			CalculateGridSize(constrainedSample, TileSize, objectiveOffset, safeZone, out gSize, out mosaicRect);
			MosaicGrid = gSize;
			MosaicExtent = mosaicRect;
		}

		internal static void CalculateGridSize(RectangleD constrainedSample, SizeD tileSize, SizeD objOffset, RectangleD safeZone, out Size gridSize,
			out RectangleD mosaicRect)
		{
			// Determine the number of Tiles needed to image the sample
			SizeD rawNumTiles = constrainedSample.Size / tileSize;
			// Partial tiles round up. For example, a 10.5 × 4 sample with 2 × 2 tiles gives 5.25 ×
			// 2, so 6 × 2 tiles and a 12 × 4 mosaic centred on the sample.
			var numTiles = rawNumTiles.Ceiling.ToSize;
			// Center the mosaic on the middle of the sample to determine needed stage space
			var mosaicRectNoSafeZone = new RectangleD(constrainedSample.Center - tileSize * numTiles / 2.0,
				tileSize * numTiles);

			// Determine whether proposed mosaic is within safe zone and, if not,
			// shrink it down and recenter until it fits
			if (safeZone != RectangleD.Empty)
			{
				var assocSafeZone = StageRegionUtilities.GetAssociatedSafeImagingRegion(safeZone, objOffset, tileSize, 5.0);
				if (!assocSafeZone.Contains(mosaicRectNoSafeZone))
				{
					// This is the tile overflow beyond the safe region per axis. A negative axis
					// means that axis already fits, and MaxWith clamps it to zero.
					rawNumTiles = (mosaicRectNoSafeZone.Size - assocSafeZone.Size) / tileSize;
					rawNumTiles = rawNumTiles.Ceiling;

					var reduction = DrawingUtil.MaxWith(rawNumTiles.ToSize, Size.Empty);
					if (!reduction.IsEmpty)
					{
						//We're shrinking the mosaic to fit the safe area..
						numTiles = numTiles - reduction;
						// Half the reduction is taken from each side, so the centre stays put. For
						// example, cutting 2 tiles of width 2 trims 2 from each side.
						var bounces = reduction * tileSize / 2;
						mosaicRectNoSafeZone.Inflate(-bounces.Width, -bounces.Height);
						Log.TraceInformation("Mosaic Intersected with Safe Zones : width {0}, height {1}", reduction.Width, reduction.Height);
					}
				}

				// A grid with no rows or no columns cannot be scanned.
				if (numTiles.Area() == 0)
					throw new InvalidOperationException(string.Format("Mosaic is too tiny for the tilesize ({0}). The assembled mosaic was smaller than ({1}).", tileSize, assocSafeZone.Size));

				mosaicRectNoSafeZone = mosaicRectNoSafeZone.FitWithin(assocSafeZone);
				Log.TraceDebug("Final mosaic rect is {0} within {1}", mosaicRectNoSafeZone, assocSafeZone);
				//Test that the new size is within tolerances...
				var safeZoneTest = assocSafeZone;
				// The 0.01 margin absorbs floating-point rounding from the shrink and fit.
				safeZoneTest.Inflate(0.01, 0.01);
				if (!safeZoneTest.Contains(mosaicRectNoSafeZone))
					throw new InvalidOperationException(string.Format("Assembled Mosaic required was ({0}), which was not smaller than safe zone area: ({1}), from current reduced requested mosaic ({2})", tileSize.ToSize, constrainedSample.ToRectangle, assocSafeZone.ToRectangle));
			}
			gridSize = numTiles;
			mosaicRect = mosaicRectNoSafeZone;
		}

		protected static void FillMaskHoles(ref byte[,] mask)
		{
			var oldNumerOfHoles = 0;
			// This counts non-zero pixels. The loop ends when a pass fills no new pixel.
			var newNumberOfHoles = Inspect.PixelsAboveThresh(mask, 0);

			// Convolve with this kernel has odd symmetry such that it will jump across a solid region.
			var kernel = new[,]{{0,1,0},
								{1,0,1},
								{0,1,0}};

			// A 1-pixel pad gives edge pixels all four neighbours for the cross kernel.
			var newMask = new byte[mask.Height() + 2, mask.Width() + 2]; // Hole detection doesn't work all the way to the edge.
			Insert.Region(ref newMask, mask, new Point(1, 1));
			do
			{
				oldNumerOfHoles = newNumberOfHoles;
				ushort[,] countImage = null;
				ushort[,] convolution = null;
				General.ToUInt16(ref countImage, newMask);
				Transform.ConvolveImageWithKernel(ref convolution, countImage, kernel);
				byte[,] annotatedHoles = null;
				// Each set neighbour contributes 255, so three set neighbours reach 765, just past
				// 3·255−1 = 764. A pixel is filled when at least three of its four neighbours are
				// set.
				Segmentation.Threshold(ref annotatedHoles, convolution, 3 * byte.MaxValue - 1);
				Combine.GreaterOf(ref newMask, newMask, annotatedHoles);
				newNumberOfHoles = Inspect.PixelsAboveThresh(newMask, 0);
			} while (newNumberOfHoles != oldNumerOfHoles);
			// The 1-pixel pad is cropped off, so the mask returns to its original size.
			Extent.ExtractRegion(ref mask, newMask, new Rectangle(1, 1, mask.Width(), mask.Height()), BORDER.Copy); // Replace original size.
		}

		protected bool MaskIsEmpty(PointD xyCenter)
		{
			if (Mask == null)
				return false;

			// The tile's top-left corner and size are scaled from Region units to mask pixels.
			var start = (xyCenter - TileSize / 2).MapToImage(Region, Mask.Size());
			var imageArea = TileSize * Mask.Size() / Region.Size;
			var bounds = new Rectangle(start, imageArea.ToSize);
			if (SampleMaskBorder > 0)
				bounds.Inflate(SampleMaskBorder, SampleMaskBorder);
			bounds.Intersect(Mask.Rectangle());
			byte[] minMax = null;
			Inspect.MinMaxForRegion(ref minMax, Mask, bounds, null);
			// Element 1 is the region maximum, so zero means no sample pixel under the tile or its
			// border.
			return minMax[1] == 0;
		}

		internal static void GroupSites(List<ImageSite[]> allRowsOrColumns, GroupDirection direction)
		{
			if (allRowsOrColumns.Count < 1)
				return;

			var initialMask = GenerateInitialMask(allRowsOrColumns, direction);

			FillMaskHoles(ref initialMask);

			// Re-assign back out to the original sites..
			AssignNewSites(initialMask, allRowsOrColumns, direction);
		}

		private static byte[,] GenerateInitialMask(List<ImageSite[]> allRowsOrColumns, GroupDirection direction)
		{
			var height = direction == GroupDirection.Rows ? allRowsOrColumns.Count : allRowsOrColumns[0].Length;
			var width = direction == GroupDirection.Rows ? allRowsOrColumns[0].Length : allRowsOrColumns.Count;
			var initialMask = new byte[height, width];
			for (var i = 0; i < initialMask.Height(); ++i)
			{
				for (var j = 0; j < initialMask.Width(); ++j)
				{
					var site = direction == GroupDirection.Rows ? allRowsOrColumns[i][j] : allRowsOrColumns[j][i];
					// Non-blank sites become 255, so the hole fill treats them as solid.
					initialMask[i, j] = site.IsBlank ? (byte)0 : (byte)255;
				}
			}
			return initialMask;
		}

		private static void AssignNewSites(byte[,] holeFilledMask, List<ImageSite[]> allRowsOrColumns, GroupDirection direction)
		{
			for (var i = 0; i < holeFilledMask.Height(); ++i)
			{
				for (var j = 0; j < holeFilledMask.Width(); ++j)
				{
					// After filling, zero still means blank. Holes enclosed by sites are now
					// marked non-blank.
					var originalValue = holeFilledMask[i, j] == 0;
					if (direction == GroupDirection.Rows)
						allRowsOrColumns[i][j] = new ImageSite(allRowsOrColumns[i][j].Location, originalValue);
					else
						allRowsOrColumns[j][i] = new ImageSite(allRowsOrColumns[j][i].Location, originalValue);
				}
			}
		}

		protected virtual List<List<ImageSite[]>> CreateGroups(List<ImageSite[]> rowsOrCols)
		{
			var groups = new List<List<ImageSite[]>>();
			var count = 0;
			// GroupSize must be at least 1, otherwise no row is ever consumed. A final partial
			// group is kept.
			while (true) // Initialization is out here to permit the Remainder check at the end.
			{
				var currentGroup = new List<ImageSite[]>();
				for (var i = 0; i != GroupSize; ++i)
				{
					if (count == rowsOrCols.Count)
					{
						// Handle any left-over numbers that don't comprise a full subarray..
						if (currentGroup.Any())
							groups.Add(currentGroup);
						return groups;
					}
					currentGroup.Add(rowsOrCols[count++]);
				}
				groups.Add(currentGroup);
			}
		}

		protected class FlatImageTile : ImageTile<byte[]>
		{
			private Size _actualSize;

			public FlatImageTile(byte[] image, Rectangle extent)
				: base(image, extent.Location)
			{
				// The reported Size comes from the extent, not from the length of the image array.
				_actualSize = extent.Size;
			}

			public override Size Size
			{
				get { return _actualSize; }
			}
		}
	}
}
