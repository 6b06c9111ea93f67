using System;
using System.Collections.Generic;
using System.Linq;
using Mango.Serialization;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// An annotation which represents the sector in a TMA, plus any TMACoreAnnotations that have been calculated for any cores
    /// which belong to that sector.  It is serializable to allow transport from the annotation gathering process to the framework which
    /// accepts them as annotations.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "TMASectorAnnotation")]
    public class TMASectorAnnotation : AnnotationBase, IAnnotationCollection, IValueEqualityComparable<TMASectorAnnotation>
    {
        /// <summary>
        /// List of the core annotations relating to cores in this TMA sector
        /// </summary>
	    private List<TMACoreAnnotation> m_cores;

        private int m_sector;
        /// <summary>
        /// Accessor for the sctor id member
        ///	</summary>
        /// <value>see m_sector</value>
        /// <returns>see m_sector</returns>
        public int Sector
        {
            get { return m_sector; }
            private set { m_sector = value; }
        }

        /// <summary>
        /// Returns a list of all annotations in this container
        /// </summary>
        public IList<TMACoreAnnotation> Cores
        {
            // Callers get a read-only wrapper over the live list, so they see later changes but
            // cannot add or remove cores.
            get { return m_cores.AsReadOnly(); }
        }

        #region implementation of IAnnotationCollection
        public IEnumerable<AnnotationBase> Visit()
        {
            // Yields cores lazily; replacing m_cores during enumeration, as Deserialize does, does
            // not affect an enumeration already in progress.
            foreach (TMACoreAnnotation annotation in m_cores)
            {
                yield return annotation;
            }
        }

        #endregion

        /// <summary>
        /// Returns a string with the bounds and the number of annotations in this object
        /// </summary>
        public override string ToString()
        {
            return string.Format("TMA Sector Annotation ({0}; {1} cores)", Bounds, m_cores.Count);
        }

        /// <summary>
        /// Returns true if the two annotaitons are equal iff all properties of the child classes and all base classes are equal
        /// </summary>
        public bool ValueEquals(TMASectorAnnotation b)
        {
            if (!base.ValueEquals(b)) return false;
            if (Sector != b.Sector) return false;
            // Cores are compared by value through ValueEqualsSafe, so order and contents both
            // matter for equality.
            return m_cores.ValueEqualsSafe(b.m_cores);
        }

        /// <summary>
        /// Is the specififed annotation here of a different metric than the Resolution specified for this container?
        /// </summary>
        /// <param name="a">the child to check</param>
        private bool checkResolutionAgainstChild(TMACoreAnnotation a)
        {
            return a.Resolution != Resolution;
        }

        /// <summary>
        /// Serialize this object
        /// </summary>
        public override void Serialize(Serializer ser)
        {
            // Version 1 is written ahead of the base fields; Deserialize must read in this same
            // order.
            ser.Serialize(1);
            base.Serialize(ser);

            ser.Serialize(Sector);
            ser.Serialize(m_cores);
        }

        /// <summary>
        /// Deserialize this object
        /// </summary>
        public override void Deserialize(Serializer ser)
        {
            int s_version = ser.Deserialize<int>();
            base.Deserialize(ser);
            if (s_version == 1)
	        {
		        Sector = ser.Deserialize<int>();
                // The core list is taken as deserialized, so m_cores holds whatever the stream
                // contained.
                m_cores = ser.Deserialize<List<TMACoreAnnotation>>();
	        } 	
            else
	        {
		        throw SerializerUtilities.MakeBadVersionException(this, s_version, GetType().Name);
	        }
        }
    }
}
