using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Lego.Data;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Acquisition.Impl;
using Scanner.Data;
using static Scanner.Data.GridProcessor;

namespace Lego.Acquisition.Impl {
  /// <summary>
  /// Fluorescence column processor: for each filter pair, captures every column of the group with
  /// wedge-offset and focus corrections, fills blank rows with zeros, and records one column per
  /// band.
  /// </summary>
  internal class RasterColProcessorFL : RasterColProcessorBase<ILegoSlideScanner> {
    private IArrayPool<byte> m_pool;
    private TypeCode m_dataType;
    private readonly ushort? m_spoofSaturationValueMax;
    private int m_doneTiles;
    private int m_totalTiles;

    private Dictionary<string, SizeD> m_wedgeOffsets ;

    #region Constructor

    public RasterColProcessorFL(ILegoSlideScanner scanner, AcqResolution resolution, MonoImageWithExtent<byte> slideRegionImage, SizeD tileSize, Size mosaicGrid, IEnumerable<SpectralSegmentBasis> bands, FocusInfo focusInfo, IArrayPool<byte> pool, TypeCode dataType, ushort? spoofSaturationValueMax, out List<string> missingWedgeOffsetErrors) :
      base(scanner, resolution, slideRegionImage, tileSize, mosaicGrid, new RectangleD(scanner.StageInfo.RegionMotionLimits), EImagingMode.im_Fluorescence, bands, focusInfo, "scan_Fluorescence", "FL") {
      // Group size depends on the band set, so m_bands must already be set by the base
      // constructor.
      GroupSize = ColumnsPerGroup();
      m_pool = pool;


      // Wedge offsets are keyed by filter pair ID; a filter pair without an entry is reported
      // through missingWedgeOffsetErrors, and lookup of it at scan time would throw.
      m_wedgeOffsets = DataUtilitiesBase.GetWedgeOffsetPixels(bands, out missingWedgeOffsetErrors);

      m_dataType = dataType;
      //If the data type is bytes than we must specify what information to keep - 
      //because even if the user selected Hard Saturation we might still want to keep lowly intense
      //data in the initial raw data.
      if(dataType==TypeCode.Byte && !spoofSaturationValueMax.HasValue)
        throw new ArgumentException("If IECRAWDATATYPE-'Byte' then a value for spoofSaturationValue must be provided. 65535 will return whole set.");

      //If the data type is not bytes than we must NOT have a spoofSaturation value - 
      if(dataType!=TypeCode.Byte && spoofSaturationValueMax.HasValue)
        throw new ArgumentException($"SpoofSaturationValueMax({nameof(spoofSaturationValueMax)}) must be null if data type({dataType}!=Byte).");

      m_spoofSaturationValueMax = spoofSaturationValueMax;
      if(m_spoofSaturationValueMax.HasValue) {
        Log.TraceDebug("Setting spoofSaturation maxValue= {0}", spoofSaturationValueMax.Value);
      }

    }

    #endregion

    #region Scan the slide

    public override CameraSettings GetCameraSettings() {
      return m_scanner.GetFluorescentScanSettings(m_resolution, m_bands[0], Rectangle.Empty);
    }

