/*
 * Builds the library's operation graph once and exposes each operation through a wrapper. The
 * constructor first creates the raw operations in dependency order and passes raw instances
 * straight into one another. It then builds one wrapper per raw operation, each sharing the
 * activity listener, the action queue and the raw resource-info operation, and assigns the wrapper
 * to the matching public property. ManagedPaths is recomputed on every read by listing the root's
 * sub-containers through the wrapped sub-resource operation and blocking until the list is
 * complete.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Library.DataLayer.Operations;
using Obroren.NotificationService.Abstractions;
using Obroren.SearchService.Abstractions;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using LicenseInfo;
using Microsoft.Extensions.Logging;
using Operations = Obroren.Library.DataLayer.Operations;

namespace Obroren.Library
{
    public sealed class LibraryService : IDCServices
    {
        /// <summary>
        /// Raw, unwrapped operations. They reference each other directly, so a call from one
        /// operation into another bypasses the wrappers held in the public properties.
        /// </summary>
        readonly IResourceExistsOperation _resourceExistsOperation;
        readonly IReadAccessControlList _readAccessControlList;
        readonly IGetDescriptionOperation _getDescriptionOperation;
        readonly IGetOwnerOperation _getOwnerOperation;
        readonly IGetTitleOperation _getTitleOperation;
        readonly IGetResourceInfoOperation _getResourceOperation;
        readonly IGetSubResourcesOperation _getSubResourcesOperation;
        readonly IGetVersionsOperation _getVersionsOperation;
        readonly IGetLockInfoOperation _getLockInfoOperation;
        readonly ILockOperation _lockOperation;
        readonly IUnlockOperation _unlockOperation;
        readonly IDeleteOperation _deleteOperation;
        readonly IMetaDataOperations _metaDataOperations;
        readonly ICheckInOperation _checkInOperation;
        readonly IRestoreOperation _restoreOperation;
        readonly IWriteAccessControlList _writeAccessControlList;
        readonly IUnCheckOutOperation _uncheckoutOperation;
        readonly ICheckOutOperation _checkOutOperation;
        readonly IPutVersionOperation _putVersionOperation;
        readonly IGetContentOperation _getContentOperation;
        readonly ICopyOperation _copyOperation;
        readonly ICreateCollectionOperation _createCollectionOperation;
        readonly IPutNewOperation _putNewOperation;
        readonly IRefreshLockOperation _refreshLockOperation;
        readonly ISetCreationDateOperation _setCreationDateOperation;
        readonly ISetDescriptionOperation _setDescriptionOperation;
        readonly ISetHiddenAttributeOperation _setHiddenAttributeOperation;
        readonly ISetReadOnlyAttributeOperation _setReadOnlyAttributeOperation;
        readonly ISetOwnerOperation _setOwnerOperation;
        readonly IEnableVersionControlOperation _enableVersionControlOperation;
        readonly ICutOffOperations _cutOffOperations;
        /// <summary>
        /// Held as the concrete SearchOperation type, while the public SearchOperation property
        /// exposes only the wrapper through ISearchOperation.
        /// </summary>
        readonly SearchOperation _searchOperation;
        /// <summary>
        /// The single concrete listener passed to every wrapper and also exposed through the
        /// ActivityListener property.
        /// </summary>
        readonly ActivityListener _activityListener;
        readonly IMoveOperation _moveOperation;
        /// <summary>
        /// Returns the root "/" plus the path value of every container directly below it. The set
        /// is rebuilt from storage on each read and is not cached, so every access costs a full
        /// listing of the root.
        /// </summary>
        HashSet<string> IDCServices.ManagedPaths
        {
            get
            {
                // The listing runs as the built-in admin account in the admin role, not as any
                // caller, so the result does not depend on who reads the property.
                var userInfo = new UserInfo(SecurityService.BuiltInUser.AdminAccountName, true, new List<RoleId> { new RoleId(SecurityService.BuiltInRole.AdminRoleName) });
                var repositories = new HashSet<string>();
                // The async enumeration runs on a thread-pool task and is awaited synchronously
                // through Result below. The getter therefore blocks until the whole root listing
                // finishes, and a failure arrives as an AggregateException.
                var task = Task.Run(async () =>
                {

                    // Goes through the public wrapper property, not the raw field. The token is
                    // None, so this listing cannot be cancelled once started.
                    await foreach (var item in GetSubResourcesOperation.GetSubContainersAsync(userInfo, new ContainerPath("/"), CancellationToken.None))
                    {
                        // Only container entries are kept. Plain entries directly under the root
                        // are skipped.
                        if (item is ContainerPath resourePath)
                        {
                            repositories.Add(resourePath.Value);
                        }
                    }
                    return repositories;
                });
                var nic = task.Result;
                // The root is added after the listing, so it is present even when the root has no
                // sub-containers. With two containers below the root, the set holds three values:
                // those two paths and "/". Because the set is a HashSet, a duplicate path
                // collapses into one entry.
                nic.Add("/");
                return nic;
            }
            init { }

        }
        /// <summary>
        /// The constructor assigns these wrapper properties. Because they are init-only, an object
        /// initializer on the same construction could still replace any of them.
        /// </summary>
        public IPutVersionOperation PutVersionOperation { get; init; }
        public ILockOperation LockOperation { get; init; }
        public IUnlockOperation UnlockOperation { get; init; }
        public ICheckOutOperation CheckOutOperation { get; init; }
        public ICheckInOperation CheckInOperation { get; init; }
        public IUnCheckOutOperation UncheckoutOperation { get; init; }
        public IGetVersionsOperation GetVersionsOperation { get; init; }
        public IGetContentOperation GetContentOperation { get; init; }
        public ICopyOperation CopyOperation { get; init; }
        public IMoveOperation MoveOperation { get; init; }
        public ICreateCollectionOperation CreateCollectionOperation { get; init; }
        public IDeleteOperation DeleteOperation { get; init; }
        public IPutNewOperation PutNewOperation { get; init; }
        public IRefreshLockOperation RefreshLockOperation { get; init; }
        public IGetLockInfoOperation GetLockInfoOperation { get; init; }
        public IMetaDataOperations MetaDataOperations { get; init; }
        public ISetCreationDateOperation SetCreationDateOperation { get; init; }
        public ISetDescriptionOperation SetDescriptionOperation { get; init; }
        public ISetHiddenAttributeOperation SetHiddenAttributeOperation { get; init; }
        public ISetReadOnlyAttributeOperation SetReadOnlyAttributeOperation { get; init; }
        public ISetOwnerOperation SetOwnerOperation { get; init; }
        public IGetSubResourcesOperation GetSubResourcesOperation { get; init; }
        public IResourceExistsOperation ResourceExistsOperation { get; init; }
        public IReadAccessControlList ReadAccessControlList { get; init; }
        public IWriteAccessControlList WriteAccessControlList { get; init; }
        public IGetResourceInfoOperation GetResourceInfoOperation { get; init; }
        public IEnableVersionControlOperation EnableVersionControlOperation { get; init; }
        public IGetDescriptionOperation GetDescriptionOperation { get; init; }
        public IGetOwnerOperation GetOwnerOperation { get; init; }
        public IGetTitleOperation GetTitleOperation { get; init; }
        public ISearchOperation SearchOperation { get; init; }
        public IRestoreOperation RestoreOperation { get; init; }
        public ICutOffOperations CutOffOperations { get; init; }
        public ISecurity SecurityService { get; init; }
        public IActivityListener ActivityListener { get; init; }
        /// <summary>
        /// Construction order matters. A raw operation can only receive operations whose fields are
        /// already assigned, because a readonly field that has not yet been set is still null when
        /// passed. The raw operations are built first, then the activity listener, then the
        /// wrappers.
        /// </summary>
        public LibraryService(License license, IStorageService storageServiceContainer, ISecurity securityService, ILogger<IDCServices> serviceLogger, ActionQueue actionQue, CrawlerQueue crawlerQueue, ISearchService searchService, IActivityLogService activityLogService, INotificationService notificationServiceContainer, IAuthorizationService authorizationService, ISettingStore settingStore)
        {
            SecurityService = securityService;
            // The ACL reader is built next, right after the exists check, because most later
            // operations take it as a dependency.
            _resourceExistsOperation = new Operations.ResourceExistsOperation(serviceLogger, storageServiceContainer, authorizationService);
            _readAccessControlList = new ReadAccessControlList(serviceLogger, storageServiceContainer, authorizationService, securityService);
            _getDescriptionOperation = new GetDescriptionOperation(serviceLogger, storageServiceContainer, authorizationService, _readAccessControlList);
            _getOwnerOperation = new GetOwnerOperation(serviceLogger, storageServiceContainer, authorizationService, _readAccessControlList);
            _getTitleOperation = new GetTitleOperation(serviceLogger, storageServiceContainer, authorizationService, _readAccessControlList);
            // Resource info needs the title operation and the ACL reader, so both are created
            // before it. Nearly every later operation and every wrapper receives this instance.
            _getResourceOperation = new Operations.GetResourceInfoOperation(serviceLogger, storageServiceContainer, authorizationService, _getTitleOperation, _readAccessControlList);
            _getSubResourcesOperation = new Operations.GetSubResourcesOperation(serviceLogger, storageServiceContainer, authorizationService, _readAccessControlList, _getResourceOperation);
            // Lock info checks resource existence, so the raw exists operation must already be
            // assigned.
            _getLockInfoOperation = new Operations.GetLockInfoOperation(serviceLogger, storageServiceContainer, _resourceExistsOperation);
            // Cut-off operations depend on sub-resource listing, resource info and lock info. They
            // are built before the lock, check-out, put-version and refresh-lock operations, which
            // each take them.
            _cutOffOperations = new CutoffOperations(serviceLogger, storageServiceContainer, _getSubResourcesOperation, _getResourceOperation, authorizationService, _readAccessControlList, _getLockInfoOperation);
            _getVersionsOperation = new Operations.GetVersionsOperation(serviceLogger, storageServiceContainer, authorizationService, _readAccessControlList);
            // The lock operation gets the cut-off operations and the owner lookup besides the
            // listing and ACL helpers. The check-out operation below depends on this instance in
            // turn.
            _lockOperation = new Operations.LockOperation(serviceLogger, storageServiceContainer, authorizationService, _getLockInfoOperation, _getSubResourcesOperation, _readAccessControlList, _getResourceOperation, _getOwnerOperation, _cutOffOperations);
            _unlockOperation = new Operations.UnlockOperation(serviceLogger, storageServiceContainer, _getLockInfoOperation, _getResourceOperation, _getSubResourcesOperation, _readAccessControlList, authorizationService);
            _deleteOperation = new Operations.DeleteOperation(serviceLogger, storageServiceContainer, authorizationService, _getResourceOperation, _getSubResourcesOperation, _readAccessControlList);
            _metaDataOperations = new Operations.MetaDataOperations(serviceLogger, storageServiceContainer, authorizationService, _resourceExistsOperation, _readAccessControlList, _getResourceOperation);
            // Check-in is given the raw unlock, lock-info and versions operations, so it must come
            // after all three. The unlock it performs goes through the raw instance, not
            // UnlockWrapper.
            _checkInOperation = new Operations.CheckInOperation(serviceLogger, storageServiceContainer, _getLockInfoOperation, _unlockOperation, _getVersionsOperation, _getResourceOperation);
            _restoreOperation = new Operations.RestoreOperation(serviceLogger, storageServiceContainer, _getResourceOperation);
            // Writing ACLs is the only operation here that also receives the notification service
            // and the setting store.
            _writeAccessControlList = new Operations.WriteAccessControlList(serviceLogger, storageServiceContainer, authorizationService, _readAccessControlList, _getSubResourcesOperation, _getResourceOperation, securityService, notificationServiceContainer, settingStore);
            // Un-checkout reuses the raw unlock and lock-info operations, so it must follow both.
            _uncheckoutOperation = new Operations.UnCheckOutOperation(serviceLogger, storageServiceContainer, _getResourceOperation, _unlockOperation, _getLockInfoOperation);
            _checkOutOperation = new Operations.CheckOutOperation(serviceLogger, storageServiceContainer, _getLockInfoOperation, _lockOperation, _cutOffOperations);
            _putVersionOperation = new Operations.PutVersionOperation(serviceLogger, storageServiceContainer, _getVersionsOperation, _getLockInfoOperation, _getResourceOperation, authorizationService, _readAccessControlList, _getOwnerOperation, _cutOffOperations);
            _getContentOperation = new Operations.GetContentOperation(serviceLogger, storageServiceContainer, authorizationService, _resourceExistsOperation, _readAccessControlList);
            _copyOperation = new Operations.CopyOperation(serviceLogger, storageServiceContainer, authorizationService, _readAccessControlList, _resourceExistsOperation, _getResourceOperation, securityService);
            _moveOperation = new Operations.MoveOperation(serviceLogger, storageServiceContainer, authorizationService, _readAccessControlList, securityService);
            _createCollectionOperation = new Operations.CreateCollectionOperation(serviceLogger, storageServiceContainer, authorizationService, _readAccessControlList, _getResourceOperation, securityService);
            // Put-new holds the raw delete operation, so delete must be created first.
            _putNewOperation = new Operations.PutNewOperation(serviceLogger, storageServiceContainer, authorizationService, _deleteOperation, _resourceExistsOperation, _readAccessControlList, _getResourceOperation);
            _refreshLockOperation = new Operations.RefreshLockOperation(serviceLogger, storageServiceContainer, authorizationService, _getLockInfoOperation, _readAccessControlList, _cutOffOperations);
            _setCreationDateOperation = new Operations.SetCreationDateOperation(serviceLogger, storageServiceContainer, _getResourceOperation, authorizationService, _readAccessControlList);
            _setDescriptionOperation = new Operations.SetDescriptionOperation(serviceLogger, storageServiceContainer, _getResourceOperation, authorizationService, _readAccessControlList);
            _setHiddenAttributeOperation = new Operations.SetHiddenAttributeOperation(serviceLogger, storageServiceContainer, _getResourceOperation, authorizationService, _readAccessControlList);
            _setReadOnlyAttributeOperation = new Operations.SetReadOnlyAttributeOperation(serviceLogger, storageServiceContainer, _getResourceOperation, authorizationService, _readAccessControlList);
            _setOwnerOperation = new Operations.SetOwnerOperation(serviceLogger, storageServiceContainer, _getResourceOperation, authorizationService, _readAccessControlList);
            // Version control is built from the logger and storage alone, with no authorization or
            // ACL dependency.
            _enableVersionControlOperation = new Operations.EnableVersionControlOperation(serviceLogger, storageServiceContainer);
            // Search combines the search service with the action queue and resource info.
            _searchOperation = new Operations.SearchOperation(serviceLogger, storageServiceContainer, searchService, _getResourceOperation, actionQue);
            // The listener is created after the raw operations and before any wrapper, since every
            // wrapper constructor takes it.
            _activityListener = new ActivityListener(serviceLogger, storageServiceContainer, activityLogService);
            ActivityListener = _activityListener;
            // From here each operation property gets a wrapper built from the logger, the shared
            // listener, its raw operation, the action queue and the raw resource-info operation.
            ResourceExistsOperation = new ResourceExistsWrapper(serviceLogger, _activityListener, _resourceExistsOperation, actionQue, _getResourceOperation);
            ReadAccessControlList = new ReadAccessControlListWrapper(serviceLogger, _activityListener, _readAccessControlList, actionQue, _getResourceOperation);
            GetDescriptionOperation = new GetDescriptionWrapper(serviceLogger, _activityListener, _getDescriptionOperation, actionQue, _getResourceOperation);
            GetOwnerOperation = new GetOwnerWrapper(serviceLogger, _activityListener, _getOwnerOperation, actionQue, _getResourceOperation);
            GetTitleOperation = new GetTitleWrapper(serviceLogger, _activityListener, _getTitleOperation, actionQue, _getResourceOperation);
            // For resource info, the same raw instance is passed twice: once as the wrapped
            // operation and once as the resource-info helper.
            GetResourceInfoOperation = new Operations.GetResourceWrapper(serviceLogger, _activityListener, _getResourceOperation, actionQue, _getResourceOperation);
            GetSubResourcesOperation = new Operations.GetSubResourcesWrapper(serviceLogger, _activityListener, _getSubResourcesOperation, actionQue, _getResourceOperation);
            GetVersionsOperation = new GetVersionsWrapper(serviceLogger, _activityListener, _getVersionsOperation, actionQue, _getResourceOperation);
            GetLockInfoOperation = new Operations.GetLockInfoWrapper(serviceLogger, _activityListener, _getLockInfoOperation, actionQue, _getResourceOperation);
            LockOperation = new Operations.LockWrapper(serviceLogger, _activityListener, _lockOperation, actionQue, _getResourceOperation);
            UnlockOperation = new Operations.UnlockWrapper(serviceLogger, _activityListener, _unlockOperation, actionQue, _getResourceOperation);
            DeleteOperation = new Operations.DeleteWrapper(serviceLogger, _activityListener, _deleteOperation, actionQue, _getResourceOperation);
            MetaDataOperations = new Operations.MetaDataOperationsWrapper(serviceLogger, _activityListener, _metaDataOperations, actionQue, _getResourceOperation);
            CheckInOperation = new Operations.CheckInWrapper(serviceLogger, _activityListener, _checkInOperation, actionQue, _getResourceOperation);
            RestoreOperation = new RestoreWrapper(serviceLogger, _activityListener, _restoreOperation, actionQue, _getResourceOperation);
            WriteAccessControlList = new Operations.WriteAccessControlListWrapper(serviceLogger, _activityListener, _writeAccessControlList, actionQue, _getResourceOperation);
            UncheckoutOperation = new UnCheckOutWrapper(serviceLogger, _activityListener, _uncheckoutOperation, actionQue, _getResourceOperation);
            CheckOutOperation = new CheckOutWrapper(serviceLogger, _activityListener, _checkOutOperation, actionQue, _getResourceOperation);
            PutVersionOperation = new PutVersionWrapper(serviceLogger, _activityListener, _putVersionOperation, actionQue, _getResourceOperation);
            GetContentOperation = new Operations.GetContentWrapper(serviceLogger, _activityListener, _getContentOperation, actionQue, _getResourceOperation);
            CopyOperation = new CopyWrapper(serviceLogger, _activityListener, _copyOperation, actionQue, _getResourceOperation);
            // The move wrapper is the only wrapper that also receives the crawler's queue.
            MoveOperation = new MoveWrapper(serviceLogger, _activityListener, _moveOperation, actionQue, _getResourceOperation, crawlerQueue.CrawlerQue);
            CreateCollectionOperation = new CreateCollectionWrapper(serviceLogger, _activityListener, _createCollectionOperation, actionQue, _getResourceOperation);
            PutNewOperation = new PutNewWrapper(serviceLogger, _activityListener, _putNewOperation, actionQue, _getResourceOperation);
            RefreshLockOperation = new Operations.RefreshLockWrapper(serviceLogger, _activityListener, _refreshLockOperation, actionQue, _getResourceOperation);
            SetCreationDateOperation = new Operations.SetCreationDateWrapper(serviceLogger, _activityListener, _setCreationDateOperation, actionQue, _getResourceOperation);
            SetDescriptionOperation = new Operations.SetDescriptionWrapper(serviceLogger, _activityListener, _setDescriptionOperation, actionQue, _getResourceOperation);
            SetHiddenAttributeOperation = new Operations.SetHiddenAttributeWrapper(serviceLogger, _activityListener, _setHiddenAttributeOperation, actionQue, _getResourceOperation);
            SetReadOnlyAttributeOperation = new Operations.SetReadOnlyAttributeWrapper(serviceLogger, _activityListener, _setReadOnlyAttributeOperation, actionQue, _getResourceOperation);
            SetOwnerOperation = new Operations.SetOwnerWrapper(serviceLogger, _activityListener, _setOwnerOperation, actionQue, _getResourceOperation);
            EnableVersionControlOperation = new Operations.EnableVersionControlWrapper(serviceLogger, _activityListener, _enableVersionControlOperation, actionQue, _getResourceOperation);
            CutOffOperations = new Operations.CutOffOperationsWrapper(serviceLogger, _activityListener, _cutOffOperations, actionQue, _getResourceOperation);
            SearchOperation = new Operations.SearchWrapper(serviceLogger, _activityListener, _searchOperation, actionQue, _getResourceOperation);
        }
    }
}
