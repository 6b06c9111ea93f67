/*
 * Takes a single-field snapshot at the stage's current position, either as a multispectral cube or
 * as a color or fluorescence raster image. ProcessImpl records the shutter state and stage
 * position, opens the fluorescence shutter when needed, and then branches on the task type to
 * ProcessMsi or ProcessScan. Both branches derive the field geometry from Xref. They hand the
 * actual acquisition to helpers made by the abstract factory methods, which subclasses supply. The
 * finally block restores the shutter and stage and clears the array pool, so an instance is built
 * for one run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

using Cyvirel.ImageMath;
using FenteRia;

using Mango.Data;
using Mango.Tiff;

using Dralaren.Acquisition;

using Scanner.Acquisition.Properties;
using Scanner.Data;
using System.Linq;

namespace Scanner.Acquisition
{
  public abstract class SnapshotTakerBase<ScannerType> : InstrumentTaskWithProgress
    where ScannerType : IVectorizedSlideScanner
  {
    protected ScannerType m_scanner;
    protected SnapshotTaskItem m_task;
    /// <summary>
    /// Fluorescence LED power level selected before acquisition when the protocol is in
    /// fluorescence mode.
    /// </summary>
    protected readonly FLPowerSelection m_flPowerLevel;
    /// <summary>
    /// Band name passed to the MSI helper and used for the chromatic focus correction wavelength.
    /// </summary>
    protected readonly string m_focusBand;
    #region ArrayPool
    /// <summary>
    /// Supplied by the constructor and set to null by Dispose and at the end of every ProcessImpl
    /// run that reaches its try block.
    /// </summary>
    private ArrayPool<byte> m_arrayPool = null;
    protected ArrayPool<byte> ArrayPool { get { return m_arrayPool; } }
    #endregion
    #region SnapshotTaken
    private bool m_snapshotTaken = false;
    public bool SnapshotTaken { get { return m_snapshotTaken; } }
    #endregion
    #region SaturationMsg
    private string m_saturationMsg = null;
    public string SaturationMsg { get { return m_saturationMsg; } }
    #endregion
    /// <summary>
    /// True only when a saturation message was produced, which happens only on the fluorescence MSI
    /// path.
    /// </summary>
    public bool SaturationProtectionInvoked { get { return !string.IsNullOrEmpty(SaturationMsg); } }
    #region Take3x3Grid
    private bool m_take3x3Grid = false;
    /// <summary>
    /// When set, ProcessScan triples the field in each direction, so it must be set before Process
    /// runs.
    /// </summary>
    public bool Take3x3Grid
    {
      get { return m_take3x3Grid; }
      set { m_take3x3Grid = value; }
    }
    #endregion
    protected Protocol Protocol { get { return m_task.Protocol; } }
    public void Dispose()
    {
      m_arrayPool = null;
    }
    /// <summary>
    /// Called after raster acquisition only when the task's UsePostProcessing flag is set.
    /// </summary>
    protected abstract void PerformScanPostProcessing();
    protected abstract MsiAcquisitionImplBase<ScannerType> CreateMsiHelper(MsiRegion region, string focusBandName, string barcodeText, out List<string> warnings);
    protected abstract IRasterAcquirer MakeRasterAcquirerFL(FocusInfo focusInfo, Protocol protocol, MonoImageWithExtent<byte> sampleMask, RgbImageWithExtent overview, RgbImageWithExtent label);
    protected abstract IRasterAcquirer MakeRasterAcquirerBF(FocusInfo focusInfo, Protocol protocol, MonoImageWithExtent<byte> sampleMask, RgbImageWithExtent overview, RgbImageWithExtent label);

    public SnapshotTakerBase(ScannerType scanner, SnapshotTaskItem task, string focusBandName, FLPowerSelection power, ArrayPool<byte> arrayPool, string name, string description)
      : base(InstrumentTaskType.UserDefined, name, description)
    {
      m_arrayPool = arrayPool;
      m_scanner = scanner;
      m_task = task;
      m_flPowerLevel = power;
      Take3x3Grid = false;
      this.m_focusBand = focusBandName;
    }
    #region IInstrumentTask
    protected override void ProcessImpl()
    {
      #region SaturationMsg
      // Cleared at the start of each run, so a message from an earlier run does not survive.
      m_saturationMsg = string.Empty;
      #endregion
      // With no scanner nothing is acquired, and the early return skips the restore in the finally
      // block.
      if (m_scanner == null)
      {
        m_snapshotTaken = false;
        return;
      }
      // The shutter state and stage position are captured here so that the finally block can put
      // them back, whether the run succeeds, is cancelled or throws.
      ShutterState prevFLShutter = m_scanner.ScopeInfo.FLShutterState;
      PointD_3D prevPos = m_scanner.StageInfo.CurrentPosition;
      _ = m_scanner.TunableFilterTruckInfo.TunableFilterPosition;
      try
      {
        #region start FL acquisition
        // Fluorescence needs the shutter open and the LED power set before either acquisition
        // branch runs.
        if (Protocol.ImagingMode == EImagingMode.im_Fluorescence)
        {
          m_scanner.SetFLShutterState(ShutterState.Open);
          m_scanner.SelectFLLedPower(m_flPowerLevel);
        }
        #endregion
        if (m_task.Task == Scanner.Data.TaskType.AcquireMsiRegionsOnly)
        {
          #region msi snapshot
          string path = TaskUtilities.GetMsiSnapshotPath(m_task);
          FireNewsEvent($"Acquiring and saving snapshot ({Path.GetFileName(path)})...");
          // start snapshot
          m_snapshotTaken = ProcessMsi();
          #endregion
        }
        else
        {
          #region scan snapshot
          string path = TaskUtilities.GetScanResultsPath(m_task);
          FireNewsEvent($"Acquiring and saving snapshot ({Path.GetFileName(path)})...");
          // color or fl snapshot
          m_snapshotTaken = ProcessScan();
          #endregion
        }
      }
      catch (OperationCanceledException)
      {
        // Cancellation is reported to the user and counted as no snapshot; other exceptions
        // propagate after the finally block.
        MessageBox.Show(Scanner.Acquisition.Label.ACQUISITION_CANCELED, FenteRia.Label.WARNING, MessageBoxButtons.OK);
        m_snapshotTaken = false;
      }
      finally
      {
        // reset FL shutter state
        m_scanner.SetFLShutterState(prevFLShutter);
        // Returns the stage to where it was before the run, since acquisition may have moved it.
        m_scanner.MoveToXYZ(prevPos);
        m_arrayPool = null;
      }
    }

    #endregion IInstrumentTask
    private bool ProcessMsi()
    {
      // Reports half of the allotted progress before the MSI helper takes over.
      FireProgressEvent(this, new ProgressEventArgs((int)(AllottedProgress * 0.5), AllottedProgress, false));
      FireStatusDetailsEvent(string.Empty);

      // create the region to acquire
      SensorGeometry geometry = Xref(this.m_scanner, Protocol.MsiResolution);
      // The region is the field rectangle centered on the current stage position, scaled by the
      // protocol's MSI resolution.
      MsiRegion region = new MsiRegion(new RectangleAnnotation(geometry.GetFieldRectangle(), geometry.MicronsPerPixel.Width, DataUtilitiesBase.OperatorForAnnotations),
                                       geometry.MicronsPerPixel,
                                       geometry.PatchSizePixels,
                                       Protocol.MsiExposuresSpecification.Name,
                                       4,
                                       null);
      {
        MsiAcquisitionImplBase<ScannerType> msi = CreateMsiHelper(region, m_focusBand, string.Empty, out List<string> warnings);
        string message = $"Acquiring Multispectral {StringUtil.ToPresentationString(Protocol.ImagingMode)}...";
        Log.TraceInformation(message);
        // Exposes the helper as the current subtask while it runs; it is cleared once the cube is
        // saved.
        SubTask = msi;
        Cube cube = msi.AcquireRegion(region, m_focusBand, string.Empty);
        // Checked after acquisition and before saving, so a cancelled run writes no file.
        CancelIfRequested();
        CubeSaveHelper.SaveIM3WithThumbnail(cube, TaskUtilities.GetMsiSnapshotPath(m_task), new HumanEyeRgbRules());

        #region SaturationMsg
        if (Protocol.ImagingMode == EImagingMode.im_Fluorescence)
        {
          // Compares the requested band exposures with those recorded in the acquired cube.
          m_saturationMsg = GetSaturationMsg(Protocol.MsiBands, cube.Info.SpectralSegments);
        }
        #endregion
      }
      SubTask = null;

      CancelIfRequested();
      return true;
    }
    private bool ProcessScan()
    {
      FireStatusDetailsEvent(string.Empty);
      // create focus info
      SensorGeometry geometry = Xref(this.m_scanner, Protocol.ScanResolution);
      // The field rectangle is shifted by the negative of the objective's offset from nominal, so
      // the imaged area lines up with the stage position.
      RectangleD region = geometry.GetFieldRectangle();
      {
        SizeD_3D objectiveOffset = DataUtilitiesBase.ObjectiveOffsetFromNominal(this.Protocol.ScanResolution.ObjectiveName);
        region.Offset(-objectiveOffset.Width, -objectiveOffset.Height);
      }
      byte[,] sampleMask = new byte[geometry.PatchSizePixels.Height, geometry.PatchSizePixels.Width];
      if (Take3x3Grid)
      {
        // Growing the rectangle by its own size and tripling both mask dimensions widens the
        // acquisition to a block three fields wide and three high. For example, a 2000 x 1500
        // patch gives a 6000 x 4500 mask.
        region.Inflate(region.Size.ToPointD);
        sampleMask = new byte[geometry.PatchSizePixels.Height * 3, geometry.PatchSizePixels.Width * 3];
      }
      // Every mask pixel is set to 255, so the whole field counts as sample.
      General.SetAll(ref sampleMask, (byte)255);

      MonoImageWithExtent<byte> maskImage = new MonoImageWithExtent<byte> { Extent = region, Image = sampleMask };
      // The overview and label images come from embedded resources and are given fixed extents
      // anchored at the origin.
      RgbImageWithExtent overview = new RgbImageWithExtent { Image = MakeBitmapOverview(), Extent = new RectangleD(PointD.Empty, new SizeD(25000, 75000)) };
      RgbImageWithExtent label = new RgbImageWithExtent { Image = MakeBitmapLabelImage(), Extent = new RectangleD(PointD.Empty, new SizeD(25000, 26000)) };

      // A flat focus surface at the current Z height, corrected for the focus band's wavelength,
      // serves as the focus info for the raster acquirer.
      var acquirer = DataUtilitiesBase.CreateFlatFocusSurface(
        maskImage,
        m_scanner.StageInfo.CurrentPosition.Z,
        Protocol.ScanResolution.ObjectiveName,
        m_scanner.ChromaticFocusHelper.FocusCorrectionWavelength(m_scanner, Protocol.ImagingMode, m_focusBand));
      IRasterAcquirer result = Protocol.ImagingMode == EImagingMode.im_Fluorescence ?
       MakeRasterAcquirerFL(acquirer, Protocol, maskImage, overview, label) :
       MakeRasterAcquirerBF(acquirer, Protocol, maskImage, overview, label);
      // The acquirer is disposed even if setup, processing, post-processing or cancellation
      // throws.
      try
      {
        SubTask = result;
        string newsEvent = $"Acquiring {StringUtil.ToPresentationString(Protocol.ImagingMode)} image with  {Protocol.Name}...";
        // The news message is passed as altMessage, and the snapshot path becomes the output
        // location.
        result.SetupForProcessing(m_task.SlideId, m_task.StudyName, m_task.SampleDescription, string.Empty, m_task.SnapToPath, newsEvent);
        result.Process(m_cancelToken, ProgressUnits.DEFAULT_PROGRESS);
        if (this.m_task.UsePostProcessing)
        {
          CancelIfRequested();
          PerformScanPostProcessing();
        }
      }
      finally
      {
        result?.Dispose();
      }
      CancelIfRequested();
      return true;
    }
    /// <summary>
    /// Pairs the two sequences by index: each requested band in messInto is matched to the acquired
    /// segment at the same position in messFrom. A band is listed when its requested first exposure
    /// is greater than the acquired one. For example, a requested 100 against an acquired 40 adds
    /// that band's PublicName. messFrom must have at least as many elements as messInto, or
    /// ElementAt throws. If no band qualifies, the result is an empty string.
    /// </summary>
    private string GetSaturationMsg(IEnumerable<SpectralSegmentBasis> messInto, IEnumerable<SpectralSegmentBasis> messFrom)
    {
      SpectralSegmentBasis max = default;
      List<string> bandNames = new List<string>();
      for (int i = 0; i < messInto.Count(); i++)
      {
        SpectralSegmentBasis min = messInto.ElementAt(i);
        SpectralSegmentBasis exposure = messFrom.ElementAt(i);
        max = exposure;
        if(min.Exposure[0] > max.Exposure[0])
        {
          bandNames.Add(max.PublicName);
        }
      }
      if (!bandNames.Any())
        return string.Empty;

      return string.Format(FenteRia.Label.WARNING_SATURATION_MSG, StringUtil.ConcatenateEnglish(bandNames, true));
    }
    private byte[,,] MakeBitmapOverview()
    {
      // Create an RGB byte Bitmap from a managed 32 bit (argb) PNG bitmap.  Requires that we
      // save out result to a tiff, which is a little gross, but there is apparently no concept
      // in System.Drawing of changes that preserve alpha, so we have to RGB-it and the
      // backpopulated bitmap seems to only be usable by saving to TIFF or writing to a device 
      // context.
      byte[,,] result = null;
      using (var tempFile = new TempFile())
      {
        using (Bitmap overview = new Bitmap(Resources.SnapshotOverview))
        using (Bitmap bmpOverview = new Bitmap(overview.Width, overview.Height, PixelFormat.Format24bppRgb))
        {
          using (Graphics gr = Graphics.FromImage(bmpOverview))
          {
            gr.DrawImage(overview, Point.Empty);
          }
          // Saving the alpha-free 24-bit copy as TIFF is what allows ReadRgb to load it into a
          // byte array.
          bmpOverview.Save(tempFile.Path, ImageFormat.Tiff);
        }
        // The read happens inside the TempFile scope, before the temporary file goes away.
        Mango.Tiff.Support.ReadRgb(tempFile.Path, out result);
      }
      return result;
    }
    private byte[,,] MakeBitmapLabelImage()
    {
      // Create an RGB byte Bitmap from a managed 32 bit (argb) PNG bitmap.  Requires that we
      // save out result to a tiff, which is a little gross, but there is apparently no concept
      // in System.Drawing of changes that preserve alpha, so we have to RGB-it and the
      // backpopulated bitmap seems to only be usable by saving to TIFF or writing to a device 
      // context.
      byte[,,] result = null;
      using (var tempFile = new TempFile())
      {
        using (Bitmap image = new Bitmap(Resources.SnapshotLabel))
        using (Bitmap bmp = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
        {
          using (Graphics gr = Graphics.FromImage(bmp))
          {
            gr.DrawImage(image, Point.Empty);
          }
          // Same TIFF round-trip as the overview, but with the label resource.
          bmp.Save(tempFile.Path, ImageFormat.Tiff);
        }
        Mango.Tiff.Support.ReadRgb(tempFile.Path, out result);
      }
      return result;
    }

    #region Sleats
    /// <summary>
    /// Returns the file name without its extension; for example, "snap.im3" gives "snap".
    /// </summary>
    private string MsiImageIdentifier(string path)
    {
      return Path.GetFileNameWithoutExtension(path);
    }

    /// <summary>
    /// Returns the third path segment from the end. For example, splitting
    /// "D:\cases\Case1\Slide\snap.im3" on the separator gives five parts, and index 2 is "Case1". A
    /// path with fewer than three parts gives "???".
    /// </summary>
    private string MsiCaseId(string path)
    {
      string[] directories = path.Split(Path.DirectorySeparatorChar);
      if (directories.Length < 3)
        return "???";
      return directories[directories.Length - 3];
    }
    #endregion
    /// <summary>
    /// The pixel scale is multiplied by the binning and the patch size is divided by it. With
    /// binning 2, a scanner value of 0.5 becomes 1.0 and a 2000 x 1500 patch becomes 1000 x 750.
    /// The origin is offset by half the field size, so a 10000 x 8000 field at stage (50000, 20000)
    /// starts at (45000, 16000) and is centered on the stage.
    /// </summary>
    private SensorGeometry Xref(IVectorizedSlideScanner scanner, AcqResolution acqResolution)
    {
      SensorGeometry _return = new SensorGeometry();
      _return.MicronsPerPixel = scanner.Get_MPP(acqResolution.ObjectiveName) * acqResolution.Binning;
      _return.PatchSizePixels = DrawingUtil.DivideBy(scanner.CorrectedSensorPatchSize, acqResolution.Binning);
      _return.FieldSize = SlideClassifier.JengaDefaultFieldSize * acqResolution.PixelSizeMicrons;
      _return.FieldOrigin = scanner.StageInfo.CurrentPosition.XY - _return.FieldSize / 2d;
      return (_return);
    }

    /// <summary>
    /// Holds the field and sensor values computed by Xref for one resolution.
    /// </summary>
    private sealed class SensorGeometry
    {
      public SizeD MicronsPerPixel;
      public System.Drawing.Size PatchSizePixels;
      public SizeD FieldSize;
      public PointD FieldOrigin;

      /// <summary>
      /// Builds the field rectangle from the origin and size that Xref stored.
      /// </summary>
      public RectangleD GetFieldRectangle()
      {
        RectangleD roi = new RectangleD(FieldOrigin, FieldSize);
        return (roi);
      }
    }
  }
}
