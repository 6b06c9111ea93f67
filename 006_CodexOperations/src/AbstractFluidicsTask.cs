using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;
using FenteRia;
using Mango.Data;
using Location = Prinera.Fluidics.Location;
using Mango.Serialization;
using System;
using System.Collections.Generic;

namespace CodexOperations
{
    /// <summary>
    /// Base for fluid-handling steps: keeps per-location draw and dispense volumes in microliters,
    /// keyed by location ID, and checks the leak sensor when the task finishes.
    /// </summary>
    public abstract class AbstractFluidicsTask : InstrumentTask<AbstractFluidicsTask>, IFluidicsTask
    {
        private Dictionary<string, int> m_fluidDrawDictionary;
        private Dictionary<string, int> m_fluidDispenseDictionary;
        private IInstrument m_fluidicsInstrument;


        protected string MICROLITERSTR = CavroPumpUtils.MicroliterString;


        protected AbstractFluidicsTask(IInstrument instrument, string taskName, string taskDescription)
            : base(InstrumentTaskType.Protocol, taskName, taskDescription)
        {
            FluidicsInstrument = instrument;
            // Both dictionaries are built from the instrument, so every lookup below assumes a
            // location ID that the instrument's layout supplied; an unknown ID throws
            // KeyNotFoundException.
            FluidDrawDictionary = FluidicsTrackingUtil.CreateDrawDictionary(FluidicsInstrument);
            FluidDispenseDictionary = FluidicsTrackingUtil.CreateDispenseDictionary(FluidicsInstrument);
        }

        // Default constructor used for deserialization.
        protected AbstractFluidicsTask()
            : base(InstrumentTaskType.Protocol, string.Empty, string.Empty)
        {
        }
        protected Dictionary<string, int> FluidDrawDictionary { get => m_fluidDrawDictionary; set => m_fluidDrawDictionary = value; }
        protected Dictionary<string, int> FluidDispenseDictionary { get => m_fluidDispenseDictionary; set => m_fluidDispenseDictionary = value; }
        public virtual IInstrument FluidicsInstrument { protected get => m_fluidicsInstrument; set => m_fluidicsInstrument = value; }

        /// <summary>
        /// Runs at the end of the task, so a leak is reported after the fluid steps have already
        /// run, not while they run.
        /// </summary>
        protected override void FinalTaskActions()
        {
            // A wet leak sensor stops the run only when leak detection is enabled in config;
            // otherwise the task completes and only a warning is logged.
            if (FluidicsInstrument.LeakSensorState == Prinera.Fluidics.Instrument.LeakState.Leaking)
            {
                if (ConfigVariables.LeakDetectionEnabled)
                {
                    throw new LeakDetectedException();
                }
                else
                {
                    FenteRia.Log.TraceWarning("Leak detected by Fluidic System, but leaks are not enabled in config file.");
                }
            }
        }


        /// <summary>
        /// Calculates the amount of microliters drawn from the location.
        /// </summary>
        /// <param name="loc"></param>
        /// <returns></returns>
        public virtual int MicroLitersToDraw(Location loc)
        {
            return FluidDrawDictionary[loc.ID];
        }


        /// <summary>
        /// Calculates the amount of microliters dispensed to the location.
        /// </summary>
        /// <param name="loc"></param>
        /// <returns></returns>
        public virtual int MicroLitersToDispense(Location loc)
        {
            return FluidDispenseDictionary[loc.ID];
        }


        /// <summary>
        /// Calculates the amount of microliters that will go to waste by keeping track of what will go to the waste port and sample chamber.
        /// </summary>
        /// <returns></returns>
        public virtual int MicroLitersWasteProduced()
        {
            // Waste is everything dispensed to the waste port plus everything sent through the
            // sample chamber, since the chamber drains to waste.
            int sum = FluidDispenseDictionary[FluidicsInstrument.WastePort.ID] + FluidDispenseDictionary[FluidicsInstrument.SampleChamber.ID];
            // Layout version 2 has a second sample chamber whose dispenses also count as waste;
            // other layouts skip its lookup.
            if (FluidicsInstrument.LayoutVersion == 2)
            {
                sum += FluidDispenseDictionary[FluidicsInstrument.SampleChamber2.ID];
            }

            return sum;
        }


        #region Reservoir Draws and Dispenses

        /// <summary>
        /// Calculates the amount of microliters drawn from reservoirs 0 and 2 for this task.
        /// </summary>
        /// <returns></returns>
        public virtual int Reservoir0DrawUl()
        {
            return SumFlowRates(FluidicsTrackingUtil.GetReservoir0Wells(FluidicsInstrument));
        }


        /// <summary>
        /// Calculates the amount of microliters drawn from reservoirs 1 and 4 for this task.
        /// </summary>
        /// <returns></returns>
        public virtual int Reservoir1DrawUl()
        {
            return SumFlowRates(FluidicsTrackingUtil.GetReservoir1Wells(FluidicsInstrument));
        }


