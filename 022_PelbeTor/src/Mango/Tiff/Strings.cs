namespace Mango.Tiff
{
    /// <summary>
    /// Messages of the TIFF wrapper and the pyramid builders; {n} are String.Format arguments.
    /// </summary>
    internal static class Strings
    {
        internal const string NotOpenException = "Could not open TIFF file \"{0}\" with mode \"{1}\".";
        internal const string FlushException = "Could not flush the TIFF file.";
        internal const string FieldNotDefined = "The TIFF field {0} is not defined.";
        internal const string FieldNotSet = "The TIFF field {0} could not be set.";
        internal const string WriteError = "Could not write the TIFF directory.";
        internal const string RewriteError = "Could not rewrite the TIFF directory.";
        internal const string CheckpointError = "Could not checkpoint the TIFF directory.";
        internal const string ReadError = "Could not read the next TIFF directory.";
        internal const string DirectoryNumberNotKnown = "TIFF directory {0} does not exist.";
        internal const string GeneratorGenericFatalError = "The source images cannot be assembled into one pyramid.";
        internal const string GeneratorNeedInfoToGetLength = "info";
        internal const string GeneratorOneDirectoryPerInfo = "One directory number is needed per info: {0} infos, {1} directory numbers.";
        internal const string GeneratorPipelineDebug = "Building a {0} x {1} image with {2} samples per pixel through: {3}";
    }
}
