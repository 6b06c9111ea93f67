/*
 * Keeps an ordered list of fluidics tasks for one instrument and totals what a run needs by
 * summing each task's microliter figure and dividing by 1000 to give millilitres. Bottle totals
 * pass the instrument's own bottle objects to each task. A reservoir's contents are what tasks
 * dispense into it minus what they draw from it. Saving and loading go through the Mango
 * serializer under version 1, and loading sets the instrument on every task it reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mango.Serialization;
using Prinera.Fluidics;

namespace CodexOperations
{
    public class CodexExperiment : IMangoSerializable
    {
        private IInstrument _fluidicsInstrument;
        /// <summary>
        /// Tasks stay in the order they were added; with no tasks every total below is zero.
        /// </summary>
        private List<IFluidicsTask> _tasks = new List<IFluidicsTask>();

        public CodexExperiment(IInstrument instrument)
        {
            _fluidicsInstrument = instrument;
        }

        public void AddTask(IFluidicsTask fluidicsTask)
        {
            _tasks.Add(fluidicsTask);
        }

        /// <summary>
        /// Returns the list itself rather than a copy, so it reflects later additions; after a load
        /// it still points at the list that was replaced.
        /// </summary>
        public IEnumerable<IFluidicsTask> GetTasks()
        {
            return _tasks;
        }

        public int GetEstimatedRunTimeSec()
        {
            return (int)_tasks.Select((t) => t.EstimatedRunTimeSec).Sum();
        }

        public double GetDMSOMlNeeded()
        {
            // Example: tasks drawing 250 and 750 µL from the DMSO bottle give 1000 / 1000.0 = 1.0
            // mL.
            return _tasks.Select(t => t.MicroLitersToDraw(_fluidicsInstrument.DmsoBottle)).Sum() / 1000.0;
        }

        public double GetBufferMlNeeded()
        {
            return _tasks.Select(t => t.MicroLitersToDraw(_fluidicsInstrument.BufferBottle)).Sum() / 1000.0;
        }

        public double GetCAB1MlNeeded()
        {
            return _tasks.Select(t => t.MicroLitersToDraw(_fluidicsInstrument.Cab1Bottle)).Sum() / 1000.0;
        }

        public double GetCAB2MlNeeded()
        {
            return _tasks.Select(t => t.MicroLitersToDraw(_fluidicsInstrument.Cab2Bottle)).Sum() / 1000.0;
        }

        public double GetWaterMlNeeded()
        {
            return _tasks.Select(t => t.MicroLitersToDraw(_fluidicsInstrument.WaterBottle)).Sum() / 1000.0;
        }

        public double GetWasteMlProduced()
        {
            return _tasks.Select(t => t.MicroLitersWasteProduced()).Sum() / 1000.0;
        }

        public double GetTotalDispensedToSample(SampleChamber sampleChamber)
        {
            return _tasks.Select(t => t.MicroLitersToDispense(sampleChamber)).Sum() / 1000.0;
        }

        public double GetTotalMlDispensedToRes1()
        {
            return _tasks.Select(t => t.Reservoir0DispenseUl()).Sum() / 1000.0;
        }

        public double GetTotalMlDrawnFromRes1()
        {
            return _tasks.Select(t => t.Reservoir0DrawUl()).Sum() / 1000.0;
        }

        public double GetReservoir1ContentsMl()
        {
            // Net volume left in the reservoir, e.g. 5 mL dispensed minus 2 mL drawn gives 3 mL;
            // it turns negative if tasks draw more than they dispense.
            return GetTotalMlDispensedToRes1() - GetTotalMlDrawnFromRes1();
        }

        public double GetTotalMlDispensedToRes2()
        {
            return _tasks.Select(t => t.Reservoir1DispenseUl()).Sum() / 1000.0;
        }

        public double GetTotalMlDrawnFromRes2()
        {
            return _tasks.Select(t => t.Reservoir1DrawUl()).Sum() / 1000.0;
        }

        public double GetReservoir2ContentsMl()
        {
            return GetTotalMlDispensedToRes2() - GetTotalMlDrawnFromRes2();
        }

        public double GetACDMlNeeded()
        {
            return _tasks.Select(t => t.MicroLitersToDraw(_fluidicsInstrument.ACDBufferBottle)).Sum() / 1000.0;
        }

        public double GetTotalMlDrawnFromRightRes0()
        {
            return _tasks.Select(t => t.RightReservoir0DrawUl()).Sum() / 1000.0;
        }

        public double GetTotalMlDispensedToRes4()
        {
            return _tasks.Select(t => t.Reservoir3DispenseUl()).Sum() / 1000.0;
        }

        public double GetTotalMlDrawnFromRes4()
        {
            return _tasks.Select(t => t.Reservoir3DrawUl()).Sum() / 1000.0;
        }

        public void SaveToFile(string path)
        {
            // The name passed here must match the one LoadFromFile passes, or the file will not
            // read back.
            Serializer.SerializeToFile(path, this, "CodexExperiment");
        }

        static public CodexExperiment LoadFromFile(string path, IInstrument instrument)
        {
            // The experiment is built with the instrument before deserializing, because
            // Deserialize hands that instrument to each loaded task.
            CodexExperiment fce = new CodexExperiment(instrument);
            Serializer.DeserializeFromFile(path, fce, "CodexExperiment");
            return fce;
        }

        public void Serialize(Serializer ser)
        {
            // Writes version 1 first so Deserialize can reject files in any other layout before
            // reading the task list.
            ser.Serialize(1, "Version");
            ser.Serialize(_tasks, "Tasks");
        }

        public void Deserialize(Serializer ser)
        {
            int v = ser.Deserialize<int>("Version");
            if (v == 1)
            {
                _tasks = ser.Deserialize<List<IFluidicsTask>>("Tasks");
                foreach (var task in _tasks)
                {
                    // Each loaded task is set to this experiment's instrument, so later volume
                    // queries use the same bottles as the experiment's totals.
                    task.FluidicsInstrument = _fluidicsInstrument;
                }
            }
            else
            {
                // Any version other than 1 throws here and leaves the current task list unchanged.
                throw SerializerUtilities.MakeBadVersionException(this, v, "CodexExperiment");
            }
        }
    }
}