        /// <summary>
        /// Calculates the amount of microliters drawn from reservoir 3.
        /// </summary>
        /// <returns></returns>
        public virtual int Reservoir3DrawUl()
        {
            return SumFlowRates(FluidicsTrackingUtil.GetReservoir3Wells(FluidicsInstrument));
        }


        /// <summary>
        /// Calculates the amount of microliters drawn from the plate well for this task.
        /// </summary>
        /// <returns></returns>
        public virtual int PlateWellDrawUl(Well plateWell)
        {
            // A single plate well is wrapped in a list so it shares the same summing path as the
            // reservoir well groups.
            return SumFlowRates(new List<Well> { plateWell });
        }


        /// <summary>
        /// Calculates the amount of microliters drawn from reservoir 0 (right) for this task.
        /// </summary>
        /// <returns></returns>
        public virtual int RightReservoir0DrawUl()
        {
            return SumFlowRates(FluidicsTrackingUtil.GetRightReservoir0Wells(FluidicsInstrument));
        }


        /// <summary>
        /// Calculates the amount of microliters drawn for the group of wells.
        /// </summary>
        /// <param name="wells"></param>
        /// <returns></returns>
        private int SumFlowRates(IEnumerable<Well> wells)
        {
            int result = 0;
            // Each well adds its draw volume; an empty group sums to 0, and a well with no
            // dictionary entry throws rather than counting as 0.
            foreach (Well w in wells)
            {
                // Unchecked int addition, so very large totals would wrap silently.
                result += FluidDrawDictionary[w.ID];
            }

            return result;
        }


        /// <summary>
        /// Calculates the amount of microliters dispensed to reservoirs 0 and 2 for this task.
        /// </summary>
        /// <returns></returns>
        public virtual int Reservoir0DispenseUl()
        {
            return SumDispenseRates(FluidicsTrackingUtil.GetReservoir0Wells(FluidicsInstrument));
        }


        /// <summary>
        /// Calculates the amount of microliters dispensed to reservoirs 1 and 4 for this task.
        /// </summary>
        /// <returns></returns>
        public virtual int Reservoir1DispenseUl()
        {
            return SumDispenseRates(FluidicsTrackingUtil.GetReservoir1Wells(FluidicsInstrument));
        }


        /// <summary>
        /// Calculates the amount of microliters dispensed to reservoir 3.
        /// </summary>
        /// <returns></returns>
        public virtual int Reservoir3DispenseUl()
        {
            return SumDispenseRates(FluidicsTrackingUtil.GetReservoir3Wells(FluidicsInstrument));
        }


        /// <summary>
        /// Sums the value associated with the location's location in the dispense dictionary.
        /// </summary>
        /// <param name="wells"></param>
        /// <returns></returns>
        private int SumDispenseRates(IEnumerable<Well> wells)
        {
            int result = 0;
            foreach (Well w in wells)
            {
                // Same rule as the draw sum, but read from the dispense dictionary.
                result += FluidDispenseDictionary[w.ID];
            }
            return result;
        }

        #endregion Reservoir Draws and Dispenses


        /// <summary>
        /// Call between steps so a cancel request ends the task with OperationCanceledException
        /// carrying the token.
        /// </summary>
        protected void ThrowIfCanceled()
        {
            if (m_cancelToken.IsCancellationRequested)
            {
                throw new OperationCanceledException(m_cancelToken);
            }
        }

        #region Serialization

        public virtual void Serialize(Serializer ser)
        {
            // The version number must be written first, because Deserialize reads it first and
            // picks the field layout from it.
            ser.Serialize(1, "version");
            ser.Serialize(TaskName, "taskName");
            ser.Serialize(TaskDescription, "taskDesc");
            // The keys "fluidDictionary" and "fluidDispenseDictionary" must match those read in
            // Deserialize; renaming either breaks stored tasks.
            ser.Serialize(FluidDrawDictionary, "fluidDictionary");
            ser.Serialize(FluidDispenseDictionary, "fluidDispenseDictionary");
        }


        public virtual void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("version");

            // Only version 1 is understood; any other value throws instead of leaving the
            // dictionaries null.
            if (version == 1)
            {
                TaskName = ser.Deserialize<string>("taskName");
                TaskDescription = ser.Deserialize<string>("taskDesc");
                // Deserialization replaces the dictionaries wholesale and does not rebuild them
                // from an instrument.
                FluidDrawDictionary = ser.Deserialize<Dictionary<string, int>>("fluidDictionary");
                FluidDispenseDictionary = ser.Deserialize<Dictionary<string, int>>("fluidDispenseDictionary");
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, "AbstractFluidicsTask");
            }
        }

        #endregion Serialization
    }
}
