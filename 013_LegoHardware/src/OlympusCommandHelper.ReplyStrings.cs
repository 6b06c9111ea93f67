namespace Lego.Hardware {

    // The reply strings of the Olympus command exchange: the acknowledgement looked for after a
    // command, the marker between key and values, and the error texts.
    public partial class OlympusCommandHelper {
        /// <summary>{0}: the unit number (1), {1}: the command key; an acknowledged command echoes key and "+".</summary>
        protected const string FormatComplete = "{0}{1}" + AcknowledgmentKey;

        /// <summary>Follows the key in a command with values and in a query reply.</summary>
        protected const string ValueMarker = "=";

        /// <summary>{0}: the error key, {1}: the reply.</summary>
        protected const string ErrorMessge = "{0} The reply holds no value for the query: {1}";

        /// <summary>{0}: what was set, {1}: the value, {2}: the query key.</summary>
        protected const string parameterBaloneyError = "Setting the {0} to {1} did not take effect: query {2} reports another value.";
    }
}
