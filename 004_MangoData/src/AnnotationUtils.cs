/*
 * Finds and loads the annotation file that sits beside a slide file. AnnotationsPath turns a slide
 * path into the annotation path, unless the test override is set. FromFile first tries a read
 * under the per-path reader/writer lock that AnnotationList.GetLock provides. If that lock can't
 * be taken, or access or I/O fails, FromFile falls back to an unlocked read that retries.
 * GetAnnotationsForScan checks the slide, reads the slide ID from the image, and filters the
 * loaded annotations by event type.
 */
using FenteRia;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace Mango.Data
{
	public static class AnnotationUtils
	{
        /// <summary>
        /// This property only exists to facilitate tests... 
        /// </summary>
        public static string AnnotationsPathForTests { get; set; }

		public static AnnotationList OpenAnnotations(string annoPath, Guid imageID)
		{
            return AnnotationUtils.FromFile(annoPath, imageID);
		}

        public static string AnnotationsPath(string slidePath)
        {
            // The test override wins over any slidePath, including null or blank.
            if (!String.IsNullOrWhiteSpace(AnnotationsPathForTests))
                return AnnotationsPathForTests;

            if (string.IsNullOrWhiteSpace(slidePath))
                return null;

            // Only the last extension is stripped, so "C:\scans\slide.x.ext" gives "C:\scans" plus
            // "slide.x" followed by AnnotationExt.
            String dir = Path.GetDirectoryName(slidePath);

            // Always combine with the filename without extenstion; this won't mess up any lake-hub slides.
            // Must accept filenames with multiple .'s since we used to load feats with filter parms appended on the end.
            String noExt = Path.GetFileNameWithoutExtension(slidePath) +
                QPAnnot.AnnotationExt;

            return Path.Combine(dir, noExt);
        }

        public static string GetFullPathToMsiField(string slidePath, AnnotationBase annotation)
        {
            string msiFieldPath = Mango.Data.AnnotationRules.AquiredIm3File(annotation);
            if (string.IsNullOrWhiteSpace(msiFieldPath))
                return null;

            // A path relative to the slide's folder is resolved against that folder; Path.Combine
            // returns a rooted msiFieldPath unchanged.
            msiFieldPath = Path.Combine(Path.GetDirectoryName(slidePath), msiFieldPath);

            return msiFieldPath;
        }

        public static AnnotationBase[] GetAnnotationsForScan(string slidePath, Mango.Data.AnnotationEvent.EventType type)
        {
            AnnotationBase[] annos = new AnnotationBase[0];
            // An empty array comes back unless the slide has the expected extension, exists, and
            // has an annotation file.
            if (Path.GetExtension(slidePath) == QPSlideAnnotationCubeSource.ExtensionWithDot && File.Exists(slidePath))
            {
                string annoPath = AnnotationsPath(slidePath);
                if (File.Exists(annoPath))
                {
                    Func<AnnotationBase, bool> whereClause;
                    switch (type)
                    {
                        case AnnotationEvent.EventType.FlaggedForAnalysis: whereClause = AnnotationRules.ForAnalysis; break;
                        case AnnotationEvent.EventType.FlaggedForAlgoDevelopment: whereClause = AnnotationRules.ForAlgoDevelopment; break;
                        // Any event type other than these two throws instead of returning an empty
                        // result.
                        default: throw EnumUtils.UnrecognizedException(type, "EvenType");
                    }
                    Guid slideID = Mango.Data.QPSlideAnnotationCubeSource.GetSlideID(slidePath); // use actual reference from image header - it is better than trusting filename
                    // Every item that Visit yields is tested, not just the list's direct entries.
                    annos = Mango.Data.AnnotationList.DeserializeFromFile(annoPath, slideID).Visit().Where(a => whereClause(a)).ToArray();
                }
            }

            return annos;
        }

		#region FromNBR (and private helpers)  
		internal static AnnotationList FromFile(string annoPath, System.Guid imageID)
		{
			
			if (annoPath == null)
				throw new ArgumentNullException();

			try
			{
				AnnotationList alist = FromFileWithLock(annoPath, imageID);
                // Null means the read lock wasn't obtained, so control falls through to the
                // unlocked read.
                if (alist != null)
					return alist;

			}
			catch (UnauthorizedAccessException u)
			{
				Log.TraceInformation("Opening anno file without lock:", u);
			}
			catch (IOException ex)
			{
				Log.TraceInformation("Opening anno file without lock:", ex);
			}

			return FromFileNoLock(annoPath, imageID);
		}

		internal static AnnotationList FromFileWithLock(string annoPath, System.Guid imageID)
		{ 
			FenteRia.ReaderWriterLock readerWriterLock = AnnotationList.GetLock(annoPath);

			// The file is touched only after the read lock is held; otherwise this returns null.
			if (readerWriterLock.AcquireRead(10, 400))
			{
				try
				{
					// A missing file yields a new list bound to the path and ID, not null.
					if (System.IO.File.Exists(annoPath))
						return AnnotationList.DeserializeFromFile(annoPath, imageID);
					else
						return new AnnotationList(annoPath, imageID);
				}
				finally
				{
					// Releasing in finally frees the lock even when deserialization throws.
					readerWriterLock.Release(); 
				}
			}
			return null;
		}

		internal static AnnotationList FromFileNoLock(string annoPath, System.Guid imageID)
		{
			int maxAttempts = 10;
			int millisecondsTimeout = 50;
			// There are up to 10 attempts, and each failure sleeps 50 ms, including the last, so a
			// worst case waits about 500 ms. Only IOException and XmlException are retried; other
			// exceptions propagate at once.
			for (int index = 0; index < maxAttempts; ++index)
			{
				try
				{
					if (System.IO.File.Exists(annoPath))
						return AnnotationList.DeserializeFromFile(annoPath, imageID);
					else
						return new AnnotationList(annoPath, imageID);
				}
				catch (IOException)
				{
				}
				catch (XmlException)
				{
				}
				Thread.Sleep(millisecondsTimeout);
			}
			// Null is returned only after every attempt has failed.
			return null;
		}
		#endregion  
	}
}
