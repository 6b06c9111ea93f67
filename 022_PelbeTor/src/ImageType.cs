namespace PelbeTor
{
   /// <summary>
   /// Picks the type of image to return.
   /// </summary>
   public enum ImageType
   {
      /// <summary>
      /// The highest resolution image.
      /// </summary>
      FullResolution,

      /// <summary>
      /// A half-scale, or other, resolution image.
      /// </summary>
      ReducedResolution,

      /// <summary>
      /// A version of the TIFF thumbnail, generated on the fly.
      /// </summary>
      Thumbnail,

      /// <summary>
      /// The low-res, whole-slide image.
      /// </summary>
      Overview,

      /// <summary>
      /// The bar-coded label, if it's available.
      /// </summary>
      Label
   }
}
