using FenteRia;
using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Resources;


namespace Mango.Data
{
  /// <summary>
  /// Holds a field's location, size and image paths.
  /// </summary>
  public class Field  
  {

    #region fields
    PointD_3D mCenter;
    SizeD mSizeMicrons;
    Size mSizePixels;
    string mImagePath, mImageCubePath;  
    bool mAutoExposed;
    int mID;
    List<string> mSelectionGate;
    #endregion fields
  
    #region ctor
    /// <summary>
    /// Make a new field.  Note that in addition to its location, it also needs to know
    /// how big the image is (so we can map microns to pixels).
    /// </summary>
    /// <param name="center">The center of this field in microns</param>
    /// <param name="sizeMicrons">The size of the field in microns</param>
    /// <param name="sizePixels">The size of the field in pixels</param>
    /// <param name="id">An identifier for this field, usually it'd be sequence number
    /// in whatever order you're visiting them in</param>
    public Field(PointD_3D center, SizeD sizeMicrons, Size sizePixels, int id) {
      ID = id;
      _SetCenter( center );
      _SetSizeInMicrons( sizeMicrons );
      _SetSizeInPixels( sizePixels );
    }
    #endregion ctor

    #region properties
    /// <summary>
    /// Gets the center of this field in microns.
    /// </summary>
    public PointD_3D Center { get { return mCenter; } }
    void _SetCenter( PointD_3D a ) { mCenter = a; }

    /// <summary>
    /// Get the upper left corner of the field, in microns
    /// </summary>
    public PointD_3D Location {
      // For example, a field 400x300 µm centred at (1000,1000) has its upper left at (800,850).
      get { return Center - SizeMicrons / 2; }
    }

    /// <summary>
    /// Accessor for the field's rectangle in stage coordinates (microns)
    /// </summary>
    public RectangleD Extent {
      get { return new RectangleD( Location.XY, SizeMicrons ); }
    }

    /// <summary>
    /// Gets the size of this field in microns
    /// </summary>
    public SizeD SizeMicrons { get { return mSizeMicrons; } }
    void _SetSizeInMicrons( SizeD a ) { mSizeMicrons = a; }

    /// <summary>
    /// Gets the size of this field in pixels
    /// </summary>
    public Size SizePixels { get { return mSizePixels; } }
    void _SetSizeInPixels( Size a ) { mSizePixels = a; }

    /// <summary>
    /// Get the number of microns each (x,y) pixel represents.
    /// </summary>
    public SizeD MicronsPerPixel {
      // For example, 400 µm across 1000 pixels gives 0.4 µm per pixel.
      get { return SizeMicrons / SizePixels; }
    }

    /// <summary>
    /// Gets or sets the path which stores the two-dimensional image
    /// </summary>
    public string ImagePath { get { return mImagePath; } set { mImagePath = value; } }

    /// <summary>
    /// Gets or sets the path which stores the three-dimensional image cube
    /// </summary>
    public string ImageCubePath { get { return mImageCubePath; } set { mImageCubePath = value; } }

    /// <summary>
    /// Gets or sets whether this field was auto-exposed
    /// </summary>
    public bool AutoExposed { get { return mAutoExposed; } set { mAutoExposed = value; } }

    /// <summary>
    /// Gets or sets field's ID
    /// </summary>
    public int ID { get { return mID; } set { mID = value; } }

    /// <summary>
    /// Returns the MIA core selection gate with which this filed is associated
    /// </summary>
    /// <remarks>
    /// The list is the same as what it returns when serialized:
    /// 
    /// string: name of the MIA selection gate
    /// 
    /// Could have made a custom class for this, but a list is easy.  Mango hates subclasses with only one property.
    /// </remarks>
    public List<string> SelectionGate { get { return mSelectionGate; } set { mSelectionGate = value; } }
    #endregion properties
    /// <summary>
    /// Sets the field's center Z coordinate.
    /// </summary>
    /// <param name="z">Field's center.Z will be set to this value.</param>
    public void SetZ(double z) {
      // Only Z changes here; XY and both sizes stay as they were.
      _SetCenter(new PointD_3D(Center.XY, z));
    }
  }

  #region FieldUtils

  /// <summary>
  /// Contains extension methods to contain helper methods from Field
  /// </summary>
  public static class FieldUtils {

    #region public methods

    /// <summary>
    /// Select all fields in the list that overlap the MicronRectangle of any TMA core in the list
    /// </summary>
    /// <param name="coreList">the list of cores to use; can be null</param>
    public static void SelectAllCoreBearingFields(this IFieldReviewInfoTable fieldTable, IEnumerable<TMACore> coreList)
    {
      // A snapshot of the fields is iterated, in case SetSelection changes the collection.
      foreach (Field field in fieldTable.Fields.ToArray ())
      {
        if (coreList != null)
        {
          PointD_3D location = field.Location;
          RectangleD fieldRect = new RectangleD(location.XY, field.SizeMicrons);

          foreach (TMACore core in coreList)
          {
            // Selection is only ever set, never cleared, so fields that were already selected stay
            // selected.
            if (fieldRect.Contains(core.Rectangle) || fieldRect.IntersectsWith(core.Rectangle))
            {
              fieldTable.SetSelection(field, true);
            }
          }
        }
      }
    }

