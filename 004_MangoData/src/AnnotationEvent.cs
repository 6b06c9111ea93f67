using System;
using System.Collections.Generic;
using Mango.Serialization;
using System.IO;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// Where valid, conveys a transition of an object from one state to another.
    /// </summary>
    [MangoSerialization(SerializeAs = "AnnotationEvent")]
    public partial class AnnotationEvent : IMangoSerializable, IValueEqualityComparable<AnnotationEvent>
    {
        /// <summary>
        /// The different types of events that can be used in
        /// the history of <see cref="AnnotationBase"/>s.
        /// </summary>
        [Flags]
        public enum EventType
        {
            /// <summary>
            /// The annotation has just been created.
            /// </summary>
            Created = 1 << 0,

            /// <summary>
            /// The annotation has been flagged for acquisition.
            /// </summary>
            FlaggedForAcquisition = 1 << 1,

            /// <summary>
            /// The annotation has been acquired.
            /// </summary>
            Acquired = 1 << 2,

            /// <summary>
            /// The annotation has failed to be acquired.
            /// </summary>
            AcquisitionFailed = 1 << 3,

            /// <summary>
            /// The annotation has been flagged for review.
            /// </summary>
            FlaggedForReview = 1 << 4,

            /// <summary>
            /// The annotation has been deemed valid.
            /// </summary>
            ReviewAccepted = 1 << 5,

            /// <summary>
            /// The annotation has been deemed invalid.
            /// </summary>
            ReviewRejected = 1 << 6,

            /// <summary>
            /// The annotation has been ignored.
            /// </summary>
            Ignored = 1 << 7,

            /// <summary>
            /// The annotation is no longer being ignored.
            /// </summary>
            Unignored = 1 << 8,

            /// <summary>
            /// The annotation has been deleted.
            /// </summary>
            Deleted = 1 << 9,

            /// <summary>
            /// The annotation has been exported.
            /// </summary>
            Exported = 1 << 10,

            /// <summary>
            /// The annotation has been flagged for analysis.
            /// </summary>
            FlaggedForAnalysis = 1 << 11,

            /// <summary>
            /// The annotation's been flagged for algorithm development.
            /// </summary>
            FlaggedForAlgoDevelopment = 1 << 12,

            /// <summary>
            /// Tags added to the annotation
            /// </summary>
            TagsAdded = 1 << 13,

            /// <summary>
            /// Tags removed the annotation
            /// </summary>
            TagsRemoved = 1 << 14,

            /// <summary>
            /// Renamed tag
            /// </summary>
            TagRenamed = 1 << 15,

            /// <summary>
            /// The annotation has been flagged for description
            /// </summary>
            FlaggedForDescription = 1 << 16,
        }

        /// <summary>
        /// Default constructor, hydrates the object from the properties available to it.
        /// </summary>
        /// <param name="type">Indicator of what has changed on the item</param>
        /// <param name="userName">Indicator of who/what has control of the item, but has not applied the event yet</param>
        /// <param name="path">The file path of the IM3 image, if the event data type is Acquired, basically.</param>
        public AnnotationEvent(EventType type, String userName, String path = null)
        {
            if (String.IsNullOrWhiteSpace(userName))
            {
                throw new ArgumentException("Must have a valid user name associated with an event.");
            }
            // Only Acquired events require a path; every other type may pass null. A non-empty
            // user name is required for all types.
            if (type == EventType.Acquired && path == null)
            {
                throw new ArgumentException("The Path must be valid for when we acquire an annotation");
            }
            this.MyType = type;
            // The timestamp is local time taken at construction, not when the event is recorded
            // into a history.
            this.MyTimestamp = DateTime.Now;
            this.MyUserName = userName;
            this.MyIm3Path = path;
        }

        #region Properties

        /// <summary>
        /// The type of event that has happened to the annotation.
        /// </summary>
        public EventType Type
        {
            get { return this.myType; }
        }

        /// <summary>
        /// The timestamp of when the event occured.
        /// </summary>
        public DateTime TimeStamp
        {
            get { return this.myTimestamp; }
        }

        /// <summary>
        /// The name of the user who initiated the event
        /// </summary>
        public String UserName
        {
            get { return this.myUserName; }
        }

        /// <summary>
        /// The path of the IM3 image in the file system, if this event corresponds to an acquisition.
        /// </summary>
        public String Im3Path
        {
            get { return this.myIm3Path; }
        }
        #endregion /* Properties */

        #region Private  fields
        private EventType myType;
        private DateTime myTimestamp;
        private String myUserName;
        private String myIm3Path;
        #endregion /* Private fields */

        #region Private accessors
        /// <summary>
        /// Get accessor for <see cref="myType"/>
        /// </summary>
        private EventType MyType
        {
            get { return this.myType; }
            set { this.myType = value; }
        }
        /// <summary>
        /// Get accessor for <see cref="myTimestamp"/>
        /// </summary>
        private DateTime MyTimestamp
        {
            get { return this.myTimestamp; }
            set { this.myTimestamp = value; }
        }
        /// <summary>
        /// Get accessor for <see cref="myUserName"/>
        /// </summary>
        private String MyUserName
        {
            get { return this.myUserName; }
            set { this.myUserName = value; }
        }
        /// <summary>
        /// Get accessor for <see cref="myIm3Path"/>
        /// </summary>
        private string MyIm3Path
        {
            get { return this.myIm3Path; }
            set { this.myIm3Path = value; }
        }
        #endregion /* Private accessors */

        #region Functions

        public override string ToString()
        {
            return String.Format("Type: {0}, UserName: {1}, TimeStamp: {2}", this.Type, this.UserName, this.TimeStamp);
        }

        #endregion

        #region IValueEqualityComparable<AnnotationEvent> Members

        /// <summary>
        /// UserName is compared with Equals, so this relies on the constructor or deserialization
        /// having set a non-null name. Im3Path uses EqualsSafe because it is null for most event
        /// types.
        /// </summary>
        public bool ValueEquals(AnnotationEvent b)
        {
            return ((b != null) && this.Type == b.Type && this.TimeStamp == b.TimeStamp && this.UserName.Equals(b.UserName) && StringUtil.EqualsSafe(this.Im3Path, b.Im3Path));
        }
        #endregion

        #region IMangoSerializable Members

        private const int CURRENT_VERSION = 2;
        private const String Version = "VERSION";
        private const String NameKey = "IM3PATHKEY";
        private const String timestampKey = "TIMESTAMPKEY";
        private const String typeKey = "TYPEKEY";
        private const String userNameKey = "USERNAMEKEY";

        /// <summary>
        /// Path is written first after the version; Deserialize reads it first too, before the
        /// fields shared by all versions.
        /// </summary>
        public virtual void Serialize(Serializer ser)
        {
            ser.Serialize(CURRENT_VERSION, Version);
            ser.Serialize(Im3Path, NameKey);
            ser.Serialize(TimeStamp, timestampKey);
            ser.Serialize(Type, typeKey);
            ser.Serialize(UserName, userNameKey);
        }

        /// <summary>
        /// The switch only reads the path, whose storage differs by version; timestamp, type and
        /// user name are read after it for every supported version.
        /// </summary>
        public virtual void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>(Version);

            switch (version)
            {
                case 1:
                    {
                        // In older versions, name was saved as list for some
                        // unknown reason, so pick up the first element from
                        // that list. Version 2 and upwards stores path as
                        // just a string.
                        var pathList = ser.Deserialize<List<String>>("NAMEKEY");
                        // A null list leaves the path null. An empty list would throw on index 0.
                        if (pathList != null)
                            MyIm3Path = pathList[0];
                        break;
                    }
                case 2:
                    {
                        MyIm3Path = ser.Deserialize<string>(NameKey);
                        break;
                    }
                default:
                    throw SerializerUtilities.MakeBadVersionException(this, version, GetType().Name);
            }
            MyTimestamp = ser.Deserialize<DateTime>(timestampKey);
            MyType = ser.Deserialize<EventType>(typeKey);
            MyUserName = ser.Deserialize<string>(userNameKey);
        }

        #endregion
    }
}
