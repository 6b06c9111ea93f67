/*
 * Keeps a process-wide string-to-string settings table, loaded lazily from the file at
 * ConfigFilePath with Serializer and cached in Config. Get turns stored strings into typed values.
 * Set and Clear change the cache and write the whole table back. Assigning a new path reloads
 * immediately and copies the existing file beside itself, while Reset drops only the cache so the
 * next access reloads from disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using Mango.Serialization;

using d=AstBuilder.Crypto.d; // MAINTAINED AUTOMATICALLY BY CRYPTOR, CAN BE DELETED
#nullable enable
namespace FenteRia {

  public static class ConfigUtils {

    private static Dictionary<string, string>? Config;
    private static String? configFilePath;
    public static String? ConfigFilePath { 
      get {
        return configFilePath;
      }

      set {
        // Null, empty or unchanged paths are ignored, and copy failures are swallowed so they
        // never stop the switch.
        if (!String.IsNullOrEmpty(value) && !value.Equals(configFilePath)) {
          configFilePath = value;
          OpenConfig();    // Do this first, in case anyone calls Keys.

          try {
            if (File.Exists(value)) {
              File.Copy(value, value + d.ct(-2074097655), true);
            }
          }
          catch (Exception) {
          }
        }
      }
    }

    public static List<String> Keys {  
      get {

        // Reads the cache without loading it, so before a path is set or after Reset this list is
        // empty.
        if (Config != null) 
          return Config.Keys.ToList();
        else
          return new List<String>();
      }
    }

    private static Dictionary<string, string> GetConfig() {
      if (Config == null) {
        Config = LoadConfig();
      }

      return Config;
    }

    public static void Reset() {
      Config = null;
    }

    internal static void ResetAllState() {
      Config = null;
      configFilePath = null;
    }

    public static T Get<T>(string name, T defaultValue) {

      // Resolution order is string, then a TypeConverter, then a public static one-string method
      // found by reflection; for example Get<int>("Width", 5) turns a stored "12" into 12 via
      // Int32Converter and returns 5 when the key is absent.
      if (GetConfig().TryGetValue(name, out String? str)) {

        if (str == null)
          return default(T)!;

        Type theType = typeof(T);

        // Check if string
        if (theType == typeof(String))
          return (T)(object)str;

        // Check if type converter
        var converter = TypeDescriptor.GetConverter(theType);
        if (converter.CanConvertFrom(typeof(String))) {
          return (T)converter.ConvertFromInvariantString(str);
        }

        // See if there's a static Parse 
        var parseMethod = typeof(T).GetMethod(d.ct(-2074097644), new Type[] { typeof(String) });
        if (parseMethod == null)
          throw new ArgumentException(d.ct(-2074097568) + typeof(T).ToString());

        return (T)parseMethod.Invoke(null, new object[] { str });
      }

      return defaultValue;
    }

    public static void Set<T>(string name, T value) {
      var converter = TypeDescriptor.GetConverter(value);
      var str = converter.ConvertToInvariantString(value);
      // The cache is updated before saving, so if no path is set the value stays in memory while
      // SaveConfig throws.
      GetConfig()[name] = str;
      SaveConfig();
    }

    public static void Clear(string name) {
      if (GetConfig().ContainsKey(name)) {
        GetConfig().Remove(name);
        SaveConfig();
      }
    }

    private static void OpenConfig() {
      Config = LoadConfig();
    }

    private static Dictionary<string, string> LoadConfig() {

      // A missing path or file yields an empty table rather than an error.
      if (String.IsNullOrEmpty(ConfigFilePath) || !File.Exists(ConfigFilePath))
        return new Dictionary<string, string>();

      var cfg = Serializer.DeserializeFromFile<Dictionary<string, string>>(ConfigFilePath, d.ct(-2074097590));
      return cfg;
    }

    private static void SaveConfig() {

      if (String.IsNullOrEmpty(ConfigFilePath))
        throw new InvalidOperationException(d.ct(-2074097570));

      new FileInfo(ConfigFilePath).Directory.Create();
      Serializer.SerializeToFile(ConfigFilePath, GetConfig(), d.ct(-2074097590));
    }
  }
}
