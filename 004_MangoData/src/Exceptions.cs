using System;

namespace Mango.Data
{
    /// <summary>A cube and a spectral library cannot be unmixed the way that was asked.</summary>
    public class UnmixBehaviorException : Exception
    {
        public UnmixBehaviorException(string message) : base(message) { }
    }

    /// <summary>An .im3 archive lacks an entry or holds one that cannot be read.</summary>
    public class ArchiveReadException : Exception
    {
        public ArchiveReadException(string message) : base(message) { }
    }

    /// <summary>A region or region collection was used wrongly.</summary>
    public class RegionException : Exception
    {
        public RegionException(string message) : base(message) { }
    }

    /// <summary>Saved data in a version that can no longer be read.</summary>
    public class DeprecatedException : Exception
    {
        public DeprecatedException(string message) : base(message) { }
    }

    /// <summary>A digital slide (or its annotation file) cannot be used as asked.</summary>
    public class DigitalSlideSupportException : Exception
    {
        public DigitalSlideSupportException(string message) : base(message) { }
    }
}