    /// <inheritdoc />
    protected override void ProcessColumnGroup(List<ImageSite[]> cols) {
      if(TiffCreator == null)
        throw new InvalidOperationException("TiffCreator");

      if(m_totalTiles == 0) {
        // Computed on the first group only; it counts one tile per band per column over all
        // groups.
        m_totalTiles = NumberOfGroups * cols.Count * m_bands.Count();
      }

      UpdateFocusDriftWhenPending(cols[0]);


      Point origin = m_colOrigin;
      foreach(var specFilteGroup in m_bands.GroupBy((band) => band.FilterPair.IDString)) {
        SpectralSegmentBasis[] bandsForFilter = specFilteGroup.ToArray();
        FilterPair filterPair = specFilteGroup.First().FilterPair;

        // Every filter pair rescans the same columns, so the origin and column index restart from
        // the group start on each pass.
        origin = m_colOrigin;
        int colIndex = GroupSize*CurrentGroupIndex;
        foreach(ImageSite[] col in cols) {

          //Fire event to notify UI that a new tile will start
          if(TiffCreator.Errors != null) throw TiffCreator.Errors;
          FireProgressEvent(this, GetScaledProgressEventArgs(m_doneTiles + 1, m_totalTiles));
          CancelIfRequested();

          Log.TraceInformation("Scanning bands {0} from colIndex = {1}, x in [{2}, {3}]",
            StringUtil.ConcatenateEnglish(bandsForFilter.Select((b) => b.ExcitedFilterPair.ExcitedBand), true), colIndex,
            col.First().Location.XY.ToPoint, col.Last().Location.XY.ToPoint);

          // Offsets are stored in pixels and converted to stage units with the objective's microns
          // per pixel.
          var correctedOffsetForFilterPair = m_wedgeOffsets[filterPair.IDString] * m_scanner.Get_MPP(this.m_resolution.ObjectiveName);

          ImageSite[] processedSites = DataUtilitiesBase.ApplyFocusAndOffsetCorrections(m_scanner, col, m_focusInfo, m_resolution.ObjectiveName, EImagingMode.im_Fluorescence,
            DataExtensionHelper.ExcitedBandIDString(bandsForFilter[0]), correctedOffsetForFilterPair);

          // Same serpentine rule as brightfield: odd column indices are scanned bottom to top.
          bool reverse = colIndex%2>0;
          if(reverse) {
            processedSites = Enumerable.Reverse(processedSites).ToArray();
          }

          List<ImageSite> imageSites = processedSites.Where(site => !site.IsBlank).ToList();
          var incrementalOffsets = imageSites.Select((site) => new Pair<double, double>(site.Location.Y, site.Location.Z));
          // Only non-blank sites are imaged; an all-blank column passes no offsets, with xStart 0.
          double xStart = imageSites.Count>0 ? imageSites[0].Location.X : 0.0;
          List<FlatImageTile> imagesFL = TakeImages(xStart, incrementalOffsets.ToList(), m_resolution, bandsForFilter, Rectangle.Empty,
            (ImagePipelineInfo info) => {
              // Non-byte output keeps 16-bit dark-subtracted data; byte output is stretched to 8
              // bits.
              if(m_dataType!=TypeCode.Byte) {
                return FlatFieldProcessing(info);
              } else {
                return StretchBitDepth(info);
              }
            }
          );
          StoreProcessedImagesInTiff(imagesFL, bandsForFilter, processedSites, origin, reverse);
          origin.X += m_tileSizePixels.Width; //column origin - for exact mode 
          ++colIndex;
          m_doneTiles += bandsForFilter.Length;
        }
      }
      // Applied once after all filter pairs, since every pair advanced its own copy from the same
      // start.
      m_colOrigin = origin;
      MemUtil.ReleaseMemory();
    }

    protected List<FlatImageTile> TakeImages(double xStart, List<Pair<double,double>> offsets, AcqResolution resolution, SpectralSegmentBasis[] bands, Rectangle roi, ImagePipelineDelegate<FlatImageTile> processingFunc) {
      return m_scanner.TakeFluorescentScanColHdr<FlatImageTile>(xStart, offsets, m_resolution, bands, Rectangle.Empty, processingFunc);
    }

