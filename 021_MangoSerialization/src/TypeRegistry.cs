/*
 * Keeps a process-wide map from tag strings to types, filled by scanning non-Microsoft assemblies
 * for types that MangoSerializationAttribute.SerializeTypeAs names. Get returns null for
 * unregistered tags, so RegisterAssemblies needs to run before lookups.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Mango.Serialization {
  // Purpose of this is to provide a mapping of string -> class type to make it easier to
  // serialize polymorphic objects.
  public static class TypeRegistry {
    private static Dictionary<string, Type> sTags = new Dictionary<string, Type>();

    public static void Register(string tag, Type type) {
      // Registering a tag again with the same type is allowed; a different type for an existing
      // tag throws.
      if (sTags.TryGetValue(tag, out Type old) && old != type) {
        throw new ArgumentException($"Attempting to register tag {tag} to type {type}, but it already exists with type {old}");
      }
      sTags[tag] = type;
    }
    public static Type Get(string tag) => sTags.TryGetValue(tag, out var type) ? type : null;

    public static void RegisterAssemblies() {
      // Subscribing before enumerating keeps assemblies loaded during the scan from being missed;
      // one seen twice is harmless because Register accepts the same pair again.
      AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoaded;
      var assemblies = AppDomain.CurrentDomain.GetAssemblies();
      foreach (var asm in assemblies) {
        RegisterAssembly(asm);
      }
    }

    private static void OnAssemblyLoaded(object s, AssemblyLoadEventArgs args) {
      RegisterAssembly(args.LoadedAssembly);
    }

    private static void RegisterAssembly(Assembly s) {
      try {
        // Filter out .NET framework assemblies
        {
          AssemblyCompanyAttribute attrib = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(s, typeof(AssemblyCompanyAttribute));
          // An assembly without the company attribute is not skipped, since the null test falls
          // through to false.
          if (attrib?.Company.Contains("Microsoft") ?? false) {
            return;
          }
        }
        var types = s.GetTypes();
        for (int i = 0; i < types.Length; i++) {
          var type = types[i];
          if (MangoSerializationAttribute.SerializeTypeAs(type) is string name) {
            Register(name, type);
          }
        }
      } catch (ReflectionTypeLoadException ex) {
        string exStr = "";
        foreach (var loaderException in ex.LoaderExceptions) {
          exStr += "\n" + loaderException.Message;
        }
        // Rethrows with each loader message on its own line as the exception message.
        throw new ReflectionTypeLoadException(ex.Types, ex.LoaderExceptions, exStr);
      }
    }
  }
}
