namespace FenteRia
{
    public static class Common
    {
        /// <summary>
        /// The DescriptionVersion new slide images are written with. Readers treat versions
        /// from 3 on as the current layout (band names from the frames, raw-byte hashing).
        /// </summary>
        public const string DefaultPelbeTorUID = "3";
    }
}
