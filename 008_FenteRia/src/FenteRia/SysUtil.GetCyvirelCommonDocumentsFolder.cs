using System;
using System.IO;

namespace FenteRia
{
    public static partial class SysUtil
    {
        /// <summary>
        /// The company folder under the machine's shared documents (on Windows
        /// %PUBLIC%\Documents\CyviRel), which the applications' saved files go under.
        /// </summary>
        public static string GetCyvirelCommonDocumentsFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "CyviRel");
        }
    }
}
