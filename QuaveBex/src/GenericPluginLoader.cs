/*
 * Finds and creates plugin objects for an interface T from the DLLs in one folder. LoadPlugins
 * checks that the folder exists and then asks GetPluginTypesInDirectory for matching types. That
 * method loads each DLL whose file name carries a plugin prefix and keeps the concrete types that
 * implement an interface with T's full name. Each kept type is then created through its public
 * parameterless constructor. AssemblyDirectory gives callers the folder of the running assembly,
 * so they can build plugin paths from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace QuaveBex
{
    public static class GenericPluginLoader<T>
    {
        /// <summary>
        /// CodeBase is a URI, so it goes through UriBuilder and unescaping to get a filesystem path
        /// (for example "%20" turns back into a space).
        /// </summary>
        public static string AssemblyDirectory { get { return Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path)); } }

        public static ICollection<T> LoadPlugins(string path)
        {
            // A missing folder gives an empty list instead of an exception.
            if (!Directory.Exists(path))
            {
                return new List<T>();
            }

            return GetPluginTypesInDirectory(path).Select(type => (T)Activator.CreateInstance(type)).ToList();
        }

        private static ICollection<Type> GetPluginTypesInDirectory(string path)
        {
            List<string> dllFileNames;
            List<Assembly> assemblies = new List<Assembly>();
            Type expectedType;
            List<Type> result = new List<Type>();
    
            dllFileNames = Directory.GetFiles(path, "*.dll", SearchOption.TopDirectoryOnly).ToList();

            foreach (string dllFile in dllFileNames)
            {
                string name = Path.GetFileName(dllFile);
                // "PluginContracts" also starts with "Plugin", so the inner check is what keeps it
                // from being loaded.
                if (name.StartsWith("NotificationPlugin") || name.StartsWith("Plugin"))
                {
                    if (!name.StartsWith("PluginContracts"))
                    {
                        var assembly = Assembly.LoadFrom(dllFile);
                        assemblies.Add(assembly);
                    }
                }
            }

            expectedType = typeof(T);

            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // Only the first loader exception is rethrown, so one type that can't load in
                    // any matched DLL stops the whole scan.
                    throw ex.LoaderExceptions[0];
                }

                foreach (Type type in types)
                {
                    // Interfaces are matched by full name, so a type qualifies when it implements
                    // an interface whose full name equals T's.
                    if ((!type.IsInterface) && (!type.IsAbstract) && (type.GetInterface(expectedType.FullName) != null))
                    {
                        result.Add(type);
                    }
                }
            }

            return result;
        }
    }



}
