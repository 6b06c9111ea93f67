namespace Lego.Hardware {

    // The serialization keys of the mechanisms' state and the controller key of the exposure time
    // channel amount.
    public partial class OlympusMechanisms {
        /// <summary>Queried and set with the channel amount as its value.</summary>
        private const string ExposureTimeChAmountKey = "ETCH";

        private static class Keys {
            public const string VersionIdKey = "Version";
            public const string PositionKey = "EpiWheelPosition";
            public const string ObjectiveKey = "NosepiecePosition";
            public const string ShutterKey = "ShutterState";
        }
    }
}
