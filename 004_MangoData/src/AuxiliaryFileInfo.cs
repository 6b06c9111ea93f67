using System;
using System.IO;
using Mango.Serialization;

namespace Mango.Data {

    /// <summary>
    /// Encodes information about how certain image files are laid out. These are tools used in HP
    /// and LP.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "AuxiliaryFileInfo")]
    public partial class AuxiliaryFileInfo : IMangoSerializable {
        /// <summary>
        /// Sets the path to the HP thumbnail folder.
        /// </summary>
        public string HPThumbnailFolder {
            // Only setters are public; the values are read back through the private getters below,
            // so callers can configure this object but not query the folders directly.
            set => hpThumbnailFolder = value;
        }

        /// <summary>
        /// Gets the path to the HP thumbnail folder.
        /// </summary>
        string getHpThumbnailFolder() => hpThumbnailFolder;

        /// <summary>
        /// Sets the path to the HP reduced resolution image folder.
        /// </summary>
        public string HPReducedResFolder {
            set => hpReducedResFolder = value;
        }

        /// <summary>
        /// Gets the path to the HP reduced resolution image folder.
        /// </summary>
        private string getHpReducedResFolder() => hpReducedResFolder;

        /// <summary>
        /// Sets the path to the LP reduced resolution image folder
        /// </summary>
        public string LPReducedResFolder {
            set => lpReducedResFolder = value;
        }

        /// <summary>
        /// Gets the path to the LP reduced resolution image folder
        /// </summary>
        private string getLpReducedResFolder() => lpReducedResFolder;

        /// <summary>
        /// Sets the path to the Mosaic reduced resolution image folder
        /// </summary>
        public string MosaicReducedResFolder {
            set => mosaicReducedResFolder = value;
        }

        /// <summary>
        /// Gets the path to the Mosaic reduced resolution image folder
        /// </summary>
        private string getMosaicReducedResFolder() => mosaicReducedResFolder;

        /// <summary>
        /// Sets the path to the Mosaic thumbnail image folder.
        /// </summary>
        public string MosaicThumbnailFolder {
            set => mosaicThumbnailFolder = value;
        }

        /// <summary>
        /// Gets the path to the Mosaic thumbnail image folder.
        /// </summary>
        private string getMosaicThumbnailFolder() => mosaicThumbnailFolder;

        /// <summary>
        /// Sets the file extension for all reduced resolution image files.
        /// </summary>
        public string ReducedResExtension {
            set => reducedResExtension = value;
        }

        /// <summary>
        /// Gets the file extension for all reduced resolution image files.
        /// </summary>
        private string getReducedResExtension() => reducedResExtension;

        /// <summary>
        /// Sets the file extension for all thumbnail image files.
        /// </summary>
        public string ThumbnailExtension {
            set => thumbnailExtension = value;
        }

        /// <summary>
        /// Gets the file extension for all thumbnail image files.
        /// </summary>
        private string getThumbnailExtension() => thumbnailExtension;

        /// <summary>
        /// Given the path to an HP full-resolution image you can determine the path to the reduced
        /// resolution image.
        /// </summary>
        /// <param name="fullResImagePath">A relative or full path to an HP full-resolution image file.</param>
        /// <returns>A relative path to the reduced resolution image.</returns>
        public string HpReducedResRelativePath(string fullResImagePath) {
            // All derived paths keep only the file name of the input, so any folders in
            // fullResImagePath are dropped and replaced by the configured folder.
            return getImageRelativePath(fullResImagePath, getHpReducedResFolder(), getReducedResExtension());
        }

        /// <summary>
        /// Given the path to an HP full-resolution image you can determine the path to the thumbnail
        /// image.
        /// </summary>
        /// <param name="fullResImagePath">A relative or full path to an HP full-resolution image file.</param>
        /// <returns>A relative path to the reduced resolution image.</returns>
        public string HpThumbnailRelativePath(string fullResImagePath) {
            // The thumbnail is looked up in the HP thumbnail folder with the thumbnail extension,
            // independent of the reduced-resolution settings.
            return getImageRelativePath(fullResImagePath, getHpThumbnailFolder(), getThumbnailExtension());
        }

        /// <summary>
        /// Given the path to an LP full-resolution image you can determine the path to the reduced
        /// resolution image.
        /// </summary>
        /// <param name="fullResImagePath">A relative or full path to an LP full-resolution image file.</param>
        /// <returns>A relative path to the reduced resolution image.</returns>
        public string LpReducedResRelativePath(string fullResImagePath) {
            return getImageRelativePath(fullResImagePath, getLpReducedResFolder(), getReducedResExtension());
        }

