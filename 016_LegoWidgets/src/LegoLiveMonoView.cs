using Cyvirel.ImageMath;
using FenteRia;
using Lego.Acquisition;
using Mango.Data;
using Mango.Views;
using Scanner.Data;
using Scanner.Hardware;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Lego.Widgets;

/// <summary>
/// This is a view that displays Lego live imaaging.  It takes for input images
/// whose dimensions are (in this order): Y, X, Algorithm plane.
/// </summary>
public partial class LegoLiveMonoView : LegoLiveViewBase
{
    /// <summary>
    /// Monochrome image that the raw image is converted to.
    /// </summary>
    private ushort[,,] m_monoImage;
    private Mango.Data.EImagingMode m_mode;
    private bool m_useRawScaling;

    /// <summary>
    /// Holds info about the live image associated with the live view(s)
    /// </summary>
    protected override bool HaveImage => m_monoImage != null;

    /// <summary>
    /// Set the live view taker used in the underlying LegoStreamBase instance which will allow
    /// us to acquire a live view if there are multiple lenses/NA's on the scanner.
    /// </summary>
    public ILiveViewTaker<ushort[,]> LegoLiveViewTaker
    {
        set
        {
            // Streaming is paused while the taker is swapped, so the stream never holds a
            // half-replaced taker. The earlier state is restored afterwards, so a stopped view
            // stays stopped.
            bool liveStreaming = StreamLive;
            StreamLive = false;
            ((LegoMonoStream)m_stream).LegoLiveViewTaker = value;
            StreamLive = liveStreaming;
        }
    }

    /// <summary>
    /// These are the settings for the Multichrome type, the type selected in InitializeLocal. They
    /// are only usable after m_viewSettings has been created there.
    /// </summary>
    public MonoImageViewSettings MonoImageViewSettings => (MonoImageViewSettings)m_viewSettings.ImageViewSettings.GetForType(ImageViewType.EImageView_Mono);

    /// <summary>
    /// Reached only through this() from the public constructor, so the designer layout exists
    /// before InitializeLocal runs.
    /// </summary>
    private LegoLiveMonoView()
    {
        InitializeComponent();
    }

    /// <param name="scanner">The scanner object which controls the streaming.</param>
    /// <param name="liveViewTaker">Object which acquires the live view.</param>
    /// <param name="mode">The mode for the live acquisition</param>
    /// <param name="useRawScaling">
    /// True if we want to use raw scaling i.e. whether we should undo any scaling
    /// that may be applied during acquisition.
    /// </param>
    /// <param name="gamma">Gamma for the live view.</param>
    public LegoLiveMonoView(ILegoSlideScanner scanner, ILiveViewTaker<ushort[,]> liveViewTaker, EImagingMode mode, bool useRawScaling, float gamma = 1.8f) : this()
    {
        // Both fields must be set before InitializeLocal, which reads m_useRawScaling.
        m_mode = mode;
        m_useRawScaling = useRawScaling;
        InitializeLocal(scanner, liveViewTaker, gamma);
    }

    private void InitializeLocal(ILegoSlideScanner scanner, ILiveViewTaker<ushort[,]> liveViewTaker, float gamma)
    {
        // The stream shares m_streamLock with this view. m_stream is always a LegoMonoStream,
        // which the casts below depend on.
        m_stream = new LegoMonoStream(scanner, m_streamLock, liveViewTaker);
        ((LegoMonoStream)m_stream).FrameUpdatedEvent += OnFrameUpdated;
        m_sharpnessCalculator = new SharpnessCalculator
        {
            BackgroundSignalLevel = 0,
            DisplayScaleFactor = 200
        };

        m_viewSettings = new ViewSettings();
        m_viewSettings.CurrentType = ViewSettings.ViewType.EView_Image;
        // The current type is chosen before the settings are attached to the view.
        m_viewSettings.ImageViewSettings.CurrentType = ImageViewType.EImageView_Mono;
        m_view.AttachSettings(m_viewSettings);
        m_view.ShowFileNameLabel = false;

        // UI header properties
        // Set the gamma, scaling
        MonoImageViewSettings.SetGammaAllLayers(gamma);
        // Raw scaling fixes the display range at 0 to 1024 and forces saturated pixels to be shown
        // in the colour set below. User scaling is the view's clip-stretch, which the user's limits
        // override; its raw limits (0 to 4095) apply only if raw scaling is chosen later.
        if (m_useRawScaling)
        {
            MonoImageViewSettings.ScalingType = ScalingType.est_Raw;
            MonoImageViewSettings.ForceSaturatedDisplay = true;
            MonoImageViewSettings.RawScaleLimits = new[] { new SerializableRange<decimal>(0, 1024) };
        }
        else
        {
            MonoImageViewSettings.ScalingType = ScalingType.est_ClipStretch;
            MonoImageViewSettings.RawScaleLimits = new SerializableRange<decimal>[] { new SerializableRange<decimal>(0, 4095) };
        }
        MonoImageViewSettings.SaturationColor = Color.Red;
    }

