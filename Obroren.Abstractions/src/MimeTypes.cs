using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;

namespace Obroren.Abstractions
{
    /// <summary>
    /// Maps file extensions (lower case, with the dot) to MIME types.
    /// </summary>
    public interface IMimeTypes
    {
        SortedList<string, string> MimeList { get; }
        string GetMimeType(string extension);
    }

    public class MimeTypes : IMimeTypes
    {
        public SortedList<string, string> MimeList { get; }

        private MimeTypes(SortedList<string, string> mimeList) => MimeList = mimeList;

        /// <summary>
        /// Unknown or empty extensions give APPLICATION/OCTET-STREAM.
        /// </summary>
        public string GetMimeType(string extension) =>
            SearchService.Abstractions.ResourcePathHelper.GetMimeType(MimeList, extension);

        /// <summary>
        /// The framework's table of common types, overlaid by the configured JSON object of
        /// extension to type (e.g. {".enpdf":"application/pdf"}). A configuration that is no such
        /// object is logged and left out.
        /// </summary>
        public static IMimeTypes LoadMimeTypes(ILogger logger, string configuredMimeTypes)
        {
            var list = new SortedList<string, string>(StringComparer.Ordinal);
            foreach (var mapping in new FileExtensionContentTypeProvider().Mappings)
                list[mapping.Key.ToLowerInvariant()] = mapping.Value;
            if (!string.IsNullOrWhiteSpace(configuredMimeTypes))
            {
                try
                {
                    var configured = JsonSerializer.Deserialize<Dictionary<string, string>>(configuredMimeTypes) ?? new();
                    foreach (var mapping in configured)
                    {
                        var extension = mapping.Key.Trim().ToLowerInvariant();
                        list[extension.StartsWith('.') ? extension : "." + extension] = mapping.Value;
                    }
                }
                catch (JsonException ex)
                {
                    logger?.LogWarning(ex, "The mime type setting is not a JSON object of extension to type; only the built-in types are used.");
                }
            }
            return new MimeTypes(list);
        }
    }
}
