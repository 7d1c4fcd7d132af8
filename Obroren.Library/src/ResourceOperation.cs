/*
 * Serves as the base for resource operations: it holds the injected logger and storage service and
 * looks up a resource's owner from its "owner" property. Derived operations pass GetOwnerAsync to
 * their authorization checks.
 */
using Microsoft.Extensions.Logging;

using Obroren.Base;
using Obroren.Storage.Abstractions;
using Obroren.Types;

namespace Obroren.Library.DataLayer.Operations
{
    public abstract class ResourceOperation : IObrorenOperation
    {
        protected IStorageService Storage { get; }
        protected ILogger Logger { get; }

        public ResourceOperation(ILogger logger,  IStorageService storage)
        {
            Logger = logger;
            Storage = storage;
        }

        protected async Task<UserId> GetOwnerAsync(ResourcePath resourcePath)
        {
            // If storage returns null, an empty string is used, so the cast to UserId never
            // receives null.
            return (UserId)(await Storage.GetPropertyValueAsync(resourcePath, "owner") ?? string.Empty);
        }
    }
}
