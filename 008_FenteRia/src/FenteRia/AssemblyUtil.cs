using System.IO;
using System.Reflection;

namespace FenteRia
{
  public static class AssemblyUtil
  {
    /// <summary>
    /// ApplicationTitle
    /// </summary>
    /// <returns></returns>
    public static string ApplicationTitle()
    {
      return AssemblyTitle(GetEntryAssembly());
    }

    /// <summary>
    /// AssemblyTitle
    /// </summary>
    /// <param name="assembly"></param>
    /// <returns></returns>
    public static string AssemblyTitle(Assembly assembly)
    {
      AssemblyTitleAttribute titleAttribute = GetAttribute<AssemblyTitleAttribute>(assembly);
      if (titleAttribute != null)
      {
        return titleAttribute.Title;
      }

      // Without a title attribute the title falls back to the assembly file name without its
      // extension.
      return Path.GetFileNameWithoutExtension(assembly.CodeBase);
    }

    /// <summary>
    /// ApplicationVersion
    /// </summary>
    /// <returns></returns>
    public static string ApplicationVersion()
    {
      return AssemblyVersion(GetEntryAssembly());
    }

    /// <summary>
    /// AssemblyVersion
    /// </summary>
    /// <param name="assembly"></param>
    /// <returns></returns>
    public static string AssemblyVersion(Assembly assembly)
    {
      return assembly.GetName().Version.ToString();
    }

    /// <summary>
    /// Return a ##.##.## version of the version
    /// </summary>
    /// <param name="assemblyVersion"></param>
    /// <returns></returns>
    public static string FormattedVersion(string assemblyVersion)
    {
      string[] parts = assemblyVersion.Split('.');
      return string.Format("{0}.{1}.{2}", parts[0], parts[1], parts[2]);
    }

    /// <summary>
    /// ApplicationBuildDate
    /// </summary>
    /// <returns></returns>
    public static System.DateTime ApplicationBuildDate()
    {
      return AssemblyBuildDate(GetEntryAssembly());
    }

    /// <summary>
    /// AssemblyBuildDate
    /// </summary>
    /// <param name="assembly"></param>
    /// <returns></returns>
    public static System.DateTime AssemblyBuildDate(Assembly assembly)
    {
      // The returned "build date" is the file's last write time, so copying or touching the file
      // changes it.
      var fi = new FileInfo(assembly.Location);
      return fi.LastWriteTime;
    }


    /// <summary>
    /// ApplicationLocation
    /// </summary>
    /// <returns></returns>
    public static string ApplicationLocation()
    {
      return AssemblyLocation(GetEntryAssembly());
    }

    /// <summary>
    /// AssemblyLocation
    /// </summary>
    /// <param name="assembly"></param>
    /// <returns></returns>
    static string AssemblyLocation(Assembly assembly)
    {
      // Returns the folder that holds the assembly, not the file path.
      return Path.GetDirectoryName(assembly.Location);
    }

    /// <summary>
    /// AssemblyDescription
    /// </summary>
    /// <returns></returns>
    public static string AssemblyDescription()
    {
      // Reads the attribute from the entry assembly only, not from a passed assembly.
      AssemblyDescriptionAttribute descriptionAttribute =
          GetAttribute<AssemblyDescriptionAttribute>();
      if (descriptionAttribute != null)
      {
        return descriptionAttribute.Description;
      }

      return "";
    }

    /// <summary>
    /// AssemblyProduct
    /// </summary>
    /// <returns></returns>
    public static string AssemblyProduct()
    {
      AssemblyProductAttribute productAttribute =
          GetAttribute<AssemblyProductAttribute>();
      if (productAttribute != null)
      {
        return productAttribute.Product;
      }

      return "";
    }

    /// <summary>
    /// AssemblyCopyright
    /// </summary>
    /// <returns></returns>
    public static string AssemblyCopyright()
    {
      AssemblyCopyrightAttribute copyrightAttribute =
          GetAttribute<AssemblyCopyrightAttribute>();
      if (copyrightAttribute != null)
      {
        return copyrightAttribute.Copyright;
      }

      return "";
    }

    /// <summary>
    /// AssemblyCompany
    /// </summary>
    /// <returns></returns>
    public static string AssemblyCompany()
    {
      AssemblyCompanyAttribute companyAttribute = GetAttribute<AssemblyCompanyAttribute>();
      if (companyAttribute != null)
      {
        return companyAttribute.Company;
      }

      return "";
    }


    /// <summary>
    /// Get a custom attribute for the entry assembly
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    private static T GetAttribute<T>() where T : System.Attribute
    {
      return GetAttribute<T>(GetEntryAssembly());
    }

    /// <summary>
    /// Get a custom attribute from a given assembly
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="assembly"></param>
    /// <returns></returns>
    private static T GetAttribute<T>(Assembly assembly) where T : System.Attribute
    {
      // Inherited attributes are ignored, and when several exist only the first is used.
      object[] attributes = assembly.GetCustomAttributes(typeof(T), false);
      if (attributes.Length == 0)
      {
        return null;
      }

      return attributes[0] as T;
    }

    /// <summary>
    /// GetEntryAssembly
    /// </summary>
    /// <returns></returns>
    public static Assembly GetEntryAssembly()
    {
      // Assembly.GetEntryAssembly returns null when no managed entry point started the process, so
      // the executing assembly is used instead.
      Assembly assembly = Assembly.GetEntryAssembly();
      if (assembly != null)
      {
        return assembly;
      }

      // Try Assembly.GetExecutingAssembly() if GetEntryAssembly() fails
      // if it's called from a unit-test within VS it will still fail because it's not executed from the program itself
      return Assembly.GetExecutingAssembly();
    }
  }
}
