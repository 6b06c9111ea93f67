namespace CodexOperations
{
    public partial class ReservoirWithdrawer
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private ReservoirWithdrawer() { }

        private const string ClassVersionName = "ReservoirWithdrawer";
        private const string ClassVersionField = "ClassVersion";
        private const string DrawSpeedField = "DrawSpeed";
        private const string DrawWaitField = "DrawWait";
        private const string DispenseSpeedField = "DispenseSpeed";
        private const string ReservoirWellField = "ReservoirWell";

        /// <summary>Part of the name of every reagent reservoir well.</summary>
        private const string ReagentReservoirNamePart = Codex.RESERVOIR_WELL_NAME;
        private const string ResWellNotReagentReservoirMsg = "The well to withdraw from must be a reagent reservoir well";
        private const string ProcedureMsg = "Reservoir withdraw: ";
        private const string DrawingVolMsg = "drawing ";
        private const string ExpelingVolMsg = " from ";
        private const string ExpelingToWasteVolMsg = ", expelling to the waste port ";
    }
}
