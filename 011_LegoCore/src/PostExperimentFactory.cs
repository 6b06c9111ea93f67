/*
 * Chooses how to build the post-experiment clean from the instrument's layout version and returns
 * one experiment per sample chamber.
 */
using Prinera.Fluidics;
using CodexOperations;
using System;

namespace Lego.Core
{
	public class PostExperimentFactory
	{
		private readonly IInstrument instrument;

		public PostExperimentFactory(IInstrument fludicsInstrument)
		{
			instrument = fludicsInstrument;
		}

		public (CodexExperiment, CodexExperiment) CreatePostExperimentClean()
		{
			switch (instrument.LayoutVersion)
			{
				// Layout 1 builds a single clean through the CODEX director and returns null as
				// the second item.
				case 1:
					{
						CodexDirector director = new CodexDirector();
						CodexExperimentBuilder codexBuilder = new CodexExperimentBuilder(instrument); 
						director.CodexBuilder = codexBuilder;
						director.BuildPostExperimentClean();

						return (codexBuilder.GetExperimentResult(), null);
					}
				// Layout 2 reuses one protein director with a separate builder per chamber,
				// swapping the builder before each build so each chamber gets its own clean.
				case 2:
					{
						ProteinDirector director = new ProteinDirector();
						ProteinExperimentBuilder codexBuilderA = new ProteinExperimentBuilder(instrument, instrument.SampleChamber);
						director.Builder = codexBuilderA;
						director.BuildPostExperimentClean();

						ProteinExperimentBuilder codexBuilderB = new ProteinExperimentBuilder(instrument, instrument.SampleChamber2);
						director.Builder = codexBuilderB;
						director.BuildPostExperimentClean();

						return (codexBuilderA.GetExperimentResult(), codexBuilderB.GetExperimentResult());
					}
				default:
					// Any other layout version throws ApplicationException.
					throw new ApplicationException("Cannot make post exp clean due to unsupported instrument layout version.");
			}
		}
	}
}
