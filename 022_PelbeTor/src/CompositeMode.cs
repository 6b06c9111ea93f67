namespace PelbeTor
{
   /// <summary>
   /// There are two modes for ACQFLS files:  radiant and
   /// absorptive.  Radiant is the default and simply overlaps
   /// the channel images with different color.  Absorptive
   /// is a CMY subtractive color model that might be appropriate
   /// when the channel images are mostly white with occasional
   /// brighter speckles.  PathView uses only radiant images to
   /// communicate with the user, but ACQFLS allows either option.
   /// </summary>
   public enum CompositeMode
   {
      /// <summary>
      /// Default mode adds color images together.
      /// </summary>
      Radiant,

      /// <summary>
      /// Alternative mode that's better for bright, white images.
      /// </summary>
      Absorptive
   }
}
