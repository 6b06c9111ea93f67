/*
 * Carries what a run needs for up to two samples, copied from a LoadExperimentModel. Whether each
 * sample is used depends only on its settings' IsExperimentLoaded flag. The two list builders
 * return the description and settings of each used sample, in sample order.
 */
#region using ...

using System.Collections.Generic;

#endregion using ...

namespace Lego.Core
{
    public class RunExperimentDto
    {
        CodexTaskFullExperiment _sample1FullExperiment;
        CodexTaskFullExperiment _sample2FullExperiment;
        FluidicsOnlyExperiment _sample1FluidicsOnlyExperiment;
        FluidicsOnlyExperiment _sample2FluidicsOnlyExperiment;
        SampleSettings _sample1Settings;
        SampleSettings _sample2Settings;
        string _emailAddress;

        /// <summary>
        /// Copies the fluidics-only experiments, settings and email address. The full experiments
        /// are not copied and stay null until set through their public setters.
        /// </summary>
        public RunExperimentDto(LoadExperimentModel loadExperimentModel)
        {
            Sample1FluidicsOnlyExperiment = loadExperimentModel.Sample1FluidicsOnlyExperiment;
            Sample2FluidicsOnlyExperiment = loadExperimentModel.Sample2FluidicsOnlyExperiment;
            Sample1Settings = loadExperimentModel.Sample1Settings;
            Sample2Settings = loadExperimentModel.Sample2Settings;
            EmailAddress = loadExperimentModel.EmailAddress;
        }

        public CodexTaskFullExperiment Sample1FullExperiment { get => _sample1FullExperiment; set => _sample1FullExperiment = value; }
        public CodexTaskFullExperiment Sample2FullExperiment { get => _sample2FullExperiment; set => _sample2FullExperiment = value; }
        public FluidicsOnlyExperiment Sample1FluidicsOnlyExperiment { get => _sample1FluidicsOnlyExperiment; private set => _sample1FluidicsOnlyExperiment = value; }
        public FluidicsOnlyExperiment Sample2FluidicsOnlyExperiment { get => _sample2FluidicsOnlyExperiment; private set => _sample2FluidicsOnlyExperiment = value; }
        public SampleSettings Sample1Settings { get => _sample1Settings; private set => _sample1Settings = value; }
        public SampleSettings Sample2Settings { get => _sample2Settings; private set => _sample2Settings = value; }
        public string EmailAddress { get => _emailAddress; private set => _emailAddress = value; }

        /// <summary>
        /// Sample1Settings and Sample2Settings must be non-null, since every usage flag and both
        /// list builders read IsExperimentLoaded from them.
        /// </summary>
        public bool UsingSample1 => this.Sample1Settings.IsExperimentLoaded;

        public bool UsingSample2 => this.Sample2Settings.IsExperimentLoaded;

        public bool UsingOnlySample1 => UsingSample1 && !UsingSample2;

        public bool UsingOnlySample2 => !UsingSample1 && UsingSample2;

        /// <summary>
        /// Exactly one of UsingOnlySample1, UsingOnlySample2, UsingBothSamples is true when any
        /// sample is loaded; none is true when neither is.
        /// </summary>
        public bool UsingBothSamples => UsingSample1 && UsingSample2;

        /// <summary>
        /// Returns an empty list when neither sample is loaded; with both loaded, sample 1's
        /// description comes first.
        /// </summary>
        public List<ExperimentDescription> GetExperimentDescriptionList()
        {
            List<ExperimentDescription> experimentDescriptions = new List<ExperimentDescription>();
            if (UsingSample1)
                experimentDescriptions.Add(Sample1Settings.ExpDescription);
            if (UsingSample2)
                experimentDescriptions.Add(Sample2Settings.ExpDescription);

            return experimentDescriptions;
        }

        /// <summary>
        /// Pairs each used sample's description with its saturation protection type, in sample
        /// order; empty when nothing is loaded.
        /// </summary>
        public List<ExperimentSettings> GetExperimentSettingsList()
        {
            List<ExperimentSettings> experimentSettings = new List<ExperimentSettings>();
            if (UsingSample1)
                experimentSettings.Add(new ExperimentSettings(Sample1Settings.ExpDescription, Sample1Settings.SaturationProtectionType));
            if (UsingSample2)
                experimentSettings.Add(new ExperimentSettings(Sample2Settings.ExpDescription, Sample2Settings.SaturationProtectionType));

            return experimentSettings;
        }
    }
}
