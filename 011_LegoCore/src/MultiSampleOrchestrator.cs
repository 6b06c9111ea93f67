/*
 * Runs one or two sample experiments together. It builds paired task groups from both experiments
 * and copies each supplied experiment's description file into that experiment's scan folder. It
 * then hands the groups to a runner that executes them in parallel under the shared cancellation
 * source, and returns the runner's status. The task groups are built before the copying, and a
 * copy failure throws before any task runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Prinera.Fluidics;
using FenteRia;
using Mango.Data;
using Scanner.Data;

namespace Lego.Core
{
    public class MultiSampleOrchestrator
    {
        private CancellationTokenSource m_cancelTokenSource;

        private IInstrument m_instrument;

        private readonly string m_sample1Name;

        private readonly string m_sample2Name;

        private EmailSender m_emailSender;

        public MultiSampleOrchestrator(IInstrument instrument, string sample1Name, string sample2Name,
            EmailSender emailSender, CancellationTokenSource cancelToken)
        {
            m_instrument = instrument;
            m_sample1Name = sample1Name;
            m_sample2Name = sample2Name;
            m_emailSender = emailSender;
            m_cancelTokenSource = cancelToken;
        }

        public RunStatus RunExperiments(CodexTaskFullExperiment sample1FullExperiment,
            CodexTaskFullExperiment sample2FullExperiment)
        {
            MultiSampleTaskGroupMaker multiSampleTaskGroupMaker = new MultiSampleTaskGroupMaker(m_instrument,
                sample1FullExperiment, m_sample1Name, sample2FullExperiment, m_sample2Name, m_emailSender);

            List<MultiSampleTaskGroup> taskGroups = multiSampleTaskGroupMaker.BuildTaskGroups();
            // Either experiment may be null; only the supplied ones get their description copied.
            if (sample1FullExperiment != null)
            {
                CopyExperimentDescriptionToScanFolder(sample1FullExperiment);
            }

            if (sample2FullExperiment != null)
            {
                CopyExperimentDescriptionToScanFolder(sample2FullExperiment);
            }

            MultiSampleTaskRunner multiSampleTaskRunner = new MultiSampleTaskRunner(m_emailSender);
            multiSampleTaskRunner.RunTasksInParallel(taskGroups, m_cancelTokenSource);
            return multiSampleTaskRunner.ProcessingStatus;
        }

        private void CopyExperimentDescriptionToScanFolder(CodexTaskFullExperiment experiment)
        {
            string descriptionPath = experiment.ExperimentDescription.Path;
            // This check sits outside the try, so a missing file surfaces as FileNotFoundException
            // rather than the wrapped IOException.
            if (!File.Exists(descriptionPath))
            {
                throw new FileNotFoundException(Resources.MultiSampleExptMissingExpDescPath, descriptionPath);
            }

            try
            {
                string destinationPath = Path.Combine(experiment.ScanFolder, Path.GetFileName(descriptionPath));
                DirectoryUtils.ValidateFolder(experiment.ScanFolder);
                // File.Copy without overwrite fails if the destination already exists, and that
                // failure lands in the catch below.
                File.Copy(descriptionPath, destinationPath);
            }
            catch (Exception ex)
            {
                // The log keeps the original exception, while the thrown IOException carries only
                // the two paths.
                Log.TraceError(
                    "Failed to copy Experience Description File: {0} to ScanFolder: {1}. Exception: {2}",
                    descriptionPath, experiment.ScanFolder, ex);
                throw new IOException(string.Format(Resources.MultiSampleExptCouldNotCopyExperimentDescriptionToScanFolder,
                    descriptionPath, experiment.ScanFolder));
            }
        }
    }
}
