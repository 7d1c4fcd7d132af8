/*
 * Loads text extractor plugins from an "ITextExtractor" subfolder of the plugin location. Each
 * trimmed, lowercased input type is mapped to the first plugin that claims it, together with that
 * plugin's settings. During construction, a plugin with default settings has its stored settings
 * read from the setting store, or its defaults saved when none exist. GetContentAsync buffers a
 * file's bytes in memory through the storage read delegate, picks the plugin by extension and
 * returns the extracted text. Unsupported extensions and any exception yield an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obroren.Base;
using Obroren.Common;
using Obroren.PlugIns;
using Microsoft.Extensions.Logging;
using Obroren.Types;
using PlugInHelper;
using System.Net;

namespace TelveLin.IndexingService
{
    public class TextExtractorService : PlugInService<ITextExtractor>, IDisposable
    {

        /// <summary>
        /// Keyed by normalized input type. When several plugins claim the same type, the first one
        /// loaded keeps it.
        /// </summary>
        private readonly Dictionary<string, ITextExtractor> _assemblyLookUp;
        private readonly Dictionary<string, Dictionary<string, object>> _settingsLookup;
        /// <summary>
        /// Receives the path, a version, two optional longs and a target stream. GetContentAsync
        /// passes null for the version and both longs.
        /// </summary>
        private readonly Func<EntryPath, VersionNumber?, long?, long?, Stream, Task> _readContentOperationAsync;

        private readonly ISettingStore _settingStore;


        /// <summary>
        /// Builds a fresh list from the keys on every access.
        /// </summary>
        public List<string> InputTypes => _assemblyLookUp.Keys.ToList();

        public TextExtractorService(ISettingStore settingStore, ILogger logger, Func<EntryPath, VersionNumber?, long?, long?, Stream, Task> readContentOperationAsync, string plugsinLocation) : base(logger, Path.Combine(plugsinLocation, "ITextExtractor"))
        {
            try
            {
                _readContentOperationAsync = readContentOperationAsync;
                _assemblyLookUp = new Dictionary<string, ITextExtractor>();
                _settingsLookup = new Dictionary<string, Dictionary<string, object>>();
                _settingStore = settingStore;
                logger.LogInformation("Text Extraction Service Init...");

                // Plugins with null or empty InputTypes are skipped entirely and never get
                // settings or mappings.
                foreach (var j in PlugIns.Where(p => p.InputTypes != null && p.InputTypes.Count > 0).ToList())
                {

                    // The plugin's ToString result serves as its settings store key.
                    var key = j.ToString() ?? string.Empty;

                    logger.LogInformation("input types:" + string.Join(", ", j.InputTypes!));
                    var settingValue = j.DefaultSettings;
                    if (settingValue.Count > 0)
                    {
                        // The async read is blocked on synchronously because this runs inside a
                        // constructor.
                        var settings = _settingStore.ReadSettingsDictionaryAsync(key).GetAwaiter().GetResult();
                        if (settings == null)
                        {
                            // When nothing is stored yet, the defaults are persisted and used.
                            // Otherwise stored settings replace the defaults. A plugin with empty
                            // DefaultSettings keeps that empty dictionary and never touches the
                            // store.
                            settingStore.SaveSettingAsync(key, settingValue).Wait();
                        }
                        else
                        {
                            settingValue = settings;
                        }

                        // The schema save is not awaited.
                        _settingStore.SaveSettingSchemaAsync(key, j.SettingsJsonSchema);
                    }

                    // Blank entries are dropped and the rest are normalized, for example " PDF "
                    // becomes "pdf". The ContainsKey check keeps the first plugin's mapping and
                    // settings.
                    foreach (var ext in j.InputTypes!.Where(ext => !string.IsNullOrWhiteSpace(ext)).Select(ext => ext.Trim().ToLowerInvariant()))
                    {
                        if (!_assemblyLookUp.ContainsKey(ext))
                        {
                            _assemblyLookUp[ext] = j;
                            _settingsLookup[ext] = settingValue;
                        }
                    }
                }

                logger.LogInformation("Conversion service plugins successfully loaded.");
                logger.LogInformation("Content indexing available for : " + string.Join(",", _assemblyLookUp.Keys.ToList()));
            }
            catch (Exception ex)
            {
                // Rethrowing means a loading failure aborts this constructor and therefore the
                // indexing service's constructor.
                logger.LogError(ex, "Error occured while loading content convertors." + ex.ToString());
                throw;
            }
         
        }

        /// <summary>
        /// Throws ArgumentNullException for an empty type and an UnsupportedMediaType
        /// ObrorenException for an unmapped one. A null options value becomes an empty dictionary
        /// before the plugin is called.
        /// </summary>
        public async Task<Stream> GetTextStreamAsync(string inputType, Stream stream, Dictionary<string, object>? options)
        {
            if (string.IsNullOrEmpty(inputType))
                throw new ArgumentNullException(nameof(inputType));

            var item = inputType.ToLowerInvariant();

            if (!_assemblyLookUp.Keys.Contains(item))
                throw new ObrorenException(HttpStatusCode.UnsupportedMediaType, "No plugin found for converting document type to specified type : '" + item + "'");

            options ??= new Dictionary<string, object>();

            var mimeType = await _assemblyLookUp[item].GetTextStreamAsync(item, stream, options);

            return mimeType;

        }
        void IDisposable.Dispose()
        {
            _logger.LogInformation("Disposing Content convertor service.");
        }

        public async Task<string> GetContentAsync(EntryPath resourcePath)
        {

            try
            {
                var extension = resourcePath.GetExtension(); 
                // Lowercases and strips any leading dots, for example ".DOCX" becomes "docx", to
                // match the normalized lookup keys.
                extension = extension.ToLowerInvariant().TrimStart('.');
                if (!InputTypes.Contains(extension))
                {
                    _logger.LogInformation("No text content. Path :[" + resourcePath + "].");
                    return "";
                }

                // The whole file is held in memory before extraction.
                using (Stream stream = new MemoryStream())
                {
                    await _readContentOperationAsync.Invoke(resourcePath, null, null, null, stream);
                    // Rewinding lets the plugin read from the start rather than from where the
                    // write left off.
                    stream.Position = 0;
                    var i = _assemblyLookUp[extension];
                    if (i == null)
                    {
                        throw new Exception("Text Extractor plug-in not found in assembly LookUp for extension:" + extension);
                    }
                    var settings = _settingsLookup[extension];
                    // The settings resolved at load time are passed to the plugin as its options.
                    var textStream = await GetTextStreamAsync(extension,  stream, settings);
                    // Disposing the reader also disposes the stream returned by the plugin.
                    using (var sr = new StreamReader(textStream))
                    {
                        return await sr.ReadToEndAsync();
                    }
                }
            }
            catch (ObrorenException ex)
            {
                // Both handlers log and return an empty string, so a failed extraction still lets
                // the file be indexed, just without text.
                _logger.LogError(ex, "Error occurred while extracting text from a document. file :[" + resourcePath + "]");
                return "";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while extracting text from a document. file :[" + resourcePath + "].");
                return "";
            }
        }

    }
}
