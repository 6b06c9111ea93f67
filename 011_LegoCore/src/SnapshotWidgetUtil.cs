/*
 * Works out the next free number for files named from a base name in a folder. It takes the
 * highest number that already follows the base name in files with the PelbeTor extension and adds
 * one, returning the result as a string. The result is "1" when the folder is missing or no file
 * matches.
 */
using System;
using System.IO;
using System.Linq;
using Scanner.Data;
using Lego.Data;

namespace Lego.Core
{
    public class SnapshotWidgetUtil
    {
        /// <summary>
        /// For example, base "shot" with files "shot_3…" and "shot_7…" gives "8". Files are first
        /// filtered, ignoring case, to those whose path contains the base name plus "_" and that
        /// end in the extension.
        /// </summary>
        public static string FindNextValidStartingNumber(string folder, string BaseFileName)
        {
            if(!Directory.Exists(folder))
            {
                return 1.ToString();
            }

            int nextNumber = 1;
            if (!string.IsNullOrWhiteSpace(folder) && !string.IsNullOrWhiteSpace(BaseFileName))
            {
                var files = Directory.EnumerateFiles(folder)
                                      .Where(e => e.IndexOf(BaseFileName + "_", StringComparison.OrdinalIgnoreCase) >= 0 &&
                                            e.EndsWith(DataUtilities.PelbeTorExt, StringComparison.OrdinalIgnoreCase))
                                      .ToArray();

                if (!files.HasItems())
                {
                    return 1.ToString();
                }

                // The base name is escaped before it goes into the pattern; the sign group lets
                // negative numbers match, which never raise the
                // result above 1.
                System.Text.RegularExpressions.Regex regexp = new System.Text.RegularExpressions.Regex(string.Format(@"{0}_?(-?\d+).*{1}", System.Text.RegularExpressions.Regex.Escape(BaseFileName), DataUtilities.PelbeTorExt), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                foreach (var file in files)
                {
                    var matchingPattern = regexp.Match(file);
                    if (matchingPattern.Success)
                    {
                        int fileNumber = int.Parse(matchingPattern.Groups[1].Value);
                        if(fileNumber >= nextNumber)
                        {
                            nextNumber = fileNumber + 1;
                        }
                    }
                }
            }
            return nextNumber.ToString();
        }
    }
}
