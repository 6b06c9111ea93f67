/*
 * Builds the clear-tissue experiments for the fluidics instrument, choosing the builder family by
 * its carrier layout version. The result always holds two slots, one per sample chamber, and a
 * slot not built is null.
 */
using Prinera.Fluidics;
using CodexOperations;
using System;

namespace Lego.Core
{
    public class ClearTissueFactory
    {
        private readonly IInstrument _fluidicsInstrument;

        public ClearTissueFactory(IInstrument fludicsInstrument)
        {
            _fluidicsInstrument = fludicsInstrument;
        }

        public (CodexExperiment, CodexExperiment) CreateClearTissue(bool buildSample1, bool buildSample2)
        {
            switch (_fluidicsInstrument.LayoutVersion)
            {
                // Layout 1 builds a single experiment and ignores both flags. The second slot is
                // always null.
                case 1:
                {
                    var codexDirector = new CodexDirector();
                    var builder = new CodexExperimentBuilder(_fluidicsInstrument);
                    codexDirector.CodexBuilder = builder;
                    codexDirector.BuildClearTissueStandalone();

                    return (builder.GetExperimentResult(), null);
                }
                case 2:
                {
                    // One director is reused for both samples. Its Builder is swapped before each
                    // build, so each build writes to the builder for its own chamber.
                    var codexDirector = new ProteinDirector();

                    ProteinExperimentBuilder sample1Builder = null;
                    ProteinExperimentBuilder sample2Builder = null;
                    if (buildSample1)
                    {
                        sample1Builder = new ProteinExperimentBuilder(_fluidicsInstrument, _fluidicsInstrument.SampleChamber);
                        codexDirector.Builder = sample1Builder;
                        codexDirector.BuildClearTissueStandalone();
                    }

                    if (buildSample2)
                    {
                        sample2Builder = new ProteinExperimentBuilder(_fluidicsInstrument, _fluidicsInstrument.SampleChamber2);
                        codexDirector.Builder = sample2Builder;
                        codexDirector.BuildClearTissueStandalone();
                    }

                    // Example: buildSample1 false and buildSample2 true gives (null, the
                    // SampleChamber2 experiment). Both flags false gives (null, null).
                    return (sample1Builder?.GetExperimentResult(), sample2Builder?.GetExperimentResult());
                }
                // Any layout version other than 1 or 2 throws, so callers never receive a partly
                // built pair.
                default:
                    throw new ApplicationException($"Carrier Layout Version {_fluidicsInstrument.LayoutVersion} not supported");
            }
        }
    }
}
