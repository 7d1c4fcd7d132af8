using System.Collections.Generic;
using System.Composition;
using System.Composition.Convention;
using System.Composition.Hosting;
using System.Reflection;
using System.Runtime.Loader;
using Obroren.PlugIns;

namespace PlugInHelper
{
    /// <summary>
    /// A helper class for working with MEF
    /// </summary>
    public static class MefHelper
    {

        /// <summary>
        /// Get a plugin instance of the specified MEF container and type.
        /// </summary>
        public static T? GetPlugInInstance<T>(string plugsinLocation, Type plugInType, string exportType)
        {

            // Each call builds a fresh configuration and container, so assemblies are scanned
            // again and the instance is not shared with other calls.
            using (CompositionHost container = GetPlugInCompositionHost<T>(plugsinLocation, plugInType).CreateContainer())
            {
                foreach( T exportInstance in container.GetExports<T>().ToList())
                {
                    if (exportInstance != null ) { 
                       // Matches on the full namespace-qualified name of the concrete class, not
                       // of T. If no export matches, the method falls through to default.
                       if (exportInstance.GetType().FullName == exportType)
                        {
                            return exportInstance;
                        }
                    }

                }

                return default(T);
            }
        }

        /// <summary>
        /// Get the list of Plug Instances for the specified container type and folder.
        /// </summary>
        internal static List<T> GetPlugIns<T>(string plugsinLocation , Type plugInType)
        {
            using (CompositionHost container = GetPlugInCompositionHost<T>(plugsinLocation, plugInType).CreateContainer())
            {
                // The exports are copied into a list before the container is disposed. Shared
                // applies only within this container, so each call yields new instances.
                return container.GetExports<T>().ToList();
            }
        }


        /// <summary>
        /// Get the container configuration for the plug-in type at the specified directory
        /// </summary>
        internal static ContainerConfiguration GetPlugInCompositionHost<T>(string plugsinLocation, Type plugInType)
        {

            // Only assemblies holding at least one type that implements plugInType are used.
            // plugInType must be an interface, because ImplementedInterfaces lists interfaces
            // only.
            Dictionary<System.Type, Assembly> types = PlugInHelper.MefHelper.LoadPlugInTypes(plugsinLocation, plugInType);
              
            List<Assembly> assemblies = new();
            foreach (KeyValuePair<Type, Assembly> kv in types)
            {
                if (!assemblies.Contains(kv.Value)) assemblies.Add(kv.Value);
            }

            var configuration = new ContainerConfiguration();
            var conventions = new ConventionBuilder();
            // Every type derived from T is exported under the contract T, with one instance per
            // container.
            conventions
              .ForTypesDerivedFrom<T>() // Tell it we want exports of T
              .Export<T>()   // You can refine down to a specific export type             
              .Shared();      // It's a singleton, it's get shared everywhere
            configuration.WithAssemblies(assemblies, conventions);  // Load any assemblies

            return configuration;
        }


        /// <summary>
        /// Loads the default setting for a plug-in from the config.json file.
        /// </summary>
        internal static string LoadPlugInDefaultSettings(string plugInDirectory) { 

            string specialFolderName = "config";
            // For example, "ext/Reports" gives "ext/Reports/config/config.json". A missing file
            // yields an empty string, not an exception.
            string configFolder = plugInDirectory + System.IO.Path.DirectorySeparatorChar.ToString() + specialFolderName;

            string filePath = configFolder + System.IO.Path.DirectorySeparatorChar.ToString() + "config.json";
            if (System.IO.File.Exists(filePath))
                {
                    return System.IO.File.ReadAllText(filePath);
                }

                return string.Empty;

        }

        /// <summary>
        /// Loads the settings schema for a plug-in from the schema.json file.
        /// </summary>
        internal static string LoadPlugInSettingSchema(string plugInDirectory)
        {

            string specialFolderName = "config";
            // Same layout as the default settings: "ext/Reports" gives
            // "ext/Reports/config/schema.json", and a missing file yields an empty string.
            string configFolder = plugInDirectory + System.IO.Path.DirectorySeparatorChar.ToString() + specialFolderName;

            string filePath = configFolder + System.IO.Path.DirectorySeparatorChar.ToString() + "schema.json";
            if (System.IO.File.Exists(filePath))
            {
                return System.IO.File.ReadAllText(filePath);
            }

            return string.Empty;
        }


        /// <summary>
        /// Loads the Types and associated assemblies
        /// </summary>
        static Dictionary<System.Type, Assembly> LoadPlugInTypes(string path, Type type)
        {

            // The query is lazy. The DLLs are loaded when ToList runs below, and GetTypes throws
            // if any type in an assembly fails to load, which aborts the whole scan.
            var assemblyQuery = from dllPath in GetPlugInDlls(path) select Assembly.LoadFrom(dllPath);

            var dllTypeQuery =
                from a in assemblyQuery.ToList()
                from t in a.GetTypes().Select(t => new KeyValuePair<Type, Assembly>(t, a))
                select t;

            List<KeyValuePair<Type, Assembly>> exportTypes =
                dllTypeQuery.ToList()
                .Where(kv => kv.Key.GetTypeInfo().ImplementedInterfaces.Contains(type)).ToList();

            Dictionary<System.Type, Assembly> assemblies = new();
            foreach (KeyValuePair<Type, Assembly> kv in exportTypes)
            {
                // Keeps the first assembly seen for each type.
                if (!assemblies.ContainsKey(kv.Key))
                {
                    assemblies.Add(kv.Key, kv.Value);
                }
            }
            return assemblies;
        }


        /// <summary>
        /// Get the collection of plugin DLLS in a specified directory. 
        /// Assumes that all dlls are withen in only one sub directory under the base path
        /// </summary>
        static List<string> GetPlugInDlls(string path)
        {
            List<string> plugInDlls = new();

            // A missing extensions directory gives no DLLs, and so a container with no exports.
            if (!System.IO.Directory.Exists(path))
                return plugInDlls;

            // Only immediate subfolders are searched, not recursively, and DLLs directly under
            // path are ignored.
            string[] subdirectories = System.IO.Directory.GetDirectories(path);
            foreach (var subdirectory in subdirectories)
            {
                string folderName = System.IO.Path.GetFileName(subdirectory);
                // The file name must end in ".<folder name>.dll". For folder "Reports",
                // "My.Reports.dll" matches but "Reports.dll" does not.
                foreach (string fullFileName in System.IO.Directory.GetFiles(subdirectory, "*." + folderName + ".dll"))
                {
                    plugInDlls.Add(fullFileName);//get full path
                }
            }

            return plugInDlls;
        }

    }
}
