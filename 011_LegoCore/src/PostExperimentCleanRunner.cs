/*
 * Builds and runs the post-experiment fluidics clean for each sample position.
 * BuidCleanExperiments must be called first: it asks PostExperimentFactory for one clean per
 * position, and the run and run-time methods throw ApplicationException until the matching
 * experiment exists. Each run passes status and warning callbacks that tag messages with that
 * position's sample token before raising them through CyclerRunnerUtils.
 */
using Prinera.Fluidics;
using CodexOperations;
using Lego.Util;
using System;
using System.Threading;

namespace Lego.Core
{
	public class PostExperimentCleanRunner
	{
		private IInstrument instrument;
		private CodexExperiment cleanExperimentA = null;
		private CodexExperiment cleanExperimentB = null; // this will be null when backwards compatible

		public PostExperimentCleanRunner(IInstrument instrument)
		{
			this.instrument = instrument;
		}

		public void BuidCleanExperiments()
		{
			PostExperimentFactory factory = new PostExperimentFactory(instrument);

			(cleanExperimentA, cleanExperimentB) = factory.CreatePostExperimentClean();
		}

		public void RunSampleAClean(CancellationToken cancelToken)
		{
			ValidateSampleAExists();
			// Cancellation comes from the caller's token; status and warnings go out tagged with
			// the sample 1 token.
			CyclerRunnerUtils.RunFluidicsExperiment(cleanExperimentA, cancelToken, StatusFunc1, WarningFunc1);
		}

		public void RunSampleBClean(CancellationToken cancelToken)
		{
			// On layout version 1 instruments the factory returns no second clean, so this throws
			// even after building.
			ValidateSampleBExists();
			CyclerRunnerUtils.RunFluidicsExperiment(cleanExperimentB, cancelToken, StatusFunc2, WarningFunc2);
		}

		public int GetEstRunTimeSampleA()
		{
			ValidateSampleAExists();
			// Estimated run time in seconds, as reported by the built clean experiment.
			return cleanExperimentA.GetEstimatedRunTimeSec();
		}

		public int GetEstRunTimeSampleB()
		{
			ValidateSampleBExists();
			return cleanExperimentB.GetEstimatedRunTimeSec();
		}

		private void ValidateSampleAExists()
		{
			if (cleanExperimentA == null)
			{
				throw new ApplicationException("Cannot run sample A because it has not been built yet.");
			}
		}

		private void ValidateSampleBExists()
		{
			if (cleanExperimentB == null)
			{
				throw new ApplicationException("Cannot run sample B because it has not been built yet.");
			}
		}

		private void StatusFunc1(string s)
		{
			CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.Status, s, Lego.Util.LegoUtil.SAMPLE1_TOKEN);
		}

		private void StatusFunc2(string s)
		{
			CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.Status, s, Lego.Util.LegoUtil.SAMPLE2_TOKEN);
		}

		private void WarningFunc1(string s)
		{
			CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.Warning, s, Lego.Util.LegoUtil.SAMPLE1_TOKEN);
		}

		private void WarningFunc2(string s)
		{
			CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.Warning, s, Lego.Util.LegoUtil.SAMPLE2_TOKEN);
		}
	}
}
