/*
 * Completes the fluorescence reference model by reporting the Fluorescence reference type, taking
 * objectives from the scanner's fluorescent reference list and filters from FiltersHelper, which
 * the base class combines into its legal pairs.
 */
using Lego.Acquisition;
using Lego.Data;
using Mango.Data;
using System.Collections.Generic;

namespace Lego.Core
{
    public class FluorescenceReferenceModel : FluorescenceBaseReferenceModel
    {
        public FluorescenceReferenceModel(ILegoSlideScanner scanner, bool secretMode)
            : base(scanner, secretMode)
        {
        }
        public override ReferenceType ReferenceTypeOf => ReferenceType.Fluorescence;
        protected override IEnumerable<Objective> Objectives => DataUtilities.FluorescentReferenceObjectives(this.Scanner);
        protected override IEnumerable<ExcitedFilterPair> Filters => FiltersHelper.GetSlideFiltersBasedOnIsScantrex;
    }
}
