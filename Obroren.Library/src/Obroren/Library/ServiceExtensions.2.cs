/*
 * Reads a resource's "desc" or "title" property from storage, returning an empty string when
 * storage returns null.
 */
using Obroren.HelperLibrary;
using Obroren.Types;
using Obroren.Storage.Abstractions;

namespace Obroren.Library;

public static class ServiceExtensions
{
    public static async Task<string> GetDescAsync(this IStorageService storageService, ResourcePath resourcePath)
    {
        ArgumentNullException.ThrowIfNull(storageService);

        // A missing property and an empty one both come back as an empty string.
        return await storageService.GetPropertyValueAsync(resourcePath, "desc") ?? string.Empty;
    }

    public static async Task<string> GetTitleAsync(this IStorageService storageService, ResourcePath resourcePath)
    {
        ArgumentNullException.ThrowIfNull(storageService);

        // Same pattern as GetDescAsync, keyed on "title".
        return await storageService.GetPropertyValueAsync(resourcePath, "title") ?? string.Empty;
    }
}
