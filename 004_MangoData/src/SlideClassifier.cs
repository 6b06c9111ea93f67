using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ClassifierData;
using Cyvirel.ImageMath;
using FenteRia;
using PelbeTor;

namespace Mango.Data
{
  /// <summary>
  /// Performs the process of using a .inform whole-field classification algorithm
  /// to generate annotations.
  /// </summary>
  public class SlideClassifier : InstrumentTaskWithProgress, IDisposable
  {
    private readonly string _slidePath;
    private readonly string _informAlgorithmPath;
    private Dictionary<RectangleD, Dictionary<string, double>> _rectangleCoverages;
    private double _resolution;
    private SizeD _fieldSize;
    private SelectionStrategy.GridSize _gridsize;
    private IInformSlideClassifier _informSlideClassifier;
    
    /// <summary>
    /// the field size, in microns, used by the vectra imaging system.
    /// </summary>
    public static SizeD VectraDefaultFieldSize = new SizeD(1338, 1000);

    /// <summary>
    /// the field size, in microns, used by the Legacy imaging system.
    /// </summary>
    public static SizeD JengaDefaultFieldSize = new SizeD(1860, 1396);

    /// <summary>
    /// the field size, in microns, used by the Lego imaging system.
    /// </summary>
    public static SizeD LegoDefaultFieldSize = new SizeD(1860, 1396);


    /// <summary>
    /// initializes a new instance of the SlideClassifier class.
    /// </summary>
    /// <param name="slidePath">the location of the slide to classify</param>
    /// <param name="inFormAlgoOrProjectPath">the .inform algorithm or .informprj project to use. For information on the differences between the two, see the file-format elaborations of CIL971</param>
    /// <param name="inFormSlideClassifier">optional. IInformSlideClassifier to use for classification.</param>
    /// <param name="fieldSizePixels">the microns over which the slide generates data. Will use Vectra's field size if not specified </param>
    public SlideClassifier(string slidePath, string inFormAlgoOrProjectPath, IInformSlideClassifier inFormSlideClassifier = null, SizeD? fieldSizePixels = null)
    : base(InstrumentTaskType.PostProcessing, string.Empty, string.Empty)
    {
      _slidePath = slidePath;
      _informAlgorithmPath = inFormAlgoOrProjectPath;      
      _informSlideClassifier = inFormSlideClassifier;
      if (_informSlideClassifier == null)
      {
        _informSlideClassifier = new InformSlideClassifier();
      }
      _fieldSize = fieldSizePixels ?? VectraDefaultFieldSize;
      _informSlideClassifier.NewsEvent += _informSlideClassifier_NewsEvent;
      _informSlideClassifier.ProgressEvent += _informSlideClassifier_progressEvent;
      _informSlideClassifier.StatusDetailsEvent += _informSlideClassifier_StatusDetailsEvent;
    }

    /// <summary>
    /// Indicates if this current slide classifier has been used to successfully
    /// classify a slide.
    /// </summary>
    public bool HasData => _informSlideClassifier.HasData;

    /// <summary>
    /// Gets or sets the class information for the currently-processed slide.
    /// </summary>
    public ClassInfoList ClassInfo => _informSlideClassifier.ClassInfo;

    private void _informSlideClassifier_NewsEvent(string news)
    {
      this.FireNewsEvent(news);
    }

    private void _informSlideClassifier_StatusDetailsEvent(string details)
    {
      this.FireStatusDetailsEvent(details);
    }

    private void _informSlideClassifier_progressEvent(object sender, ProgressEventArgs prog)
    {
      this.FireProgressEvent(sender, prog);
    }

    /// <summary>
    /// Determines if the provided .informseg file can be run on a slide.
    /// </summary>
    /// <returns>true if the algorithm can successfully run, otherwise false.</returns>
    public bool PreflightAlgorithm(string imagePath)
    {
      return _informSlideClassifier.PreflightAlgorithm(_informAlgorithmPath, imagePath);
    }
    
