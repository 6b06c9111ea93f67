/*
 * Keeps the scan selection (task, study, protocol, slide) for a single slide and passes its
 * changes on to listeners. Each property forwards to a ScanValidator built from the data
 * directory. The validator's change events come back through the on...Changed handlers, which
 * reset the selections that depend on the change, start or stop the folder watchers, and then
 * raise the model's own event followed by ValidationChangedEvent. The study and protocol lists are
 * read from the archive folders on every access. The watchers report changes in those folders so
 * listeners can read the lists again.
 */
using Scanner.Data;
using Lego.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lego.Core
{
    public class SingleSlideModel
    {
        /// <summary>
        /// The studies watcher exists while the validator reports a task other than NeedsSlide. The
        /// protocols watcher is created when a study is set and is disposed when the study is
        /// cleared or the task returns to NeedsSlide. Both are null otherwise.
        /// </summary>
        private ScanValidator mValidator;
        private FileSystemWatcher mStudiesWatcher, mProtocolsWatcher;

        public ScanValidator Validator { get { return mValidator; } }
        /// <summary>
        /// Raised after each specific change event, so a single subscriber can read IsValid and
        /// ErrorMsg again.
        /// </summary>
        public event Action ValidationChangedEvent;
        public event Action TaskChangedEvent;
        public event Action StudyChangedEvent;
        public event Action ProtocolChangedEvent;
        public event Action SlideChangedEvent;
        /// <summary>
        /// These two come from FileSystemWatcher callbacks, so they arrive on a thread-pool thread
        /// rather than the caller's thread.
        /// </summary>
        public event Action StudyFileChangedEvent;
        public event Action ProtocolFileChangedEvent;

        public TaskType Task { get { return mValidator.Task; } set { mValidator.Task = value; } }
        public string Protocol { get { return mValidator.Protocol; } set { mValidator.Protocol = value; } }
        public string Study { get { return mValidator.Study; } set { mValidator.Study = value; } }
        public string SlideId { get { return mValidator.SlideID; } set { mValidator.SlideID = value; } }
        public int ScanNumber { get { return mValidator.ScanNumber; } }
        public string ErrorMsg { get { return mValidator.ErrorMsg; } }
        public bool IsValid { get { return mValidator.IsValid; } }

        /// <summary>
        /// Each read scans the disk again, so callers should read these again only after the
        /// file-change events.
        /// </summary>
        public List<string> AvailableStudies { get { return GetStudies(); } }
        public List<string> AvailableProtocols { get { return GetProtocols(); } }

        /// <summary>
        /// Subscribes to the validator only; no watcher is created until the validator reports a
        /// task change.
        /// </summary>
        public SingleSlideModel(String dataDirectory)
        {
            mValidator = new ScanValidator(dataDirectory);
            mValidator.TaskChangedEvent += onTaskChanged;
            mValidator.StudyChangedEvent += onStudyChanged;
            mValidator.ProtocolChangedEvent += onProtocolChanged;
            mValidator.SlideIDChangedEvent += onSlideChanged;
        }

        /// <summary>
        /// For NeedsSlide the selection is cleared to empty strings and both watchers are stopped,
        /// which matches GetStudies returning an empty list for that task. Any other task starts
        /// watching the archive root for study folders.
        /// </summary>
        private void onTaskChanged(TaskType TaskType)
        {
            if (TaskType == TaskType.NeedsSlide)
            {
                Study = string.Empty;
                Protocol = string.Empty;
                SlideId = string.Empty;
                disposeStudiesWatcher();
                disposeProtocolWatcher();
            }
            else
            {
                createStudiesWatcher();
            }
            TaskChangedEvent?.Invoke();
            ValidationChangedEvent?.Invoke();
        }
        /// <summary>
        /// A new study resets Protocol to null before the protocol watcher is pointed at the new
        /// study's folder. Clearing the study only stops that watcher.
        /// </summary>
        private void onStudyChanged(string study)
        {
            if (!string.IsNullOrEmpty(study))
            {
                Protocol = null;
                createProtocolsWatcher();
            }
            else
            {
                disposeProtocolWatcher();
            }
            StudyChangedEvent?.Invoke();
            ValidationChangedEvent?.Invoke();
        }
        private void onProtocolChanged(string protocol)
        {
            ProtocolChangedEvent?.Invoke();
            ValidationChangedEvent?.Invoke();
        }
        private void onSlideChanged(string slideId)
        {
            SlideChangedEvent?.Invoke();
            ValidationChangedEvent?.Invoke();
        }

        /// <summary>
        /// Protocol names are the files in ArchiveRoot/Study that have the protocol extension, with
        /// the extension dropped, so "Study1/fast.&lt;ext&gt;" gives "fast". With no study set, the
        /// list is empty.
        /// </summary>
        private List<string> GetProtocols()
        {
            if (string.IsNullOrEmpty(mValidator.Study))
                return new List<string>();

            var scanFiles = Directory.GetFiles(Path.GetFullPath(Path.Combine(ConfigHelper.ArchiveRoot, mValidator.Study)), $"*.{ConfigHelper.ProtocolExtension}");
            return scanFiles.Select(e => Path.GetFileNameWithoutExtension(e)).ToList();
        }
        /// <summary>
        /// Every subfolder of the archive root counts as a study.
        /// </summary>
        private List<string> GetStudies()
        {
            if (mValidator.Task == TaskType.NeedsSlide)
                 return new List<string>();

            var subDirectories = Directory.GetDirectories(ConfigHelper.ArchiveRoot);
            return subDirectories.Select(e => Path.GetFileName(e)).ToList();
        }

        /// <summary>
        /// Disposing first keeps at most one watcher and one set of handlers alive, so repeated
        /// task changes do not raise duplicate events. Only folder-name changes in the archive root
        /// are watched.
        /// </summary>
        private void createStudiesWatcher()
        {
            disposeStudiesWatcher();
            mStudiesWatcher = new FileSystemWatcher(Path.Combine(new string[] { ConfigHelper.ArchiveRoot }));
            mStudiesWatcher.Created += onStudiesDirChanged;
            mStudiesWatcher.Deleted += onStudiesDirChanged;
            mStudiesWatcher.Renamed += onStudiesDirChanged;
            mStudiesWatcher.NotifyFilter = NotifyFilters.DirectoryName;
            mStudiesWatcher.EnableRaisingEvents = true;
        }
        /// <summary>
        /// Study must already be set, since the watched path is built from it; onStudyChanged calls
        /// this only for a non-empty study.
        /// </summary>
        private void createProtocolsWatcher()
        {
            disposeProtocolWatcher();
            mProtocolsWatcher = new FileSystemWatcher(Path.Combine(ConfigHelper.ArchiveRoot, Study));
            mProtocolsWatcher.Filter = $"*.{ConfigHelper.ProtocolExtension}";
            mProtocolsWatcher.Created += onProtocolsDirChanged;
            mProtocolsWatcher.Deleted += onProtocolsDirChanged;
            mProtocolsWatcher.Renamed += onProtocolsDirChanged;
            mProtocolsWatcher.NotifyFilter = NotifyFilters.FileName;
            mProtocolsWatcher.EnableRaisingEvents = true;
        }
        /// <summary>
        /// Handlers are detached before Dispose so that a late event cannot reach this model. The
        /// field is then set to null so the next create or dispose call finds no watcher.
        /// </summary>
        private void disposeStudiesWatcher()
        {
            if (mStudiesWatcher != null)
            {
                mStudiesWatcher.Created -= onStudiesDirChanged;
                mStudiesWatcher.Deleted -= onStudiesDirChanged;
                mStudiesWatcher.Renamed -= onStudiesDirChanged;
                mStudiesWatcher.Dispose();
                mStudiesWatcher = null;
            }
        }
        private void disposeProtocolWatcher()
        {
            if (mProtocolsWatcher != null)
            {
                mProtocolsWatcher.Created -= onProtocolsDirChanged;
                mProtocolsWatcher.Deleted -= onProtocolsDirChanged;
                mProtocolsWatcher.Renamed -= onProtocolsDirChanged;
                mProtocolsWatcher.Dispose();
                mProtocolsWatcher = null;
            }
        }

        /// <summary>
        /// Raises the event only when the changed folder sits in the archive root itself. Every
        /// separator is removed from both paths before they are compared, so "C:\Archive\" and
        /// "C:\Archive" both become "C:Archive" and match.
        /// </summary>
        private void onStudiesDirChanged(object sender, FileSystemEventArgs e)
        {
            var parentPath = Directory.GetParent(e.FullPath).FullName;
            if (parentPath.Replace($"{Path.DirectorySeparatorChar}",string.Empty).Equals(ConfigHelper.ArchiveRoot.Replace($"{Path.DirectorySeparatorChar}", string.Empty)))
                StudyFileChangedEvent?.Invoke();
        }
        /// <summary>
        /// Both checks are substring tests: the full path must contain the current study name, and
        /// the file name must contain the extension text.
        /// </summary>
        private void onProtocolsDirChanged(object sender, FileSystemEventArgs e)
        {
            if (e.FullPath.Contains(Study) &&
                e.Name.Contains(ConfigHelper.ProtocolExtension))
                ProtocolFileChangedEvent?.Invoke();
        }
    }
}
