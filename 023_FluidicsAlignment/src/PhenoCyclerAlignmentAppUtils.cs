/*
 * Holds the alignment app's display name and a file-name string built from the branded name with
 * the brand text removed by Replace.
 */
using System;

using LocalResources;
using Lego.Util;

namespace Fluidics.Alignment
{
    public static class PhenoCyclerAlignmentAppUtils
    {
        #region Constants

        public const string ALIGNMENT_APP_NAME  = "PhenoCycler Alignment App";
        public static string ALIGNMENT_APP_FILENAME = $"{LegoUtil.CODEX_BRAND_NAME} Alignment App".Replace(LegoUtil.CODEX_BRAND_NAME, string.Empty);
        #endregion Constants
    }
}
