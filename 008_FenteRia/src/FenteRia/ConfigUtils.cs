using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Mango.Serialization;

namespace FenteRia
{
  public static class ConfigUtils
  {
    /// <summary>
    /// ConfigFilePath - set this to the base path of the configuration file, or to the empty string to disable config load/save
    /// </summary>
    public static string ConfigFilePath
    {
      get
      {
        return m_configPath;
      }
      set
      {
        // A null, empty or unchanged path is ignored, so setting it cannot turn config off once a
        // path is set.
        if (!string.IsNullOrEmpty(value) && !value.Equals(m_configPath))
        {
          m_configPath = value;
          ResetAndLoad();

          // try to create a backup of the config file
          try
          {
            if (File.Exists(value))
            {
              // The backup is taken after loading and overwrites any earlier .bak; copy failures
              // are swallowed.
              File.Copy(value, value + ".bak", true);
            }
          }
          catch (Exception) { }
        }
      }
    }

    public static void Reset()
    {
      m_config = null;
    }

    internal static void Clear()
    {
      m_config = null;
      m_configPath = null;
    }

    /// <summary>
    /// List of current keys in config
    /// </summary>
    public static List<string> Keys
    {
      get
      {
        return m_config == null ? new List<string>() : m_config.Keys.ToList();
      }
    }

    /// <summary>
    /// Get(name) - return the value of the given configuration key if it's present, otherwise return the provided default value
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="name"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static T Get<T>(string name, T defaultValue)
    {
      string value;

      // check if we have the key, return it converted to type T from its stored representation as a string
      if (Config.TryGetValue(name, out value))
      {
        if (value == null)
        {
          return default(T);
        }

        var targetType = typeof(T);

        // can't safely convert string to string.  it will fail
        if (targetType == typeof(string))
        {
          return (T)(object)value;
        }

        var converter = TypeDescriptor.GetConverter(targetType);

        if (converter.CanConvertFrom(typeof(string)))
        {
          // The invariant culture keeps values such as decimals readable across locales.
          return (T)converter.ConvertFromInvariantString(value);
        }

        // Types with no string converter fall back to a public static Parse(string) method, found
        // by reflection.
        var parseMethod = typeof(T).GetMethod("Parse", new Type[] { typeof(string) });
        if (parseMethod == null)
        {
          throw new ArgumentException("Invalid type for Config.Get(): " + typeof(T).ToString());
        }

        // Set stored the value as invariant text, so it is parsed under the invariant locale too.
        using (new Serializer.InvariantLocale())
        {
          return (T)parseMethod.Invoke(null, new object[] { value });
        }
      }

      // otherwise return default
      return defaultValue;
    }

    /// <summary>
    /// Set(name, value) - set the value of the given configuration key, replacing it if it was already there, and save changes
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public static void Set<T>(string name, T value)
    {
      // Values are stored as invariant-culture strings, to match what Get reads back.
      var valueString = TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
      Config[name] = valueString;
      // Every Set writes the whole file immediately.
      SaveConfiguration();
    }

    /// <summary>
    /// Clear(name) - clear the current value of the given configuration key if it's present, and save changes
    /// </summary>
    /// <param name="name"></param>
    public static void Clear(string name)
    {
      if (Config.ContainsKey(name))
      {
        Config.Remove(name);
        SaveConfiguration();
      }
    }

    /// <summary>
    /// Convenience function for reloading the config from the config file if it gets changed outside my sphere of control.
    /// </summary>
    private static void ResetAndLoad()
    {
      m_config = LoadConfiguration();
    }

    private static Dictionary<string, string> LoadConfiguration()
    {
      if (string.IsNullOrEmpty(ConfigFilePath) || !File.Exists(ConfigFilePath))
      {
        return new Dictionary<string, string>();
      }

      return Serializer.DeserializeFromFile<Dictionary<string, string>>(ConfigFilePath, "Configuration");
    }

    private static void SaveConfiguration()
    {
      if (string.IsNullOrEmpty(ConfigFilePath))
      {
        throw new InvalidOperationException("ConfigUtils.ConfigFilePath not set");
      }

      // ensure directory exists
      FileInfo fi = new FileInfo(ConfigFilePath);
      // Creates the folder if it is missing; does nothing when it already exists.
      fi.Directory.Create();

      // serialize config object
      Serializer.SerializeToFile(ConfigFilePath, Config, "Configuration");
    }

    static Dictionary<string, string> Config
    {
      get
      {
        // Loads lazily on first use, and again after Reset.
        if (m_config == null)
        {
          m_config = LoadConfiguration();
        }

        return m_config;
      }
    }

    private static Dictionary<string, string> m_config = null;
    private static string m_configPath = null;
  }
}
