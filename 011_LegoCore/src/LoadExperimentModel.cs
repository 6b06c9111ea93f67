/*
 * Holds the experiment state for two sample cells and checks a chosen experiment design against
 * the scanner hardware before accepting it. The constructor registers one SampleValidator per cell
 * in a PhenoCyclerScanValidator. Settings, sample names and the email address are all read and
 * written through that validator. SetExperimentPath runs two hardware checks, then loads the
 * description and passes the settings and the estimated waste to the validator. Name and email
 * changes in the validator are relayed as ValidationChangedEvent until Dispose unhooks them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinera.Fluidics;

using Scanner.Data;

using Lego.Acquisition;

using FenteRia;
using Lego.Data;
using Lego.Util;
using Mango.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using Dralaren.Acquisition;


namespace Lego.Core
{
	public class LoadExperimentModel : ObservableObject, IDisposable
	{
        /// <summary>
        /// Not readonly because Dispose sets it to null, so any member that goes through the
        /// validator after Dispose throws NullReferenceException.
        /// </summary>
        private PhenoCyclerScanValidator m_phenoCyclerScanValidator;
        private readonly ILegoSlideScanner m_slideScanner;
        private readonly IInstrument m_instrument;

        public event Action ValidationChangedEvent;
        /// <summary>
        /// Replaced on each BuildFluidicsOnlyExperiments call, and null while no experiment is
        /// loaded for that cell.
        /// </summary>
        public FluidicsOnlyExperiment Sample1FluidicsOnlyExperiment { get; internal set; }
        public FluidicsOnlyExperiment Sample2FluidicsOnlyExperiment { get; internal set; }
        public LoadExperimentModel(ILegoSlideScanner scanner, IInstrument instrument)
        {
            m_slideScanner = scanner;
            m_instrument = instrument;

            var archiveRootPath = ConfigHelperBase.ArchiveRoot;

            m_phenoCyclerScanValidator = new PhenoCyclerScanValidator();
            m_phenoCyclerScanValidator.SetValidator(new SampleValidator(archiveRootPath, SampleCell.Sample1));
            m_phenoCyclerScanValidator.SetValidator(new SampleValidator(archiveRootPath, SampleCell.Sample2));

            // These assignments go through the property setters, which look up the validators with
            // GetValidator, so they must come after the two SetValidator calls above.
            Sample1Settings = new SampleSettings(SampleCell.Sample1);
            Sample2Settings = new SampleSettings(SampleCell.Sample2);

            m_phenoCyclerScanValidator.SampleNameChangedEvent += OnValidatorChanged;
            m_phenoCyclerScanValidator.EmailChangedEvent += OnValidatorChanged;
        }

        /// <summary>
        /// Read live from the instrument; GetFluidicsExperimentForSampleSetting supports layout 1
        /// only for Sample1, and layout 2 for both cells.
        /// </summary>
        public int HWLayoutVersion => m_instrument.LayoutVersion;

        public SampleSettings Sample1Settings
        {
            get { return m_phenoCyclerScanValidator.GetValidator(SampleCell.Sample1).Settings; }
            set { m_phenoCyclerScanValidator.GetValidator(SampleCell.Sample1).Settings = value; }
        }

        public SampleSettings Sample2Settings
        {
            get { return m_phenoCyclerScanValidator.GetValidator(SampleCell.Sample2).Settings; }
            set { m_phenoCyclerScanValidator.GetValidator(SampleCell.Sample2).Settings = value; }
        }

        public bool HasObjective20xLWD
        {
            // True when the scope reports an objective named "20xLWD"; a ConfigurationException
            // from the lookup is logged and rethrown, not turned into false.
            get { return GetObjective20xLWD() != null; }
        }

        /// <summary>
        /// Validation message that must be generated and sent back to the UI
        /// </summary>
        public string ErrorMessage => m_phenoCyclerScanValidator.ErrorMessage;

        /// <summary>
        /// Get or set the email address
        /// </summary>
        public string EmailAddress
        {
            get { return m_phenoCyclerScanValidator.Email; }
            set { m_phenoCyclerScanValidator.Email = value; }
        }

        public void ConnectInstrument()
        {
            try
            {
                LegoUtil.ConnectInstrumentIfNotConnected(m_instrument);
            }
            catch (Exception ex)
            {
                Log.TraceError("Exception in check instrument", ex);
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        public void UpdateSampleName(SampleCell sampleId, string sampleName)
        {
            // Only Sample1 and Sample2 are accepted; any other value throws ArgumentException and
            // changes nothing.
            if (sampleId == SampleCell.Sample1)
            {
                m_phenoCyclerScanValidator.GetValidator(SampleCell.Sample1).SampleName = sampleName;
            }
            else if (sampleId == SampleCell.Sample2)
            {
                m_phenoCyclerScanValidator.GetValidator(SampleCell.Sample2).SampleName = sampleName;
            }
            else
            {
                throw new ArgumentException($"Invalid sampleId {sampleId}");
            }
        }

        public void ClearExperiment(SampleCell sampleId)
        {
            string studyName, experimentName;

            // The study and experiment names are read before the description is reset, so the log
            // line below can still name the unloaded file. The waste is passed as 0 because no
            // experiment is left in the cell.
            switch (sampleId)
            {
                case SampleCell.Sample1:
                    // Extract experiment name and study information from prior experiment
                    studyName = Sample1Settings.StudyName;
                    experimentName = Sample1Settings.ExperimentName;

                    // Clear experiment description
                    Sample1Settings.SetExperimentDescription(null, false);
                    m_phenoCyclerScanValidator.SetExperimentSettings(sampleId, Sample1Settings, 0);
                    break;

                case SampleCell.Sample2:
                    // Extract experiment name and study information from prior experiment
                    studyName = Sample2Settings.StudyName;
                    experimentName = Sample2Settings.ExperimentName;
                    
                    // Clear experiment description
                    Sample2Settings.SetExperimentDescription(null, false);
                    m_phenoCyclerScanValidator.SetExperimentSettings(sampleId, Sample2Settings, 0);
                    break;

                default:
                    throw new ArgumentException($"Invalid sampleId {sampleId}");
            }

            // Log info about unloaded experiment
            // NOTE: This is done at info, not warning.
            if (!String.IsNullOrEmpty(experimentName))
            {
                Log.TraceInformation($"Clearing experiment {Path.Combine(ConfigHelperBase.ArchiveRoot, studyName, experimentName + LegoUtil.EXPERIMENT_DESIGN_EXTENSION)} from {sampleId}");
            }
        }

        /// <summary>
        /// Sets the experiment path. Experiment must be set prior to set archive path since experiment name used as directory name
        /// </summary>
        /// <param name="sampleId"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public void SetExperimentPath(SampleCell sampleId, string path, out MessageForUserDto dto, bool isRna12 = false)
        {
            // If either check fails, dto carries the user message and the cell's settings are left
            // untouched; on success dto stays null. isRna12 applies only to Sample2, and Sample1
            // always passes false.
            try
            {
                dto = null;
                var experimentInfo = string.Empty;
                // The design is parsed here only for the two checks; SetExperimentDescription
                // loads the path again into the cell's settings.
                var experimentDesignInfo = new ExperimentDescription(path);

                // info is empty if the experiment design file name has the correct fluor name for the experiment design
                if (!CheckExperimentDesignFileName(experimentDesignInfo, out experimentInfo))
                {
                    dto = new MessageForUserDto("Experiment design file could not be loaded:\n" + experimentInfo, "Invalid experiment file");
                    return;
                }

                var filterInfo = string.Empty;
                if (!CheckExperimentDesignAgainstHardwareFilters(experimentDesignInfo, out filterInfo))
                {
                    dto = new MessageForUserDto("Filter setup does not contain this experiment's required filters:\n" + filterInfo, "Experiment requires unavailable filter(s)");
                    return;
                }

                // experiment description - this is purposely called before setting the archive root 
                // since the default archive root rule depends on the experiment being set.  This is 
                // important in the scenario where this is a documented task and the file changes by being moved
                // to the default archive root directory
                switch (sampleId)
                {
                    case SampleCell.Sample1:
                        Sample1Settings.SetExperimentDescription(path, false);
                        // The waste must be computed after SetExperimentDescription, because
                        // GetWasteForExperiment rebuilds the fluidics experiments from the current
                        // settings. If the new description were not set yet, the waste would come
                        // from the old experiment, or fail on a null experiment.
                        m_phenoCyclerScanValidator.SetExperimentSettings(sampleId, Sample1Settings, GetWasteForExperiment(sampleId));
                        break;

                    case SampleCell.Sample2:
                        Sample2Settings.SetExperimentDescription(path, isRna12);
                        m_phenoCyclerScanValidator.SetExperimentSettings(sampleId, Sample2Settings, GetWasteForExperiment(sampleId));
                        break;

                    default:
                        throw new ArgumentException($"Invalid sampleId {sampleId}");
                }

                // The study of the cell just loaded is saved to configuration as the last selected
                // study.
                ConfigHelperBase.LastSelectedStudy = (sampleId == SampleCell.Sample1) ? Sample1Settings.StudyName : Sample2Settings.StudyName;
                Log.TraceInformation($"SetExperimentPath: Update experiment file {path} to {sampleId}");
            }
            catch (Exception ex)
            {
                string message = $"Update experiment design failed for {path} to {sampleId}";

                // Log base error and throw new with incorporated message
                Log.TraceError(message, ex);
                // Every failure, including ArgumentException for a bad sampleId and errors from
                // the checks, is rethrown as a plain Exception holding the context and the inner
                // message only. The original type and stack survive only in the log.
                throw new Exception($"{message}, {ex.Message}");
            }
        }

        /// <summary>
        /// Rebuilds the experiments for both cells, not just the one asked for, then returns the
        /// waste in millilitres for the requested cell. This throws NullReferenceException if that
        /// cell has no loaded experiment, because its built experiment is null.
        /// </summary>
        internal double GetWasteForExperiment(SampleCell sampleCell)
        {
            BuildFluidicsOnlyExperiments();
            return sampleCell == SampleCell.Sample1 ? Sample1FluidicsOnlyExperiment.GetWasteMlProduced() : Sample2FluidicsOnlyExperiment.GetWasteMlProduced();
        }

        public void BuildFluidicsOnlyExperiments()
        {
            // Can throw ApplicationException for an unsupported layout, but only for a cell whose
            // experiment is loaded.
            Sample1FluidicsOnlyExperiment = GetFluidicsExperimentForSampleSetting(Sample1Settings);
            Sample2FluidicsOnlyExperiment = GetFluidicsExperimentForSampleSetting(Sample2Settings);
        }

        private FluidicsOnlyExperiment GetFluidicsExperimentForSampleSetting(SampleSettings sampleSetting)
        {
            if (!sampleSetting.IsExperimentLoaded)
            {
                return null;
            }

            // Sample1 uses the first chamber; any other cell uses SampleChamber2.
            SampleChamber chamber = (sampleSetting.SampleId == SampleCell.Sample1) ? m_instrument.SampleChamber : m_instrument.SampleChamber2;
            int layout = m_instrument.LayoutVersion;
            FluidicsOnlyMaker maker = null;
            // Examples of the maker chosen: layout 1 with Sample1 gives the V1 maker. Layout 2
            // gives the RNA maker when IsRNA is set, and the V2 maker otherwise. Layout 1 with
            // Sample2, or layout 3, throws before any maker is created.
            if (layout == 1 && sampleSetting.SampleId == SampleCell.Sample1)
            {
                maker = new CodexV1FluidicsMaker(m_instrument, chamber, sampleSetting.ExpDescription);
            }
            else if (layout == 2)
            {
                if (sampleSetting.IsRNA)
                {
                    maker = new AcdRnaFluidicsMaker(m_instrument, chamber, sampleSetting.ExpDescription);
                }
                else
                {
                    maker = new CodexV2FluidicsMaker(m_instrument, chamber, sampleSetting.ExpDescription);
                }
            }
            else
            {
                throw new ApplicationException("Unknown Layout.");
            }

            return maker.CreateExperiment();
        }


        public bool SendTestEmail()
        {
            try
            {
                // Sends to a single recipient, the current EmailAddress, and returns whatever
                // SendTest reports; exceptions are logged and rethrown unchanged.
                var sender = new EmailSender(new List<string> { EmailAddress }, LegoUtil.FUSION_BRAND_NAME);
                return sender.SendTest();
            }
            catch (Exception ex)
            {
                Log.TraceError("Exception in SendTestEmail call to EmailSender:", ex);
                throw;
            }
        }

        public void Dispose()
        {
            // Unhooking stops the validator from holding this model through its event handlers.
            m_phenoCyclerScanValidator.SampleNameChangedEvent -= OnValidatorChanged;
            m_phenoCyclerScanValidator.EmailChangedEvent -= OnValidatorChanged;
            m_phenoCyclerScanValidator = null;
        }


        private Objective GetObjective20xLWD()
        {
            try
            {
                return m_slideScanner.ScopeInfo.GetObjectiveByName("20xLWD");
            }
            catch (ConfigurationException ex)
            {
                Log.TraceError("Exception in CheckForWrongObjective", ex);
                throw;
            }
        }

        private bool CheckExperimentDesignFileName(ExperimentDescription experimentDesignInfo, out string badFluors)
        {
            // Gathers the distinct marker names from the keys of every marker table row. Each
            // marker passes if its excited band equals some band name of any scope excitation
            // filter. For example, with markers A, B and C where only B has no matching band,
            // badFluors names B and the method returns false.
            var observedMarkers = experimentDesignInfo.MarkerTable.SelectMany(m => m.Keys).Distinct();
            var filters = m_slideScanner.ScopeInfo.Filters.Select(f => f.ExcitationFilter);
            var errorMessage = new List<string>();
            foreach (var marker in observedMarkers)
            {
                // filters is a lazy query, so the scope's filter list is enumerated again for each
                // marker.
                if (!filters.SelectMany(e => e.BandNames).Any(b => b == ChannelNameUtilities.GetExcitedFilterPair(m_slideScanner, marker).ExcitedBand))
                {
                    errorMessage.Add(marker);
                }
            }

            badFluors = StringUtil.ConcatenateEnglish(errorMessage);
            return !errorMessage.Any();
        }
        private bool CheckExperimentDesignAgainstHardwareFilters(ExperimentDescription ed, out string filterInfo)
        {
            // Checks every reference objective against every marker's filter pair; for example, 2
            // objectives and 3 markers give 6 lookups. Each missing reference adds a line of the
            // form "band at name objective.", and any entry makes the method return false.
            var requiredMarkers = ed.MarkerTable.SelectMany(m => m.Keys).Distinct();
            var missingFiltersMsg = new List<string>();
            var  excitedFilterPairs = new List<ExcitedFilterPair>();

            foreach(var marker in requiredMarkers)
            {
                excitedFilterPairs.Add(ChannelNameUtilities.GetExcitedFilterPair(m_slideScanner, marker));
            }

            List<Objective> objectives = DataUtilities.PhenoCyclerReferenceObjectives(m_slideScanner).ToList();

            var filters = m_slideScanner.FluorescenceReferenceStore;

            missingFiltersMsg = new List<string>();

            foreach (Objective objective in objectives)
            {
                foreach(var excitedFilterPair in excitedFilterPairs)
                {
                    if (!filters.ContainsReferenceFor(objective, excitedFilterPair, false))
                    {
                        missingFiltersMsg.Add($"{excitedFilterPair.ExcitedBand} at {objective.Name} objective.");
                    }
                }
            }

            filterInfo = StringUtil.ConcatenateEnglish(missingFiltersMsg);
            return !missingFiltersMsg.Any();
        }

        /// <summary>
        /// The sample name argument is dropped, so listeners only learn that something changed and
        /// must read ErrorMessage or the settings again themselves.
        /// </summary>
        private void OnValidatorChanged(string sampleName)
        {
            ValidationChangedEvent?.Invoke();
        }
    }
}
