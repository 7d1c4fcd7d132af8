/*
 * Assembles the setting-store service from one storage service and one security service. The
 * constructor builds each supported operation once, and every one of them shares those same two
 * instances, so role checks and storage access are consistent across them. Operations the setting
 * store does not offer are exposed as properties whose getter and setter both throw
 * NotSupportedException. Dispose only records that disposal happened.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;

namespace Obroren.SettingStoreService
{
    using Obroren.Storage.Abstractions;
    using System;

    /// <summary>
    /// Instances are meant to be created once with their dependencies. Replacing an operation
    /// through its setter swaps it for every later caller of this service.
    /// </summary>
    public class SettingStoreService : IDCServices, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose call; later calls see it and do nothing.
        /// </summary>
        private bool disposedValue;
        public ISecurity SecurityService { get; }
        /// <summary>
        /// Neither argument is checked for null here; each operation receives whatever is passed.
        /// </summary>
        public SettingStoreService(IStorageService storage, ISecurity securityService)
        {
            SecurityService = securityService;
            // Each supported operation is created exactly once per service, so any state inside an
            // operation lives as long as the service does.
            PutNewOperation = new PutNewOperation(storage, securityService);  
            GetResourceOperation = new GetResourceOperation(storage, securityService);
            ResourceExistsOperation = new ResourceExistsOperation(storage);
            GetSubResourcesOperation = new GetSubResourcesOperation(storage);
            // The delete operation is wired up like the others, but any call to it ends with
            // Forbidden.
            DeleteOperation = new DeleteOperation(storage);
            GetMetaDataCollectionOperation = new GetMetaDataCollectionOperation(storage);
            GetDescriptionOperation = new GetDescriptionOperation(storage);
            GetOwnerOperation = new GetOwnerOperation(storage);
            // The lock-info operation reports None for every existing resource, so clients always
            // see setting resources as unlocked.
            GetLockInfoOperation = new GetLockInfoOpeation(storage);
            // The access control list depends only on the security service and needs no storage.
            ReadAccessControlList = new ReadAccessControlList(securityService);
            GetContentOperation = new GetContentOperation(storage, securityService);
            PutVersionOperation = new PutVersionOperation(storage, securityService);
            GetETag = new GetETagOperation(storage);
        }

        /// <summary>
        /// The supported operations have public setters, so tests or hosts can substitute their own
        /// implementations after construction.
        /// </summary>
        public IPutNewOperation PutNewOperation { get; set; }

        public IGetResourceOperation GetResourceOperation { get; set; }

        public IResourceExistsOperation ResourceExistsOperation { get; set; }

        public IGetSubResourcesOperation GetSubResourcesOperation { get; set; }

        public IDeleteOperation DeleteOperation { get; set; }

        public IGetMetaDataCollectionOperation GetMetaDataCollectionOperation { get; set; }

        public IGetDescriptionOperation GetDescriptionOperation { get; set; }

        public IGetOwnerOperation GetOwnerOperation { get; set; }

        public IGetLockInfoOperation GetLockInfoOperation { get; set; }

        public IReadAccessControlList ReadAccessControlList { get; set; }

        public IGetContentOperation GetContentOperation { get; set; }

        public IPutVersionOperation PutVersionOperation { get; set; }

        public IGetETag GetETag { get; set; }

        /// <summary>
        /// Even reading one of these unsupported properties throws, so callers cannot check them
        /// for null before use; they must not touch them at all.
        /// </summary>
        public ISetMetaOperation SetMetaOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IRemoveMetaOperation RemoveMetaOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public ISearchOperation SearchOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public ILockOperation LockOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IUnlockOperation UnlockOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public ICheckOutOperation CheckOutOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public ICheckInOperation CheckInOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IUnCheckOutOperation UncheckoutOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IGetVersionsOperation GetVersionsOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public ICopyOperation CopyOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IMoveOperation MoveOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        /// <summary>
        /// No collections can be created, and GetSubResourcesOperation reports no sub-containers,
        /// so the store stays one flat level of settings.
        /// </summary>
        public ICreateCollectionOperation CreateCollectionOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IRefreshLockOperation RefreshLockOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public ISetCreationDateOperation SetCreationDateOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        /// <summary>
        /// Descriptions and owners can be read through the operations above but never written;
        /// writes fail here.
        /// </summary>
        public ISetDescriptionOperation SetDescriptionOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public ISetHiddenAttributeOperation SetHiddenAttributeOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public ISetReadOnlyAttributeOperation SetReadOnlyAttributeOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public ISetOwnerOperation SetOwnerOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IWriteAccessControlList WriteAccessControlList { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IEnableVersionControlOperation EnableVersionControlOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IGetTitleOperation GetTitleOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IRestoreOperation RestoreOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        /// <summary>
        /// No resources are released, because the service owns nothing that needs cleanup; only the
        /// flag changes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// Only Dispose(true) is called and there is no finalizer, so the disposing false branch is
        /// never reached from this class.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
    }
}
