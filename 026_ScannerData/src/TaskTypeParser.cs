namespace Scanner.Data;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// This TaskType parser translates TaskType-related constants in either direction.
/// </summary>
public static class TaskTypeParser
{
    internal static string IgnoredSlideString = StringLocalizer.Get("TaskTypeParser_IgnoredSlideString");
    internal static string ScanOnlyString = StringLocalizer.Get("TaskTypeParser_WholeSlideScanString");
    internal static string ScanAndHoldString = StringLocalizer.Get("TaskTypeParser_ChooseMsiRegionsAndHoldString");
    /// <summary>
    /// The display strings are read once when the class is first touched, so a culture change
    /// afterwards does not alter them.
    /// </summary>
    internal static string ScanAndAcquireString = StringLocalizer.Get("TaskTypeParser_ChooseMsiRegionsAndAcquireString");
    internal static string AcquireOnlyString = StringLocalizer.Get("TaskTypeParser_AcquireOnlyString");

    /// <summary>
    /// Parsing relies on every value here being distinct ignoring case; two tasks sharing a display
    /// text would make Single throw.
    /// </summary>
    private static Dictionary<TaskType, string> TaskTypeDictionary = new()
                                                                     {
                                                                         { TaskType.None, string.Empty },
                                                                         { TaskType.IgnoreSlide, IgnoredSlideString },
                                                                         { TaskType.ScanOnly, ScanOnlyString },
                                                                         { TaskType.ScanChooseMsiRegionsAndHold, ScanAndHoldString },
                                                                         { TaskType.ScanChooseMsiRegionsAndAcquire, ScanAndAcquireString },
                                                                         { TaskType.AcquireMsiRegionsOnly, AcquireOnlyString },
                                                                     };

    /// <summary>
    /// This method turns a TaskType into the string representation for exports and user readability.
    /// </summary>
    /// <param name="type">The TaskType being passed for the tranlation.</param>
    /// <returns>The translated string value.</returns>
    public static string GetTaskString(this TaskType type) => TaskTypeDictionary[type];

    /// <summary>
    /// This method converts a string task description to the appropriate TaskType.
    /// </summary>
    /// <param name="taskString">The string that is being translated.</param>
    /// <param name="number">
    /// A reference to the numerical value extracted from the string, to tell us which pass this is targeting.
    /// </param>
    /// <returns>The translated TaskType.</returns>
    public static TaskType ParseTaskType(string taskString, ref int number)
    {
        // Blank or whitespace-only input means no task rather than an error.
        if (string.IsNullOrWhiteSpace(taskString))
        {
            return TaskType.None;
        }

        taskString = taskString.Trim();

        // The acquire-pass form carries a pass number, so it is tested before the exact-text
        // lookup; number stays 0 for every other outcome.
        if (IsAcquireMsiPass(taskString, out number))
        {
            return TaskType.AcquireMsiRegionsOnly;
        }

        // Matching ignores case, so a trimmed "SCAN ONLY"-style variant of a known text is
        // accepted.
        if (!TaskTypeDictionary.Values.Select(x => x.ToLowerInvariant()).Contains(taskString.ToLowerInvariant()))
        {
            throw new ArgumentException(string.Format(StringLocalizer.Get("TaskTypeParser_ParseTaskType_TaskValueException"), taskString));
        }

        return TaskTypeDictionary.Keys.Single(a => string.Equals(TaskTypeDictionary[a], taskString, StringComparison.InvariantCultureIgnoreCase));
    }

    private static bool IsAcquireMsiPass(string taskString, out int number)
    {
        // The regex is built from the lower-cased acquire text because the input is lower-cased
        // before matching.
        var msiPassRegex = new Regex(string.Format(StringLocalizer.Get("TaskTypeParser_AcquireMsiPassRegex_Format"), AcquireOnlyString.ToLowerInvariant()));
        var match        = msiPassRegex.Match(taskString.ToLowerInvariant());

        number = 0;
        if (match.Success)
        {
            // Throws if the captured group is not a valid int, for example when the digits
            // overflow.
            number = int.Parse(match.Groups[1].Value);
        }

        return match.Success;
    }
}
