/*
 * Routes document conversions to plug-ins. The constructor indexes each loaded IContentConvertor
 * that declares input types and an output type, and the IContentConversionService members answer
 * queries and conversions from that index alone. Convert builds a lookup key from the file's
 * extension and the requested type, then reads the chosen converter's settings from the setting
 * store under its ToString() key. It hands the converter a callback that reads further resources
 * through the storage service. When no key matches, Convert throws an ObrorenException carrying
 * 415 Unsupported Media Type.
 */
using Obroren.Base.Interfaces;
using Obroren.Common;
using Obroren.PlugIns;
using Obroren.Storage.Abstractions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace TelveLin
{
    public class ContentConverterService : PlugInService<IContentConvertor>, IContentConversionService, IDisposable
    {
        /// <summary>
        /// Keys have the form "input&gt;output", lower-cased and trimmed. For example, a plug-in
        /// with InputTypes ["DOCX", "doc"] and OutputType "PDF" adds "docx&gt;pdf" and
        /// "doc&gt;pdf".
        /// </summary>
        private Dictionary<string, IContentConvertor> _assemblyLookUp { get; } = new Dictionary<string, IContentConvertor>();


        public ContentConverterService(ISettingStore settingStore, ILogger logger, IStorageService storageService, string plugsinLocation) : base(settingStore, logger, storageService, plugsinLocation)
        {
            try
            {
                logger.LogInformation("Conversion Service Init...");
                // Plug-ins with null InputTypes or an empty OutputType get no key, so Convert can
                // never choose them.
                this.PlugIns.Where(p => p.InputTypes != null && !String.IsNullOrEmpty(p.OutputType)).ToList().ForEach(plugIn =>
                {
                    logger.LogInformation("input types:" + string.Join(", ", plugIn.InputTypes));
                    logger.LogInformation("output type:" + plugIn.OutputType);
                    foreach (var inputPart in plugIn.InputTypes)
                    {
                        var key = (inputPart + ">" + plugIn.OutputType).ToLowerInvariant().Trim();
                        // The first plug-in to claim a pair keeps it, and later plug-ins offering
                        // the same conversion are ignored.
                        if (!_assemblyLookUp.ContainsKey(key))
                        {
                            _assemblyLookUp[key] = plugIn;
                        }
                    }
                });
                logger.LogInformation("Conversion service plugins successfully loaded.");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error occured while loading content convertors." + ex.ToString());
            }
        }


        #region implements IContentConversionService
        List<string> IContentConversionService.GetTypesByOutput(string outputType)
        {
            // Compares the part after '>' ignoring case and returns the parts before it. For
            // example, "PDF" with keys "docx>pdf" and "doc>pdf" gives ["docx", "doc"].
            return _assemblyLookUp.Keys.Where(conversionLookupKey => outputType.Equals(conversionLookupKey.Split('>')[1], StringComparison.OrdinalIgnoreCase)).Select(conversionLookupKey => conversionLookupKey.Split('>')[0]).ToList();
        }
        List<string> IContentConversionService.GetTypesByInput(string inputType)
        {
            return _assemblyLookUp.Keys.Where(conversionLookupKey => inputType.Equals(conversionLookupKey.Split('>')[0], StringComparison.OrdinalIgnoreCase)).Select(conversionLookupKey => conversionLookupKey.Split('>')[1]).ToList();
        }
        Stream IContentConversionService.Convert(string fileName, string outputType, Stream stream)
        {
            // "Report.DOCX" with "pdf" gives "docx>pdf". A file name without an extension gives
            // ">pdf", which matches only a plug-in that listed an empty input type.
            var inputType = (Path.GetExtension(fileName) ?? string.Empty).TrimStart('.').ToLowerInvariant() + ">" + (outputType ?? string.Empty).ToLowerInvariant();
            if (_assemblyLookUp.Keys.Contains(inputType))
            {
                var converter = _assemblyLookUp[inputType];
                var key = converter.ToString();
                Dictionary<string, object>  setting = _settingStore.ReadSettingsAsJson(key);
                return converter.Convert(fileName, stream, path => {  return this._storageService.ReadResourceContent(new EntryPath(path)); } , setting );
            }
            throw new ObrorenException(HttpStatusCode.UnsupportedMediaType, "No plugin found for converting document type to specified type : '" + inputType + "'");
        }
        #endregion

        void IDisposable.Dispose()
        {
            _logger.LogInformation("Disposing Content convertor service.");
        }
    }
}
