namespace CodexOperations
{
    public partial class SampleAgitateTask
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private SampleAgitateTask() { }

        private const string ClassVersionName = "SampleAgitateTask";
        private const string ClassVersionField = "ClassVersion";
        private const string DrawSpeedField = "DrawSpeed";
        private const string DrawWaitField = "DrawWait";
        private const string DispenseSpeedField = "DispenseSpeed";
        private const string VolumeField = "Volume";
        private const string DispenseVolumeField = "DispenseVolume";
        private const string AgitateVolMsg = "Agitate sample";
        private const string DrawDispenseAgitateMsg = "Agitating sample chamber: ";
        private const string DrawDispenseVolMsg1 = "drawing ";
        private const string DrawDispenseVolMsg2 = " and dispensing ";
    }
}
