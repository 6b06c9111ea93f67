using System;
using Mango;
using Mango.Data;
using Mango.Serialization;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// An annotation derived from a core in a TMA sector.  The data of this core is encapsulated here, and can flow over the
    /// network to other processes.  This is principally used to deliver analysis annotations for individual cores back to the
    /// TMA to attach to a core directly.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "TMACoreAnnotation")]
    public partial class TMACoreAnnotation : AnnotationBase, IValueEqualityComparable<TMACoreAnnotation>
    {
        /// <summary>
        /// Represents the way that this annotation should be drawn
        /// </summary>
        public enum ERenderAs
        {
            /// <summary>
            /// Draw this annotation as a rectangle
            /// </summary>
            Rectangle,

            /// <summary>
            /// Draw this annotation as a circle
            /// </summary>
            Circle
        }

        /// <summary>
        /// Which row is this core from? (pay attention to the sector, since the core in row 1 of one sector is unrelated to the core in row 1 of another sector
        /// </summary>
        private int m_row;
        /// <summary>
        /// Accessor for the row member
        ///	</summary>
        /// <value>see m_row</value>
        /// <returns>see m_row</returns>
        public int Row
        {
            get { return m_row; }
            private set { m_row = value; }
        }

        /// <summary>
        /// Which column is this core from? (pay attention to the sector, since the core in column 1 of one sector is unrelated to the core in column 1 of another sector
        /// </summary>
        private int m_column;
        /// <summary>
        /// Accessor for the column member
        ///	</summary>
        /// <value>see m_column</value>
        /// <returns>see m_column</returns>
        public int Column
        {
            get { return m_column; }
            private set { m_column = value; }
        }

        /// <summary>
        /// Which TMA sector is this core from? 
        /// </summary>
        private int m_sector;
        /// <summary>
        /// Accessor for the sector member
        ///	</summary>
        /// <value>see m_sector</value>
        /// <returns>see m_sector</returns>
        public int Sector
        {
            get { return m_sector; }
            private set { m_sector = value; }
        }

        /// <summary>
        /// The center of this core
        /// </summary>
        private PointD m_center;
        /// <summary>
        /// Gets the point value which represents this core's center
        ///	</summary>
        /// <value>see m_center</value>
        /// <returns>see m_center</returns>
        public PointD Center
        {
            get { return m_center; }
            private set { m_center = value; }
        }

        /// <summary>
        /// The diameter of this core
        /// </summary>
        private double m_diameter;
        /// <summary>
        /// Gets the diameter measured in microns
        ///	</summary>
        /// <value>see m_diameter</value>
        /// <returns>see m_diameter</returns>
        public double Diameter
        {
            get { return m_diameter; }
            private set { m_diameter = value; }
        }

        /// <summary>
        /// The name of this core (usually to name the region)
        /// </summary>
	    private string m_name;
        /// <summary>
        /// Gets the name of this core
        ///	</summary>
        /// <value>see m_name</value>
        /// <returns>see m_name</returns>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        private ERenderAs m_renderAs;
        /// <summary>
        /// Whether this annotation should be drawn as a circle or a rectangle
        /// </summary>
        public ERenderAs RenderAs
        {
            get { return m_renderAs; }
            private set { m_renderAs = value; }
        }

        /// <summary>
        /// Main constructor.  Requires all relevant information to be collected by the calling program
        /// </summary>
        /// <param name="bounds">The rectangle representation of this core.  See the diameter argument for an altenative spatial definition.</param>
        /// <param name="sector">The sector to which this core belongs</param>
        /// <param name="row">The row in which this core appears (see the AnnotationBase class to distinguish between physical and virtual rows)</param>
        /// <param name="col">The column in which this core appears (see the AnnotationBase class to distinguish between physical and virtual columns)</param>
        /// <param name="center">Specify the center of this core.  See the diameter argument for an altenative spatial definition.</param>
        /// <param name="diameter">Specify the 'true' diameter of the core in microns.  See the other spatial arguments for an alternative</param>
        /// <param name="resolution">How high the magnification is when annotating (ie, microns screen coordinates)</param>
        /// <param name="renderAs">The way that this annotation should be drawn (this is an aesthetic attribute only and has no bearing on the meaning of this annotation)</param>
        public TMACoreAnnotation(RectangleD bounds, int sector, int row, int col, PointD center, double diameter, double resolution, ERenderAs renderAs,
                                 string createdBy, string name)
            : base(bounds, resolution, createdBy)
        {
            // Properties are assigned through their private setters; after construction only Name
            // can change.
            Sector = sector;
            Row = row;
            Column = col;
            Center = center;
            Diameter = diameter;
            RenderAs = renderAs;
            Name = name;
        }

        /// <summary>
        /// Returns true if the specified point lies within this annotation, taking into account whether it is drawn
        /// as a rectangle or as a circle
        /// </summary>
        /// <param name="point">Specify the point in question</param>
        /// <returns>true if the specified point lies within this annotation</returns>
        public override bool Contains(PointD point)
        {
            if (RenderAs == ERenderAs.Rectangle)
            {
                return Bounds.Contains(point);
            }
            else
            {
                // The circle test uses half the bounds height as radius, not Diameter, so it
                // assumes bounds are square; a point exactly on the edge counts as inside.
                return Bounds.Center.DistanceTo(point) <= Bounds.Height / 2.0;
            }
        }

        /// <summary>
        /// Returns a string representation of this annotation
        /// Useful, for instance, for worklist summarizing, where we'd want to know what our worklist consisted of without needing to know all annotation details
        /// </summary>
        public override string ToString()
        {
            // The opening parenthesis is never closed in the output text.
            return string.Format("TMA Core ({0}; Row {1} Column {2}", Bounds, Row, Column);
        }

        /// <summary>
        /// Returns true if the two annotaitons are equal iff all properties of the child classes and all base classes are equal
        /// </summary>
        public bool ValueEquals(TMACoreAnnotation b)
        {
            // Sector is compared first because the same row and column in different sectors are
            // unrelated cores.
            if (!base.ValueEquals(b)) return false;
            if (Sector != b.Sector) return false;
            // Name is compared with EqualsSafe so two null names are treated as equal without a
            // null dereference.
            return Row == b.Row && Column == b.Column &&
                   Center == b.Center && Diameter == b.Diameter &&
                   RenderAs == b.RenderAs &&
                   StringUtil.EqualsSafe(Name, b.Name);
        }

        /// <summary>
        /// Serialize this object
        /// </summary>
        public override void Serialize(Serializer ser)
        {
            // The leading 1 is the format version that Deserialize checks first; bump it and add a
            // matching branch if fields are added or reordered.
            ser.Serialize(1);

            base.Serialize(ser);
            
            ser.Serialize(Sector);
            ser.Serialize(Row);
            ser.Serialize(Column);
            ser.Serialize(Center);
            ser.Serialize(Diameter);
            ser.Serialize(RenderAs);
            ser.Serialize(Name);
        }

        /// <summary>
        /// Deserialize this object
        /// </summary>
        public override void Deserialize(Serializer ser)
        {
            // The version is read before the base fields because Serialize wrote it before
            // base.Serialize; the read order must mirror the write order exactly.
            int s_version = ser.Deserialize<int>();

            base.Deserialize(ser);
            
            if (s_version == 1)
            {
                Sector = ser.Deserialize<int>();
                Row = ser.Deserialize<int>();
                Column = ser.Deserialize<int>();
                Center = ser.Deserialize<PointD>();
                Diameter = ser.Deserialize<double>();
                RenderAs = ser.Deserialize<ERenderAs>();
                Name = ser.Deserialize<string>();
            }
            else
            {
                // Any version other than 1 is rejected rather than read partially, so an unknown
                // format fails loudly.
                throw SerializerUtilities.MakeBadVersionException(this, s_version, GetType().Name);
            }
        }
    }
}