    protected override void ProcessImpl()
    {
      _informSlideClassifier.Classify(_informAlgorithmPath, _slidePath);
    }

    /// <summary>
    /// Resets the state of the SlideClassifier.
    /// </summary>
    public void Reset()
    {
      _informSlideClassifier.Reset();
      _rectangleCoverages = null;
    }

    /// <summary>
    /// Generates a ClassifierAnnotation object for a slide based on the data computed by the SlideClassifier
    /// </summary>
    /// <param name="resolution">the resolution of the generated microns</param>
    /// <param name="pendingType">the type of annotation that will be added for the ClassifyAnnotation</param>
    /// <param name="strategy">the selection strategy to use in determining which fields are to be acquired</param>
    /// <param name="user">the user name to create the annotation as</param>
    /// <returns><see cref="ClassifyAnnotation"/> containing specified number of fields that have fulfilled selection criteria or null if no fields meet the criteria. </returns>
    public ClassifyAnnotation CreateAnnotations(double resolution, AnnotationEvent.EventType pendingType, SelectionStrategy strategy, string user)
    {
      if (!this.HasData)
      {
        throw new NullReferenceException("Classifier must be run before creating an object.");
      }

      // Coverages are cached per resolution and grid size; any change rebuilds them, otherwise
      // repeated calls only reselect fields.
      if (ShouldRecomputeFields(resolution, strategy.Grid))
      {
        _rectangleCoverages = GenerateFieldCatetgoryCoverages(resolution, strategy.Grid);
        // The cache key is stored only after the coverages are built, so a throw during generation
        // leaves the previous key and data paired.
        _resolution = resolution;
        _gridsize = strategy.Grid;
      }
      
      // Every call builds fresh annotation objects from the cached coverages, so events recorded
      // below never carry over between calls.
      List<ClassifyFieldAnnotation> annotations = _rectangleCoverages.Keys.Select(r => new ClassifyFieldAnnotation(r, resolution, user, _rectangleCoverages[r])).ToList();
      AssignAcquisitionEvents(annotations, strategy, pendingType, user);

      // An empty grid returns null rather than an empty annotation.
      if (annotations.Count() > 0)
      {
        return new ClassifyAnnotation(annotations.ToList(), user);
      }

      return null;
    }

    private bool ShouldRecomputeFields(double res, SelectionStrategy.GridSize gridSize)
    {
      // Resolutions within 0.00001 count as equal, so float noise does not force a rebuild.
      return this._rectangleCoverages == null || 
          Math.Abs(this._resolution - res) > 0.00001 || 
          gridSize != _gridsize;
    }

    /// <summary>
    /// Generate all RectangleD objects that represent fields to be evaluated.
    /// </summary>
    private Dictionary<RectangleD, Dictionary<string, double>> GenerateFieldCatetgoryCoverages(double resolution, SelectionStrategy.GridSize gridSize )
    {
      Dictionary<RectangleD, Dictionary<string, double>> rectCoverage = new Dictionary<RectangleD, Dictionary<string, double>>();
      // get the imageExtent for the slide
      RectangleD area = new RectangleD();
      // The reader is opened only to read the slide extent and is disposed once the fields are
      // mapped.
      using (PelbeTorReader wsiReader = new PelbeTorReader(this._slidePath, 200))
      {
        RectangleD otherRect = wsiReader.SlideInfo.ImageExtent;

        area = otherRect;

        foreach (RectangleD rect in GenerateAnnotationRectangles(resolution, area, gridSize, this._fieldSize))
        {
          // Fields are in slide coordinates; the classmap must be sampled in its own pixel grid,
          // so each field is mapped first.
          Rectangle fieldRect = MapToClassmap(rect, _informSlideClassifier.ClassmapWithExtent);
          rectCoverage[rect] = GetCategoryCoverage(fieldRect);
        }
        // close the wsiReader.
      }
      return rectCoverage;
    }

