namespace Scanner.Hardware.Communication
{
    /// <summary> A wrapper around the size of the command blocks.  Elements are
    /// controlled by OpCode* classes. </summary>
    public struct DataBlockSize
    {
        /// <summary>
        /// Counts are in 16-bit words, not bytes.
        /// </summary>
        public ushort SendWordCount;
        public ushort ReplyWordCount;

        /// <summary>
        /// Taking bytes limits each count to 255 words, though the fields are ushort.
        /// </summary>
        public DataBlockSize(byte send, byte reply = 0)
        {
            SendWordCount  = send;
            ReplyWordCount = reply;
        }
    } // DataBlockSize
}// namespace
