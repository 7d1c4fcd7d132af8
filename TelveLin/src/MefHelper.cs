/*
 * Discovers plug-ins with System.Composition. GetPlugInDlls finds candidate assemblies one
 * directory below the plug-in root, and LoadPlugInTypes loads them and keeps the assemblies
 * containing a type that implements the requested interface. GetPlugInCompositionHost builds a
 * configuration that exports every type derived from T as a shared T. GetPlugIns and
 * GetPlugInInstance create a container from that configuration and read its exports. The two
 * settings loaders read optional JSON files from a plug-in's config folder and return an empty
 * string when the file is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Composition;
using System.Composition.Convention;
using System.Composition.Hosting;

namespace TelveLin
{
    public static class MefHelper
    {
        public static T GetPlugInInstance<T>(string plugsinLocation, Type plugInType, string exportType)
        {

            using (var container = GetPlugInCompositionHost<T>(plugsinLocation, plugInType).CreateContainer())
            {
                var plugInList = container.GetExports<T>().ToList();
                // Compares the full type name exactly and returns null (the default of T) when no
                // export matches.
                return plugInList.Where(instance => instance.GetType().FullName == exportType).FirstOrDefault();
            }
        }


        public static List<T> GetPlugIns<T>(string plugsinLocation, Type plugInType)
        {

            using (var container = GetPlugInCompositionHost<T>(plugsinLocation, plugInType).CreateContainer())
            {
                var plugInList = container.GetExports<T>().ToList();
                return plugInList;
            }
        }

        public static ContainerConfiguration GetPlugInCompositionHost<T>(string plugsinLocation, Type plugInType)
        {
            var plugInTypes = LoadPlugInTypes(plugsinLocation, plugInType);

            var rule = new ConventionBuilder();
            rule.ForTypesDerivedFrom<T>().Export<T>().Shared();


            List<Assembly> assemblyList = new List<Assembly>();

            foreach (var item in plugInTypes)
            {
                assemblyList.Add(item.Value);
            }
            var config = new ContainerConfiguration().WithAssemblies(assemblyList, rule);


            return config;

        }


        /// <summary>
        /// Looks for &lt;plugInDirectory&gt;/config/config.json. Callers treat the empty result as
        /// "no defaults".
        /// </summary>
        public static string LoadPlugInDefaultSettings(string plugInDirectory)
        {
            var move = Path.GetFileName(plugInDirectory);
            var configPath = plugInDirectory + Path.DirectorySeparatorChar.ToString() + "config";
            if (File.Exists(configPath + Path.DirectorySeparatorChar.ToString()  + "config.json"))
            {
                return File.ReadAllText(configPath + Path.DirectorySeparatorChar.ToString()  + "config.json");
            }
            return string.Empty;
        }
        public static string LoadPlugInSettingSchema(string plugInDirectory)
        {
            var move = Path.GetFileName(plugInDirectory);
            var configPath = plugInDirectory + Path.DirectorySeparatorChar.ToString() + "config";
            if (File.Exists(configPath + Path.DirectorySeparatorChar.ToString()  + "schema.json"))
            {
                return File.ReadAllText(configPath + Path.DirectorySeparatorChar.ToString()  + "schema.json");
            }
            return string.Empty;
        }

        private static Dictionary<Type, Assembly> LoadPlugInTypes(string path, Type type)
        {
           // GetTypes lists every type defined in the assembly, and ImplementedInterfaces also
           // includes interfaces inherited through base types.
           var kvPairs = GetPlugInDlls(path)
                .Select(Assembly.LoadFrom)
                .SelectMany(a => a.GetTypes()
                    .Select(t => new KeyValuePair<Type, Assembly>(t, a))
                )
                .Where(kv => kv.Key.GetTypeInfo().ImplementedInterfaces.Contains(type));
           
            Dictionary<Type, Assembly> plugIns = new Dictionary<Type, Assembly>();
            // Duplicate types are dropped, and the first assembly recorded for a type is kept.
            foreach (var kv in kvPairs)
            {
                if (!plugIns.ContainsKey(kv.Key))
                {
                    plugIns.Add(kv.Key, kv.Value);
                }
            }
            return plugIns;

        }
        /// <summary>
        /// Searches only the direct subdirectories of path, and a file counts only if its name ends
        /// in ".&lt;directory name&gt;.dll". For example, in plugins/Pdf the file Reader.Pdf.dll
        /// matches but Reader.dll does not. Files lying directly in path are ignored.
        /// </summary>
        private static List<string> GetPlugInDlls(string path)
        {
            string[] plugInDirectories = Directory.GetDirectories(path);
            List<string> files = new List<string>();
            foreach (var directory in plugInDirectories)
            {
                var directoryName = Path.GetFileName(directory);
                var filePath = directory;
                
                foreach (var file in Directory.GetFiles(filePath, "*." + directoryName + ".dll"))
                {
                      files.Add(file);
                }
            }
            return files;
        }
    }
}