    /// <summary>
    /// Generate rectangles of a fixed size in microns that occupied an area.
    /// </summary>
    /// <param name="resolution">the resolution</param>
    /// <param name="area">the area within which fields occur</param>
    /// <param name="gridSize">acquire interior/exterior/both fields</param>
    /// <param name="fieldSize">the size, in pixels, of a field (given resolution)</param>
    /// <returns>an enumerable of RectangleD, in pixels, that represent areas of fields</returns>
    internal static IEnumerable<RectangleD> GenerateAnnotationRectangles(double resolution, RectangleD area, SelectionStrategy.GridSize gridSize, SizeD fieldSize)
    {
      // Field size is scaled by resolution so rectangles are in image units; e.g. 1338x1000 at 2.0
      // gives 2676x2000.
      SizeD annotationSize = fieldSize * resolution;
      // A slide smaller than one field in either direction yields no grid, so this throws instead
      // of returning an empty set.
      if (annotationSize.Width > area.Size.Width || annotationSize.Height > area.Size.Height)
      {
        throw new ArgumentOutOfRangeException($"Image too small to build annotation.");
      }

      // Truncation keeps only whole fields; partial fields at the edges are dropped.
      int horizontalAnnotationCount = (int)(area.Width / annotationSize.Width);
      int verticalAnnotationCount = (int)(area.Height / annotationSize.Height);

      double xRemainder = area.Width % annotationSize.Width;
      double yRemainder = area.Height % annotationSize.Height;

      // Half the leftover on each axis shifts the grid so the unused margin is split evenly; e.g.
      // width 10000 with 2676-wide fields leaves 1972, so the grid starts 986 in from the left.
      PointD startingCoord = new PointD(area.Location.X + xRemainder / 2, area.Location.Y + yRemainder / 2);

      List<RectangleD> rects = new List<RectangleD>();

      for (int x = 0; x < horizontalAnnotationCount; x++)
      {
        for (int y = 0; y < verticalAnnotationCount; y++)
        {
          // Only grid positions accepted for the chosen grid size become rectangles; x and y are
          // field indices, not coordinates.
          if (SelectionStrategy.IsPointOnSelectionGrid(x, y, gridSize))
          {
            PointD point = new PointD(startingCoord.X + (annotationSize.Width * x),
            startingCoord.Y + (annotationSize.Height * y));
            rects.Add(new RectangleD(point, annotationSize));
          }
        }
      }


      return rects;
    }

