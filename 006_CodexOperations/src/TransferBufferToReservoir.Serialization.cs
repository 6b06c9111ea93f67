namespace CodexOperations
{
    public partial class TransferBufferToReservoir
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private TransferBufferToReservoir() { }

        private const string ClassVersionName = "TransferBufferToReservoir";
        private const string ClassVersionField = "ClassVersion";
        private const string DrawSpeedField = "DrawSpeed";
        private const string DrawWaitField = "DrawWait";
        private const string DispenseSpeedField = "DispenseSpeed";
        private const string ReservoirWellField = "ReservoirWell";

        /// <summary>Part of the name of every reagent reservoir well.</summary>
        private const string ReagentReservoirNamePart = Codex.RESERVOIR_WELL_NAME;
        private const string ResWellNotReagentReservoirMsg2 = "The well to fill must be a reagent reservoir well";
        private const string DrawingVolMsg = "Drawing ";
        private const string ExpelingVolMsg = " from the buffer bottle and expelling it to ";
    }
}
