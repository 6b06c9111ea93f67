using Scanner.Data;

namespace AlignmentApp.Core
{
    /// <summary>
    /// Names of the objectives the camera-rotation and condenser alignments use.
    /// </summary>
    internal static class MagCode
    {
        /// <summary>The 4x objective (field stop).</summary>
        public const string ISO4 = DataUtilitiesBase.ObjectiveName4x;

        /// <summary>The 20x objective (camera rotation, condenser centering and height).</summary>
        public const string ORV20 = DataUtilitiesBase.ObjectiveName20x;
    }
}
