/*
 * Loads content-conversion plug-ins from a folder under the configured plug-ins location and
 * routes conversion requests to them by an "input>output" type key. The constructor runs
 * initialization once, which fills two dictionaries keyed the same way: one maps each key to the
 * plug-in that handles it, the other to the settings that plug-in receives. The query methods
 * split those keys to list reachable input or output types. ConvertAsync builds the key from the
 * file extension and the requested output type, then hands the stream and settings to the matched
 * plug-in. Both dictionaries are written only during construction.
 */
using Microsoft.Extensions.Logging;
using PlugInHelper;
using Obroren.Base;
using Obroren.PlugIns;
using System;
using System.Linq;
using Obroren.Common;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Obroren.ContentConversionService
{
    public class ContentConverterService : PlugInService<IContentConvertor>, IContentConversionService
    {
        /// <summary>
        /// Maps lowercased, trimmed "input&gt;output" keys such as "docx&gt;pdf" to the plug-in
        /// that converts between them; when several plug-ins claim the same key, the first one
        /// registered keeps it.
        /// </summary>
        private readonly Dictionary<string, IContentConvertor> _assemblyLookUp;
        /// <summary>
        /// Filled in the same loop and with the same keys as the plug-in lookup, so every key here
        /// also has a plug-in.
        /// </summary>
        private readonly Dictionary<string,Dictionary<string,object>> _settingsLookup;
        /// <summary>
        /// The base receives the folder named after the plug-in interface inside the configured
        /// plug-ins location; initialization runs after it because it reads the base's PlugIns.
        /// </summary>
        public ContentConverterService(ISettingStore settingStore, ILogger<IContentConvertor> logger) : base(logger, Path.Combine(settingStore.StartupSettings.PlugInsLocation, "IContentConvertor"))
        {
            _assemblyLookUp = new Dictionary<string, IContentConvertor>();
            _settingsLookup = new Dictionary<string,Dictionary<string, object>>();
            InitilizeService(settingStore);
        }

        private void InitilizeService(ISettingStore settingStore)
        {
            try
            {
                _logger.LogInformation($"==== Initalizating Content Conversion Plug-Ins ...");
                // Plug-ins with null input types or an empty output type are skipped and never
                // reach either lookup.
                var loadedPlugins = base.PlugIns.Where(p => p.InputTypes != null && !string.IsNullOrEmpty( p.OutputType)).ToList();
                foreach (var loadedPlugin in loadedPlugins)
                {
                    var pluginTypeName = loadedPlugin.ToString() ?? string.Empty;
                    var pluginInfo = $"{pluginTypeName} \"{loadedPlugin.Title}\" \"{string.Join(", ", loadedPlugin.InputTypes)}\" => {loadedPlugin.OutputType}";
                    _logger.LogInformation(pluginInfo);
                    // When the store already holds settings under the plug-in's type name, those
                    // replace the defaults; with no stored entry the defaults are written there
                    // first. A plug-in with no default settings keeps its empty defaults, and the
                    // store is not read.
                    var settings = loadedPlugin.DefaultSettings;
                    if (settings.Count > 0)
                    {
                        var loadedSettings = settingStore.ReadSettingsDictionaryAsync(pluginTypeName).GetAwaiter().GetResult();
                        if (loadedSettings == null)
                        {
                            settingStore.SaveSettingAsync(pluginTypeName, settings).Wait();
                        }
                        else
                        {
                            settings = loadedSettings;
                        }
                    }
                    settingStore.SaveSettingSchemaAsync(pluginTypeName, loadedPlugin.SettingsJsonSchema);
                    foreach (var inputType in loadedPlugin.InputTypes)
                    {
                        // Example: input "DOCX " with output "Pdf" yields "docx>pdf".
                        var conversionLookupKey = (inputType + ">" + loadedPlugin.OutputType).ToLowerInvariant().Trim();
                        if (!_assemblyLookUp.ContainsKey(conversionLookupKey))
                        {
                            _assemblyLookUp[conversionLookupKey] = loadedPlugin;
                        }
                        if (!_settingsLookup.ContainsKey(conversionLookupKey))
                        {
                            _settingsLookup[conversionLookupKey] = settings;
                        }
                    }
                }

                _logger.LogInformation($"==== {loadedPlugins.Count()} Content Conversion Plug-Ins initialized.");


            }
            catch (System.Exception ex)
            {
                // The error is logged and rethrown, so constructing the service fails.
                _logger.LogError(ex, "Error occured while loading content convertors." + ex.ToString());
                throw;
            }
        }
        List<string> IContentConversionService.GetTypesByOutput(string outputType)
        {
            // Keys are split on '>': with keys "docx>pdf" and "html>pdf", output "PDF" returns
            // ["docx", "html"], since matching ignores case.
            return _assemblyLookUp.Keys
                .Where(conversionLookupKey => outputType.Equals(conversionLookupKey.Split('>')[1], System.StringComparison.OrdinalIgnoreCase))
                .Select(conversionLookupKey => conversionLookupKey.Split('>')[0]).ToList();
        }
        List<string> IContentConversionService.GetTypesByInput(string inputType)
        {
            return _assemblyLookUp.Keys
                .Where(conversionLookupKey => inputType.Equals(conversionLookupKey.Split('>')[0], System.StringComparison.OrdinalIgnoreCase))
                .Select(conversionLookupKey => conversionLookupKey.Split('>')[1]).ToList();
        }
        Dictionary<string, object> IContentConversionService.GetPlugInSettings(string inputFileType, string outputType)
        {
            var conversionLookupKey = (inputFileType + ">" + outputType).ToLowerInvariant();
            // An unknown pair throws with status 415 instead of returning an empty dictionary.
            if (!_settingsLookup.Keys.Contains(conversionLookupKey))
            {
                throw new ObrorenException(HttpStatusCode.UnsupportedMediaType, "No plugin found for converting document type to specified type : '" + conversionLookupKey + "'");
            }
            return _settingsLookup[conversionLookupKey];
        }
        async Task<Stream> IContentConversionService.ConvertAsync(string inputFileName, string outputType, Stream inputStream, string templateName, Func<string, Task<byte[]>> templateLoader)
        {
            // The extension loses its dot, so "Report.DOCX" with output "Pdf" gives "docx>pdf"; a
            // name without an extension gives a key starting with '>', which matches only a
            // plug-in declaring an empty input type.
            var inputFileType = (Path.GetExtension( inputFileName) ?? string.Empty).TrimStart('.');
            var conversionLookupKey = inputFileType.ToLowerInvariant() + ">" + (outputType ?? string.Empty).ToLowerInvariant();
            if (!_assemblyLookUp.Keys.Contains(conversionLookupKey))
            {
                throw new ObrorenException(HttpStatusCode.UnsupportedMediaType, "No plugin found for converting document type to specified type : '" + conversionLookupKey + "'");
            }
 
            var plugin = _assemblyLookUp[conversionLookupKey];
            // Falls back to an empty dictionary if no settings are stored for the key.
            var settings = _settingsLookup.ContainsKey(conversionLookupKey) ? _settingsLookup[conversionLookupKey] : new Dictionary<string, object>();
            return await plugin.ConvertAsync(inputFileName, inputStream, templateName, templateLoader, settings);
        }

    }
}