        /// <summary>
        /// Given the path to the full resolution mosaid image, relative to the MatrixImages folder,
        /// determine the path to the corresponding mosaic reudced resolution image.
        /// </summary>
        /// <param name="fullResMosaicPath">A relative or full path to a full resolution mosaic file.</param>
        /// <returns>A relative path to the reduced resolution image.</returns>
        public string MosaicReducedResRelativePath(string fullResMosaicPath) {
            // Mosaic images use their own folders but share the same extensions as HP and LP
            // images.
            return getImageRelativePath(fullResMosaicPath, getMosaicReducedResFolder(), getReducedResExtension());
        }

        /// <summary>
        /// Given the path to the full resolution mosaid image, relative to the MatrixImages folder,
        /// determine the path to the corresponding mosaic thumbnail.
        /// </summary>
        /// <param name="fullResMosaicPath">A relative or full path to a full resolution mosaic file.</param>
        /// <returns>A relative path to the thumbnail image.</returns>
        public string MosaicThumbnailRelativePath(string fullResMosaicPath) {
            return getImageRelativePath(fullResMosaicPath, getMosaicThumbnailFolder(), getThumbnailExtension());
        }

        /// <summary>
        /// Given the path to an image, return the path to an image that is assumed to be its file
        /// system counterpart
        /// </summary>
        /// <param name="fullResImagePath">A relative or full path to an HP full-resolution image file</param>
        /// <param name="folder">The folder where the sibling resides</param>
        /// <param name="suffix">The suffix of the sibling filename</param>
        /// <returns></returns>
        private string getImageRelativePath(string fullResImagePath, string folder, string suffix) {
            // The suffix is appended directly to the bare file name, so it must carry its own
            // leading dot. Backslashes are then turned into the alternate separator ('/'), so the
            // result is the same on any platform. Example: folder "Thumbs", path
            // "C:\run\img01.tif", suffix ".png" gives "Thumbs/img01.png".
            return Path.Combine(folder, Path.GetFileNameWithoutExtension(fullResImagePath) + suffix).Replace('\\', Path.AltDirectorySeparatorChar);
        }

        #region IMangoSerializable Members

        /// <summary>
        /// Every version of AuxiliaryFileInfo has info serialized in the exact same way. It is the
        /// deserializer that branches to read the specific version.
        /// </summary>
        public virtual void Serialize(Serializer ser) {
            // The version is always written as 1. Deserialize switches on this value, so a change
            // to the field list needs a new version number and a matching case.
            ser.Serialize(1, VersionTag);
            // Field order here matches the read order in Deserialize. Each value is written under
            // its own tag.
            ser.Serialize(hpReducedResFolder, hpReducedResFolderTag);
            ser.Serialize(hpThumbnailFolder, hpThumbnailFolderTag);
            ser.Serialize(lpReducedResFolder, lpReducedResFolderTag);
            ser.Serialize(mosaicReducedResFolder, mosaicReducedResFolderTag);
            ser.Serialize(mosaicThumbnailFolder, mosaicThumbnailFolderTag);
            ser.Serialize(reducedResExtension, reducedResExtensionTag);
            ser.Serialize(thumbnailExtension, thumbnailExtensionTag);
        }

        public virtual void Deserialize(Serializer ser) {
            var version = ser.Deserialize<int>(VersionTag);
            switch (version) {
                case 1: {
                        // Values are restored through the public setters, which only assign the
                        // backing fields.
                        HPReducedResFolder = ser.Deserialize<string>(hpReducedResFolderTag);
                        HPThumbnailFolder = ser.Deserialize<string>(hpThumbnailFolderTag);
                        LPReducedResFolder = ser.Deserialize<string>(lpReducedResFolderTag);
                        MosaicReducedResFolder = ser.Deserialize<string>(mosaicReducedResFolderTag);
                        MosaicThumbnailFolder = ser.Deserialize<string>(mosaicThumbnailFolderTag);
                        ReducedResExtension = ser.Deserialize<string>(reducedResExtensionTag);
                        ThumbnailExtension = ser.Deserialize<string>(thumbnailExtensionTag);
                    }
                    return;
                default:
                    throw new ArgumentOutOfRangeException(VersionTag, String.Format("SegmentationResults.Deserialize: Unsupported version {0}.", version));
            }
        }


        #endregion

        #region fields
        /// <summary>
        /// These fields hold exactly what was set or deserialized. They are not validated, so a
        /// null folder reaches Path.Combine unchanged.
        /// </summary>
        string hpThumbnailFolder;
        string hpReducedResFolder;
        string lpReducedResFolder;
        string mosaicReducedResFolder;
        string mosaicThumbnailFolder;
        string reducedResExtension;
        string thumbnailExtension;
        #endregion
    }
}
