namespace FenteRia
{
    /// <summary>
    /// Fixed names and message texts shared by the applications.
    /// </summary>
    public static class MagicStrings
    {
        /// <summary>The NLog configuration file, beside the application, that Log.Init reads.</summary>
        public const string WORKING_LOGS = "NLog.config";

        /// <summary>Starts the message shown for an FTDI (FTD2XX) driver error; the driver's message follows.</summary>
        public const string FTD2XX_FMT_MSG = "The FTDI USB driver (FTD2XX) reported an error: ";

        /// <summary>Ends "If this issue persists, please ..." under an error message.</summary>
        public const string FTD2XX_REPORT_MSG = "restart the instrument and the application, and contact Customer Support if it happens again.";
    }
}
