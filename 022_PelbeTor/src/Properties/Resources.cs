namespace PelbeTor.Properties
{
    /// <summary>
    /// The texts PelbeTor looks up by name.
    /// </summary>
    internal static class Resources
    {
        /// <summary>{0} the requested rectangle, {1} the frame's pixel extent.</summary>
        internal static string reqPixels => "The requested pixels {0} are not all inside the image {1}.";

        internal static string bPiSample => "Only 8, 16 or 32 bits per sample are supported.";

        /// <summary>
        /// The placeholder validation code written before a file is hashed: an AcquisitionInfo
        /// note, which PelbeTorHash.AddHash replaces with the hash.
        /// </summary>
        internal static string v30haykta3 => "AcquisitionInfo=\"v30haykta3\"";
    }
}
