/*
 * Holds the study selection, the cached list of slide folders under it, and the rules shared by
 * scan validators. Derived classes supply Validate, which ErrorMsg and IsValid run afresh on every
 * read, and ScanNumber, which can use GenerateScanNumber. That method consults the slide cache
 * filled by the Study setter and adds slide folders found on disk. It then numbers the next scan
 * by listing the slide folder and passing the names to GetNextScanNumber.
 */
using FenteRia;
using Lego.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lego.Core
{
    public abstract class ScanValidatorBase
    {
        public event Action<string> StudyChangedEvent;

        public ScanValidatorBase(string dataDirectory)
        {
            DataDirectory = dataDirectory;
        }

        #region Internal Properties
        internal string DataDirectory { get; set; }
        /// <summary>
        /// Holds folder names only, not full paths. It is replaced whenever Study changes and is
        /// null until Study is first set.
        /// </summary>
        internal List<string> CachedSlides { get; set; }
        #endregion

        /// <summary>
        /// Each read runs Validate again through ErrorMsg, so the result reflects current state but
        /// repeats any file access the validator does.
        /// </summary>
        public bool IsValid => string.IsNullOrEmpty(ErrorMsg);
        public string ErrorMsg
        {
            get
            {
                Validate(out _cachedErrorMsg);

                return _cachedErrorMsg;
            }
        }
        protected abstract void Validate(out string errorMessage);

        #region External Properties

        public abstract int ScanNumber { get; }

        public virtual string Study
        {
            get => _study;
            set
            {
                if (!string.Equals(_study, value))
                {
                    // A null or empty study gives an empty cache. Otherwise the study folder is
                    // listed, and if that folder is missing the call throws before _study and the
                    // cache are changed.
                    List<string> slides;
                    if (string.IsNullOrEmpty(value))
                    {
                        slides = new List<string>();
                    }
                    else
                    {
                        slides = Directory.EnumerateDirectories(Path.Combine(DataDirectory, value)).Select(e => Path.GetFileName(e)).ToList();
                    }

                    CachedSlides = slides;
                    _study = value;
                    
                    StudyChangedEvent?.Invoke(_study);
                }            
            }
        }
        #endregion

        #region Private variables
        private string _study;
        private string _cachedErrorMsg;
        #endregion

        #region Generating directories

        /// <summary>
        /// Keeps names that start with the scan folder prefix, parses the text after their first
        /// four characters, and returns the highest number plus one. For example, suffixes parsing
        /// to 3 and 7 give 8. Suffixes that fail to parse are logged and skipped, and with no
        /// parsed numbers the result is 1.
        /// </summary>
        internal int GetNextScanNumber(IEnumerable<string> existingScanNames)
        {
            IEnumerable<string> numberTexts = existingScanNames
                .Where(e => e.StartsWith(LegoUtil.SCAN_FOLDER_PREFIX))
                .Select(e => e.Substring(4));

            List<int> existingNumbers = new List<int>();

            foreach (var existing in numberTexts)
            {
                try
                {
                    int number = int.Parse(existing);

                    existingNumbers.Add(number);
                }
                catch (Exception)
                {
                    Log.TraceWarning("Invalid scan number in '{0}'.\n", existing);
                }
            }

            // Sorting makes Last the largest number, so a gap such as a missing 5 between 4 and 6
            // is not reused.
            existingNumbers.Sort();

            if (existingNumbers.Count == 0)
            {
                return 1;
            }

            return existingNumbers.Last() + 1;
        }

        #endregion

        #region Folder validation

        internal void ValidateFileSafeName(string safeCandidate, string preMessage, out string result)
        {
            // Collects each distinct character of the candidate that appears in the invalid path
            // character list. None found gives an empty result; otherwise the message is the
            // prefix, then those characters once each separated by commas, then a period.
            IEnumerable<char> animalsFound = safeCandidate
                .Where(e => FenteRia.FileUtil.InvalidPathCharacters.Any(i => i == e))
                .Distinct();

            if (!animalsFound.Any())
            {
                result = string.Empty;
            }
            else
            {
                result = preMessage + string.Join(", ", animalsFound) + ".";
            }
        }

        #endregion

        /// <summary>
        /// An empty folder name, or a slide not in the cache, gives 1 without listing anything. A
        /// slide folder that exists on disk is first added to the cache, so slides created after
        /// the study was chosen are still found. Only then are the slide folder's subfolders passed
        /// to GetNextScanNumber.
        /// </summary>
        protected int GenerateScanNumber(string scanFolder)
        {
            if (string.IsNullOrEmpty(scanFolder))
            {
                return 1;
            }

            string studyDir = Path.Combine(DataDirectory, Study, scanFolder);

            if (!string.IsNullOrEmpty(studyDir))
            {
                if (Directory.Exists(studyDir))
                {
                    //Directory already exists
                    if (!CachedSlides.Contains(scanFolder))
                    {
                        CachedSlides.Add(scanFolder);
                    }
                }
            }

            // This lookup ignores case, while the Contains check above that adds the folder
            // compares exactly.
            if (!CachedSlides.Select(e => e.ToLower()).Contains(scanFolder.ToLower()))
            {
                return 1;
            }

            // List all match the pattern in a given directory
            IEnumerable<string> oldScans = Directory.EnumerateDirectories(studyDir).Select(e => Path.GetFileName(e));
            return GetNextScanNumber(oldScans);
        }
    }
}
