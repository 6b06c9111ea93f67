/*
 * Finds rectangles in a single-channel byte image that may hold barcodes. FindCandidates builds a
 * float difference image with Preprocess. IdentifyBarcodes then scales it to 16-bit, optionally
 * closes it, thresholds and labels it, and yields the bounding box of each object that fits the
 * Options limits. Both stages are lazy: nothing runs until the caller enumerates, and a caller
 * that stops early never runs the later closing passes. Intermediate images are written only when
 * OutputPath is set.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Tiff;

namespace Scanner.Data
{
  static public class BarcodeFinder
  {
    public class Options
    {
      public Options()
      {
        M1WindowSize = 7;
        // One pass runs per entry, in order. With the default, the first pass closes with window
        // 6, and the value 0 then skips closing and uses the scaled image as is.
        ClosingSize = new [] {6, 0};
        SizeLimits = new Range<int>(150, 500);
        AspectRatioLimits = new Range<double>(0.75, 1.33);
        OutputPath = null;
      }

      public int M1WindowSize { get; set; }
      public int[] ClosingSize { get; set; }

      public Range<int> SizeLimits { get; set; }
      public Range<double> AspectRatioLimits { get; set; }
      public string OutputPath { get; set; }
    }

    static public IEnumerable<Rectangle> FindCandidates(byte[,] mono, Options options)
    {
      float[,] diffImage = Preprocess(mono, options);
      foreach (Rectangle rect in IdentifyBarcodes(diffImage, options))
        yield return rect;
    }

    /// <summary>
    /// Returns the difference between the median-filtered input and a copy that is dilated by
    /// M1WindowSize and median-filtered again. The second median image is never saved.
    /// </summary>
    static private float[,] Preprocess(byte[,] mono, Options options)
    {
      float[,] r1 = null;
      Transform.Median(ref r1, mono);
      SaveImage(r1, options, "_1median.tif");

      float[,] r2 = null;
      Morphology.Dilate( ref r2, r1, options.M1WindowSize, MORPHO_SE.BOX);
      SaveImage( r2, options, "_2dilation.tif");

      float[,] r3 = null;
      Transform.Median( ref r3, r2);

      float[,] r4 = null;
      Transform.Difference(ref r4, r1, r3);
      SaveImage( r4, options, "_3difference.tif");

      return r4;
    }

    /// <summary>
    /// Each overload writes to OutputPath combined with the bare suffix, so repeated closing passes
    /// reuse and overwrite the same file names.
    /// </summary>
    static private void SaveImage(byte[,] img, Options options, string suffix)
    {
      if (!string.IsNullOrWhiteSpace(options.OutputPath))
        Support.Write(img, Path.Combine(options.OutputPath, suffix));
    }

    static private void SaveImage(ushort[,] img, Options options, string suffix)
    {
      if (!string.IsNullOrWhiteSpace(options.OutputPath))
        Support.Write(img, Path.Combine(options.OutputPath, suffix));
    }

    static private void SaveImage(float[,] img, Options options, string suffix)
    {
      if (!string.IsNullOrWhiteSpace(options.OutputPath))
        Support.Write(img, Path.Combine(options.OutputPath, suffix));
    }

    static private IEnumerable<Rectangle>
    IdentifyBarcodes(float[,] diffImage, Options options)
    {
      ushort[,] scaledU16 = null;
      {
        // diffImage is rescaled in place before the 16-bit conversion that the closing, threshold
        // and labelling steps all work on.
        Transform.Scale(ref diffImage, diffImage, 1024, 1f, 0, 1024);
        General.ToUInt16( ref scaledU16, diffImage);
      }

      // Try progressively larger closing operations until enough candidate barcodes are found
      foreach (int closingWindowSize in options.ClosingSize)
      {
        ushort[,] closedU16 = null;
        if (closingWindowSize > 0)
        {
          Morphology.Close( ref closedU16, scaledU16, closingWindowSize, MORPHO_SE.OCTAGONAL);
          SaveImage( closedU16, options, "_ImageClosed.tif");
        }
        else
          closedU16 = scaledU16;

        ushort threshold = Inspect.OptimumThreshold(closedU16, THRESHOLDTYPE.hiValues_objects);

        byte[,] threshU8 = null;
        Segmentation.Threshold(ref threshU8, closedU16, threshold);
        SaveImage( threshU8, options, "_4threshold.tif");

        // Identify labelled objects
        ushort[,] labelled = null;
        Segmentation.LabelImageWithBackground(ref labelled, threshU8, 0);

        SaveImage( labelled, options, "_5objects.tif");

        ushort[] limits = null;
        Inspect.MinMax(ref limits, labelled);

        // Labels run from 1 up to the largest label found, because 0 is the background value given
        // to the labeller.
        for (ushort label = 1; label <= limits[1]; label ++)
        {
          Rectangle rect = Inspect.LabelBoundingRect(labelled, label);

          // Both sides must lie in SizeLimits, and Height/Width must lie in AspectRatioLimits.
          // With the defaults, width 200 and height 180 gives 0.9 and passes, while width 200 and
          // height 400 gives 2.0 and is dropped.
          if (!options.SizeLimits.Contains(rect.Width) ||
              !options.SizeLimits.Contains(rect.Height) ||
              !options.AspectRatioLimits.Contains(  (double) rect.Height /  rect.Width))
            continue;
          yield return rect;
        }
        labelled = null;
        limits = null;
      }

      yield break;
    }
  }
}
