using System;

/// <summary>Display names of the shell folders the folder tree treats specially.</summary>
internal static class ShellFolderNames
{
    public static readonly string Desktop = "Desktop";
    public static readonly string Computer = "Computer";
    public static readonly string Network = "Network";
    public static readonly string EntireNetwork = "Entire Network";
    public static readonly string WindowsNetwork = "Microsoft Windows Network";
    /// <summary>The user's own folder, shown on the desktop under the user's name.</summary>
    public static readonly string UserFolder = Environment.UserName;
}
