/*
 * Builds the DavServerOptions object that configures the WebDAV server, wiring storage, plug-ins,
 * logging, notifications, content conversion, security, document operations, search and user and
 * role stores into one object graph. CreateDavServerOptions creates the storage container first,
 * because the setting store and nearly every service below are handed it. It then builds each
 * operation so that those built earlier are injected into later ones, and attaches them to the
 * LibraryService instance. One listener list (indexing queue plus preview service) is shared by
 * the operations that change content and by the search service. Finally, request handlers are
 * keyed by HTTP method and services are routed by path prefix.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using Obroren.Common.Loggers;
using Obroren.Indexer.LuceneCore;
using Obroren.Library;
using Obroren.Library.DataLayer.Operations;
using Obroren.Library.Indexing;
using Obroren.Library.Preview;
using Obroren.PrincipalService;
using Obroren.PrincipalService.Internal;
using Obroren.PrincipalService.NTLM;
using Obroren.SecurityService;
using Obroren.SettingStore;
using Obroren.SettingStoreService;
using Obroren.Storage.Abstractions;
using Obroren.Storage.ServiceContainer;
using Obroren.Web.DAV.Server;
using Obroren.Web.DAV.Server.Handlers;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace TelveLin
{
    /// <summary>
    /// Holds no state, so each call to CreateDavServerOptions builds a fresh set of service
    /// instances.
    /// </summary>
    public static class StartupHelper
    {        
        /// <summary>
        /// Construction order is the dependency order: every object here receives only objects
        /// created above it, so moving a line above its dependencies will not compile. Only
        /// directory creation failures are caught; an exception from any constructor propagates and
        /// stops startup.
        /// </summary>
        public static DavServerOptions CreateDavServerOptions(StartupSettings startupSettings, ILogger startupLogger, ILoggerFactory loggerFactory)
        {                        
            // Create storage service container
            StorageServiceContainer storageServiceContainer = LoadStorageServices(startupSettings);

            // Later code mostly reads configuration through settingStore.StartupSettings rather
            // than the startupSettings parameter.
            var settingStore = new Obroren.SettingStore.SettingStore(startupSettings, storageServiceContainer, startupLogger);
            
            // Create plugin container and load all of them at once
            PluginHelper.InitializePlugins(settingStore.StartupSettings.PlugInsLocation);
                        
            // Create log service container, and load loggers
            var logServiceContainer = new LogServiceContainer(settingStore, startupLogger, storageServiceContainer, settingStore.StartupSettings.PlugInsLocation);
            // Loggers are registered on the factory before the named loggers below are created
            // from it.
            logServiceContainer.RegisterLoggers(loggerFactory);

            // Create notification service container
            INotificationServiceContainer notificationServiceContainer = new NotificationServiceContainer(settingStore, startupLogger, storageServiceContainer, settingStore.StartupSettings.PlugInsLocation);

            // Create content conversion service container

            var appLog = loggerFactory.CreateLogger("TextExtractionLogger");            

            // Temp and cache folders are created before the content converter, indexer and preview
            // service, which are handed these locations. A failure is only logged, so startup
            // continues even if a folder could not be made.
            CreateDirIfnotExists(settingStore.StartupSettings.TempLocation, appLog);
            CreateDirIfnotExists(settingStore.StartupSettings.CacheLocation, appLog);            

            IContentConversionService contentConversionService = new ContentConverterService(settingStore, appLog, storageServiceContainer, settingStore.StartupSettings.PlugInsLocation);
            
            // Create security services
            IBuiltInRole builtInAdminRole = new BuiltInRole(settingStore.StartupSettings.AdministratorsGroupName);
            // This single Security instance is shared by the library service, the ACL and
            // ownership operations, and the user, role and settings services.
            var securityService = new Security(new BuiltInUser(settingStore.StartupSettings.AdministratorAccountName), builtInAdminRole);
            startupLogger.LogInformation("Email service init");
            

            // Create the directory service
            IDCServices davService = new LibraryService(securityService);
            startupLogger.LogInformation("security service init");          
            startupLogger.LogInformation("dc services init");
            // One authorization service instance is shared by every operation that takes one.
            IAuthorizationService authorizationService = new AuthorizationService();
            startupLogger.LogInformation("index que init");

            // The preview service has two roles: it is a crawler listener in the list below and
            // also a request handler registered in davHandlers.
            var previewLogger = loggerFactory.CreateLogger("PreviewServiceLogger");
            var previewService = new PreviewService(contentConversionService, davService, previewLogger, startupSettings.CacheLocation);

            // Listeners are notified by the content-changing operations (delete, restore,
            // check-in, put, copy, move, create, set and remove metadata) and are also given to
            // the search service. The same list instance is passed to all of them.
            var listners = new List<ICrawlerListener>() { new IndexingQue(),  previewService };

            // The same queue instance is shared by MoveOperation and the search service.
            var webdavServerQue = new CrawlerQue();
            
            startupLogger.LogInformation("Document content conversion service init");
            var searchLogger = loggerFactory.CreateLogger("SerchServiceLogger");
            
            var webdavLogger = loggerFactory.CreateLogger("WebDavLogger");

            // Create webdav operations            
            IResourceExistsOperation resourceExistsOperation = new ResourceExistsOperation(webdavLogger, storageServiceContainer, authorizationService);
            IReadAccessControlList readAccessControlList = new ReadAccessControlList(webdavLogger, storageServiceContainer, authorizationService, securityService);
            IGetDescriptionOperation getDescription = new GetDescriptionOperation(webdavLogger, storageServiceContainer, authorizationService, readAccessControlList);
            IGetOwnerOperation getOwner = new GetOwnerOperation(webdavLogger, storageServiceContainer, authorizationService, readAccessControlList);
            IGetTitleOperation getTitle = new GetTitleOperation(webdavLogger, storageServiceContainer, authorizationService, readAccessControlList);
            IGetResourceOperation getResource = new GetResourceOperation(webdavLogger, storageServiceContainer, authorizationService, getTitle, readAccessControlList);
            IGetSubResourcesOperation getSubResources = new GetSubResourcesOperation(webdavLogger, storageServiceContainer, authorizationService, readAccessControlList, getResource);
            IGetVersionsOperation getVersions = new GetVersionsOperation(webdavLogger, storageServiceContainer, authorizationService, readAccessControlList);

            // Unlike the neighbouring operations, lock lookup receives no authorization service;
            // it relies on the existence check and resource lookup it is given.
            IGetLockInfoOperation getLockInfo = new GetLockInfoOperation(webdavLogger, storageServiceContainer, resourceExistsOperation, getResource);

            ILockOperation lockOperation = new LockOperation(webdavLogger, storageServiceContainer, authorizationService, getLockInfo, getSubResources, readAccessControlList);
            IUnlockOperation unlockOperation = new UnlockOperation(webdavLogger, storageServiceContainer, authorizationService, getLockInfo, getSubResources, readAccessControlList, securityService);
            IDeleteOperation deleteOperation = new DeleteOperation(webdavLogger, storageServiceContainer, authorizationService, listners, getSubResources, readAccessControlList);
            IGetMetaDataCollectionOperation getMetaDataCollectionOperation = new GetMetaDataCollectionOperation(webdavLogger, storageServiceContainer, authorizationService, resourceExistsOperation, readAccessControlList);

            // add operations to davService
            davService.ResourceExistsOperation = resourceExistsOperation;
            //Add operations
            davService.ReadAccessControlList = readAccessControlList;
            // The library service was created before its operations, so each operation is attached
            // through a property after construction.
            davService.GetDescriptionOperation = getDescription;
            davService.GetOwnerOperation = getOwner;
            davService.GetTitleOperation = getTitle;
            davService.GetResourceOperation = getResource;
            davService.GetSubResourcesOperation = getSubResources;
            davService.DeleteOperation = deleteOperation;
            davService.UnlockOperation = unlockOperation;
            davService.LockOperation = lockOperation;

            davService.GetLockInfoOperation = getLockInfo;
            davService.GetVersionsOperation = getVersions;
            // Operations that no other operation depends on are constructed inline at assignment.
            davService.RestoreOperation = new RestoreOperation(webdavLogger, storageServiceContainer, listners);
            davService.WriteAccessControlList = new WriteAccessControlList(webdavLogger, storageServiceContainer, authorizationService, readAccessControlList, securityService);
            davService.GetMetaDataCollectionOperation = getMetaDataCollectionOperation;
            davService.CheckInOperation = new CheckInOperation(webdavLogger, storageServiceContainer, getLockInfo, unlockOperation, getVersions, listners);
            davService.UncheckoutOperation = new UnCheckOutOperation(webdavLogger, storageServiceContainer, unlockOperation, getLockInfo);
            davService.CheckOutOperation = new CheckOutOperation(webdavLogger, storageServiceContainer, getLockInfo, lockOperation);            
            davService.PutVersionOperation = new PutVersionOperation(webdavLogger, storageServiceContainer, listners, getVersions, getLockInfo);            
            // Content retrieval is the only operation given the content conversion service.
            davService.GetContentOperation = new GetContentOperation(webdavLogger, storageServiceContainer, authorizationService, resourceExistsOperation, readAccessControlList, contentConversionService);
            davService.CopyOperation = new CopyOperation(webdavLogger, storageServiceContainer, authorizationService, listners, readAccessControlList, deleteOperation, resourceExistsOperation, getResource, securityService);            
            davService.MoveOperation = new MoveOperation(webdavLogger, storageServiceContainer, authorizationService, listners, webdavServerQue, deleteOperation, resourceExistsOperation, readAccessControlList, getResource, securityService);
            davService.CreateCollectionOperation = new CreateCollectionOperation(webdavLogger, storageServiceContainer, authorizationService, listners, readAccessControlList, securityService);
            davService.PutNewOperation = new PutNewOperation(webdavLogger, storageServiceContainer, authorizationService, listners, deleteOperation, resourceExistsOperation, readAccessControlList, getResource);
            davService.RefreshLockOperation = new RefreshLockOperation(webdavLogger, storageServiceContainer, authorizationService, getLockInfo, readAccessControlList);

            davService.SetCreationDateOperation = new SetCreationDateOperation(webdavLogger, storageServiceContainer, authorizationService, listners, readAccessControlList);
            davService.SetDescriptionOperation = new SetDescriptionOperation(webdavLogger, storageServiceContainer, authorizationService, listners, readAccessControlList);
            davService.SetHiddenAttributeOperation = new SetHiddenAttributeOperation(webdavLogger, storageServiceContainer, authorizationService, listners, readAccessControlList);
            davService.SetReadOnlyAttributeOperation = new SetReadOnlyAttributeOperation(webdavLogger, storageServiceContainer, authorizationService, listners, readAccessControlList);
            davService.SetMetaOperation = new SetMetaOperation(webdavLogger, storageServiceContainer, authorizationService, listners, readAccessControlList);
            davService.RemoveMetaOperation = new RemoveMetaOperation(webdavLogger, storageServiceContainer, authorizationService, listners, readAccessControlList);
            davService.SetOwnerOperation = new SetOwnerOperation(webdavLogger, storageServiceContainer, authorizationService, listners, readAccessControlList);
            davService.EnableVersionControlOperation = new EnableVersionControlOperation(webdavLogger, storageServiceContainer);

            // ETag lookup is wired like the other read operations, with the ACL reader.
            davService.GetETag = new GetETagOperation(webdavLogger, storageServiceContainer, authorizationService, readAccessControlList);            



            startupLogger.LogInformation("search service init");            
            // The indexer configuration reuses the index, temp and cache locations from settings,
            // each wrapped in a DcDirectoryHelper.
            var indexConfig = new IndexerConfiguration(
              new DcDirectoryHelper(settingStore.StartupSettings.IndexLocation),
              new DcDirectoryHelper(settingStore.StartupSettings.TempLocation),
              new DcDirectoryHelper(settingStore.StartupSettings.CacheLocation),             
              searchLogger);
              

            // The same MIME type table feeds both the Lucene indexer and the MIME resolver passed
            // to DavServerOptions below.
            var mimeTypes = settingStore.MimeTypes;
            // The indexer receives the raw index path, while indexConfig above wraps the same path
            // in a DcDirectoryHelper.
            var searchIndexer = new LuceneSearchIndexer(settingStore.StartupSettings.IndexLocation, mimeTypes);
            startupLogger.LogInformation("search service init");
            // Text extraction uses its own plug-in service and shares appLog with the content
            // converter.
            var textExtractorService = new TextExtractorService(settingStore, appLog, storageServiceContainer, settingStore.StartupSettings.PlugInsLocation);
            // textExtractorService.GetContent is passed as a delegate for obtaining document text.
            // It returns an empty string on unsupported types or errors, so extraction failures do
            // not raise inside the search service.
            var searchService = new SearchService(indexConfig, searchIndexer, listners, textExtractorService.GetContent, webdavServerQue, storageServiceContainer, getMetaDataCollectionOperation, resourceExistsOperation, getResource);
            
            // Search is attached last because it needs the search service, which in turn needs the
            // metadata, existence and resource operations built above.
            davService.SearchOperation = new SearchOperation(webdavLogger, storageServiceContainer, searchService);



            startupLogger.LogInformation("dav service options init");
            // Handlers are keyed by their HttpMethod string with the default case-sensitive
            // comparer; Dictionary.Add throws on a repeated key, so two handlers reporting the
            // same method would abort startup.
            var davHandlers = new Dictionary<string, IDavHandler>();
            AddHandlerToDictionary(new OPTIONS_Handler(), davHandlers);
            AddHandlerToDictionary(new PROPFIND_Handler(), davHandlers);
            AddHandlerToDictionary(new MKCOL_Handler(), davHandlers);
            AddHandlerToDictionary(new HEAD_Handler(), davHandlers);
            AddHandlerToDictionary(new DELETE_Handler(), davHandlers);
            AddHandlerToDictionary(new MOVE_Handler(), davHandlers);
            AddHandlerToDictionary(new COPY_Handler(), davHandlers);
            AddHandlerToDictionary(new PUT_Handler(), davHandlers);
            AddHandlerToDictionary(new GET_Handler(), davHandlers);
            AddHandlerToDictionary(new LOCK_Handler(), davHandlers);
            AddHandlerToDictionary(new UNLOCK_Handler(), davHandlers);
            AddHandlerToDictionary(new PROPPATCH_Handler(), davHandlers);
            AddHandlerToDictionary(new PATCH_Handler(), davHandlers);
            AddHandlerToDictionary(new ACL_Handler(), davHandlers);
            AddHandlerToDictionary(new VERSIONCONTROL_Handler(), davHandlers);
            AddHandlerToDictionary(new Report_Handler(), davHandlers);
            AddHandlerToDictionary(new Search_Handler(), davHandlers);
            AddHandlerToDictionary(new CHECKOUT_Handler(), davHandlers);
            AddHandlerToDictionary(new CHECKIN_Handler(), davHandlers);
            AddHandlerToDictionary(new POST_Handler(), davHandlers);
            AddHandlerToDictionary(new RestoreHandler(), davHandlers);
            // The preview service is registered as a handler under whatever HttpMethod it reports.
            AddHandlerToDictionary(previewService, davHandlers);

            IUserStore userStore;
            IRoleStore roleStore;

            // Exact, case-sensitive comparison: "Windows", null or any other value selects the
            // internal stores.
            if (settingStore.StartupSettings.AuthenticationType == "windows")
            {
                // Domain-backed stores take the domain management flags and user filter from
                // settings; the user store also gets notifications.
                userStore = new NTLMUserStore(securityService, notificationServiceContainer, settingStore.StartupSettings.UserManagementFromDomain, settingStore.StartupSettings.UserFilter);
                roleStore = new NTLMRoleStore(securityService, settingStore.StartupSettings.RoleManagementFromDomain);
            }
            else
            {
                // Internal stores keep users and roles in the storage container instead of a
                // domain.
                userStore = new InterrnalUserStore(storageServiceContainer, securityService, notificationServiceContainer);
                roleStore = new InternalRoleStore(storageServiceContainer, securityService);
            }

            // The first argument resolves a path to a MIME type: collection paths give an empty
            // string, and other paths are looked up by extension, so a path ending in ".pdf" gets
            // whatever the table maps for that extension. The service map sends "/users/",
            // "/roles/" and "/settings/" to dedicated services and uses "*" for the library
            // service.
            var service = new DavServerOptions(
                 resourcePath => resourcePath.IsCollectionPath() ? string.Empty : mimeTypes.GetMimeType(new EntryPath(resourcePath.Value).GetExtension()),
                 new Dictionary<string, IDCServices>()
                 {
                   { "*", davService},
                   { "/users/", new UserStoreService(userStore, securityService) },  
                   { "/roles/", new RoleStoreService(roleStore, securityService) },                
                   {"/settings/", new Obroren.SettingStoreService.SettingStoreService((IStorageService)storageServiceContainer, securityService)}
                 }
                 , davHandlers
                 , userStore
                 , roleStore
                 , settingStore,
                 webdavLogger
           );

            return service;
        }


        /// <summary>
        /// The storage engine folder is the plug-ins location plus "storageEngines", joined with
        /// the platform separator, so "plugins" becomes "plugins/storageEngines" on Linux. Each
        /// call of the factory asks MefHelper for an IStorageService export matching the given
        /// export type. DirectoryInfo does not require the folder to exist, which matters because
        /// the temp folder is only created later in CreateDavServerOptions.
        /// </summary>
        private static StorageServiceContainer LoadStorageServices(StartupSettings startupSettings)
        {
            string storageEnginePlugInsLocation = startupSettings.PlugInsLocation + Path.DirectorySeparatorChar + "storageEngines";
            var storageServicesFactory = new Func<string, IStorageService>((exportType) =>
            {
                return MefHelper.GetPlugInInstance<IStorageService>(storageEnginePlugInsLocation, typeof(IStorageService), exportType);
            });
            return new StorageServiceContainer(storageServicesFactory, new DirectoryInfo(startupSettings.DataLocation), new DirectoryInfo(startupSettings.TempLocation));
        }
        


        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate method key and
        /// ArgumentNullException on a null one.
        /// </summary>
        private static void AddHandlerToDictionary(IDavHandler davHandler, Dictionary<string, IDavHandler> davHandlers)
        {
            davHandlers.Add(davHandler.HttpMethod, davHandler);
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders. Any exception is logged
        /// and swallowed; for example, a null path makes Directory.Exists return false, and the
        /// ArgumentNullException from CreateDirectory is then caught here.
        /// </summary>
        private static void CreateDirIfnotExists(string dirPath, ILogger appLog)
        {
            try
            {
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
            }
            catch (Exception ex)
            {
                appLog.LogError(ex, "Startup create directory error :'" + dirPath, new object[] { new object[] { dirPath } });
            }
        }


    }
}
