/*
 * Collects fluidics tasks into a CodexExperiment that is bound to one instrument. Each Build call
 * appends one or more tasks in call order, so the order of calls is the order of tasks in the
 * experiment. Every task that moves liquid into the sample gets the sample chamber cached at
 * construction. GetExperimentResult hands over the collected experiment and starts a new, empty
 * one, so one builder can produce several experiments in turn.
 */
using Prinera.Fluidics;

namespace CodexOperations
{
	public class CodexExperimentBuilder : ICodexBuilder
	{

		#region Member Variables

		/// <summary>
		/// instance of CodexExperiment class
		/// </summary>
		private CodexExperiment m_codexExperiment;

		/// <summary>
		/// Read once from the instrument in the constructor and passed to every task that moves
		/// liquid into the sample.
		/// </summary>
		private SampleChamber m_sampleChamber;

		/// <summary>
		/// instance of Fluidics Hardware
		/// </summary>
		private IInstrument m_fluidicsInstrument;

		#endregion

		#region Constructors
		/// <summary>
		/// CodexExperimentBuilder constructor
		/// </summary>
		public CodexExperimentBuilder(IInstrument fluidicsInstrument)
		{
			// The instrument must be stored first, because both the next line and Reset read it
			// through FluidicsInstrument; a null instrument fails on the next line when
			// SampleChamber is read.
			SetFluidicsObjects(fluidicsInstrument);
			m_sampleChamber = FluidicsInstrument.SampleChamber;

			// Gives the builder an empty experiment, so Build methods can be called straight after
			// construction.
			Reset();
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// stores the Fluidics instrument used by the built tasks.
		/// </summary>
		private void SetFluidicsObjects(IInstrument fluidicsInstrument)
		{
			m_fluidicsInstrument = fluidicsInstrument;
		}

		#endregion Private Methods

		#region Public Methods/Properties
		/// <summary>
		/// Fluidics Instrument
		/// </summary>
		public IInstrument FluidicsInstrument
		{
			get { return m_fluidicsInstrument; }
		}

		public CodexExperiment GetExperimentResult()
		{
			// The reference is taken before Reset replaces the field, so the caller keeps the
			// filled experiment and the builder moves on to a fresh one.
			CodexExperiment result = m_codexExperiment;
			Reset();
			return result;
		}

		public void Reset()
		{
			// Tasks added since the last GetExperimentResult are dropped with the old experiment.
			m_codexExperiment = new CodexExperiment(FluidicsInstrument);

		}

		public void BuildZeroPump(string backfillBottleID)
		{
			m_codexExperiment.AddTask(new ZeroPumpToWasteTask(FluidicsInstrument, backfillBottleID));
		}

		public void BuildLinePrimer()
		{
			// The DMSO prime is added before the buffer rinse, which is meant to follow it.
			DMSOWasher dmsoWasher = new DMSOWasher(FluidicsInstrument, "DMSOWasher", "Primes all lines and prepares instrument for clean operations.", 4000);
			this.m_codexExperiment.AddTask(dmsoWasher);
			BufferWasher washer = new BufferWasher(FluidicsInstrument, "BufferWasher", "Rinses all lines after DMSO Prime.", 4000);
			this.m_codexExperiment.AddTask(washer);
		}

		public void BuildDMSONinetyMaker()
		{
			m_codexExperiment.AddTask(new DMSOMakerNinetyPercent(FluidicsInstrument, "DMSONinetyMaker", "Mix made for Line Primer method. Connection to reservoir required"));
		}

		public void BuildDMSOTwentyMaker()
		{
			m_codexExperiment.AddTask(new DMSOMakerTwentyPercent(FluidicsInstrument, "DMSOTwentyMaker", "Mix made for SampleLine Primer method. Connection to reservoir required"));
		}

		public void BuildIncubator(int waitSeconds)
		{
			m_codexExperiment.AddTask(new Incubate(FluidicsInstrument, waitSeconds));
		}

		public void BuildPrimeSampleLineWith20DMSO()
		{
			// B1 is the well that the DMSOMakerTwentyPercent task, added by BuildDMSOTwentyMaker,
			// fills with the 20% DMSO mix.
			Well cleanWell = FluidicsInstrument.ReservoirLeftB1;
			m_codexExperiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, "DMSOCleanUp", "", cleanWell, 2500, 2500, 1, m_sampleChamber));
		}

		public void BuildReporterDeliverer(Well plateWell)
		{
			m_codexExperiment.AddTask(new ReporterDeliverer(FluidicsInstrument, "ReporterDeliverer", "Delivers selected reporter to sample", plateWell, 220, m_sampleChamber));
		}

