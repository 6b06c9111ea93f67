using Mango.Data;
using System.Collections.Generic;
using System.Linq;

namespace Scanner.Data
{
    /// <summary>
    /// A named set of spectral segments with their exposure times (e.g. a protocol's MSI bands).
    /// </summary>
    public class ExposuresSpecification
    {
        public ExposuresSpecification(string name, IEnumerable<SpectralSegmentBasis> bands)
        {
            Name = name;
            Bands = bands.ToArray();
        }

        public string Name { get; }

        public SpectralSegmentBasis[] Bands { get; }
    }
}
