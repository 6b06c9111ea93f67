using Norvevik.Data;

namespace Mango.Views
{
    /// <summary>
    /// Van changes raised by the preview panning controller: the preview region moving, and the
    /// move being finished so the preview can be processed.
    /// </summary>
    internal static class Changes
    {
        public const string ActiveRegionsChanged = FieldVanChangedExtensions.inFormPreviewRegionModified;
        public const string PreviewRegionChangesCompleted = FieldVanChangedExtensions.inFormProcessPreviewRegion;
    }
}
