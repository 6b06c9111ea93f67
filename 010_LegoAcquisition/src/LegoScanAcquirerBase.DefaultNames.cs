namespace Lego.Acquisition
{
    public abstract partial class LegoScanAcquirerBase
    {
        /// <summary>Study folder of scans made without a study (service page).</summary>
        public const string DefaultStudyName = "DefaultStudy";

        /// <summary>Protocol name of scans made without a chosen protocol (service page).</summary>
        public const string DefaultProtocolName = "DefaultProtocol";
    }
}