    /// <summary>Add the given images to the tiff creator as a column. Blank rows are filled with 0-data</summary>
    private void StoreProcessedImagesInTiff(List<FlatImageTile> images, SpectralSegmentBasis[] bands, ImageSite[] sites, Point origin, bool reverse) {

      Size sizeMinusOverlap = new Size(0, m_tileSizePixels.Height);

      //We could have blank sites if the stage API returns blank rows so replace image bytes with 0-data.
      //Since we do not have the captured raw data we need to rebuild it
      //Then we create an image tile for each row with the blank data
      var colImages = new List<ImageTile<byte[]>[]>();
      // One array per band, indexed by row in top-to-bottom order.
      for(int i = 0; i<bands.Length; i++) colImages.Add(new ImageTile<byte[]>[sites.Length]);

      int srcIndex = 0;
      int rowCount = sites.Length;
      for(int row = 0; row<sites.Length; row++) {
        //Iterate the bands to fill the row in each bands of the column with the given image
        int resultingIndex = reverse ? rowCount - row - 1 : row;
        for(int band = 0; band<bands.Length; band++) {
          byte[] imageBytesflFlat;
          // Blank rows consume no captured image, so srcIndex advances only for non-blank rows.
          if(sites[row].IsBlank) {
            int size = DrawingUtil.Area(m_tileSizePixels);
            // Blank tiles use the output sample size: 2 bytes per sample for 16-bit data, so a
            // 512x512 tile needs 524288 bytes.
            imageBytesflFlat = m_pool.Alloc(size * DataExtensionHelper.BytesPerSample(m_dataType));
            Cyvirel.ImageMath.General.SetAll(ref imageBytesflFlat, 0);
          } else {
            // Assumes the captured images come band-interleaved per site in the same order as the
            // bands array.
            imageBytesflFlat = images[srcIndex++].Image;
          }
          colImages[band][resultingIndex] = new FlatImageTile(imageBytesflFlat, new Rectangle(origin + DrawingUtil.MultiplyBy(sizeMinusOverlap, resultingIndex), m_tileSizePixels));
        }
      }

      //Store the images for each band
      var tiffCreatorFLCopy = TiffCreator as BufferedColTiffCreatorFL;
      for(int band = 0; band<bands.Length; band++) tiffCreatorFLCopy.RecordColumn(bands[band].ExcitedFilterPair.ExcitedBand, colImages[band].ToList());

    }


    // Method assumes each bit of available range represents equal number of photons.
    // Use this to make color-coded images that will look as good as can be in an 8-bit image.
    private FlatImageTile StretchBitDepth(ImagePipelineInfo info) {

      if(!m_spoofSaturationValueMax.HasValue)
        throw new InvalidOperationException($"SpoofSaturationValue{nameof(m_spoofSaturationValueMax)} must be provided for a data sample of 2BPP");

      byte[] bytes = m_pool.Alloc(info.ImageSize.Area());

      // The stretch window starts at the dark offset; the top is capped at 65535, e.g. spoof max
      // 60000 plus offset 8000 gives 65535, not 68000.
      int saturationValueMax = Math.Min(ushort.MaxValue, m_spoofSaturationValueMax.Value + info.DarkOffset);
      Transform.StretchDouble(ref bytes, info.Image, info.ImageSize, byte.MinValue, byte.MaxValue, info.DarkOffset, (ushort)saturationValueMax, true /*ignore too low*/);
      return new FlatImageTile(bytes, new Rectangle(Point.Empty, info.ImageSize));
    }


    private FlatImageTile FlatFieldProcessing(ImagePipelineInfo info) {
      // Two bytes per pixel, since the result stays 16-bit.
      var resultBytes = m_pool.Alloc(info.ImageSize.Area() * 2);

      Transform.SubtractWord(ref resultBytes, info.Image, info.ImageSize, info.DarkOffset, ushort.MinValue, ushort.MaxValue);
      return new FlatImageTile(resultBytes, new Rectangle(Point.Empty, info.ImageSize));
    }

    /// <summary>Determine how many columns the scanner can stitch</summary>
    internal int ColumnsPerGroup() {
      // Estimates the seconds needed to scan one column and fits as many columns as possible into
      // a 120-second budget.
      int bandCount = m_bands.Count();
      int filterCount = m_bands.GroupBy((band) => band.FilterPair.IDString).Count(); //One ramp up per filter set
      float filterExposure = m_bands.Sum((band) => band.Exposure.Sum());
      float filterSetup = bandCount*15; //each band can be up to 15ms to setup
      double rampStampVSync = 750;
      double rampStampBead = (filterCount-1)*750;
      // Example: with two filter sets, (750*1 + 750)/1000 = 1.5 s of ramp time.
      double rampStamp = ((rampStampVSync*(filterCount-1))+rampStampBead)/1000; //in secs
      double scanningStamp = this.MosaicGrid.Height*filterCount*(153);
      // Per column: rows times (exposure plus 15 ms setup per band) plus 153 ms per row per filter
      // plus a fixed 220 ms, converted to seconds.
      double scanVsync = ((this.MosaicGrid.Height*(filterExposure+filterSetup))+scanningStamp+220)/1000; //in secs
      double colMax = (120-rampStamp)/scanVsync;
      // Clamped to 1..10 columns per group.
      return Math.Min(10,Math.Max((int)colMax, 1));
    }

    #endregion
  }
}
