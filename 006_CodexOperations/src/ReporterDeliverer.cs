/*
 * Defines a composite fluidics task that delivers a reporter from a plate well into the sample
 * chamber and mixes it with the left reservoir through a fixed series of sub-tasks created in the
 * public constructor. Processing runs the sub-tasks one after another, exposing each one as
 * SubTask while it runs. Volume, waste and time queries are answered by summing over the
 * sub-tasks, with a robot time added to the estimate. A change of instrument is pushed down to
 * every sub-task, and serialization saves the whole list so that a loaded task replays the same
 * steps.
 */
using System.Collections.Generic;
using System.Linq;
using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;

namespace CodexOperations
{
    [MangoSerialization(SerializeAs= "ReporterDeliverer")]
    public class ReporterDeliverer : AbstractFluidicsTask
    {
        /// <summary>
        /// The order of this list is the run order. It starts empty, which the private constructor
        /// relies on until Deserialize replaces it.
        /// </summary>
        private List<AbstractFluidicsTask> _taskList = new List<AbstractFluidicsTask>();

        /// <summary>
        /// Queues 12 sub-tasks: the plate transfer of volumeUl, exchanges with the left reservoir
        /// at varying volumes and rates, two agitation steps and four incubations of 45. Only
        /// plateWell, volumeUl and sampleChamber vary between instances; the reservoir is always
        /// ReservoirLeftB1.
        /// </summary>
        public ReporterDeliverer(IInstrument instrument, string taskName,string taskDesc,Well plateWell,int volumeUl,SampleChamber sampleChamber)
            : base(instrument, taskName,taskDesc)
        {
            //Move reporter volume to sample chamber
            this._taskList.Add(new TransferWellPlateToSample(instrument,
                FluidicsTaskNames.TRANSFER_REPORTER_PLATE_NAME,
                FluidicsTaskNames.TRANSFER_REPORTER_PLATE_DESC,plateWell,volumeUl,sampleChamber));

            Well res = instrument.ReservoirLeftB1;
            
            var tsName = FluidicsTaskNames.TRANSFER_REPORTER_RES_NAME;
            var tsDesc = FluidicsTaskNames.TRANSFER_REPORTER_RES_DESC;
            
            //Mix the reporter with the contents of the reservoir
            this._taskList.Add(new TransferReservoirToSample(instrument, tsName, tsDesc, res, 200, 200, 
                1, sampleChamber));
            
            //Withdraw contents back to the reservoir
            this._taskList.Add(new ReservoirWithdrawer(instrument, FluidicsTaskNames.RESERVOIR_WITHDRAW_NAME,
                FluidicsTaskNames.RESERVOIR_WITHDRAW_DESC, res, 500,200));
            
            //Mix the reporter with the contents of the reservoir
            this._taskList.Add(new TransferReservoirToSample(instrument, tsName, tsDesc, res, 200, 500,
                1, sampleChamber));

            this._taskList.Add(new Incubate(instrument, 45));

            //Huge mix
            this._taskList.Add(new TransferReservoirToSample(instrument, tsName, tsDesc, res, 500, 500,
                1, sampleChamber));

            //Agitate
            this._taskList.Add(new SampleAgitateTask(instrument, 100, 100, 45000));

            this._taskList.Add(new Incubate(instrument, 45));

            this._taskList.Add(new TransferReservoirToSample(instrument, tsName, tsDesc, res, 400, 300,
                1, sampleChamber));
 
            this._taskList.Add(new Incubate(instrument, 45));

            this._taskList.Add(new SampleAgitateTask(instrument, 100, 200, 45000));

            this._taskList.Add(new Incubate(instrument, 45));

        }

        /// <summary>
        /// Used by LoadFromFile, which fills the task through Deserialize.
        /// </summary>
        private ReporterDeliverer() { }

        /// <summary>
        /// The getter stays protected; the setter copies the new instrument to every sub-task, so
        /// none of them keeps the instrument given to the constructor.
        /// </summary>
        public override IInstrument FluidicsInstrument 
        { 
            protected get => base.FluidicsInstrument; 
            set
            {
                base.FluidicsInstrument = value;
                this._taskList.ForEach((tsk) => tsk.FluidicsInstrument = value);
            }
        }

        /// <summary>
        /// Each volume query is a plain sum over the sub-tasks for the same location; an empty list
        /// gives 0.
        /// </summary>
        public override int MicroLitersToDraw(Location loc) { return this._taskList.Select(
            (task) => { return task.MicroLitersToDraw(loc); }).Sum();
        }

        public override int MicroLitersToDispense(Location loc) { return this._taskList.Select(
            (task) => { return task.MicroLitersToDispense(loc); }).Sum();
        }

        public override int MicroLitersWasteProduced()
        { return this._taskList.Select((task) => { return task.MicroLitersWasteProduced(); }).Sum();
        }

        public override int Reservoir0DrawUl()
        {
            return this._taskList.Select((task) => { return task.Reservoir0DrawUl(); }).Sum();
        }

        protected override void ProcessImpl()
        {
            Log.TraceDebug("Start Reporter Deliverer --++--++--++--++--");
            foreach (var task in this._taskList)
            {
                // SubTask points at the running child for the length of its Process call and is
                // then cleared; every child receives this task's cancellation token.
                this.SubTask = task;
                task.Process(m_cancelToken);
                this.SubTask = null;
            }
        }

        /// <summary>
        /// Returns the sum of the sub-task estimates in seconds plus the robot time, which comes in
        /// milliseconds and is divided by 1000.0. For example, 600 s of sub-tasks and 30000 ms of
        /// robot time give 630 s.
        /// </summary>
        protected override double CalculateEstimatedTimeSec()
        {
            //Return time in seconds
            return this._taskList.Select((task)=>{return task.EstimatedRunTimeSec;}).Sum() + 
                EstimatedTimeCalculator.ReporterDelivererRobotTimeMsec()/1000.0;
        }

#region Mango Serializer

        internal void SaveToFile(string filePath)
        {
            Serializer.SerializeToFile(filePath, this, "ReporterDeliverer");
        }

        internal static IFluidicsTask LoadFromFile(string filePath)
        {
            var task = new ReporterDeliverer();
            Serializer.DeserializeFromFile(filePath, task, "ReporterDeliverer");
            return task;
        }

        public override void Serialize(Serializer ser)
        {
            //Serialize version
            const int serVersion = 1;
            ser.Serialize(serVersion, "serializerVersion");

            //Serialize base
            base.Serialize(ser);

            // Stored under the key _taskList, which Deserialize reads back as a
            // List<AbstractFluidicsTask>.
            ser.Serialize(this._taskList, "_taskList");
        }

        public override void Deserialize(Serializer ser)
        {
            //Deserialize serVersion. This change if the saving order of the objects is changed
            int serVersion = ser.Deserialize<int>("serializerVersion");

            //Deserialize base
            base.Deserialize(ser);
            if (serVersion == 1)
            {
                 // Replaces the empty list from the field initializer; any version other than 1
                 // throws after the base fields have been read.
                 this._taskList = ser.Deserialize<List<AbstractFluidicsTask>>("_taskList");
            }
            else
                throw SerializerUtilities.MakeBadVersionException(this, serVersion, "ReporterDeliverer");
        }

#endregion
    }
}
