using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using FenteRia;
using Cyvirel.ImageMath;

using Mango.Data;

using Dralaren.Acquisition;

using Scanner.Data;

namespace Scanner.Acquisition
{
  /// <summary>
  /// Base for reference taking tasks.
  /// </summary>
  
  public abstract class BrightfieldReferenceTakerBase<ScannerType> : ReferenceTakerBase<ScannerType> where ScannerType : IVectorizedSlideScanner
  {
    /// <summary>Brightfield references use no excitation filters; the name is also the description.</summary>
    protected BrightfieldReferenceTakerBase(ScannerType scanner, string name)
      : base(scanner, Enumerable.Empty<ExcitedFilterPair>(), name, name)
    {
    }

    /// <summary>The current imaging mode for this take task.</summary>
    protected override EImagingMode ImagingMode {  get {  return EImagingMode.im_Brightfield;  } }


    /// <summary>Asks the user to point the scope at a plasic area in the slot. I'm sure this would be improved if we could detect the label some how.</summary>
    protected void ValidateLocation(List<PointD> points)
    {
      // Blocks until the points are usable, prompting the user again on each failed check; there
      // is no retry limit.
      while (!LocationIsUsable(points))
      {
        PostSiteMessageToUser();
      }
    }  //  end method ValidateLocation


    /// <summary>
    /// Runs correction on each plane of a 3D matrix and then returns the median plane of the seies.
    /// </summary>
    protected ICube DarkCorrectedMedianImage(IEnumerable<ICube> cubes)
    {
      // The median plane is picked first and dark correction is applied once to that single
      // result, not to every input.
      return ImageProcessingUtils.DarkCorrect(RankedFilter(cubes, MedianRank(cubes)));
    }


    /// <summary>
    /// Runs correction on each plane of a 3D matrix and then returns the median plane of the seies.
    /// </summary>
    protected ColorImage<ushort> DarkCorrectedMedianImage(IEnumerable<ColorImage<ushort>> images)
    {
      return DarkCorrectedRankedImage(images, MedianRank(images));
    }


    /// <summary>
    /// Runs correction on each plane of a 3D matrix and then gets the image at the given rank.
    /// </summary>
    protected ColorImage<ushort> DarkCorrectedRankedImage(IEnumerable<ColorImage<ushort>> images, uint rank)
    {
      return ImageProcessingUtils.DarkCorrect(RankedFilter(images, rank));
    }


    /// <summary>
    /// Applies a filter on the label image to spare us from having to be perfect positioning it and
    /// allow us to apply a significant multiplication factor.
    /// </summary>
    protected void SmoothLabelReference(ColorImage<ushort> refImage)
    {
      var horzGaussianKernel = Cyvirel.ImageMath.Transform.Gaussian1DKernel(ConfigHelperBase.LabelReferenceFilterWidth, 50);
      var vertGaussianKernel = Cyvirel.ImageMath.Transform.Gaussian1DKernel(ConfigHelperBase.LabelReferenceFilterHeight, 50);
      ushort[,,] filtered = null;
      Cyvirel.ImageMath.Transform.ConvolveCubeWithKernel(ref filtered, refImage.Image, horzGaussianKernel, vertGaussianKernel);
      refImage.Image = filtered;
    }  //  end method SmoothLabelReference



    /// <summary>
    /// Returns a 3D matrix where the ushort at location (r,c,l) is the "rank"th ordinal of images[l](r,c).
    /// </summary>
    private ICube RankedFilter(IEnumerable<ICube> images, uint rank)
    {
      // Each Count() or Any() call enumerates the sequence again, so a lazily built sequence is
      // evaluated several times.
      if (images == null || images.Count() < 1)
        throw new ArgumentException("Please provide a non-empty, non-null collection.");
      if (images.Any(ro => ro == null || ro.Data == null))
        throw new ArgumentException("Please provide a collection of cubes with non-null data matrices");

      // A single input is returned as it is, not copied, so later changes to the result change
      // that input.
      if (images.Count() == 1)
        return images.First();


      // Every cube's Data must be a ushort[,,]; Cast throws InvalidCastException for any other
      // element type.
      ushort[,,] filteredImage = RankedFilter(images.Select(images1 => images1.Data).Cast<ushort[,,]>(), rank);

      //  Just recycle the metadata of the first input cube.
      ICube first = images.First();
      return new Cube(filteredImage, first.Info);
    }  //  end method RankedFilter


