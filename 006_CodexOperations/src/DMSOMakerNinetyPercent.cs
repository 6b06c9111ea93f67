using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace CodexOperations
{
	[MangoSerialization(SerializeAs = "DMSOMakerNinetyPercent")]
	public class DMSOMakerNinetyPercent :
		AbstractFluidicsTask
	{
		#region Member Variables
		/// <summary>
		/// this holds the list of tasks required to produce the DMSO mixture in the reservoir wells.
		/// </summary>
		private List<AbstractFluidicsTask> m_taskList = new List<AbstractFluidicsTask>();
		#endregion

		/// <summary>
		/// constructor for DMSOMakerNinetyPercent
		/// </summary>
		/// <exception cref="FluidicsException">
		/// may be thrown by underlying constructors; caller should be prepared to deal with it.
		/// </exception>
		public DMSOMakerNinetyPercent(IInstrument instrument, string taskName, string taskDesc) :
			base(instrument, taskName, taskDesc)
		{
			// construct tasks

			// +dmso from MP reservoir
			m_taskList.Add(new TransferDMSOToReservoir(instrument, "DMSO MP to B2",
																	"moves DMSO from MP to right-chamber position 2",
																	instrument.ReservoirLeftB2, 4680));

			// 10 * 200 gives 2000 ul, the buffer volume passed to each of the three mixers.
			int bufferVolume = 10 * 200; // 200 ul of 10X buffer
			// +buffer target B2
			m_taskList.Add(new DMSOMixer(instrument, "RefillingB2", "Mix buffer into R2",
																		 bufferVolume, FluidicsInstrument.ReservoirLeftB2, 3));
			// +buffer target A2
			m_taskList.Add(new DMSOMixer(instrument, "RefillingB2", "Mix buffer into R2",
																		bufferVolume, FluidicsInstrument.ReservoirLeftA2, 3));
			// +buffer target C2
			m_taskList.Add(new DMSOMixer(instrument, "RefillingB2", "Mix buffer into R2",
															 bufferVolume, FluidicsInstrument.ReservoirLeftC2, 3));
			// end of constructor
		}

		/// <summary>
		/// used by deserialization
		/// </summary>
		private DMSOMakerNinetyPercent()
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
				// Pushes the instrument into each subtask so that composite subtasks pass it
				// further down their own lists.
				foreach (AbstractFluidicsTask task in m_taskList)
				{
					task.FluidicsInstrument = value;
				}
			}
		}

		/// <summary>
		/// Total time is the sum of subtask estimates; an empty list gives 0.
		/// </summary>
		protected override double
		CalculateEstimatedTimeSec()
		{
			// Time is summed as double; the volume sums below use int.
			return m_taskList.Select(task => task.EstimatedRunTimeSec).Sum();
		}

		/// <summary>
		/// renders an estimate of how much of this item is needed, so the experiment can be set up to ensure enough of
		/// the right liquid is available in the pipeline.
		/// </summary>
		public override int
		MicroLitersToDraw(Prinera.Fluidics.Location loc)
		{
			// Sums each subtask's draw at loc; a location no subtask touches gives 0.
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
		/// Only reservoir 1 dispense is summed here; other reservoir totals come from the base
		/// class.
		/// </summary>
		public override int Reservoir1DispenseUl()
		{
			return m_taskList.Select(task => task.Reservoir1DispenseUl()).Sum();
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
				// Subtasks run strictly in list order with this task's cancel token; an exception
				// from one stops the rest.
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
			// The "DMSOMixer" name must match the one LoadFromFile and Deserialize use, or a saved
			// file will not load.
			Serializer.SerializeToFile(path, this, "DMSOMixer");
		}

		/// <summary>
		/// loads this object from a file
		/// </summary>
		internal static IFluidicsTask LoadFromFile(string path)
		{
			// The private constructor leaves the task list empty; Deserialize fills it from the
			// file.
			DMSOMakerNinetyPercent createDmsoNinety = new DMSOMakerNinetyPercent();

			// 1) deserialize identity
			Serializer.DeserializeFromFile(path, createDmsoNinety, "DMSOMixer");

			// and tasks
			return createDmsoNinety;
		}

		/// <summary>
		/// Save the task to a serializer.
		/// </summary>
		public override void Serialize(Serializer ser)
		{
			// serialize current version
			ser.Serialize(1, "version");
			// The version is written before the base data, and Deserialize reads it in the same
			// order.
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
				throw SerializerUtilities.MakeBadVersionException(this, version, "DMSOMixer");
			}
		}

		#endregion Serialization

	} // end of class
} // end of namespace
