using System;

namespace Dralaren.Acquisition
{
    /// <summary>
    /// Material (a slide) could not be moved between the loader and the stage as asked.
    /// </summary>
    public class MaterialHandlingException : Exception
    {
        public MaterialHandlingException(string message)
            : base(message)
        {
        }
    }
}