    /// <summary>
    /// Returns a 3D matrix where the ushort at location (r,c,l) is the "rank"th ordinal of images[l](r,c).
    /// </summary>
    private Scanner.Data.ColorImage<ushort> RankedFilter(IEnumerable<Scanner.Data.ColorImage<ushort>> images, uint rank)
    {
      if (images == null || images.Count() < 1)
        throw new ArgumentException("Please provide a non-empty, non-null collection.");
      // The error text says cubes, but this overload checks ColorImage instances whose Image is
      // null.
      if (images.Any(ro => ro == null || ro.Image == null))
        throw new ArgumentException("Please provide a collection of cubes with non-null image matrices");

      if (images.Count() == 1)
        return images.First();

      ushort[,,] finalImg = RankedFilter(images.Select(images1 => images1.Image), rank);

      // The result shares the first image's Info; the Info of the other inputs is dropped.
      Scanner.Data.ColorImage<ushort> first = images.First();
      Scanner.Data.ColorImage<ushort> ret = new Scanner.Data.ColorImage<ushort>();
      ret.Image = finalImg;
      ret.Info = first.Info;
      return ret;
    }  //  end method RankedFilter


    /// <summary>Computes the rank of the median element in a collection</summary>
    protected uint MedianRank<T>(IEnumerable<T> images)
    {
      int numImages = images.Count();
      // Integer division gives the upper median for even counts, e.g. 4 images give rank 2 and 5
      // images give rank 2.
      int medianOrdinal = numImages / 2;
      return (uint)medianOrdinal;
    }  //  end method MedianRank


    /// <summary>Actual rank filter worker</summary>
    protected ushort[,,] RankedFilter(IEnumerable<ushort[,,]> images, uint rank)
    {
      //  Allocate an array big enough to hold the width and height of the individual
      //  cubes, with as many planes as each cube.
      ushort[,,] finalImg = new ushort[ArrayUtil.Size(images.First()).Height, ArrayUtil.Size(images.First()).Width, ArrayUtil.Layers(images.First())];

      for (int plane = 0; plane < ArrayUtil.Layers(finalImg); plane++)
      {
        // Each plane gets its own stack with one layer per input image, and every input must match
        // the first image's height and width.
        ushort[,,] input = new ushort[ArrayUtil.Size(images.First()).Height, ArrayUtil.Size(images.First()).Width, images.Count()];

        int j = 0;
        // tempPlane is reused first to extract each input plane and then to receive the ranked
        // result, which is written back into finalImg.
        ushort[,] tempPlane = null;
        foreach (ushort[,,] img in images)
        {
          General.ExtractPlane(ref tempPlane, img, plane);
          General.InsertPlane(ref input, tempPlane, j++);
        }

        // rank is used as a 0-based ordinal across the stacked layers, so it must be smaller than
        // the number of images.
        NonlinearFilters.RankedLayer(ref tempPlane, input, rank);

        General.InsertPlane(ref finalImg, tempPlane, plane);
      }

      return finalImg;
    }  //  end method RankedFilter

    /// <summary>
    /// Given the X,Y origin of the sample grid block, and the locations of the three parameters defining the bounding box for the acquisition, return the list of acquisition points.
    /// </summary>
    protected List<PointD> MakeAcquisitionPoints(PointD origin, SizeD gridStep, Size sampleGrid)
    {
      List<PointD> points = new List<PointD>();

      // Points are produced row by row, X varying fastest; e.g. a 2x3 grid gives
      // (0,0),(1,0),(0,1),(1,1),(0,2),(1,2) steps from origin.
      for (int ii = 0; ii < sampleGrid.Height; ii++)
        for (int jj = 0; jj < sampleGrid.Width; jj++)
        {
          points.Add(origin + gridStep * new SizeD(jj, ii));
        }

      return points;
    }  //  end method MakeAcquisitionPoints


    /// <summary>Returns a list of X-coords of the WFOV's label scan step centers.</summary>
    protected List<double> MakeLabelWFOVXSites()
    {
      //  25 points between 9500 and 15500.
      double firstImgXCoord = 9500.0;
      double distanceBetweenImages = 250.0;

      // 25 sites starting at 9500 and spaced 250 apart end at 9500 + 24*250 = 15500.
      return Enumerable.Range(0, 25).Select(ii => firstImgXCoord + distanceBetweenImages * ii).ToList();
    }  //  end method MakeLabelWFOVXSites
  }  //  end class BrightfieldReferenceTakerBase
}
