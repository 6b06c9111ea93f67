/*
 * Reads identity details of the running application from its entry assembly: title, version, build
 * time and install directory. Each Application* method resolves the assembly through
 * GetEntryAssembly and passes it to a matching Assembly* helper. RecordApplicationTitle can
 * override the title through a static field shared by all callers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.IO;

using d=AstBuilder.Crypto.d; // MAINTAINED AUTOMATICALLY BY CRYPTOR, CAN BE DELETED
#nullable enable
namespace FenteRia {

  public static partial class AssemblyUtil {

    private static T? GetAssemblyAttribute<T>(Assembly assembly) where T : Attribute {
      var attrs = assembly.GetCustomAttributes(typeof(T), inherit: false);
      return attrs.Length > 0 ? attrs[0] as T : null;
    }

    public static Assembly GetEntryAssembly() {
      // Assembly.GetEntryAssembly returns null when the process was not started from a managed
      // executable, so the assembly containing this code is used instead.
      return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
    }

    private static String recordedTitle = String.Empty;
    /// <summary>
    /// A recorded non-empty title takes precedence, while recording an empty string falls back to
    /// the entry assembly's title.
    /// </summary>
    public static String ApplicationTitle( ) {

      // Title is immediately available if it was manually specified.
      if (!String.IsNullOrEmpty(recordedTitle))
        return recordedTitle;

      var result = AssemblyTitle(GetEntryAssembly());
      return result;
    }

    public static void RecordApplicationTitle(String title) {
      recordedTitle = title;
    }
    
    public static String ApplicationVersion( ) {

      var version = AssemblyVersion(GetEntryAssembly());
      return version;
    }

    public static String AssemblyVersion(Assembly assembly) {

      var version = assembly.GetName().Version!.ToString();
      return version;
    }

    public static String FormattedVersion(String assemblyVersion) {

      var versionAry = assemblyVersion.Split('.');
      return String.Format(d.ct(-2074097478), versionAry[0], versionAry[1], versionAry[2]);
    }

    public static DateTime ApplicationBuildDate( ) {

      var date = AssemblyBuildDate(GetEntryAssembly());
      return date;
    }

    public static DateTime AssemblyBuildDate(Assembly assembly) {

      // Get the file info of the assembly
      var asmLocation = assembly.Location;
      var fileInfo = new FileInfo(asmLocation);

      // Return the last write time, which is the build time.
      var result = fileInfo.LastWriteTime;
      return result;
    }

    public static String ApplicationLocation( ) {

      var result = AssemblyDirectory(GetEntryAssembly());
      return result;
    }

    private static String AssemblyDirectory(Assembly assembly) {
      var location = Path.GetDirectoryName(assembly.Location);
      return location!;
    }
  }
}
