using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using FenteRia;

using Mango.Serialization;
using Mango.Data;

namespace Mango.Data
{
    /// <summary>
    /// <see cref="AnnotationBase"/>s are essentially just wrappers around an area indicating where some property of interest has been annotated.  Each annotation maintains a history of 
    /// <see cref="AnnotationEvent"/>s which describe the actions that have been taken or are to be taken on it.
    /// </summary>
    public abstract class AnnotationBase
        : IMangoSerializable, IValueEqualityComparable<AnnotationBase>
    {
        /// <summary>
        /// Prefixed to tags to make then start
        /// </summary>
        public const String TAG_PREFIX = "#";

        /// <summary>
        /// Every annotation starts with a Created event, recorded through RecordEvent so
        /// AnnotationRules validates it like any later event. A new Guid is assigned, so two
        /// annotations built with equal bounds still differ by ID.
        /// </summary>
        protected AnnotationBase(RectangleD bounds, double resolution, String createdBy)
        {
            this.Bounds = bounds;
            this.DrawHighlighted = false;
            this.Resolution = resolution;
            this.MyID = Guid.NewGuid();
            this.RecordEvent(new AnnotationEvent(AnnotationEvent.EventType.Created, createdBy));
        }

        /// <summary>
        /// Parameterless constructor for deserialization; it leaves ID empty and history empty
        /// until Deserialize fills them.
        /// </summary>
        protected AnnotationBase()
        {}

        #region Properties
        /// <summary>
        /// This property controls whether or not the annotation is drawn highlighted.  When this is true, the thumbnail viewer will cross highlight the annotation to indicate that it is 
        /// currently drawn highlighted.
        /// </summary>
        public bool DrawHighlighted { get; set; }

        /// <summary>
        /// Controls the color of the annotation.
        /// <seealso cref="AnnotationStyles"/>
        /// </summary>
        public Color AnnotationColor { get; set; }

        /// <summary>
        /// Indicator of where the annotation came from
        /// </summary>
        public String Source { get; set; }

        /// <summary>
        /// Gets the bounds of the annotation.  The bounds of an annotation control an area in screen space pixel units.
        /// </summary>
        public RectangleD Bounds { get; protected set; }

        /// <summary>
        /// Gets the resolution of the annotation that it was created at in term of microns per pixels.
        /// </summary>
        public double Resolution { get; protected set; }

        /// <summary>
        /// Gets the history of the annotation.  An annotation's history is a linear time-series of
        /// </summary>
        public IList<AnnotationEvent> History { get { return myHistory.AsReadOnly(); } }
        
        /// <summary>
        /// Gets the immutable ID of the annotation.
        /// </summary>
        public Guid ID { get { return myID; } }
        #endregion /* Properties */

        #region Private fields
        private List<AnnotationEvent> myHistory = new List<AnnotationEvent>();
        private Guid myID;
        #endregion /* Private fields */

        #region Private accessors
        private Guid MyID { get { return myID; } set { myID = value; } }
        #endregion /* Private accessors */

        #region Functions
        /// <summary>
        /// Hit test against the bounding rectangle; subclasses with non-rectangular shapes can
        /// override to narrow it.
        /// </summary>
        public virtual bool Contains(PointD point)
        {
            return this.Bounds.Contains(point);
        }

        /// <summary>
        /// Validation runs before the append, so an event AnnotationRules rejects is never added to
        /// the history.
        /// </summary>
        public void RecordEvent(AnnotationEvent e)
        {
            AnnotationRules.ValidateEvent(this, e);
            myHistory.Add(e);
        }
        #endregion

        #region IValueEqualityComparable<AnnotationBase> Members
        /// <summary>
        /// Value equality compares bounds, resolution, the full event history and the ID, but not
        /// color, source or highlight state, so two annotations differing only in display
        /// properties compare equal.
        /// </summary>
        public bool ValueEquals(AnnotationBase b)
        {
            return ((b != null)
                && this.Bounds == b.Bounds
                && this.Resolution == b.Resolution
                && FenteRia.CollectionExtensions.ValueEqualsSafe(this.myHistory, b.myHistory)
                && this.ID == b.ID);
        }
        #endregion

        #region IMangoSerializable Members

        private const int CURRENT_VERSION = 3;
        private const String Version = "VERSION";
        private const String AnnotationColorKey = "ANNOTATIONCOLORKEY";
        private const String SourceKey = "SOURCEKEY";
        private const String TagsKey = "TAGSKEY";
        private const String BoundsKey = "BOUNDSKEY";
        private const String historyKey = "HISTORYKEY";
        private const String idKey = "IDKEY";
        private const String ResolutionKey = "RESOLUTIONKEY";

        /// <summary>
        /// The write order here must match the read order in Deserialize for each version. Tags are
        /// taken from AnnotationRules at save time rather than from a field on this object.
        /// </summary>
        public virtual void Serialize(Serializer ser)
        {
            ser.Serialize(CURRENT_VERSION, Version);
            ser.Serialize(AnnotationColor, AnnotationColorKey);
            ser.Serialize(Source, SourceKey);
            ser.Serialize(AnnotationRules.GetTags(this), TagsKey);
            ser.Serialize(Bounds, BoundsKey);
            ser.Serialize(myHistory, historyKey);
            ser.Serialize(ID, idKey);
            ser.Serialize(Resolution, ResolutionKey);
        }

        /// <summary>
        /// Versions fall through from newest to oldest with goto case, so each newer version only
        /// reads the keys it added and then reads everything the older versions stored. Any other
        /// version number throws.
        /// </summary>
        public virtual void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>(Version);
            switch (version)
            {
                case 3:
                    {
                        this.AnnotationColor = ser.Deserialize<Color>(AnnotationColorKey);
                        this.Source = ser.Deserialize<String>(SourceKey);
                        // Version 3 added color and source; version 2 files leave these at their
                        // defaults.
                        goto case 2;
                    }
                case 2:
                    {
                        // tags are serialized in current and version 2 but
                        // are not actually loaded since AnnotationRules is
                        // the authority on annotation text.
                        ser.Deserialize<String[]>(TagsKey);
                        // Tags are read only to consume the stored value; the result is discarded.
                        goto case 1;
                    }
                case 1:
                    {
                        this.Bounds = ser.Deserialize<RectangleD>(BoundsKey);
                        // The deserialized list replaces the history outright, bypassing
                        // RecordEvent, so loaded events are not revalidated.
                        this.myHistory = ser.Deserialize<List<AnnotationEvent>>(historyKey);
                        this.MyID = ser.Deserialize<Guid>(idKey);
                        this.Resolution = ser.Deserialize<double>(ResolutionKey);
                    }
                    break;
                default:
                    throw SerializerUtilities.MakeBadVersionException(this, version, GetType().Name);
            }
        }


        #endregion
    }
}
