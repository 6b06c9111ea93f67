using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace CodexOperations
{
	[MangoSerialization(SerializeAs = "DMSOMakerTwentyPercent")]
	public class DMSOMakerTwentyPercent :
		AbstractFluidicsTask
	{
		#region Member Variables
		/// <summary>
		/// this holds the list of tasks required to produce the DMSO mixture.
		/// </summary>
		private List<AbstractFluidicsTask> m_taskList = new List<AbstractFluidicsTask>();
		#endregion

		/// <summary>
		/// constructor for DMSOMakerTwentyPercent: 4160 ul of buffer and 1040 ul of DMSO (20% of 5200 ul) into
		/// reservoir B1, then the mix is stirred at B1, A1 and C1, as DMSOMakerNinetyPercent does at B2, A2 and C2.
		/// </summary>
		public DMSOMakerTwentyPercent(IInstrument instrument, string taskName, string taskDesc) :
			base(instrument, taskName, taskDesc)
		{
			m_taskList.Add(new TransferBufferToReservoir(instrument, "Buffer to B1",
																	"moves buffer from the buffer bottle to left-chamber position 1",
																	instrument.ReservoirLeftB1, 4160));
			m_taskList.Add(new TransferDMSOToReservoir(instrument, "DMSO MP to B1",
																	"moves DMSO from MP to left-chamber position 1",
																	instrument.ReservoirLeftB1, 1040));
			int mixVolume = 2000;
			m_taskList.Add(new DMSOMixer(instrument, "MixingB1", "Mix DMSO into R1", mixVolume, FluidicsInstrument.ReservoirLeftB1, 3));
			m_taskList.Add(new DMSOMixer(instrument, "MixingB1", "Mix DMSO into R1", mixVolume, FluidicsInstrument.ReservoirLeftA1, 3));
			m_taskList.Add(new DMSOMixer(instrument, "MixingB1", "Mix DMSO into R1", mixVolume, FluidicsInstrument.ReservoirLeftC1, 3));
		}

		/// <summary>
		/// used by deserialization
		/// </summary>
		private DMSOMakerTwentyPercent()
		{
		}

		/// <summary>
		/// override base class FluidicsInstrument property to set instrument for subordinate tasks.
		/// </summary>
		public override Prinera.Fluidics.IInstrument FluidicsInstrument
		{
			protected get
			{
				return base.FluidicsInstrument;
			}
			set
			{
				// send setter through to base class (and a couple of levels down, since we have a list of tasks, and each
				// of those may have its own list of tasks).
				base.FluidicsInstrument = value;
				// Each subtask receives the same instrument as this task.
				foreach (AbstractFluidicsTask task in m_taskList)
				{
					task.FluidicsInstrument = value;
				}
			}
		}

		/// <summary>
		/// Total time is the sum of subtask estimates; with an empty list it is 0.
		/// </summary>
		protected override double
		CalculateEstimatedTimeSec()
		{
			return m_taskList.Select(task => task.EstimatedRunTimeSec).Sum();
		}

		/// <summary>
		/// renders an estimate of how much of this item is needed, so the experiment can be set up to ensure enough of
		/// the right liquid is available in the pipeline.
		/// </summary>
		public override int
		MicroLitersToDraw(Prinera.Fluidics.Location loc)
		{
			return m_taskList.Select(task => task.MicroLitersToDraw(loc)).Sum();
		}

		public override int
		MicroLitersToDispense(Prinera.Fluidics.Location loc)
		{
			return m_taskList.Select(task => task.MicroLitersToDispense(loc)).Sum();
		}

		public override int
		MicroLitersWasteProduced()
		{
			return m_taskList.Select(task => task.MicroLitersWasteProduced()).Sum();
		}

		/// <summary>
		/// This class totals reservoir 0 dispense, where the ninety percent maker totals reservoir
		/// 1.
		/// </summary>
		public override int Reservoir0DispenseUl()
		{
			return m_taskList.Select(task => task.Reservoir0DispenseUl()).Sum();
		}

		/// <summary>
		/// process and execute the subordinate tasks in order.
		/// </summary>
		protected override void ProcessImpl()
		{
			Log.TraceDebug("Dehyb task starting");

			// execute tasks defined in constructor

			foreach (AbstractFluidicsTask task in m_taskList)
			{
				// Exposes the running subtask while it runs and clears it after it finishes.
				SubTask = task;
				// Runs in list order; an exception from one subtask stops the remaining subtasks.
				task.Process(m_cancelToken);

				// cleanup
				SubTask = null;
			}
		} // end of method

		#region Serialization

		/// <summary>
		/// saves this object to a file
		/// </summary>
		internal void SaveToFile(string path)
		{
			// The name must match the one used by LoadFromFile and Deserialize.
			Serializer.SerializeToFile(path, this, "DMSOMakerTwentyPercent");
		}

		/// <summary>
		/// loads this object from a file
		/// </summary>
		internal static IFluidicsTask LoadFromFile(string path)
		{
			DMSOMakerTwentyPercent createDmsoTwenty = new DMSOMakerTwentyPercent();

			// 1) deserialize identity
			Serializer.DeserializeFromFile(path, createDmsoTwenty, "DMSOMakerTwentyPercent");

			// and tasks
			return createDmsoTwenty;
		}

		/// <summary>
		/// Save the task to a serializer.
		/// </summary>
		public override void Serialize(Serializer ser)
		{
			// serialize current version
			ser.Serialize(1, "version");
			// The version is written before the base data, matching the read order in Deserialize.
			base.Serialize(ser);

			ser.Serialize(m_taskList, "TaskList");
		}

		/// <summary>
		/// Deserialize the task from a serializer.
		/// </summary>
		/// <exception cref="MangoBadVersionException">Version is not recognized.</exception>
		public override void Deserialize(Serializer ser)
		{
			int version = ser.Deserialize<int>("version");
			base.Deserialize(ser);

			// Only version 1 is accepted; any other version throws after the base data has been
			// read.
			if (version == 1)
			{
				m_taskList = ser.Deserialize<List<AbstractFluidicsTask>>("TaskList");
			}
			else
			{
				throw SerializerUtilities.MakeBadVersionException(this, version, "DMSOMakerTwentyPercent");
			}
		}

		#endregion Serialization

	} // end of class
} // end of namespace
