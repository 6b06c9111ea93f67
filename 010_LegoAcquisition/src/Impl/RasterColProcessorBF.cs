using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using FenteRia;
using Lego.Data;
using Mango.Data;
using Dralaren.Acquisition;
using PelbeTor;
using Field = PelbeTor.Field;
using Scanner.Acquisition;
using Scanner.Acquisition.Impl;
using Scanner.Data;

namespace Lego.Acquisition.Impl {
  /// <summary>
  /// Brightfield column processor: each column's fields are captured on the scanning thread, then
  /// handed to a background task that writes them to the tiff creator while the next column is
  /// scanned.
  /// </summary>
  internal class RasterColProcessorBF : RasterColProcessorBase<ILegoSlideScanner> {
    private IArrayPool<byte> m_arrayPool;
    private Task m_flushTask;

    public RasterColProcessorBF(ILegoSlideScanner scanner, AcqResolution resolution, MonoImageWithExtent<byte> slideRegionImage, SizeD tileSize, Size mosaicGrid, SpectralSegmentBasis band, FocusInfo focusInfo, IArrayPool<byte> pool) :
      base( scanner, resolution, slideRegionImage, tileSize, mosaicGrid, StageRegionUtilities.StageMotionExtent(scanner, StageRegionType.Brightfield), EImagingMode.im_Brightfield, new[] {band}, focusInfo, "scan_Brightfield", "BF") {
      m_arrayPool = pool;
      // Brightfield always handles two columns per group, unlike fluorescence, which derives the
      // group size from timing.
      GroupSize = 2;
    }

    #region Scan the slide

    public override CameraSettings GetCameraSettings() {
      return m_scanner.GetBrightfieldScanSettings();
    }

    protected override void ProcessColumnGroup(List<ImageSite[]> cols) {
      if(TiffCreator==null) throw new InvalidOperationException("TiffCreator");

      UpdateFocusDriftWhenPending(cols[0]);

      int colIndex = GroupSize*CurrentGroupIndex;
      foreach(ImageSite[] col in cols) {
        // Odd columns run in reverse (serpentine scan), so the sites are flipped here and the
        // captured fields are flipped back to top-to-bottom order.
        bool reverse = colIndex%2!=0;
        ImageSite[] sites = reverse ? Enumerable.Reverse(col).ToArray() : col;


        List<Field> colFields = TakeColFields(sites);
        if(reverse) colFields.Reverse();

        // At most one background write is in flight; the previous column must be finished before
        // its task reference is replaced.
        WaitForFlushToComplete();

        //Handle the tiff columns by letting the main thread create a task and returning immediately, so the scanning can begin taking the next
        //column while this one is stitched, compressed and written to disk.
        RecordColFieldsWithTask(colFields);

        ++colIndex;
        m_colOrigin.X += m_tileSizePixels.Width; //column origin - for exact mode 
      }
    }

    /// <summary>Spawn a task to incrementally write the columns to disk while scanning the next ones</summary>
    /// <param name="colFields"></param>
    private void RecordColFieldsWithTask(List<Field> colFields) {
      // Works on a copy of the column origin so the field positions are fixed before the task
      // starts, even though m_colOrigin is advanced right after.
      Point colOrig = m_colOrigin;
      foreach(var tileField in colFields) {
        tileField.MoveTo(colOrig);
        colOrig.Y += m_tileSizePixels.Height;
      }
      var creator = TiffCreator as BufferedColTiffCreatorBF;
      // The task only captures locals (creator, colFields), so later changes to the processor's
      // fields do not affect this write.
      m_flushTask = Task.Run(() => creator.RecordCol(new FieldColumn(colFields)));
    }


    protected override void Finish() {
      base.Finish();
      // Waits for the last column's background write after the base finish, so no write is left
      // running when scanning ends.
      WaitForFlushToComplete();
    }

    private void WaitForFlushToComplete() {
      try {

        if(m_flushTask!=null && !m_flushTask.IsCompleted) {

          Log.TraceDebug("Waiting for flushing to complete");
          DateTime tStart = DateTime.UtcNow;
          // Polls in 100 ms steps and gives up after 30 seconds, failing the slide rather than
          // blocking forever.
          while(!m_flushTask.Wait(100)) {
            TimeSpan elapsed = DateTime.UtcNow - tStart;
            if(elapsed.TotalSeconds > 30) {
              Log.TraceDebug("Hung thread while flushing tiff. Give up create tiff.");
              throw new SlideTaskFailedException("Slide Failed - Failed to write image data to Disk.");
            }
          }

          Log.TraceDebug("Flushing complete");
        }

      } catch(AggregateException aggregateException) {
        Log.TraceDebug("Exceptions while flushing the captured tiff columns in the tiff creator. But TaskCreateTiff should throw them");
        foreach(var threadException in aggregateException.InnerExceptions) {
          Log.TraceDebug("Flushing exception: ", threadException, threadException.Message);
        }
        // Rethrows the first inner exception so callers see the write failure itself rather than
        // the aggregate.
        throw aggregateException.InnerException;
      } finally {
        // Cleared even on failure so a later wait does not rethrow the same faulted task.
        m_flushTask = null;
      }
    }

    /// <summary>Take the fields corresponding to one column and apply any lens uniformity correction if needed</summary>
    private List<Field> TakeColFields(ImageSite[] sites) {
      //Handling empty sites is done by the scanner for BF (because of BF compensation and the need to use a larger tile size, the scanner might split into multiple calls, so we cannot do it here
      ILegoSlideScanner scanner = m_scanner; //avoid access to closure!
      ImageSite[] sitesCopy = sites; //avoid access to closure!
      FocusInfo focusInfo = m_focusInfo; //avoid access to closure!
      string objectiveName = ObjectiveName; //avoid access to closure!
      EImagingMode imagingMode = EImagingMode.im_Brightfield; //avoid access to closure!
      ColorWheelColor color = ColorWheelColor.W; //avoid access to closure!
      ImageSite[] processedSites = DataUtilitiesBase.ApplyFocusAndOffsetCorrections(scanner, sitesCopy, focusInfo, objectiveName, imagingMode, color.ToString(), SizeD.Empty);
      var pts = processedSites.Select((site) => site.Location).ToList();

      return m_scanner.TakeRenderedBFFields(pts, ObjectiveName, Lego.Data.BFCompensation.SCAN_FILTER_SET, Rectangle.Empty, m_resolution.Binning, m_arrayPool);
    }

    #endregion


  }
}
