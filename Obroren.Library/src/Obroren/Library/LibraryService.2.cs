/*
 * Builds the library's storage operations and exposes them through properties. The constructor
 * creates one shared AuthorizationService and an inner object for each operation, passing
 * earlier-built operations into later ones, so the order of construction follows their
 * dependencies. Each inner operation except the resource-info one is then wrapped with the shared
 * ActivityListener, the action queue and the inner get-resource operation, and assigned to a
 * property. Inner operations hold references to unwrapped siblings, so calls one operation makes
 * to another go straight to the inner instance rather than through a wrapper. ManagedPaths blocks
 * on an enumeration of the sub-containers of "/", run as the built-in admin.
 */
using LicenseInfo;
using Microsoft.Extensions.Logging;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.HelperLibrary;
using Obroren.Library.DataLayer.Operations;
using Obroren.NotificationService.Abstractions;
using Obroren.SearchService.Abstractions;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Obroren.Functional;


namespace Obroren.Library;

public sealed class LibraryService : OperationService
{
    /// <summary>
    /// Each dependency is handed to the operations that need it rather than kept as a field; only
    /// securityService is stored, and crawlerQueue reaches only the move wrapper.
    /// </summary>
    public LibraryService(License license, IStorageService storageServiceContainer, ISecurity securityService,
        ILogger<IDCServices> serviceLogger, ActionQueue actionQue, CrawlerQueue crawlerQueue,
        ISearchService searchService, IActivityLogService activityLogService,
        INotificationService notificationServiceContainer, ISettingStore settingStore) : base(["*"])
    {
        // Set before anything else because ManagedPaths reads the built-in admin account and role
        // names from it.
        SecurityService = securityService;

        // A single authorization instance is shared by every operation below that takes one, so
        // all of them apply the same decisions.
        IAuthorizationService authorizationService = new AuthorizationService();

        // Depends only on storage and authorization, so it can come first; lock info, metadata,
        // content, copy, put-new and its own wrapper all receive this inner instance.
        ResourceExistsOperation resourceExistsOperation =
            new (serviceLogger, storageServiceContainer, authorizationService);
        // Built before the get-operations because nearly every later operation takes it as a
        // constructor argument.
        IReadAccessControlList readAccessControlList =
            new ReadAccessControlList(serviceLogger, storageServiceContainer, authorizationService, securityService);
        IGetDescriptionOperation getDescriptionOperation =
            new GetDescriptionOperation(serviceLogger, storageServiceContainer, authorizationService,readAccessControlList);
        IGetOwnerOperation getOwnerOperation =
            new GetOwnerOperation(serviceLogger, storageServiceContainer, authorizationService, readAccessControlList);
        IGetTitleOperation getTitleOperation =
            new GetTitleOperation(serviceLogger, storageServiceContainer, authorizationService, readAccessControlList);
        // Needs getTitleOperation, so the title operation has to be constructed above it.
        IGetResourceOperation getResourceOperation =
            new GetResourceOperation(serviceLogger, storageServiceContainer, authorizationService, getTitleOperation, readAccessControlList);
        // Takes the inner getResourceOperation, which is why it follows it.
        IGetSubResourcesOperation getSubResourcesOperation =
            new GetSubResourcesOperation(serviceLogger, storageServiceContainer, authorizationService, readAccessControlList, getResourceOperation);
        IGetVersionsOperation getVersionsOperation =
            new GetVersionsOperation(serviceLogger, storageServiceContainer, authorizationService, readAccessControlList);
        // Checks existence through resourceExistsOperation and receives no authorization service.
        IGetLockInfoOperation getLockInfoOperation =
            new GetLockInfoOperation(serviceLogger, storageServiceContainer, resourceExistsOperation);
        // Kept as an inner instance for cut-off and is later exposed without a wrapper.
        IGetResourceInfoOperation getResourceInfoOperation =
            new GetResourceInfoOperation(serviceLogger, storageServiceContainer, authorizationService, getTitleOperation, readAccessControlList);
        // Cut-off must exist before lock and put-version, which check it.
        ICutOffOperations cutOffOperations = new CutoffOperations(serviceLogger, storageServiceContainer, getSubResourcesOperation,
            getResourceInfoOperation, authorizationService, readAccessControlList, getLockInfoOperation);
        // Depends on lock info, sub-resources, ACL reads, resource and owner lookups and the
        // cut-off operations, so every one of them must already exist.
        ILockOperation lockOperation =
            new LockOperation(serviceLogger, storageServiceContainer, authorizationService, getLockInfoOperation, getSubResourcesOperation,
                readAccessControlList, getResourceOperation, getOwnerOperation, cutOffOperations);
        // Receives the security service but no authorization service or ACL reader.
        IUnlockOperation unlockOperation =
            new UnlockOperation(serviceLogger, storageServiceContainer, getLockInfoOperation, getResourceOperation,
                getSubResourcesOperation, securityService);
        IDeleteOperation deleteOperation =
            new DeleteOperation(serviceLogger, storageServiceContainer, authorizationService, getResourceOperation,
                getSubResourcesOperation, readAccessControlList);
        IMetaDataOperations metaDataOperations =
            new MetaDataOperations(serviceLogger, storageServiceContainer, authorizationService, resourceExistsOperation,
                readAccessControlList, getResourceOperation);
        // Reuses the inner unlock and versions operations, so both are constructed first.
        ICheckInOperation checkinOperation =
            new CheckInOperation(serviceLogger, storageServiceContainer, getLockInfoOperation, unlockOperation,
                getVersionsOperation, getResourceOperation);
        IRestoreOperation restoreOperation =
            new RestoreOperation(serviceLogger, storageServiceContainer, getResourceOperation);

        // The only operation given the notification service and the setting store.
        IWriteAccessControlList writeAccessControlList = new WriteAccessControlList(serviceLogger,
            storageServiceContainer, authorizationService, readAccessControlList, getSubResourcesOperation,
            getResourceOperation, securityService, notificationServiceContainer, settingStore);
        // Un-checkout is composed from the inner unlock and lock-info operations.
        IUnCheckOutOperation uncheckoutOperation =
            new UnCheckOutOperation(serviceLogger, storageServiceContainer, getResourceOperation, unlockOperation,
                getLockInfoOperation);
        // Check-out delegates to the inner lockOperation, which must already exist.
        ICheckOutOperation checkoutOperation =
            new CheckOutOperation(serviceLogger, storageServiceContainer, getLockInfoOperation, lockOperation);
        // Put-version shares the same cut-off instance that the lock operation received.
        IPutVersionOperation putVersionOperation =
            new PutVersionOperation(serviceLogger, storageServiceContainer, getVersionsOperation, getLockInfoOperation,
                getResourceOperation, authorizationService, readAccessControlList, getOwnerOperation, cutOffOperations);

        IGetContentOperation getContentOperation =
            new GetContentOperation(serviceLogger, storageServiceContainer, authorizationService, resourceExistsOperation, readAccessControlList);
        ICopyOperation copyOperation =
            new CopyOperation(serviceLogger, storageServiceContainer, authorizationService, readAccessControlList,
                resourceExistsOperation, getResourceOperation, securityService);
        IMoveOperation moveOperation =
            new MoveOperation(serviceLogger, storageServiceContainer, authorizationService, readAccessControlList, securityService);
        ICreateCollectionOperation createCollectionOperation =
            new CreateCollectionOperation(serviceLogger, storageServiceContainer, authorizationService, readAccessControlList,
                getResourceOperation, securityService);
        // Put-new receives the inner delete operation, so delete is constructed earlier.
        IPutNewOperation putNewOperation =
            new PutNewOperation(serviceLogger, storageServiceContainer, authorizationService, deleteOperation,
                resourceExistsOperation, readAccessControlList, getResourceOperation);

        IRefreshLockOperation refreshLockOperation =
            new RefreshLockOperation(serviceLogger, storageServiceContainer, authorizationService, getLockInfoOperation, readAccessControlList);

        ISetCreationDateOperation setCreationDateOperation =
            new SetCreationDateOperation(serviceLogger, storageServiceContainer, getResourceOperation, authorizationService, readAccessControlList);
        ISetDescriptionOperation setDescriptionOperation =
            new SetDescriptionOperation(serviceLogger, storageServiceContainer, getResourceOperation, authorizationService, readAccessControlList);
        ISetHiddenAttributeOperation setHiddenAttributeOperation =
            new SetHiddenAttributeOperation(serviceLogger, storageServiceContainer, getResourceOperation, authorizationService, readAccessControlList);
        ISetReadOnlyAttributeOperation setReadOnlyAttributeOperation =
            new SetReadOnlyAttributeOperation(serviceLogger, storageServiceContainer, getResourceOperation, authorizationService, readAccessControlList);
        ISetOwnerOperation setOwnerOperation =
            new SetOwnerOperation(serviceLogger, storageServiceContainer, getResourceOperation, authorizationService, readAccessControlList);
        // Needs nothing beyond logger and storage.
        IEnableVersionControlOperation enableVersionControlOperation =
            new EnableVersionControlOperation(serviceLogger, storageServiceContainer);

        // Search gets the search service and the action queue directly, besides its wrapper.
        SearchOperation searchOperation =
            new SearchOperation(serviceLogger, storageServiceContainer, searchService, getResourceOperation, actionQue);

        // One listener instance is passed to every wrapper below and also exposed through
        // ActivityListener.
        ActivityListener activityListener = new ActivityListener(serviceLogger, storageServiceContainer, activityLogService);


        //We wrap all operations with thos standard wrappers
        ActivityListener = activityListener;
        // Every wrapper takes the same arguments in the same order (logger, listener, inner
        // operation, action queue, inner get-resource operation); MoveWrapper alone takes one
        // more.
        ResourceExistsOperation = new ResourceExistsWrapper(serviceLogger, activityListener, resourceExistsOperation,
            actionQue, getResourceOperation);
        ReadAccessControlList = new ReadAccessControlListWrapper(serviceLogger, activityListener, readAccessControlList,
            actionQue, getResourceOperation);
        GetDescriptionOperation = new GetDescriptionWrapper(serviceLogger, activityListener, getDescriptionOperation,
            actionQue, getResourceOperation);
        GetOwnerOperation = new GetOwnerWrapper(serviceLogger, activityListener, getOwnerOperation, actionQue,
            getResourceOperation);
        GetTitleOperation = new GetTitleWrapper(serviceLogger, activityListener, getTitleOperation, actionQue,
            getResourceOperation);
        // The inner get-resource operation is passed twice here: once as the operation being
        // wrapped and once as the lookup helper every wrapper receives.
        GetResourceOperation = new GetResourceWrapper(serviceLogger, activityListener, getResourceOperation, actionQue,
            getResourceOperation);
        GetSubResourcesOperation = new GetSubResourcesWrapper(serviceLogger, activityListener, getSubResourcesOperation,
            actionQue, getResourceOperation);
        GetVersionsOperation = new GetVersionsWrapper(serviceLogger, activityListener, getVersionsOperation, actionQue,
            getResourceOperation);
        GetLockInfoOperation = new GetLockInfoWrapper(serviceLogger, activityListener, getLockInfoOperation, actionQue,
            getResourceOperation);
        LockOperation = new LockWrapper(serviceLogger, activityListener, lockOperation, actionQue,
            getResourceOperation);
        UnlockOperation = new UnlockWrapper(serviceLogger, activityListener, unlockOperation, actionQue,
            getResourceOperation);
        DeleteOperation = new DeleteWrapper(serviceLogger, activityListener, deleteOperation, actionQue,
            getResourceOperation);
        MetaDataOperations = new MetaDataOperationsWrapper(serviceLogger, activityListener, metaDataOperations,
            actionQue, getResourceOperation);
        CheckInOperation = new CheckInWrapper(serviceLogger, activityListener, checkinOperation, actionQue,
            getResourceOperation);
        RestoreOperation = new RestoreWrapper(serviceLogger, activityListener, restoreOperation,
            actionQue, getResourceOperation);
        WriteAccessControlList = new WriteAccessControlListWrapper(serviceLogger, activityListener,
            writeAccessControlList, actionQue, getResourceOperation);
        UncheckoutOperation = new UnCheckOutWrapper(serviceLogger, activityListener, uncheckoutOperation, actionQue,
            getResourceOperation);
        CheckOutOperation = new CheckOutWrapper(serviceLogger, activityListener, checkoutOperation, actionQue,
            getResourceOperation);
        PutVersionOperation = new PutVersionWrapper(serviceLogger, activityListener, putVersionOperation, actionQue,
            getResourceOperation);
        GetContentOperation = new GetContentWrapper(serviceLogger, activityListener, getContentOperation, actionQue,
            getResourceOperation);
        CopyOperation = new CopyWrapper(serviceLogger, activityListener, copyOperation, actionQue,
            getResourceOperation);
        // The only wrapper handed the crawler queue list from crawlerQueue.
        MoveOperation = new MoveWrapper(serviceLogger, activityListener, moveOperation, actionQue,
            getResourceOperation, crawlerQueue.CrawlerQue);
        CreateCollectionOperation = new CreateCollectionWrapper(serviceLogger, activityListener,
            createCollectionOperation, actionQue, getResourceOperation);
        PutNewOperation = new PutNewWrapper(serviceLogger, activityListener, putNewOperation, actionQue,
            getResourceOperation);
        RefreshLockOperation = new RefreshLockWrapper(serviceLogger, activityListener, refreshLockOperation, actionQue,
            getResourceOperation);
        SetCreationDateOperation = new SetCreationDateWrapper(serviceLogger, activityListener,
            setCreationDateOperation, actionQue, getResourceOperation);
        SetDescriptionOperation = new SetDescriptionWrapper(serviceLogger, activityListener, setDescriptionOperation,
            actionQue, getResourceOperation);
        SetHiddenAttributeOperation = new SetHiddenAttributeWrapper(serviceLogger, activityListener,
            setHiddenAttributeOperation, actionQue, getResourceOperation);
        SetReadOnlyAttributeOperation = new SetReadOnlyAttributeWrapper(serviceLogger, activityListener,
            setReadOnlyAttributeOperation, actionQue, getResourceOperation);
        SetOwnerOperation = new SetOwnerWrapper(serviceLogger, activityListener, setOwnerOperation, actionQue,
            getResourceOperation);
        EnableVersionControlOperation = new EnableVersionControlWrapper(serviceLogger, activityListener,
            enableVersionControlOperation, actionQue, getResourceOperation);
        SearchOperation = new SearchWrapper(serviceLogger, activityListener, searchOperation, actionQue,
            getResourceOperation);
        // Exposed as the inner instance, so unlike the other properties it receives no listener or
        // action queue.
        GetResourceInfoOperation = getResourceInfoOperation;
        // The lock and put-version operations keep the inner cutOffOperations, not this wrapper.
        CutOffOperations = new CutOffOperationsWrapper(serviceLogger, activityListener, cutOffOperations, actionQue,
            getResourceOperation);
    }

