namespace Mango.Views {
  public partial class ImageViewSettings {
    /// <summary>
    /// Used by the serializer, which then reads the shared settings.
    /// </summary>
    private ImageViewSettings()
      : this(new SharedViewSettings()) {
    }
  }
}
