using System.Collections.Generic;

namespace LocalResources
{
    /// <summary>
    /// The app's local UI strings, looked up by their readable key. An unknown key comes back as itself.
    /// </summary>
    public static class LocalResourceUtil
    {
        private static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>
        {
            { "PCAutomationNotConnectedText", "Not connected" },
            { "PCPeripheralBoardNotConnectedText", "Peripheral board not connected" },
        };

        public static string GetString(string key)
        {
            return s_strings.TryGetValue(key, out string text) ? text : key;
        }
    }
}
