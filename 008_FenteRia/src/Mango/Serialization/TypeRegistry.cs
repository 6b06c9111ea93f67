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
        /// Registering the same tag again for the same type does nothing, since the entry is just
        /// rewritten. Registering a tag already used by a different type throws, so one alias
        /// cannot map to two classes.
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
   

        /// <summary>
        /// Subscribing before the loop means an assembly loaded while the loop is running is still
        /// registered.
        /// </summary>
        public static void RegisterAssemblies()
        {
            AppDomain mine = AppDomain.CurrentDomain;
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
                // Assemblies whose company attribute contains "Microsoft" are skipped without
                // scanning their types.
                if (att != null && att.Company.Contains("Microsoft"))
                {
                    return;
                }
                foreach (Type type in assembly.GetTypes())
                {
                    string tag = MangoSerializationAttribute.SerializeTypeAs(type);
                    if (tag != null)
                    {
                        Register(tag, type);
                    }
                }
            }
            catch (ReflectionTypeLoadException err)
            {
                string loadInfo = "Unable to load one or more of the requested types.";
                foreach (Exception subErr in err.LoaderExceptions)
                {
                    loadInfo += "\r\n" + subErr.Message;
                }
                // The exception is thrown again with each loader message added, because the
                // original message does not say which types failed to load.
                throw new ReflectionTypeLoadException(err.Types,
                    err.LoaderExceptions, loadInfo);
            }
        }
    }
}
