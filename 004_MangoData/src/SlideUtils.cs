/*
 * Finds the single metadata file in a slide folder, deserializes it and turns its high-power-field
 * relative paths into full paths. GetFullHPFPaths chains these steps: GetMetadata, then
 * GetHighPowerFields to choose the list, then CombinePaths for each field.
 */
using System.Collections.Generic;
using System.IO;

namespace Mango.Data
{

    /// <summary>
    /// This class contains some common methods for manipulating VECTRA slides.
    /// </summary>
    public static class SlideUtils
    {
        public static string GetMetadataFile(string slidePath)
        {
            // Directory.GetFiles searches only the folder itself, not its subfolders. More than
            // one match throws with every file listed, and no match returns null.
            string[] metadataFiles = Directory.GetFiles(slidePath, "*.metadata");
            if (metadataFiles.Length > 1)
                throw new System.InvalidOperationException(BuildMultipleMetadataMessage(slidePath, metadataFiles));
            if (metadataFiles.Length == 1)
                return metadataFiles[0];
            return null;
        }

        private static string BuildMultipleMetadataMessage(string slidePath, string[] metadataFiles)
        {
            string message = string.Format("Multiple metadata files found in '{0}':", slidePath);
            message += "\n";
            foreach (string file in metadataFiles)
                message += string.Format("  {0}\n", file);
            return message;
        }

        public static VectraMetadata GetMetadata(string slidePath)
        {
            return VectraMetadata.DeserializeFromFile(GetMetadataFile(slidePath));
        }

        /// <summary>
        /// This is an extension method on the slide folder path. The resulting array concatenates
        /// each field's paths in list order.
        /// </summary>
        public static string[] GetFullHPFPaths(this string slidePath)
        {
            List<string> paths = new List<string>();
            foreach (HPFInfo hpf in GetHighPowerFields(GetMetadata(slidePath)))
                paths.AddRange(CombinePaths(slidePath, hpf.HPFPaths));
            return paths.ToArray();
        }

        private static List<HPFInfo> GetHighPowerFields(VectraMetadata metadata)
        {
            // When review info is present, only the accepted fields are used. Otherwise all
            // recorded fields are returned.
            if (metadata.ReviewInfo != null)
                return metadata.AcceptedHighPowerFields;
            return metadata.HighPowerFields;
        }

        private static string[] CombinePaths(string basePath, string[] relativePaths)
        {
            List<string> combined = new List<string>();
            foreach (string relativePath in relativePaths)
                combined.Add(Path.Combine(basePath, relativePath));
            return combined.ToArray();
        }
    }

}