    /// <summary>
    /// Maps a RectangleD representing a slide into a Rectangle representing pixels in a classmap.
    /// </summary>
    /// <param name="wholeSlideClassmap">the classmap to compare against</param>
    /// <returns>a Rectangle whose location and size are defined in pixels of the classmap.</returns>
    internal Rectangle MapToClassmap(RectangleD slideRect, MonoImageWithExtent<byte> wholeSlideClassmap)
    {
      Point topLeft = wholeSlideClassmap.MapToPixel(slideRect.Location);
      Point bottomRight = wholeSlideClassmap.MapToPixel(slideRect.Corner);
      // Width and height come from the mapped corners, so rounding in MapToPixel can make adjacent
      // fields differ by a pixel.
      return new Rectangle(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
    }

    /// <summary>
    /// Calculates the areas of categories contained within a rectangle.
    /// </summary>
    internal Dictionary<string, double> GetCategoryCoverage(Rectangle rect)
    {

      ClassInfoList ci = this._informSlideClassifier.ClassInfo;
      int[] labelmapCounts = null;
      // Bins are one label value wide over 0 to 255, so bin i counts pixels with label i.
      Inspect.HistogramRegionSelectBin(
          ref labelmapCounts,
          this._informSlideClassifier.Classmap,
          rect,
          (byte)0,
          (byte)255,
          (byte)1);


      Dictionary<string, double> categoryProportions = new Dictionary<string, double>();
      double totalCounts = labelmapCounts.Sum();
      // Bin i is read as the i-th class in ClassInfo, so class order must match classmap label
      // values. The total includes all bins, so proportions sum to at most 1.
      for (int i = 0; i < ci.Count; i++)
      {
        categoryProportions[ci[i].Name] = labelmapCounts[i] / (double)totalCounts;
      }

      return categoryProportions;
    }

    /// <summary>
    /// Assigns acquisition events to a collection of ClassifyFieldAnnotations in a collection based on the 
    /// results of selection criteria.
    /// </summary>
    /// <param name="annotations">the annotations under consideration for flagging for acquisition or review</param>
    /// <param name="strategy">the strategy used in to select fields for acquisition</param>
    /// <param name="eventType">the type of event that will be used to flag annotations that are found to acquire</param>
    /// <param name="user">the name of the user performing the annotation</param>
    internal static void AssignAcquisitionEvents(IEnumerable<ClassifyFieldAnnotation> annotations, SelectionStrategy strategy, AnnotationEvent.EventType eventType, string user)
    {
      //Flag the fields for acquisition
      List<ClassifyFieldAnnotation> flaggedAnnotations = SelectFields(annotations, strategy).ToList();  

      foreach (ClassifyFieldAnnotation annotation in annotations)
      {
        // Every field gets FlaggedForAcquisition first; fields not selected then get Ignored, and
        // later events take precedence, so this order matters.
        annotation.RecordEvent(new AnnotationEvent(AnnotationEvent.EventType.FlaggedForAcquisition, user));
        // A review event type adds FlaggedForReview on every field, selected or not.
        if(eventType == AnnotationEvent.EventType.FlaggedForReview)
        {
          annotation.RecordEvent(new AnnotationEvent(eventType, user));
        }
        // Contains uses the annotation's equality, which here is the same instance since the
        // selection comes from this collection.
        if (!flaggedAnnotations.Contains(annotation))
        {
          annotation.RecordEvent(new AnnotationEvent(AnnotationEvent.EventType.Ignored, user));
        }
      }
    }

    private static IEnumerable<ClassifyFieldAnnotation> SelectFields(IEnumerable<ClassifyFieldAnnotation> annotations, SelectionStrategy strategy)
    {
      string category = strategy.CategoryOfInterest;
      // Threshold is a percentage and coverages are fractions; e.g. 25 becomes 0.25.
      double requiredCoverage = strategy.Threshold / 100.0;
      switch (strategy.StrategyType)
      {
        case SelectionStrategy.SelectionType.FixedNumberOfFields:
          return GetTopFields(annotations, category, strategy.NumberOfFields);
        case SelectionStrategy.SelectionType.AllFieldsMeetingThreshold:
          return GetAllFieldsMeetingThreshold(annotations, category, requiredCoverage);  
        case SelectionStrategy.SelectionType.TopFieldsMeetingThreshold:
          return GetTopFieldsMeetingThreshold(annotations, category, requiredCoverage, strategy.NumberOfFields);
        case SelectionStrategy.SelectionType.RandomFieldsMeetingThreshold:
          return GetRandomFieldsMeetingThreshold(annotations, category, requiredCoverage, strategy.NumberOfFields);
      }

      // An unrecognized strategy type selects nothing, so every field is marked Ignored.
      return new List<ClassifyFieldAnnotation>();

    }

    /// <summary>
    /// Returns a fixed number of Annotations.
    /// </summary>
    /// <param name="annotations">Annotations to consider for acquisition status</param>
    /// <param name="category">category that needs to meet a certain threshold.</param>
    /// <param name="numberOfFieldsToReturn">number of fields to return from set</param>
    internal static IEnumerable<ClassifyFieldAnnotation> GetTopFields(IEnumerable<ClassifyFieldAnnotation> annotations, string category, int numberOfFieldsToReturn)
    {
      //return early if we're not returning any fields
      if (numberOfFieldsToReturn <= 0 || annotations.Count() == 0)
      {
        return new List<ClassifyFieldAnnotation>();

      }

      // Asking for more fields than exist returns all of them.
      if (numberOfFieldsToReturn > annotations.Count())
      {
        numberOfFieldsToReturn = annotations.Count();
      }

      // sort by category. 
      IEnumerable<ClassifyFieldAnnotation> orderedFields = annotations.OrderByDescending(f => f.GetTissueCategoryCoverage(category)).ToList();

      // Get the threshold of the category that has been sorted.
      double requiredCoverage = orderedFields.ElementAt(numberOfFieldsToReturn - 1).GetTissueCategoryCoverage(category);

      // Sorted ascending so the tied fields at the cutoff come first, which lets TakeWhile below
      // pick just those.
      List<ClassifyFieldAnnotation> selectedFields = GetAllFieldsMeetingThreshold(annotations, category, requiredCoverage).OrderBy(f => f.GetTissueCategoryCoverage(category)).ToList();

      // handle the edge case where random elements may wind up being chosen
      int removeCases = selectedFields.Count - numberOfFieldsToReturn;
      if (selectedFields.Count > numberOfFieldsToReturn)
      {
        // The surplus is removed at random from the fields tied at the cutoff; e.g. N=3 with
        // coverages 0.9, 0.5, 0.5, 0.5 keeps 0.9 and two of the three 0.5 fields.
        foreach(ClassifyFieldAnnotation field in GetRandomFieldsMeetingThreshold(selectedFields.TakeWhile(a => a.GetTissueCategoryCoverage(category) == requiredCoverage), category, requiredCoverage, removeCases).ToList())
        {
          selectedFields.Remove(field);
        }
      }

      return selectedFields;
    }

    /// <summary>
    /// Gets all fields that meet the threshold.
    /// </summary>
    internal static IEnumerable<ClassifyFieldAnnotation> GetAllFieldsMeetingThreshold(IEnumerable<ClassifyFieldAnnotation> annotations, string category, double requiredCoverage)
    {
      // The comparison is inclusive, so a field exactly at the threshold is kept.
      return annotations.Where(a => a.GetTissueCategoryCoverage(category) >= requiredCoverage);
    }

    /// <summary>
    /// Gets the fields with the highest coverage greater than the threshold 
    /// </summary>
    internal static IEnumerable<ClassifyFieldAnnotation> GetTopFieldsMeetingThreshold(IEnumerable<ClassifyFieldAnnotation> annotations, string category, double percentCoverage, int numberOfFieldsToReturn)
    {
      // Filtering comes first, so fewer than N fields are returned when fewer meet the threshold.
      return 
        GetTopFields(
            GetAllFieldsMeetingThreshold(
                annotations, 
                category, 
                percentCoverage
                ),
            category,
            numberOfFieldsToReturn
            );
    }

    /// <summary>
    /// Gets a sample of random fields above a threshold
    /// </summary>
    internal static IEnumerable<ClassifyFieldAnnotation> GetRandomFieldsMeetingThreshold(IEnumerable<ClassifyFieldAnnotation> annotations, string category, double percentCoverage, int numberOfFieldsToReturn)
    {
      /* Use a dumb, but simple to code, approach of just picking numberOfFieldsToReturn that meet the threshold */

      return GetAllFieldsMeetingThreshold(annotations, category, percentCoverage)
        .OrderBy(t => Guid.NewGuid()).Take(numberOfFieldsToReturn);
    }

    #region IDisposable

    /// <summary>
    /// disposes instance of SlideClassifier and all associated .InForm resources. 
    /// </summary>
    public void Dispose()
    {
      // Handlers are removed before disposal so no events fire through this object afterwards; the
      // field is nulled so a second Dispose does nothing.
      if (_informSlideClassifier != null)
      {
        _informSlideClassifier.NewsEvent -= _informSlideClassifier_NewsEvent;
        _informSlideClassifier.ProgressEvent -= _informSlideClassifier_progressEvent;
        _informSlideClassifier.StatusDetailsEvent -= _informSlideClassifier_StatusDetailsEvent;
        _informSlideClassifier.Dispose();
      }
      _informSlideClassifier = null;
    }
    #endregion


  }
}
