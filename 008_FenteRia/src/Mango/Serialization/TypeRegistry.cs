/*
 * Maps alias strings from MangoSerializationAttribute to types, so the serializer can rebuild a
 * subclass or generic argument named in the XML. RegisterAssemblies, run from Serializer's static
 * constructor, scans every loaded assembly and subscribes to AssemblyLoad so later assemblies are
 * scanned as they load. Register accepts a tag again for the same type but throws for a different
 * one, and Get returns null for an unknown tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Mango.Serialization
{
    /// <summary>
    /// This class registers classes marked with MangoSerializationAttribute, so that
    /// they can be found and deserialized.
    /// </summary>
    public static class TypeRegistry
    {
        private static Dictionary<string, Type> m_registry = new Dictionary<string, Type>();

        /// <summary>
        /// A conflicting tag's ArgumentException is not caught by RegisterAssembly. During the
        /// initial scan it surfaces from Serializer's static constructor as a
        /// TypeInitializationException.
        /// </summary>
        public static void Register(string tag, Type type)
        {
            Type existingType;
            if (m_registry.TryGetValue(tag, out existingType))
            {
                if (existingType != type)
                {
                    throw new ArgumentException(String.Format(
                        "TypeRegistry already contains entry for {0}: {1} ({2})",
                        tag, type, existingType));
                }
            }
            m_registry[tag] = type;
        }

        public static Type Get(string tag)
        {
            Type result;
            m_registry.TryGetValue(tag, out result);
            return result;
        }
   

        public static void RegisterAssemblies()
        {
            AppDomain mine = AppDomain.CurrentDomain;
            // The handler is attached before the loaded assemblies are enumerated, so one that
            // loads in between is not missed; scanning an assembly twice is accepted by Register.
            mine.AssemblyLoad += new AssemblyLoadEventHandler(OnAssemblyLoad);
            foreach (Assembly assembly in mine.GetAssemblies()) {
                RegisterAssembly(assembly);
            }
        }

        private static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            RegisterAssembly(args.LoadedAssembly);
        }

        private static void RegisterAssembly(Assembly assembly)
        {
            try
            {
                System.Reflection.AssemblyCompanyAttribute att = (Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute);
                // Assemblies whose AssemblyCompany contains "Microsoft" are not scanned, so no
                // alias declared in them is registered.
                if (att != null && att.Company.Contains("Microsoft"))
                {
                    return;
                }
                RegisterTypes(assembly.GetTypes());
            }
            catch (ReflectionTypeLoadException err)
            {
                // Types that need a library this platform lacks (WPF under Mono) cannot load; the
                // others are registered and the loader messages traced (not through Log, which may itself
                // be loading NLog at this moment).
                string loadInfo = "Unable to load one or more of the requested types of " + assembly.GetName().Name + ".";
                foreach (Exception subErr in err.LoaderExceptions)
                {
                    loadInfo += "\r\n" + subErr.Message;
                }
                System.Diagnostics.Trace.TraceWarning(loadInfo);
                // ReflectionTypeLoadException.Types holds null for each type that failed to load;
                // the rest are registered as usual.
                RegisterTypes(err.Types.Where(t => t != null));
            }
        }

        private static void RegisterTypes(IEnumerable<Type> types)
        {
            foreach (Type type in types)
            {
                // Only a type that carries the attribute itself is registered, because
                // SerializeTypeAs does not look at base classes.
                string tag = MangoSerializationAttribute.SerializeTypeAs(type);
                if (tag != null)
                {
                    Register(tag, type);
                }
            }
        }
    }
}
