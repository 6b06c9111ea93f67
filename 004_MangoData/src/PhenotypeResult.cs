using System;
using Mango.Serialization;
using System.Drawing;

namespace Mango.Data
{
    /// <summary>
    /// Stores the results of a phenotyping process.
    /// </summary>
    public partial class PhenotypeResult : IMangoSerializable
    {
        private string m_sampleName;
        private int m_cellId;
        private Phenotype m_phenotype;
        private float m_confidence;
        private Point m_cellCenter;

        /// <summary>
        /// Gets the name of the sample this result pertains to.
        /// </summary>
        public string SampleName
        {
            get { return m_sampleName; }
        }

        /// <summary>
        /// Sample name, cell id, phenotype and confidence change only through these private
        /// setters, so outside code can set them only via the constructor, Update or Deserialize.
        /// </summary>
        private void SetSampleName(string value)
        {
            m_sampleName = value;
        }

        /// <summary>
        /// Gets the cell ID determined by the phenotyper.
        /// </summary>
        public int CellId
        {
            get { return m_cellId; }
        }
        private void SetCellId(int value)
        {
            m_cellId = value;
        }

        /// <summary>
        /// Gets the phenotype determined by the phenotyper.
        /// </summary>
        public Phenotype Phenotype
        {
            get { return m_phenotype; }
        }
        private void SetPhenotype(Phenotype value)
        {
            m_phenotype = value;
        }


        /// <summary>
        /// Gets the confidence of the phenotype in the result.
        /// </summary>
        public float Confidence
        {
            get { return m_confidence; }
        }
        private void SetConfidence(float value)
        {
            m_confidence = value;
        }

        /// <summary>
        /// Center of core fragment used for phenotyping.
        /// </summary>
        public Point CellCenter
        {
            get { return m_cellCenter; }
            set { m_cellCenter = value; }
        }

        /// <summary>
        /// Creates a new instance of a <see cref="PhenotypeResult"/>.
        /// </summary>
        /// <param name="sampleName">Name of sample containing the phenotyped cell.</param>
        /// <param name="cellId">Cell ID.</param>
        /// <param name="phenotype">Phenotype of cell.</param>
        /// <param name="confidence">Confidence of the phenotype prediction.</param>
        public PhenotypeResult(string sampleName, int cellId, Phenotype phenotype, float confidence)
        {
            SetSampleName(sampleName);
            SetCellId(cellId);
            // The centre starts empty and is set afterwards, because the constructor takes no
            // location.
            CellCenter = Point.Empty;
            SetPhenotype(phenotype);
            SetConfidence(confidence);
        }

        /// <summary>
        /// Updates the phenotpe used for the result.
        /// </summary>
        /// <param name="phenotype">New phenotyep to use for the result.</param>
        public void Update(Phenotype phenotype)
        {
            // Only the phenotype can be replaced after construction. The cell, sample and
            // confidence stay as they were.
            this.SetPhenotype(phenotype);
        }

        /// <summary>
        /// Produces a <see cref="String"/> representation of the phenotype.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            // Phenotype must not be null here, or building the string throws.
            return String.Format("ID:{0}, {1} ({2})", this.CellId,
                                                           this.Phenotype.Name,
                                                           this.Confidence);
        }

        /// <summary>
        /// Serializes the <see cref="PhenotypeResult"/> object.
        /// </summary>
        /// <param name="ser">Serializer object.</param>
        public virtual void Serialize(Serializer ser)
        {
            // The write order must match Deserialize: Sample, ID, Loc, Phenotype, Confidence.
            ser.Serialize(1, "Version");
            ser.Serialize(SampleName, "Sample");
            ser.Serialize(CellId, "ID");
            ser.Serialize(CellCenter, "Loc");
            // The full phenotype is stored inside each result, so after loading, every result
            // holds its own instance, matched to others by Id.
            ser.Serialize(Phenotype, "Phenotype");
            ser.Serialize(Confidence, "Confidence");
        }

        /// <summary>
        /// Deserializes the <see cref="PhenotypeResult"/> object.
        /// </summary>
        /// <param name="ser">Serializer object.</param>
        public virtual void Deserialize(Serializer ser)
        {
            int vers = ser.Deserialize<int>("Version");

            if (vers == 1)
            {
                SetSampleName(ser.Deserialize<string>("Sample"));
                SetCellId(ser.Deserialize<int>("ID"));
                CellCenter = ser.Deserialize<Point>("Loc");
                SetPhenotype(ser.Deserialize<Phenotype>("Phenotype"));
                SetConfidence(ser.Deserialize<float>("Confidence"));
            }
            else
                throw new ArgumentOutOfRangeException("PhenotypeObjectVersion", String.Format("Unknown serialization version {0}", vers));
        }
    }
}
