/*
 * Specializes the fluorescence reference model for PhenoCycler: it reports that reference type
 * and, through its overrides, supplies the scanner-specific reference objectives and the CODEX
 * filter set.
 */
using Lego.Data;
using Mango.Data;
using Dralaren.Acquisition;
using System.Collections.Generic;

namespace Lego.Core
{
	public class PhenoCyclerReferenceModel : FluorescenceBaseReferenceModel
	{
		public PhenoCyclerReferenceModel(Lego.Acquisition.ILegoSlideScanner scanner, bool secretMode)
			: base(scanner, secretMode)
		{
		}

		public override ReferenceType ReferenceTypeOf => ReferenceType.PhenoCycler;

		protected override IEnumerable<Objective> Objectives => DataUtilities.PhenoCyclerReferenceObjectives(Scanner);

		protected override IEnumerable<ExcitedFilterPair> Filters => FiltersHelper.CodexFilters;
	}
}