		public void BuildWashSampleWith20DMSO(bool firstCycle)
		{
			// Washes the sample with the 20% DMSO mix in reservoir B1; the first cycle uses more.
			int volumeUl = firstCycle ? 800 : 500;
			m_codexExperiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, "DMSOWash", "", FluidicsInstrument.ReservoirLeftB1, volumeUl, volumeUl, 1, m_sampleChamber));
		}

		public void BuildWashSampleWithBuffer()
		{
			m_codexExperiment.AddTask(new TransferBufferToSample(FluidicsInstrument, "StringentWash", "", 2500, m_sampleChamber));
		}
		/// <summary>
		/// Build Dehybridization
		/// </summary>
		public void BuildDehybridization()
		{
			// Each of the two passes adds six tasks, 12 in all: two transfers from B2, a 60-second
			// incubation, a 1500 ul buffer wash, then two transfers from B1.
			int dehybridizationCycles = 2;
			for (int cycles = 0; cycles < dehybridizationCycles; cycles++)
			{
				// B2 is the well that DMSOMakerNinetyPercent fills with DMSO and buffer.
				Well dmsoBuffer = FluidicsInstrument.ReservoirLeftB2;
				m_codexExperiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, "DMSOTransfer", "", dmsoBuffer, 520, 520, 1, m_sampleChamber));
				m_codexExperiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, "PDRSTransfer", "", dmsoBuffer, 1000, 200, 5, m_sampleChamber));
				m_codexExperiment.AddTask(new Incubate(FluidicsInstrument, 60));
				m_codexExperiment.AddTask(new TransferBufferToSample(FluidicsInstrument, "StringentWash", "", 1500, m_sampleChamber));
				Well stringentBuffer = FluidicsInstrument.ReservoirLeftB1;
				m_codexExperiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, "DMSOTransfer", "", stringentBuffer, 520, 520, 1, m_sampleChamber));
				m_codexExperiment.AddTask(new TransferReservoirToSample(FluidicsInstrument, "StringentTransfer", "", stringentBuffer, 1000, 1000, 1, m_sampleChamber));
			}
		}

		public void BuildEmptyReservoirs(int volumeUlRes1 = 5000, int volumeUlRes2 = 5000)
		{
			// Both volumes are checked before any task is added, so a bad second volume throws
			// with the experiment left unchanged. Zero and MAX_PUMP_VOLUME_UL are both accepted.
			if (volumeUlRes1 < 0 ||
				volumeUlRes1 > Prinera.Fluidics.Instrument.MAX_PUMP_VOLUME_UL) ThrowReservoirVolumeException();

			if (volumeUlRes2 < 0 ||
				volumeUlRes2 > Prinera.Fluidics.Instrument.MAX_PUMP_VOLUME_UL) ThrowReservoirVolumeException();

			Well wellOne = FluidicsInstrument.ReservoirLeftB1;
			ReservoirWithdrawer resw = new ReservoirWithdrawer(FluidicsInstrument, "EmptyReservoir1",
				 string.Format("Withdraw {0} {1} to reservoir position 1", volumeUlRes1, CavroPumpUtils.MicroliterString),
				wellOne, volumeUlRes1);
			// Position 1 is emptied before position 2.
			m_codexExperiment.AddTask(resw);

			Well wellTwo = FluidicsInstrument.ReservoirLeftB2;
			resw = new ReservoirWithdrawer(FluidicsInstrument, "EmptyReservoir2",
				 string.Format("Withdraw {0} {1} to reservoir position 2", volumeUlRes2, CavroPumpUtils.MicroliterString),
				wellTwo, volumeUlRes2);
			m_codexExperiment.AddTask(resw);
		}

		/// <summary>
		/// Shared by both range checks in BuildEmptyReservoirs; the message names the pump limit
		/// and its unit.
		/// </summary>
		private void ThrowReservoirVolumeException()
		{
			throw new System.ArgumentException("Reservoir volume must be greater than 0 " +
						  string.Format("and less than {0} {1}", Instrument.MAX_PUMP_VOLUME_UL, CavroPumpUtils.MicroliterString));
		}

		public void BuildPreventSyphoning()
		{
			// The pump is first zeroed using the buffer bottle's ID, and then 2500 ul of buffer is
			// moved to the sample.
			m_codexExperiment.AddTask(new ZeroPumpToWasteTask(FluidicsInstrument, FluidicsInstrument.BufferBottle.ID));
			m_codexExperiment.AddTask(new TransferBufferToSample(FluidicsInstrument, "TissueBufferWash", "", 2500, m_sampleChamber));
		}

		public void BuildWashCannula()
		{
			m_codexExperiment.AddTask(new TransferWaterToWastePort(FluidicsInstrument,
				"DeionizedWaterWash", "", 5000, 3));
		}

		public void BuildWashCarrier()
		{
			m_codexExperiment.AddTask(new TransferWaterToSample(FluidicsInstrument,
				"WasherWater", "", 5000, 3, m_sampleChamber));
		}

		public void BuildEmptyReservoir(Well reservoirWell, int volumeUl = 5000)
		{
			// The well is accepted only if its Name contains "Reservoir"; string.Contains compares
			// case-sensitively, and a null well throws before this check can run.
			if (!reservoirWell.Name.Contains("Reservoir"))
			{
				throw new System.ArgumentException("'reservoirWell' must be a reservoir position",
					"reservoirWell");
			}

			// The task name is "EmptyReservoir" followed by the well's DisplayName, so each
			// position gets its own name.
			var resw = new ReservoirWithdrawer(FluidicsInstrument, "EmptyReservoir" + reservoirWell.DisplayName,
				 string.Format("Withdraw {0} {1} to {2}", volumeUl,
				CavroPumpUtils.MicroliterString, reservoirWell.DisplayName), reservoirWell, volumeUl);
			m_codexExperiment.AddTask(resw);
		}

		public void BuildClearTissueRobotTime()
		{
			m_codexExperiment.AddTask(new RobotClearTissueTime(FluidicsInstrument));
		}

		public void BuildHybridizationRobotTime()
		{
			m_codexExperiment.AddTask(new RobotHybTime(FluidicsInstrument));
		}

		public void BuildDeHybridizationRobotTime()
		{
			m_codexExperiment.AddTask(new RobotDehybTime(FluidicsInstrument));
		}

		public void BuildNewsAndDetails(string newsMsg = "", string detailsMsg = "", string operationMsg = "")
		{
			// All three messages default to empty strings when they are omitted.
			m_codexExperiment.AddTask(new NewsAndDetailsTask(FluidicsInstrument, newsMsg, detailsMsg, operationMsg));
		}

		#endregion Public Methods
	}
}
