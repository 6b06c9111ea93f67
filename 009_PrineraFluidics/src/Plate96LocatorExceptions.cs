using System;

namespace Prinera.Fluidics
{
    /// <summary>
    /// Base of the errors that make a set of calibrated plate corners unusable. Each subclass names
    /// the check in Plate96Locator that failed, so the UI can say which.
    /// </summary>
    public class Plate96LocatorException : Exception
    {
        public Plate96LocatorException(string message) : base(message) { }
    }

    /// <summary>Row step (A to H) runs in +X instead of -X.</summary>
    public class PlateAlphaStepException : Plate96LocatorException
    {
        public PlateAlphaStepException(string message) : base(message) { }
    }

    /// <summary>Column step (1 to 12) runs in +Y instead of -Y.</summary>
    public class PlateNumericStepException : Plate96LocatorException
    {
        public PlateNumericStepException(string message) : base(message) { }
    }

    /// <summary>Row pitch in X is off the nominal 9 mm by more than the scale tolerance.</summary>
    public class PlateNormalizedWidthException : Plate96LocatorException
    {
        public PlateNormalizedWidthException(string message) : base(message) { }
    }

    /// <summary>Column pitch in Y is off the nominal 9 mm by more than the scale tolerance.</summary>
    public class PlateNormalizedHeightException : Plate96LocatorException
    {
        public PlateNormalizedHeightException(string message) : base(message) { }
    }

    /// <summary>Row step has too much Y in it (skew).</summary>
    public class PlateRelativeXYContributionException : Plate96LocatorException
    {
        public PlateRelativeXYContributionException(string message) : base(message) { }
    }

    /// <summary>Column step has too much X in it (skew).</summary>
    public class PlateRelativeYXContributionException : Plate96LocatorException
    {
        public PlateRelativeYXContributionException(string message) : base(message) { }
    }

    /// <summary>The corners' heights differ by more than the allowed Z range.</summary>
    public class PlateZRangeException : Plate96LocatorException
    {
        public PlateZRangeException(string message) : base(message) { }
    }

    /// <summary>A corner is higher than the plate's allowed Z maximum (thrown by the calibration model).</summary>
    public class PlateZMaxException : Plate96LocatorException
    {
        public PlateZMaxException(string message) : base(message) { }
    }

    /// <summary>
    /// The plate corners are usable but look doubtful; callers save them and warn.
    /// </summary>
    public class WellPlateWarningException : Exception
    {
        public WellPlateWarningException(string message) : base(message) { }
    }
}