    /// <summary>
    /// Returns the paths of the sub-containers of "/" plus "/" itself; nothing is cached, so every
    /// read lists storage again.
    /// </summary>
    public override HashSet<string> ManagedPaths
    {
        get
        {
            // Task.Run moves the async enumeration to a pool thread and .Result blocks the caller
            // until it finishes; any failure surfaces as an AggregateException from .Result.
            HashSet<string> paths = Task.Run(async () =>
            {
                // The listing runs as the built-in admin user with the admin role, built from the
                // names the security service reports.
                UserInfo ui = new(SecurityService.BuiltInUser.AdminAccountName, true,
                    new List<RoleId> { new(SecurityService.BuiltInRole.AdminRoleName) }, null);

                HashSet<string> repos = [];

                // Enumerates through the wrapped GetSubResourcesOperation property, with no
                // cancellation possible.
                await foreach (ContainerPath? repo in GetSubResourcesOperation.GetSubContainersAsync(ui,
                                   new ContainerPath("/"), CancellationToken.None))
                {
                    // Null entries from the enumeration are skipped rather than added.
                    if (repo != null)
                    {
                        // The HashSet drops duplicate container paths.
                        repos.Add(repo.Value);
                    }
                }

                return repos;
            }).Result;

            // Added after the listing, so the result holds "/" even when storage has no
            // sub-containers; if "/" was already listed the set keeps one copy.
            paths.Add("/");
            return paths;
        }
    }
}
