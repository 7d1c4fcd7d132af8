/*
 * Routes text extraction to plug-ins by file extension. The constructor builds a map from
 * normalized extensions to ITextExtractor plug-ins; GetTextStream dispatches a stream to the
 * mapped plug-in, and GetContent reads a stored resource into memory and returns its text as a
 * string. GetContent turns every failure into an empty string, which lets StartupHelper pass it to
 * the search service as a content source.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using Obroren.PlugIns;
using Obroren.Storage.Abstractions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace TelveLin
{
    public class TextExtractorService: PlugInService<ITextExtractor>, IDisposable
    {
        /// <summary>
        /// Keys are trimmed, lower-case extensions; each maps to the first plug-in that listed it.
        /// </summary>
        private Dictionary<string, ITextExtractor> _assemblyLookUp { get; } = new Dictionary<string, ITextExtractor>();

        public TextExtractorService(ISettingStore settingStore, ILogger logger, IStorageService storageService, string plugsinLocation) : base(settingStore, logger, storageService, plugsinLocation)
        {
            try
            {
                logger.LogInformation("Text Extraction Service Init...");
                // Plug-ins with a null or empty InputTypes list are skipped. An exception during
                // loading is logged and swallowed, leaving the map with whatever was registered
                // before it.
                this.PlugIns.Where(p => p.InputTypes != null && p.InputTypes.Count > 0).ToList().ForEach(plugIn =>
                {
                    logger.LogInformation("Loading Text Extractor:" + plugIn.ToString());
                    logger.LogInformation("input types:" + string.Join(", ", plugIn.InputTypes));
                    // Blank entries are dropped and the rest normalized, so " PDF " is registered
                    // as "pdf".
                    foreach (var ext in plugIn.InputTypes.Where(ext => !string.IsNullOrWhiteSpace(ext)).Select(ext => ext.Trim().ToLowerInvariant()))
                    {
                        // First registration wins: if two plug-ins both list "docx", the one
                        // earlier in PlugIns keeps it.
                        if (!_assemblyLookUp.ContainsKey(ext))
                        {
                            _assemblyLookUp[ext] = plugIn;
                        }
                    }
                });
                logger.LogInformation("Conversion service plugins successfully loaded.");
                logger.LogInformation("Content indexing available for : " + string.Join(",", _assemblyLookUp.Keys.ToList()));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error occured while loading content convertors." + ex.ToString());
            }
        }

        /// <summary>
        /// Returns a new list on every read, so changing it does not affect the map.
        /// </summary>
        public List<string> InputTypes
        {
            get { return _assemblyLookUp.Keys.ToList(); }
        }

        /// <summary>
        /// The type is lower-cased but not trimmed, so " pdf" is not found. Null or empty throws
        /// ArgumentNullException, an unmapped type throws an ObrorenException with status 415, and
        /// null options are replaced by an empty dictionary before the plug-in is called.
        /// </summary>
        public Stream GetTextStream(string inputType, Stream stream, Dictionary<string, object> options)
        {
            if (string.IsNullOrEmpty(inputType))
            {
                throw new ArgumentNullException("inputType");
            }
            var requestInputType = inputType.ToLowerInvariant();
            if (!_assemblyLookUp.Keys.Contains(requestInputType))
            {
                throw new ObrorenException(HttpStatusCode.UnsupportedMediaType, $"No plugin found for converting document type to specified type : '" + requestInputType + "'");
            }

            if (options == null)
            {
                options = new Dictionary<string, object>();
            }
            return _assemblyLookUp[requestInputType].GetTextStream(requestInputType, stream, options);
        }

        /// <summary>
        /// Only writes a log message; no resources are released here.
        /// </summary>
        void IDisposable.Dispose()
        {
            _logger.LogInformation("Disposing Content convertor service.");
        }                
        
        /// <summary>
        /// A name like "Report.PDF" becomes "pdf" by lower-casing and trimming leading dots.
        /// Unsupported types and errors both return an empty string, so callers cannot tell a
        /// failure from an empty document.
        /// </summary>
        public string GetContent(EntryPath resourcePath)
        {
            try
            {

                var inputType = resourcePath.GetExtension().ToLowerInvariant().TrimStart('.');
                if (!InputTypes.Contains(inputType))
                {
                    _logger.LogInformation("No text content. Path :[" + resourcePath + "].");                    
                    return "";
                }
                // The entire resource is buffered in memory before extraction.
                using (var fs = new MemoryStream())
                {
                    _storageService.ReadResourceContent(resourcePath, null, fs);
                    // Rewinding is needed because reading the content leaves the position at the
                    // end, and the plug-in would otherwise read nothing.
                    fs.Position = 0;
                    var options = new Dictionary<string, object>();
                    // Disposing the reader also disposes the stream returned by the plug-in.
                    using (var readStream = new StreamReader(GetTextStream(inputType, fs, options)))
                    {
                        return readStream.ReadToEnd();
                    }
                }
            }
            catch (ObrorenException ex)
            {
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
