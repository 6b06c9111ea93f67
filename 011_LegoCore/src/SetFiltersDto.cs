/*
 * Carries two spectral segment basis sequences between layers: the filters available and the scan
 * filters, both set once by the constructor and read-only afterwards.
 */
using Mango.Data;
using System.Collections.Generic;
using Lego.Util;
using FenteRia;
using Scanner.Data;

namespace Lego.Core
{
    public class SetFiltersDto
    {
        public SetFiltersDto(IEnumerable<SpectralSegmentBasis> available, IEnumerable<SpectralSegmentBasis> scanFilters)
        {
            AvailableFilters = available;
            ScanFilters = scanFilters;
        }

        public IEnumerable<SpectralSegmentBasis> AvailableFilters { get; private set; }
        public IEnumerable<SpectralSegmentBasis> ScanFilters { get; private set; }
    }
}
