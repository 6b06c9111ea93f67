namespace Mango.Data
{
    // Serializer keys.
    public partial class AuxiliaryFileInfo
    {
        private const string VersionTag = "Version";
        private const string hpReducedResFolderTag = "HpReducedResFolder";
        private const string hpThumbnailFolderTag = "HpThumbnailFolder";
        private const string lpReducedResFolderTag = "LpReducedResFolder";
        private const string mosaicReducedResFolderTag = "MosaicReducedResFolder";
        private const string mosaicThumbnailFolderTag = "MosaicThumbnailFolder";
        private const string reducedResExtensionTag = "ReducedResExtension";
        private const string thumbnailExtensionTag = "ThumbnailExtension";
    }
}
