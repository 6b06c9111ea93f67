using System.Collections.Generic;

namespace CodexOperations
{
    /// <summary>
    /// Texts of the fluidics steps' messages, looked up by <see cref="MiscStringDefsText.GetValueOrDefault"/>.
    /// </summary>
    public enum MiscStringDefs
    {
        SAMPLE_CHAMBER,
        INCUBATING,
        INCUBATE_DETAILS,
        INCUBATE_DETAILS_SECONDS,
        INCUBATE_DETAILS_MINUTE,
        INCUBATE_DETAILS_MINUTES,
        INCUBATE_SECONDS_NEGATIVE,
        INCUBATE_SECONDS_TOO_LONG,
    }

    public static class MiscStringDefsText
    {
        private static readonly Dictionary<MiscStringDefs, string> s_texts = new Dictionary<MiscStringDefs, string>
        {
            { MiscStringDefs.SAMPLE_CHAMBER, "sample chamber" },
            { MiscStringDefs.INCUBATING, "Incubating" },
            // {0}: seconds
            { MiscStringDefs.INCUBATE_DETAILS, "Incubate for {0} seconds" },
            // {0}: INCUBATING, {1}: seconds
            { MiscStringDefs.INCUBATE_DETAILS_SECONDS, "{0} for {1} seconds" },
            { MiscStringDefs.INCUBATE_DETAILS_MINUTE, "Incubating for 1 minute" },
            // {0}: INCUBATING, {1}: minutes
            { MiscStringDefs.INCUBATE_DETAILS_MINUTES, "{0} for {1:0.#} minutes" },
            { MiscStringDefs.INCUBATE_SECONDS_NEGATIVE, "Incubation time must be greater than zero seconds" },
            { MiscStringDefs.INCUBATE_SECONDS_TOO_LONG, "Incubation time must be at most 2000 seconds" },
        };

        /// <summary>The text for the key, or the key's name where it has none.</summary>
        public static string GetValueOrDefault(this MiscStringDefs key)
        {
            return s_texts.TryGetValue(key, out string text) ? text : key.ToString();
        }
    }
}