    /// <summary>
    /// Gets the current sharpness value.
    /// </summary>
    protected override int GetSharpness()
    {
        ushort[,] img = null;
        // The calculator takes a 2D image, so plane 0 (the only plane) is extracted first.
        General.ExtractPlane(ref img, m_monoImage, 0);
        return m_sharpnessCalculator.Calculate(img);
    }

    #region ILiveView Implementation
    /// <summary>
    /// Called on a background thread when a new frame is updated.
    /// </summary>
    private void OnFrameUpdated(ushort[,] monoImage)
    {
        // The frame size is passed with the copy step. The copy writes the frame into plane 0 of
        // m_monoImage.
        ServiceFrameUpdate(
            ArrayUtil.Size(monoImage),
            delegate
            {
                General.InsertPlane(ref m_monoImage, monoImage, 0);
            });
    }

    protected override ICube CreateStreamCube(Size imSize)
    {
        // Dimensions are Y, X, plane, with one plane. HaveImage becomes true from here.
        m_monoImage = new ushort[imSize.Height, imSize.Width, 1];
        return new Cube(m_monoImage, MakeMonoCubeInfo(imSize));
    }

    /// <summary>
    /// Give derived classes a chance to experience the centering request.
    /// </summary>
    /// <param name="imageDistance"></param>
    protected override void OnCenterLiveViewEvent(Point imageDistance)
    {
        InstrumentConfiguration config = ((LegoMonoStream)m_stream).InstrumentConfiguration;
        // No stage move is requested without a configuration or a known pixel size.
        if (config != null)
        {
            // Payload is meant to be in microns
            if (config.MicronsPerPixel.HasValue)
            {
                // Each axis is scaled separately. For example, (100, -50) px at 0.5 microns per
                // pixel gives (50, -25) microns.
                PointD pos = new PointD(imageDistance.X * config.MicronsPerPixel.Value, imageDistance.Y * config.MicronsPerPixel.Value);
                FireStageRequestEvent(pos);
            }
        }
    }

    private ICubeInfo MakeMonoCubeInfo(Size imSize)
    {
        LinearScaleInfo<double> scaleInfo = new LinearScaleInfo<double>(0, new[] { 1.0 });
        UnitConversionTable convTable = new UnitConversionTable(EPixelUnitType.pu_Raw, scaleInfo);
        ExposureFilterStatePair efsp = new ExposureFilterStatePair(1, new TunableFilterState(540, null));
        SpectralSegmentBasis[] basis = new[] { new SpectralSegmentBasis(new[] { efsp }, TunableFilterBandwidth.Unknown, null) };

        // The timestamp is taken each time a stream cube is created.
        return new CubeInfo(
            imSize,
            1,
            ResampleSettings.Unity,
            string.Empty,
            string.Empty,
            false,
            false,
            EImageFormat.cft_Monochrome,
            m_mode,
            typeof(ushort),
            EPixelUnitType.pu_NormalizedCounts,
            convTable,
            basis,
            null,
            null,
            DateTime.Now,
            Guid.NewGuid(),
            null);
    }
    #endregion

    #region Live Overlay Members
    /// <summary>
    /// Attach to the monochrome image level settings so that whatever
    /// overlay is to be shown will be displayed on the live image.  This
    /// assumes the value 4 for Multichrome and thus this overlay will only be
    /// shown in the Multichrome mode.
    /// </summary>
    /// <param name="overlay">Current overlay to be shown on the live image.</param>
    public void AttachLiveOverlay(IOverlayRenderer<FieldVan> overlay)
    {
        SharedViewSettings sharedSettings = MonoImageViewSettings.SharedSettings;
        // Null is ignored and duplicates are skipped, so an overlay is registered at most once.
        if (overlay != null && !sharedSettings.OverlayRenderers.Contains(overlay))
        {
            sharedSettings.AddOverlayRenderer(overlay);
        }
    }

    /// <summary>
    /// Undo whatever was done by <see cref="AttachLiveOverlay"/>.
    /// </summary>
    /// <param name="overlay">Current overlay to be removed.</param>
    public void RemoveLiveOverlay(IOverlayRenderer<FieldVan> overlay)
    {
        SharedViewSettings sharedSettings = MonoImageViewSettings.SharedSettings;

        // Removing a null or unregistered overlay does nothing.
        if (overlay != null && sharedSettings.OverlayRenderers.Contains(overlay))
        {
            sharedSettings.OverlayRenderers.Remove(overlay);
        }
    }
    #endregion Live Overlay Members
}
