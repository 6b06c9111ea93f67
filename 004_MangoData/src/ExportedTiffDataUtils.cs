using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Resources;
using Mango.Tiff;

namespace Mango.Data {
  /// <summary>
  /// Provides static methods to use on TIFF images exported from the Vectra (.im3) file format.
  /// </summary>
  public static class ExportedTiffDataUtils {
    #region Public Methods

    /// <summary>
    /// Retrieves the segmentation label image for the given compartment type.
    /// </summary>
    public static uint[,] GetLabelImage (string path, CellCompartment.CompartmentType cType) {
      string id = Strings.k_SegmentationLabelMatchPrefix + CellCompartment.GetPublicName(cType);
      return GetUintImageData(path, id);
    }

    public static byte[,] GetClassMap (string path) {
      // A null result means no page comment contains the class tag.
      uint[,] labeledImage = GetUintImageData (path, Strings.k_ClassMatch);
      if (labeledImage == null)
        return null;

      var classified = (byte[,])null;
      // The labels are narrowed to bytes, so the class map can hold only byte-sized values.
      Cyvirel.ImageMath.General.ToByte (ref classified, labeledImage);
      return classified;
    }

    /// <summary>
    /// Gets the ClassInfoList for the class map, if present.
    /// </summary>
    /// <remarks>
    /// Returns null if there are no classes, or statically define classes.
    /// </remarks>
    public static Cyvirel.ClassifierData.ClassInfoList GetClassInfoList (string path) {
      try {
        List<ushort[,]> images;
        // The pages are read as 16-bit only so that their comments can be searched for the class
        // tag; the image data itself is not used.
        List<string> comments = Mango.Tiff.Support.ReadMultiple<UInt16> (path, out images, int.MaxValue);
        int index = comments.FindIndex (a => a.Contains (Strings.k_ClassMatch));
        return index < 0 ? null : Cyvirel.ClassifierData.ClassInfoList.FromXml (comments [index]);
      } catch (System.IO.InvalidDataException) {
        // Some TIF file ended up up with uint labels
        List<uint[,]> dummy;
        // The read is retried as 32-bit pages, only to reach the comments.
        var comments = Mango.Tiff.Support.ReadMultiple<uint> (path, out dummy, int.MaxValue);
        var index = comments.FindIndex (a => a.Contains (Strings.k_ClassMatch));
        return index < 0 ? null : Cyvirel.ClassifierData.ClassInfoList.FromXml (comments [index]);
      }
    }
    #endregion

    #region Private Methods
    static uint[,] GetUintImageData (string path, string id) {
      int index;
      try {
        List<uint[,]> images;
        List<string> comments = Mango.Tiff.Support.ReadMultiple<UInt32> (path, out images, int.MaxValue);
        // The first page whose comment contains the id is used; a later page that also matches is
        // ignored.
        index = comments.FindIndex (a => a.Contains (id));
        return index < 0 ? null : images [index];
      } catch (System.IO.InvalidDataException) {
        // Some TIF files ended up with uint16 labels. Convert to uint32
        List<ushort[,]> images;
        // This is the fallback for files whose label pages are 16-bit; the matched page is widened
        // to uint so that callers always get one type.
        List<string> comments = Mango.Tiff.Support.ReadMultiple<UInt16> (path, out images, int.MaxValue);
        index = comments.FindIndex (a => a.Contains (id));
        if (index < 0)
          return null;

        var result = (uint[,])null;
        Cyvirel.ImageMath.General.ToUInt32 (ref result, images [index]);
        return result;
      }
    }
    #endregion
  }
}
