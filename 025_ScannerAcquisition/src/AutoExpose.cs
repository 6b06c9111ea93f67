using Mango.Data;

using Dralaren.Acquisition;

using Scanner.Data;

namespace Scanner.Acquisition
{
  #region AutoExposeBaseTask
  /// <summary>
  /// Basic framework for auto exposure type tasks. Allows the GUI to be notified of progress as the tasks entails a large number
  /// of long lasting steps.
  /// </summary>
  public abstract class AutoExposeBaseTask : InstrumentTaskWithProgress
  {
    private IVectorizedSlideScanner m_scanner;
    private string m_objectiveName;
    private byte m_binning;
    protected float? m_maxExposure;
    private float m_exposure;
    private int? m_brightestIndex;

    /// <summary>Worker subclasses must implement this to return their exposure results.</summary>
    protected abstract float GetExposure();

    /// <summary>Worker subclasses must implement this to return their exposure's brightest index, if applicable.</summary>
    protected abstract int? GetBrightestIndex();


    /// <summary>Inits a new task of the given name and description. Note this is a Slide Context Task given the scanner is non-null</summary>
    /// <param name="scanner">Unused (and might be null) for exposure types that directly talk to a camera.</param>
    public AutoExposeBaseTask(IVectorizedSlideScanner scanner, string objectiveName, byte binning, string name, string description)
      : base(InstrumentTaskType.SlideContext, name, description)
    {
      Scanner = scanner;
      ObjectiveName = objectiveName;
      Binning = binning;
    }

    /// <summary>Injected scanner.</summary>
    protected IVectorizedSlideScanner Scanner
    {
      get { return m_scanner; }
      private set { m_scanner = value; }
    }

    /// <summary>Objective we use.</summary>
    protected string ObjectiveName
    {
      get { return m_objectiveName; }
      private set { m_objectiveName = value; }
    }

    /// <summary>Binning we use.</summary>
    protected byte Binning
    {
      get { return m_binning; }
      private set { m_binning = value; }
    }

    /// <summary>Customizable exposure limit to enforce.</summary>
    public float MaxExposureMs
    {
      set { m_maxExposure = value; }
    }  //  end property MaxExposureMs

    /// <summary>Exposure results.</summary>
    public float Exposure
    {
      get { return m_exposure; }
      protected set { m_exposure = value; }
    }  //  end property Exposure


    /// <summary>Brightest index results.</summary>
    public int? BrightestIndex
    {
      get { return m_brightestIndex; }
      protected set { m_brightestIndex = value; }
    }  //  end property BrightestIndex

    /// <summary>Core worker which calls the subclass's exposure workder.</summary>
    protected override void ProcessImpl()
    {
      //  When there is no scanner, just sleep a while to let the main program make like it's
      //  doing some work.
      if (Scanner == null)
      {
        // With no scanner the exposure is a fixed simulated value and BrightestIndex is left
        // unset, so callers get null for it.
        Exposure = _FakeItTillYouMakeItBetter_();
        return;
      }

      FenteRia.Log.TraceInformation("Beginning FL auto exposure");

      // GetExposure runs before GetBrightestIndex because the MSI worker only records the
      // brightest index while exposing; reversing the order would return the previous run's index.
      Exposure = GetExposure();
      BrightestIndex = GetBrightestIndex();

      FenteRia.Log.TraceInformation("Exposure complete");
    }


    /// <summary>
    /// Utility for making a resolution object for subclasses to use.
    /// </summary>
    protected AcqResolution MakeResolution(string objectiveName, byte binning)
    {
      // Requires a non-null Scanner, so subclasses may only call this from GetExposure, which
      // ProcessImpl reaches only when a scanner is present.
      var obj = Scanner.ScopeInfo.GetObjectiveByName(objectiveName);
      return new AcqResolution(objectiveName, obj.NominalMag, binning);
    }


    /// <summary>Temporary fake for generating an exposure value.</summary>
    private float _FakeItTillYouMakeItBetter_()
    {
      FireNewsEvent("Auto Exposing...");
      // Progress is reported as a fraction of AllottedProgress, e.g. 100 allotted gives 50 and
      // then 75, leaving the rest for the caller to complete.
      FireProgressEvent(this, new ProgressEventArgs((int)(AllottedProgress * 0.5), AllottedProgress));
      System.Threading.Thread.Sleep(500);

      FireProgressEvent(this, new ProgressEventArgs((int)(AllottedProgress * 0.75), AllottedProgress));
      return 200;
    }
  }  //  end class AutoExposeBaseTask
  #endregion


