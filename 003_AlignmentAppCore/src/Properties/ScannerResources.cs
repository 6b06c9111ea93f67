namespace Scanner.Properties
{
    /// <summary>
    /// Texts of the camera-rotation model. CameraRotation
    /// takes the rotation and its annotation; the annotation is HTML-like, Bold/BoldEnd wrapping
    /// the direction.
    /// </summary>
    internal static class Resources
    {
        internal static string SolutionCancellation => "Camera rotation calculation cancelled; last registration error {0}.";
        internal static string CameraRotation => "Camera rotation: {0} degrees. {1}";
        internal static string LargeRotation => "Large rotation: turn the camera ";
        internal static string VerySmallRotation => "Very small rotation: turn the camera slightly ";
        internal static string SmallRotation => "Small rotation: within tolerance, turn ";
        internal static string ClockwiseRotation => "clockwise";
        internal static string CounterclockwiseRotation => "counterclockwise";
        internal static string Bold => "<b>";
        internal static string BoldEnd => "</b>";
    }
}
