namespace Mango.WPFWidgets
{
    /// <summary>
    /// The texts this library shows or logs.
    /// </summary>
    internal static class A
    {
        internal static class Strings
        {
            /// <summary>About box details: {0} the build date, {1} the revision.</summary>
            public const string STR_EN_01440 = "Build date: {0}\r\nRevision: {1}";
            /// <summary>Put between the about box details and the caller's additional text.</summary>
            public const string STR_EN_0191 = "\r\n";
            /// <summary>The about box logo used when the caller gives none.</summary>
            public const string STR_EN_01438 = "pack://application:,,,/WPFWidgets;component/Images/Logo.png";
            /// <summary>Followed by the name asked for that no bitmap was added under.</summary>
            public const string STR_EN_01441 = "Image not found: ";
            /// <summary>Shown in the busy overlay once cancel is clicked.</summary>
            public const string STR_EN_1598 = "Cancelling...";
            /// <summary>Asked to start background work while other work is running (can-execute check).</summary>
            public const string STR_EN_00980 = "Background work is already running; wait for it to finish before starting more.";
            /// <summary>Started background work while other work is running.</summary>
            public const string STR_EN_01025 = "Cannot start background work: the busy overlay is already running a workload.";
            /// <summary>Logged when the background work was cancelled.</summary>
            public const string STR_EN_01026 = "Background work cancelled.";
            /// <summary>Logged when the background work failed.</summary>
            public const string STR_EN_0872 = "Background work failed.";
        }
    }
}
