using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections;

using Mango.Serialization;

using FenteRia;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mango.Data
{
    /// <summary>
    /// Series of annotations existing on an image.
    /// </summary>
    public class AnnotationList : IMangoSerializable, IValueEqualityComparable<AnnotationList>
    {
        /// <summary>Suffix of the lock file beside an annotation file.</summary>
        public const string AnnoLocker = ".annolock";

        /// <summary>
        /// Initializes an <see cref="AnnotationList"/> to be file-backed.
        /// </summary>
        /// <param name="path">path where the annotations will be serialized.</param>
        /// <param name="imageID">ID of the associated image.</param>
        public AnnotationList(String path, System.Guid imageID)
            : this(imageID)
        {
            if (String.IsNullOrWhiteSpace(path))
                throw new ArgumentException();

            this.myPath = path;
        }

        bool mySerializeWithValidation = true;

        /// <summary>
        /// Create an empty annotation list for a given id
        /// </summary>
        /// <param name="imageID">ID of the associated image.</param>
        public AnnotationList(Guid imageID)
        {
            if (imageID == Guid.Empty)
                throw new ArgumentException("ID must not be an empty guid");
            MyImageID = imageID;
        }

        AnnotationList()
        { }

        #region Properties

        /// <summary>
        /// Gets the <see cref="AnnotationBase"/>s that comprise the list.
        /// </summary>
        public IList<AnnotationBase> Annotations { get { return myAnnotations.AsReadOnly(); } }

        /// <summary>
        /// Get the image guid that owns this annotation list
        /// </summary>
        public Guid ImageID { get { return myImageID; } }

        #endregion /* Properties */


        #region Private fields
        private List<AnnotationBase> myAnnotations = new List<AnnotationBase>();
        private Guid myImageID;
        private String myValidationCode;
        private String myPath;
        #endregion /* Private fields */

        #region Private accessors
        /// <summary>
        /// Private get that shadows the interface (<see cref="ImageID"/>) to allow for reading and writing.
        /// </summary>
        private Guid MyImageID
        {
            get { return this.myImageID; }
            set { this.myImageID = value; }
        }
        internal string ValidationCode
        {
            get { return myValidationCode; }
        }
        #endregion /* Private accessors */

        #region Functions

        /// <summary>
        /// Gets the lock object used to synchronize file access to
        /// an annotation list.
        /// </summary>
        /// <returns>The access lock for the file.</returns>
        public ReaderWriterLock GetLock()
        {
            return GetLock(myPath);
        }

        /// <summary>
        /// Gets the lock object used to synchronize file access to
        /// an annotation list.
        /// </summary>
        /// <param name="path">The path to the annotations</param>
        /// <returns>The access lock for the file.</returns>
        public static ReaderWriterLock GetLock(String path)
        {
            // Lists with no file path cannot be locked, so this throws instead of creating a lock
            // beside an empty path.
            if (String.IsNullOrWhiteSpace(path))
                throw new InvalidOperationException();

            // The lock file sits next to the annotation file with ".annolock" appended, so every
            // client opening the same path contends on the same lock.
            return new ReaderWriterLock(path + AnnoLocker, false, null);
        }

        /// <summary>
        /// Adds the annotation atomically to the annotation list.  This can be used to avoid collisions between multiple
        /// clients using the same file backed annotation list.
        /// </summary>
        /// <param name="anno">The annotation to add to the annotation list.</param>
        /// <returns>True if the operation succeeded, and false otherwise.  This operation can fail if digital rights are not 
        /// obtained and the change cannot be applied to the underlying file (see <see cref="Mango.Controls.LibraryAccessTokenManager"/>).</returns>
        public bool AddAtomic(AnnotationBase anno)
        {
            return this.PerformAtomic(() =>
                {
                    this.Add(anno);
                    return true;
                });
        }

        /// <summary>
        /// Adds the history to an annotation with the given ID 
        /// </summary>
        /// <param name="anno"></param>
        /// <param name="evt"></param>
        /// <returns></returns>
        public bool AddHistoryAtomic(AnnotationBase anno, AnnotationEvent evt)
        {
            // The membership check runs outside the lock against the in-memory list; inside the
            // lock the list is reloaded from disk and the annotation is found again by ID, since
            // the reloaded objects are new instances.
            if (!this.Visit().Contains(anno))
                throw new ArgumentException();
            return this.PerformAtomic(() =>
                {
                    this.Visit().First(a=>a.ID == anno.ID).RecordEvent(evt);
                    return true;
                });
        }

        /// <summary>
        /// Performs a transaction on an annotation list.  This atomically aquires a lock to the underlying file, performs the operation and then writes the changes to the file backing the 
        /// annotation list.
        /// </summary>
        /// <param name="action">The operation to perform on the annotation list.</param>
        /// <returns>True if the operation succeeded, and false otherwise.  This operation can fail if digital rights are not 
        /// obtained and the change cannot be applied to the underlying file (see <see cref="Mango.Controls.LibraryAccessTokenManager"/>).</returns>
        public bool PerformAtomic(Func<bool> action)
        {
            // Every transaction reloads from disk under the write lock before running the action,
            // so changes saved by other clients since the last load are kept rather than
            // overwritten.
            ReaderWriterLock imageLock = this.GetLock();
            // The write lock is tried with the arguments 10 and 400; if it is not obtained the
            // method returns false without touching the file or running the action.
            if (!imageLock.AcquireWrite(10, 400))
            {
                return false;
            }
            try
            {
                if (File.Exists(this.myPath))
                {
                    Serializer.DeserializeFromFile(this.myPath, this, RootName);
                }
                // Only a true result saves; a false result leaves the file unchanged but the
                // in-memory list still holds whatever the action did and what was reloaded.
                bool result = action();
                if (result)
                {
                    // The binary list is written before the GeoJSON, so if the JSON export throws,
                    // the annotation file is already updated.
                    this.SerializeToFile(this.myPath);
                    WriteJsonToImage();
                }
                return result;
            }
            finally
            {
                imageLock.Release();
            }
        }

        private void WriteJsonToImage()
        {
            try
            {
                // The file name of the annotation path is replaced by its base name with ".im3",
                // giving the JSON target in the same folder. For example, "d/slide.annotations"
                // becomes "d/slide.im3".
                string currentDir = Path.GetFileName(myPath);
                string removedAnn = Path.GetFileNameWithoutExtension(myPath) + ".im3";
                string pathForJson = myPath.Replace(currentDir, removedAnn);

                GeoJSONWriter.WriteAnnotations(Annotations, pathForJson);
            }
            catch (Exception e)
            {
                Log.TraceError("Could not Serialize to JSON", e);
                // The error is logged and rethrown, so PerformAtomic reports failure by exception
                // rather than by a false return.
                throw;
            }
        }

        /// <summary>
        /// Adds the specified annotation to the list.
        /// </summary>
        /// <param name="anno">the annotation to add.</param>
        public void Add(AnnotationBase anno)
        {
            this.myAnnotations.Add(anno);
        }

        /// <summary>
        /// Recursively Visits all annotations that this collection contains
        /// </summary>
        /// <returns>An enumerable that will recursively return all annotations in the Collection</returns>
        public IEnumerable<AnnotationBase> Visit()
        {
            foreach (AnnotationBase anno in this.Annotations)
            {
                yield return anno;
                if (anno is IAnnotationCollection)
                {
                    foreach (AnnotationBase innerAnno in (anno as IAnnotationCollection).Visit())
                    {
                        yield return innerAnno;
                    }
                }
            }
        }


        /// <summary>
        /// Serializes the annotation list to file, then sets the path it can be deserialized from again.
        /// </summary>
        /// <param name="path">the path to serialize the annotation list to.</param>
        public void SerializeToFile(String path)
        {
            // The path is updated only after a successful write, so a failed save keeps the
            // previous backing path.
            Mango.Serialization.Serializer.SerializeToFile(path, this, RootName);
            this.myPath = path;
        }

        /// <summary>
        /// Deserializes the annotation list in place - deserializes from the current path.
        /// </summary>
        public void DeserializeInPlace()
        {
            if(String.IsNullOrWhiteSpace(myPath) || !File.Exists(myPath))
                return;
            Serializer.DeserializeFromFile(myPath, this, RootName);
        }

        /// <summary>
        /// Deserializes a file to an annotation list.
        /// </summary>        
        /// <param name="path">the path to deserialize the annotation list from.</param>
        /// <param name="imageID">ID of the image associated with the annotation list.</param>
        /// <returns>the first annotation list in the specified file.</returns>
        public static AnnotationList DeserializeFromFile(string path, Guid imageID)
        {
            // The file is opened with FileShare.ReadWrite so it can be read while another client
            // holds it open for writing.
            string text;
            using (Stream m_Stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader srtemp = new StreamReader(m_Stream, Encoding.UTF8, false))
            {
                text = srtemp.ReadToEnd();
            }
            var result = Serializer.DeserializeFromStream<AnnotationList>(new MemoryStream(new UTF8Encoding().GetBytes(text)), RootName);
            result.myPath = path;
            // The stored hash must match the one recomputed from the loaded contents.
            result.VerifyValidationCode();
            // The image ID is checked only after the hash passes, so a tampered file fails
            // validation before any ID mismatch is reported.
            if (result.ImageID != imageID)
            {
                throw new InvalidOperationException("File is not associated with the appropriate image.");
            }
            return result;
        }

        #endregion /* Functions */

        #region IValueEqualityComparable<AnnotationList> Members

        /// <summary>
        /// Equality uses the stored validation code and the annotations, but not the image ID or
        /// the backing path.
        /// </summary>
        public bool ValueEquals(AnnotationList b)
        {
            return ((b != null) && String.Equals(this.myValidationCode, b.myValidationCode)
                && FenteRia.CollectionExtensions.ValueEqualsSafe(this.myAnnotations, b.myAnnotations));
        }
        #endregion

        #region IMangoSerializable Members

        /// <summary>Name of the root element of an annotation file.</summary>
        private const String RootName = "AnnotationList";
        private const int CURRENT_VERSION = 2;
        private const String Version = "VERSION";
        private const String imageGuidKey = "IMAGEGUIDKEY";
        private const String annotationsKey = "ANNOTATIONSKEY";

        /// <summary>
        /// The hash is computed first and then written as the last field, so it covers the version,
        /// image ID and annotations written before it.
        /// </summary>
        public virtual void Serialize(Mango.Serialization.Serializer ser)
        {
            if (mySerializeWithValidation)
                SerializeValidationCode();
            else
                myValidationCode = null;
            ser.Serialize(CURRENT_VERSION, Version);
            ser.Serialize(ImageID, imageGuidKey);
            ser.Serialize(myAnnotations, annotationsKey);
            ser.Serialize(myValidationCode, "VALIDATIONCODEKEY");
        }

        public virtual void Deserialize(Mango.Serialization.Serializer ser)
        {
            int version = ser.Deserialize<int>(Version);

            if (version == 2)
            {
                MyImageID = ser.Deserialize<Guid>(imageGuidKey);
                myAnnotations = ser.Deserialize<List<AnnotationBase>>(annotationsKey);
                this.myValidationCode = ser.Deserialize<string>("VALIDATIONCODEKEY");
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, GetType().Name);
            }
        }
        /// <summary>
        /// Recomputes the hash from the current contents and throws if it differs from the stored
        /// one, clearing the stored code first.
        /// </summary>
        private void VerifyValidationCode()
        {
            var saved = myValidationCode;
            SerializeValidationCode();
            if (!myValidationCode.Equals(saved))
            {
                myValidationCode = null;
                throw new HashValidationError("File validation failed");
            }
        }
        /// <summary>
        /// While hashing, the validation flag is turned off so the nested Serialize writes a null
        /// code instead of recursing into hashing again. The finally block restores the flag even
        /// if the memento or check throws.
        /// </summary>
        private void SerializeValidationCode()
        {
            string val;
            myValidationCode = null;

            try
            {
                mySerializeWithValidation = false;
                // The memento holds a null code, so saving and verifying hash the same text.
                val = Mango.Serialization.Serializer.CreateMemento(this);
                // serialized stream does not have the ID embedded in it. so we
                // cant deserialize it if we don't insert it ourselves
                val = InsertIDIntoJson(val, ImageID);
                myValidationCode = HashUtil.SHA256Hash(val);
            }
            finally
            {
                mySerializeWithValidation = true;
            }
        }
        /// <summary>
        /// Appends the image ID and a closing quote and comma to the text; the loader applies the
        /// same step so both hashes cover identical strings.
        /// </summary>
        private static String InsertIDIntoJson(string val, Guid id)
        {
            var result = val + id.ToString() + "\",";

            return result;
        }

        #endregion
    }
}