    /// <summary>
    /// A conservative estimate of the grid size C: 
    /// Assumes that all fields are located in a rectangular grid (with some number of rows and columns).
    /// </summary>
    /// <returns>The size of the grid</returns>
    /// <param name="fields"> The fields. </param>
    public static Size GridSize(this IEnumerable<Field> fields) {
      // This is the span between the outermost centres, divided by the field size, plus one field
      // in each direction. For example, centres from 0 to 800 µm with 400 µm fields give 3
      // columns. It requires a non-empty sequence and uses the first field's size for all of them.
      return ((fields.BottomRightGridCenter() - fields.UpperLeftGridCenter())
                             / fields.First().SizeMicrons).ToSize + new Size(1,1);
    }


    /// <summary>
    /// XY coordinates of the center of the upper left field center (in microns)
    /// </summary>
    /// <returns>The left corner.</returns>
    /// <param name="fields"> The fields. </param>
    public static PointD UpperLeftGridCenter(this IEnumerable<Field> fields) {
      return new PointD(fields.Min(f => f.Center.X), fields.Min(f => f.Center.Y));
    }

    /// <summary>
    /// XY coordinates of the center of the lower right field center (in microns)
    /// </summary>
    /// <returns>The bottom right grid center.</returns>
    /// <param name="fields">Fields.</param>
    public static PointD BottomRightGridCenter(this IEnumerable<Field> fields) {
      return new PointD(fields.Max(f=>f.Center.X), fields.Max(f=>f.Center.Y));
    }

    /// <summary>
    /// Find the nearest neighbor from a given point.
    /// </summary>
    /// <returns>The nearest field.</returns>
    /// <param name="fields">Fields.</param>
    /// <param name="p">The xy coordinates of a microns point.</param>
    public static Field NearestField(this IEnumerable<Field> fields, PointD p) {
      // An empty sequence gives null. On ties, the first field found is kept.
      double dist = Double.MaxValue;
      Field result = null;
      foreach (var f in fields) {
        var d = f.Center.XY.DistanceTo (p);
        if (d < dist) {
          dist = d;
          result = f;
        }
      }
      return result;
    }

    #endregion

    #region static methods

    /// <summary>
    /// Creates a new list of fields sampled along a rectangular grid in serpentine order.
    /// </summary>
    /// <returns>Returns a list of fields sampled along the rectangular grid.</returns>
    /// <param name="ulhCenter">Ulh center.</param>
    /// <param name="rasterGridSize">Raster grid size.</param>
    /// <param name="fieldSizeMicrons">Field size microns.</param>
    /// <param name="pixelsEachField">Pixels each field.</param>  
    public static IEnumerable<Field> CreateFromGrid( PointD ulhCenter, Size rasterGridSize, SizeD fieldSizeMicrons, Size pixelsEachField){
      var newFields = new List<Field>();

      // The field IDs follow the serpentine visiting order, not the row-major grid order.
      for (int index = 0; index < DrawingUtil.Area (rasterGridSize); index++) {
        Point rasterPosition = RasterPositionSerpentine (rasterGridSize, index); 
        // All fields start at Z = 0; use SetZ to set the focus later.
        var centerMicrons = new PointD_3D (ulhCenter + fieldSizeMicrons * rasterPosition.ToSize (), 0.0);
        newFields.Add (new Field (centerMicrons, fieldSizeMicrons, pixelsEachField, index));
        Log.TraceDebug(@"CreateFromGrid: Field {0} @ {1}", index, centerMicrons.XY);
      }

      return newFields;
    }
  
    /// <summary>
    /// Index to position in serpentine raster for row-first ordering.
    /// </summary>
    /// <returns>The row position serpentine.</returns>
    /// <param name="s">Size of the raster</param>
    /// <param name="index">Index.</param>
    public static Point RasterPositionSerpentine(this Size s, int index){
      int row = index/s.Width;
      int col = index % s.Width;
      // Odd rows run right to left. For example, with a width of 4, index 5 lands on row 1 and
      // maps to column 2.
      return new Point (row % 2 == 0 ? col : s.Width-1-col, row);
    }

    /// <summary>
    /// Raster position to index for serpentine row-first ordering.
    /// </summary>
    /// <param name="s">The size of the raster</param>
    /// <param name="p">The index</param>
    public static int RasterIndex(this Size s, Point p){
      // This is the inverse of RasterPositionSerpentine. For example, with a width of 4, the point
      // (2,1) gives index 5.
      var col = (p.Y%2 == 0) ? p.X : s.Width - 1 - p.X;
      return p.Y*s.Width + col;    
    }

    #endregion
  }
  #endregion
}
