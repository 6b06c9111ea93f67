/*
 * Carries news, status-detail and log messages as a step with no physical action in a fluidics
 * task sequence, so a run can report progress between physical operations. When it is processed,
 * it raises the news and details events and traces the operation message, and it adds no time to
 * estimates. The Mango serializer hooks save and restore the news and details messages behind a
 * leading version number.
 */
using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;

namespace CodexOperations
{
    [MangoSerialization(SerializeAs = "NewsAndDetailsTask")]
    public partial class NewsAndDetailsTask : AbstractFluidicsTask
    {
        private string _newsMsg;
        private string _detailsMsg;
        private string _operationMsg;
        
        public NewsAndDetailsTask(IInstrument instrument, string newsMsg = "", string detailsMsg = "", string operationMsg = "")
            : base(instrument, "NewsAndDetailsTask", "Send news and set details for client without any physical operation")
        {
            this._newsMsg = newsMsg;
            this._detailsMsg = detailsMsg;
            this._operationMsg = operationMsg;
        }

        protected override void ProcessImpl()
        {
            // Both events fire on every run, even when their messages are empty; only the log line
            // is skipped when the operation message is null or empty.
            FireNewsEvent(this._newsMsg);
            FireStatusDetailsEvent(this._detailsMsg);
            if (!string.IsNullOrEmpty(this._operationMsg))
                Log.TraceInformation(this._operationMsg);
        }

        protected override double CalculateEstimatedTimeSec()
        {
            // Returns zero because nothing physical happens, so the task adds no time of its own
            // to an estimate.
            return 0;
        }
        

#region Mango Serializer

        internal void SaveToFile(string filePath)
        {
            Serializer.SerializeToFile(filePath, this, "NewsAndDetailsTask");
        }

        internal static IFluidicsTask LoadFromFile(string filePath)
        {
            var task = new NewsAndDetailsTask();
            Serializer.DeserializeFromFile(filePath, task, "NewsAndDetailsTask");
            return task;
        }

        public override void Serialize(Serializer ser)
        {
            //Serialize version
            const int serVersion = 1;
            ser.Serialize(serVersion, "serializerVersion");

            //Serialize base
            base.Serialize(ser);
            // Only the news and details messages are written; the operation message is not part of
            // the saved form.
            ser.Serialize(this._newsMsg, "newsMsg");
            ser.Serialize(this._detailsMsg, "detailsMsg");
        }

        public override void Deserialize(Serializer ser)
        {
            //Deserialize serVersion. This change if the saving order of the objects is changed
            int serVersion = ser.Deserialize<int>("serializerVersion");

            //Deserialize base
            base.Deserialize(ser);
            // The version is read before the base state, mirroring the order in Serialize; any
            // version other than 1 throws after the base fields have already been read.
            if (serVersion == 1)
            {
                this._newsMsg = ser.Deserialize<string>("newsMsg");
                this._detailsMsg = ser.Deserialize<string>("detailsMsg");
            }
            else
                throw SerializerUtilities.MakeBadVersionException(this, serVersion, "NewsAndDetailsTask");
        }

#endregion
    }
}
