using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obroren.Base.Interfaces;
using Obroren.HelperLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelveLin
{
    public class PluginHelper
    {
        private static void InitializePluginLocale(string plugInDirectory, Dictionary<string, Dictionary<string, string>> locales)
        {
            var plugInLocalesPath = plugInDirectory + Path.DirectorySeparatorChar.ToString() + "config" + Path.DirectorySeparatorChar.ToString() + "locales";

            if (Directory.Exists(plugInLocalesPath))
            {
                Directory.GetFiles(plugInLocalesPath).ForEach(file =>
                {

                    // The locale is the file name with ".json" removed, so .../locales/en.json
                    // becomes "en". The path is split on both '/' and '\'.
                    var locale = file.Split(new char[] { '/', '\\' }).Last().Replace(".json", "");
                    if (!locales.ContainsKey(locale))
                    {
                        locales.Add(locale, new Dictionary<string, string>());
                    }
                    var fileContent = File.ReadAllText(file);
                    var jsonData = JsonConvert.DeserializeObject<Dictionary<string, string>>(fileContent);
                    jsonData.Keys.ForEach(key =>
                    {
                        // A key already set by an earlier directory is overwritten, so the last
                        // directory read wins.
                        locales[locale][key] = jsonData[key];
                    });
                }
                );
            }
        }

        public static void InitializePlugins(string plugsinLocation)
        {
            // The exclusion is a case-sensitive substring test on the full directory path.
            IEnumerable<string> plugInDirs = Directory.GetDirectories(plugsinLocation).Filter(i => i.Contains("storageEngines") == false);
            var locales = new Dictionary<string, Dictionary<string, string>>();
            plugInDirs.ForEach(file =>
            {
                PluginHelper.InitializePluginLocale(file, locales);
            }
        );
            locales.Keys.ForEach(locale =>
            {
                File.WriteAllText(plugsinLocation + Path.DirectorySeparatorChar.ToString() + ".." + Path.DirectorySeparatorChar.ToString() + ".." + Path.DirectorySeparatorChar.ToString() + "app" + Path.DirectorySeparatorChar.ToString() + "locales" + Path.DirectorySeparatorChar.ToString() + locale + ".plugins.json", JsonConvert.SerializeObject(locales[locale], Formatting.Indented));
            });
        }
    }
}
