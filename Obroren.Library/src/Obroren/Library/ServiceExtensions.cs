/*
 * Reads a resource's "desc" or "title" storage property and returns an empty string when storage
 * yields null. A null storage service throws ArgumentNullException, while resourcePath is passed
 * on unchecked.
 */
using Obroren.Storage.Abstractions;
using Obroren.Types;

namespace Obroren.Library
{
    public static class ServiceExtensions
    {
        public static async Task<string> GetDescAsync(this IStorageService storageService, ResourcePath resourcePath)
        {
            ArgumentNullException.ThrowIfNull(storageService);
            return await storageService.GetPropertyValueAsync(resourcePath, "desc") ?? string.Empty;
        }

        public static async Task<string> GetTitleAsync(this IStorageService storageService, ResourcePath resourcePath)
        {
            ArgumentNullException.ThrowIfNull(storageService);
            return await storageService.GetPropertyValueAsync(resourcePath, "title") ?? string.Empty;
        }
    }
}
