using System;

namespace Scanner.Data
{
    /// <summary>No best-focus position could be found in a sweep of sharpness readings.</summary>
    public class SharpnessSearchException : Exception
    {
        public SharpnessSearchException(string message) : base(message) { }
    }

    /// <summary>A focus measurement could not be made or gave no usable result.</summary>
    public class FocusMeasurementException : Exception
    {
        public FocusMeasurementException(string message) : base(message) { }
    }

    /// <summary>Focus finding over a scan found no usable focus surface.</summary>
    public class ScanFocusFindingFailedException : Exception
    {
        public ScanFocusFindingFailedException(string message) : base(message) { }
    }

    /// <summary>No sample was found on the slide.</summary>
    public class SampleFindingException : Exception
    {
        public SampleFindingException(string message) : base(message) { }
    }

    /// <summary>A slide could not be registered to an image of it.</summary>
    public class SlideRegistrationException : Exception
    {
        public SlideRegistrationException(string message) : base(message) { }
    }

    /// <summary>Image strips could not be registered to one another.</summary>
    public class ImageStripRegistrationException : Exception
    {
        public ImageStripRegistrationException(string message) : base(message) { }
    }

    /// <summary>A slide's task cannot go on.</summary>
    public class SlideTaskFailedException : Exception
    {
        public SlideTaskFailedException(string message) : base(message) { }
    }
}