  #region AutoExposeMSITask
  /// <summary>
  /// Task for performing an auto exposure.
  /// </summary>
  public class AutoExposeMSITask : AutoExposeBaseTask
  {
    private SpectralSegmentRules m_rule;

    /// <summary>
    /// Separate from the base class's brightest index; it holds the value from the last
    /// AutoExposeFLMsi call until ProcessImpl copies it into BrightestIndex.
    /// </summary>
    private int? m_brightestIndex;


    /// <summary>Inits a new exposure task.</summary>
    public AutoExposeMSITask(IVectorizedSlideScanner scanner, string objectiveName, byte binning, SpectralSegmentRules rule)
     : base(scanner, objectiveName, binning, "Auto Expose MSI Task", "Expose MSI on some slide")
    {
      m_rule = rule;
      m_brightestIndex = new int?();
    }

    protected override int? GetBrightestIndex()
    {
      // Copies the nullable as it stands, so a run that has not exposed yet reports null.
      return m_brightestIndex.HasValue ? new int?(m_brightestIndex.Value) : null;
    }  //  end method GetBrightestIndex

    /// <summary>Excute the exposure aquisition.</summary>
    protected override float GetExposure()
    {
      FireNewsEvent("Auto Exposing for " + m_rule.PublicName);
      FireProgressEvent(this, new ProgressEventArgs((int)(AllottedProgress * 0.3), AllottedProgress));
      var res = MakeResolution(ObjectiveName, Binning);
      // An empty rectangle and the FL margin constants are passed through unchanged; m_maxExposure
      // stays null unless MaxExposureMs was set.
      var t=   Scanner.AutoExposeFLMsi(res, m_rule, System.Drawing.Rectangle.Empty, m_maxExposure, DataUtilitiesBase.IgnoreBrightestPopulationFL, DataUtilitiesBase.ExposureMarginFL);

      // The result pairs the exposure in First with the brightest index in Second.
      float exp = t.First;
      m_brightestIndex = t.Second;

      FireProgressEvent(this, new ProgressEventArgs((int)(AllottedProgress * 0.6), AllottedProgress));

      return exp;
    }

  }  //  end class AutoExposeMSITask
  #endregion

  #region AutoExposeWholeSlideTask
  /// <summary>
  /// Task for performing an auto exposure.
  /// </summary>
  public class AutoExposeWholeSlideTask : AutoExposeBaseTask
  {
    private ExcitedFilterPair m_filter;
    private float? m_targetFsFraction;

    /// <summary>Inits a new exposure task.</summary>
    public AutoExposeWholeSlideTask(IVectorizedSlideScanner scanner, string objectiveName, byte binning, ExcitedFilterPair filter, float? targetFsFraction = null)
      : base(scanner, objectiveName, binning, "Auto Expose Whole Slide Task", "Expose intensity on whole-slide scan preview")
    {
      m_filter = filter;
      m_targetFsFraction = targetFsFraction;
    }

    protected override int? GetBrightestIndex()
    {
      return null;
    }  //  end method GetBrightestIndex

    /// <summary>Excute the exposure aquisition.</summary>
    protected override float GetExposure()
    {
      FireNewsEvent("Auto Exposing for " + m_filter.ExcitedBand);
      FireProgressEvent(this, new ProgressEventArgs((int)(AllottedProgress * 0.3), AllottedProgress));

      // A target full-scale fraction is turned into a margin, e.g. 0.8 gives 1 - 0.8 = 0.2;
      // without one the default FL margin applies.
      var margin = m_targetFsFraction.HasValue && m_targetFsFraction.HasValue ? 1f - m_targetFsFraction.Value : DataUtilitiesBase.ExposureMarginFL;
      var res = MakeResolution(ObjectiveName, Binning);
      // The whole-slide exposure always uses gain 1 and yields no brightest index.
      float exp = Scanner.AutoExposeFL(res, m_filter, System.Drawing.Rectangle.Empty, m_maxExposure, DataUtilitiesBase.IgnoreBrightestPopulationFL, margin, FLCameraGain.Gain_1);

      FireProgressEvent(this, new ProgressEventArgs((int)(AllottedProgress * 0.6), AllottedProgress));
      return exp;
    }
  }  //  end class AutoExposeWholeSlideTask
  #endregion

}
