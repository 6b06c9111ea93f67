using System.Collections.Generic;
using System.Linq;
using FenteRia;
using PelbeTor;

namespace Mango.Data
{
    /// <summary>
    /// A signal interrogator whose raw counts are turned into scaled counts by one factor per band.
    /// Derived classes supply the factors; they are taken once, when the reader is opened.
    /// </summary>
    public abstract class ScaledSignalInterrogator : SignalInterrogator
    {
        /// <summary>Raw-to-scaled count factor of each band.</summary>
        protected readonly double[] m_rawToScaledCountFactors;

        protected ScaledSignalInterrogator(PelbeTorReader reader, int cacheDepth = 16) : base(reader, cacheDepth)
        {
            m_rawToScaledCountFactors = GetScaleFactors().ToArray();
        }

        /// <summary>One factor per band (three for RGB files).</summary>
        protected abstract IEnumerable<double> GetScaleFactors();

        /// <summary>The signals at a slide position, in scaled counts.</summary>
        public double[] GetScaledPixelSignals(PointD samplePos, out bool[] saturated)
        {
            int[] raw = GetPixelSignals16(samplePos, out saturated, out bool[] aboveNominal);
            return raw.Select((v, i) => v * m_rawToScaledCountFactors[i]).ToArray();
        }
    }
}
