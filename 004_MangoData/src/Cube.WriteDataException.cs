using System;

namespace Mango.Data
{
    public partial class Cube
    {
        /// <summary>A cube could not be written to a file.</summary>
        public class WriteDataException : Exception
        {
            public WriteDataException(string message) : base(message) { }
        }
    }
}
