using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;

using Obroren.Functional;
using Obroren.SearchService.Abstractions;
using Obroren.Types;
using SearchParameters = Obroren.SearchService.Abstractions.SearchParameters;


namespace Obroren.Base
{
    /// <summary>
    /// Converts files from one file type to another file type e.g. doc to exe
    /// </summary>
    public interface IContentConversionService
    {
        /// <summary>
        /// Get a list of possible file types for conversion for a given input file type 
        /// </summary>
        /// <param name="inputType"></param>
        /// <returns></returns>
        List<string> GetTypesByInput(string inputType);

        /// <summary>
        /// Get a list of input file types that can be converted to a desired output file type
        /// </summary>
        /// <param name="outputType"></param>
        /// <returns></returns>
        List<string> GetTypesByOutput(string outputType);

        /// <summary>
        /// Returns the overload pages (SettingsTab ) for the given PlugIn having the input and output type 
        /// The Keys are the Tab names and the values are the setting part partial
        /// </summary>
        /// <param name="inputFileName"></param>
        /// <param name="outputType"></param>
        Dictionary<string, object> GetPlugInSettings(string inputFileName, string outputType);

        /// <summary>
        /// Converts the received stream to another type given in the outputType
        /// </summary>
        /// <param name="inputFileName"></param>
        /// <param name="outputType"></param>
        /// <param name="inputStream"></param>
        /// <param name="templateName"></param>
        /// <param name="templateLoader"></param>
        Task<Stream> ConvertAsync(string inputFileName, string outputType, Stream inputStream, string templateName, Func<string, Task<byte[]>> templateLoader);
    }

    public interface IAuthorizationService
    {
        /// <summary>
        /// The owner and the ACL are passed as functions of a path rather than as values, so the
        /// caller decides how and from where they are read.
        /// </summary>
        Task<bool> HasRightAsync(IUserInfo user,
            ResourcePath resourcePath,
            Func<ResourcePath, Task<UserId>> getOwner,
            Func<ResourcePath, Task<IEnumerable<IAccessControlElement>>> aclReader,
            UserAction userAction);
    }

    public interface IAuthorizationSettings
    {
        /// <summary>
        /// Account with all rights
        /// </summary>
        string AdminAccountName { get; }
        /// <summary>
        /// The administrators of the system e.g. "Admin_Group"
        /// </summary>
        string AdminGroupName { get; }
    }

    public interface IBuiltInRole
    {
        /// <summary>
        /// The admin role is given both as a PrincipalName and as a plain name.
        /// </summary>
        PrincipalName AdminRoleURI { get; }
        string AdminRoleName { get; }
        /// <summary>
        /// List is an array, so anyone holding it can change its elements unless each read returns
        /// a fresh copy.
        /// </summary>
        string[] List { get; }
    }

    public interface IBuiltInUser
    {
        string Guest { get; }
        string All { get; }
        string Owner { get; }
        string Auhenticated { get; }
        /// <summary>
        /// IBuiltInUser exposes AdminAccountName alongside the one in IAuthorizationSettings.
        /// </summary>
        string AdminAccountName { get; }
        PrincipalName AdminAccountURI { get; }
        /// <summary>
        /// List is an array, so anyone holding it can change its elements unless each read returns
        /// a fresh copy.
        /// </summary>
        string[] List { get; }
    }

    public interface ICheckInOperation
    {
        /// <summary>
        /// This operation uploads a managed resource to the resource, 
        /// indicates that the client has finished making changes to
        /// the checked-out resource, makes the resource immutable again and allows other users toalter
        /// and check in the resource
        /// </summary>
        Task<string> RunAsync(IUserInfo currentUser, EntryPath entryPath, CancellationToken cancellationToken);
    }

    public interface ICheckOutOperation
    {
        Task<string> RunAsync(IUserInfo currentUser, EntryPath entryPath, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Both overloads place the copy under targetPath with the name targetResourceName, and take
    /// the temporary location as a plain string path.
    /// </summary>
    public interface ICopyOperation
    {
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, EntryPath sourcePath, ContainerPath targetPath, string targetResourceName, CopyOptions copyOptions, string tempLocation);

        Task<IResourceInfo> RunAsync(IUserInfo currentUser, ContainerPath sourcePath, ContainerPath targetPath, string targetResourceName, CopyOptions copyOptions, string tempLocation);
    }

    public interface ICreateCollectionOperation
    {
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, ContainerPath parentPath, string newCollectionName);
    }

    public interface IDeleteOperation
    {
        /// <summary>
        /// Deletes the resource (document or collection ) and returns the GoneDate cached in entry in single file store
        /// </summary>
        Task<Guid> RunAsync(IUserInfo currentUser, ResourcePath entryPath, CancellationToken cancellationToken);
    }

    public interface IEnableVersionControlOperation
    {
        /// <summary>
        /// This operation changes the version control property of the resource to DAV:version-controlled.
        /// Only the owner can run this method
        /// </summary>
        Task RunAsync(IUserInfo currentUser, EntryPath entryPath);
    }

    /// <summary>
    /// Both overloads take the same options. The byte[] overload holds the whole content in memory,
    /// while the other writes into a stream supplied by the caller.
    /// </summary>
    public interface IGetContentOperation
    {
        /// <summary>
        /// This operation replicates default GET method from dav. 
        /// Pattern: http://host:port/da/repository/yyyy/folder/sub/last.enpdf;History
        /// returns the version history datasheet like in svn
        /// Pattern: http://host:port/da/repository/yyyy/folder/sub/last.enpdf;metadata=getcontentlength
        /// returns the last version and the given metadata(s).
        /// Pattern: http://host:port/da/repository/yyyy/folder/sub/last.enpdf;version=1.1
        /// returns the given version and the given metadata(s).
        /// </summary>      
        Task<byte[]> GetContentAsync(IUserInfo currentUser, EntryPath entryPath, Dictionary<string, string> options);

        /// <summary>
        /// This operation replicates default GET method from dav. 
        /// Pattern: http://host:port/da/repository/yyyy/folder/sub/last.enpdf;History
        /// returns the version history datasheet like in svn
        /// Pattern: http://host:port/da/repository/yyyy/folder/sub/last.enpdf;metadata=getcontentlength
        /// returns the last version and the given metadata(s).
        /// Pattern: http://host:port/da/repository/yyyy/folder/sub/last.enpdf;version=1.1
        /// returns the given version and the given metadata(s).
        /// </summary>
        Task GetContentAsync(IUserInfo currentUser, EntryPath entryPath, Dictionary<string, string> options, Stream streamToWrite);
    }

    public interface IGetDescriptionOperation
    {
        Task<string> RunAsync(IUserInfo currentUser, ResourcePath entryPath);
    }

    public interface IGetLockInfoOperation
    {
        Task<ILockInfo> RunAsync(IUserInfo currentUser, EntryPath entryPath);
        Task<ILockInfo> RunAsync(IUserInfo currentUser, ContainerPath resourcePath);
        Task<ILockInfo> RunAsync(IUserInfo currentUser, ResourcePath resourcePath);
    }

    public interface IGetOwnerOperation
    {
        Task<UserId> RunAsync(IUserInfo currentUser, ResourcePath resourcePath);
    }

    public interface IGetResourceOperation
    {
        /// <summary>
        /// The first three overloads take no IUserInfo, so no caller identity is available to them.
        /// </summary>
        Task<Result<IResourceInfo>> RunAsync(EntryPath entryPath);
        Task<Result<IResourceInfo>> RunAsync(ContainerPath containerPath);
        Task<Result<IResourceInfo>> RunAsync(ResourcePath resourcePath);
        Task<Result<IResourceInfo>> RunAsync(IUserInfo currentUser, EntryPath entryPath);
        Task<Result<IResourceInfo>> RunAsync(IUserInfo currentUser, ContainerPath containerPath);
        Task<Result<IResourceInfo>> RunAsync(IUserInfo currentUser, ResourcePath resourcePath);
    }

    public interface IGetSubResourcesOperation
    {
        /// <summary>
        /// Each method yields paths of one kind; GetSubResourcesAsync yields the general
        /// ResourcePath.
        /// </summary>
        IAsyncEnumerable<ContainerPath> GetSubContainersAsync(IUserInfo currentUser, ContainerPath containerPath, CancellationToken cancellationToken);
        IAsyncEnumerable<EntryPath> GetSubEntriesAsync(IUserInfo currentUser, ContainerPath containerPath, CancellationToken cancellationToken);
        IAsyncEnumerable<ResourcePath> GetSubResourcesAsync(IUserInfo currentUser, ContainerPath containerPath, CancellationToken cancellationToken);
    }

    public interface IGetTitleOperation
    {
        Task<string> RunAsync(IUserInfo currentUser, ResourcePath resourcePath);
    }

    public interface IGetVersionsOperation
    {
        /// <summary>
        /// Versions are keyed by VersionNumber in a SortedList, so each number appears at most once
        /// and the order follows VersionNumber's own comparison.
        /// </summary>
        Task<SortedList<VersionNumber, IVersionInfo>> RunAsync(IUserInfo currentUser, EntryPath entryPath);
    }

    public interface ILockOperation
    {
        /// <summary>
        /// timeOutInSecond is a whole number of seconds in an int. The returned ILockInfo describes
        /// the lock that was taken.
        /// </summary>
        Task<ILockInfo> RunAsync(IUserInfo currentUser, ResourcePath resourcePath, string lockOwner, bool forCheckout, int timeOutInSecond, LockDepth depth, CancellationToken cancellationToken);
    }

    public interface IMetaDataOperations
    {
        Task RemoveMetaAsync(IUserInfo currentUser, ResourcePath resourcePath, string metaName);
        Task<IResourceInfo> SetMetaAsync(IUserInfo currentUser, ResourcePath resourcePath, string metaName, Dictionary<string, object> metaValues);
        /// <summary>
        /// The outer keys are metadata names, and each maps to a dictionary shaped like the one
        /// GetMetaAsync returns for that name.
        /// </summary>
        Task<Dictionary<string, Dictionary<string, object>>> GetAllAsync(IUserInfo currentUser, ResourcePath resourcePath);
        /// <summary>
        /// This overload takes no user, unlike the one above.
        /// </summary>
        Task<Dictionary<string, Dictionary<string, object>>> GetAllAsync(ResourcePath resourcePath);
        Task<Dictionary<string, object>> GetMetaAsync(IUserInfo currentUser, ResourcePath resourcePath, string metaName);
    }

    public interface IMoveOperation
    {
        /// <summary>
        /// Each overload returns a path of the same kind as its source, so a moved entry stays an
        /// EntryPath.
        /// </summary>
        Task<ContainerPath> RunAsync(IUserInfo currentUser, ContainerPath sourcePath, ContainerPath targetpath, string targetResourceName, bool overWrite, string tempLocation);
        Task<EntryPath> RunAsync(IUserInfo currentUser, EntryPath sourcePath, ContainerPath targetpath, string targetResourceName, bool overWrite, string tempLocation);
    }

    /// <summary>
    /// Run receives only the path, so a condition has no user to check against.
    /// </summary>
    public interface IOperationCondition
    {
        Result<bool> Run(ResourcePath resourcePath);
    }

    /// <summary>
    /// Handlers run synchronously and return nothing, so they can only report a problem by
    /// throwing.
    /// </summary>
    public interface IPostOperationHandler
    {
        void Run(ResourcePath resourcePath);
    }

    public interface IPrivilege
    {
        IEnumerable<IPrivilege> Aggregate { get; }
        /// <summary>
        /// Description is a function, so its text is produced each time it is invoked rather than
        /// fixed when the privilege is built.
        /// </summary>
        Func<string> Description { get; }
        bool IsAbstract { get; }
        string Value { get; }

        /// <summary>
        /// This is an overload, not an override. IPrivilege does not extend IEquatable, so HashSet,
        /// Dictionary and List.Contains use object.Equals and GetHashCode instead of this method.
        /// </summary>
        bool Equals(IPrivilege other);
        /// <summary>
        /// Every class already has ToString from object, so this member puts no extra requirement
        /// on implementations.
        /// </summary>
        string ToString();
    }

    /// <summary>
    /// The byte[] overload needs the whole file in memory, while the other reads the content from a
    /// temporary file given by its full path.
    /// </summary>
    public interface IPutNewOperation
    {
        /// <summary>
        /// This operation creates a new document at the given location and makes the 
        /// content readable to the other clients either immediately or after the check-in operation
        /// depending upon the version control setting of resource
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="fileContent"> This object obtains the content of the resource. </param>
        /// <param name="versionComment"></param>
        /// <param name="parentPath"> The parent container where resource located or to be created by the uploader. </param>
        /// <param name="documentName"> A word identifier WITHOUT SLASH e.g. "Some document" </param>
        /// <param name="desc"> The description of resource. </param>
        /// <param name="overWrite"> if true it overwrites the resource, otherwise it should return error. </param>
        /// <returns>Returns the created resource</returns>
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, ContainerPath parentPath,
            byte[] fileContent, string documentName, bool overWrite, string desc, string versionComment);

        /// <summary>
        /// This operation writes a new document "blabla.enpdf" to the resource 
        /// at the given location and makes the content readable to the other clients 
        /// immediately in single file mode and after the check-in operation in versioned mode
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="tempFilefullPath">
        /// The full path of the temporary file holding the content of the resource.
        /// </param>
        /// <param name="parentPath">The parent container where resource located or to be created by the uploader.</param>
        /// <param name="documentName"> A word identifier WITHOUT SLASH e.g. "Some document" </param>
        /// <param name="desc">The description of resource</param>
        /// <param name="overWrite">Overwrites the resource if destination document exists</param>
        /// <param name="versionComment"></param>
        /// <returns>Returns the created resource</returns>
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, ContainerPath parentPath, string tempFilefullPath, string documentName, bool overWrite, string desc, string versionComment);
    }

    /// <summary>
    /// As with IPutNewOperation, one overload takes the content as a byte[] and the other takes a
    /// temporary file path.
    /// </summary>
    public interface IPutVersionOperation
    {
        /// <summary>
        /// This operation upload a new version of the managed resource and checks it out 
        /// for the user. With a content installation the automatic check out and check)
        /// could be realized easily 
        /// </summary>
        Task<VersionNumber> RunAsync(IUserInfo currentUser, EntryPath entryPath, string versionComment, byte[] fileContent);

        /// <summary>
        /// This operation upload a new version of the managed resource and checks it out 
        /// for the user. With a content installation the automatic check out and check)
        /// could be realized easily 
        /// </summary>
        Task<VersionNumber> RunAsync(IUserInfo currentUser, EntryPath entryPath, string versionComment, string tempFilefullPath);
    }

    /// <summary>
    /// ReadResourceAclAsync is the only member here without a user parameter.
    /// </summary>
    public interface IReadAccessControlList
    {
        /// <summary>
        /// This operation obtains the ACL of the resource including the ACL of parents too.
        /// </summary>
        Task<IEnumerable<IAccessControlElement>> ReadAllRelatedAclAsync(IUserInfo currentUser, ResourcePath resourcePath);

        /// <summary>
        /// This operation obtains the ACL (Access Control List) of the resource.
        /// </summary>
        Task<IEnumerable<IAccessControlElement>> ReadResourceAclAsync(ResourcePath resourcePath);

        /// <summary>
        /// This operation obtains how the current user may manage the resource.
        /// </summary>
        Task<IEnumerable<Privilege>> ReadCurrentUserPrivilegeSetAsync(IUserInfo currentUser, ResourcePath resourcePath);

        /// <summary>
        /// This operation checks if the user has the given privilege for the given resource
        /// </summary>
        Task<bool> UserHasRight(IUserInfo user, ResourcePath resourcePath, UserAction userAction);
    }

    public interface IRefreshLockOperation
    {
        /// <summary>
        /// The lock to refresh is named by lockToken, and the new timeout is given in seconds.
        /// </summary>
        Task RunAsync(IUserInfo currentUser, ResourcePath resourcePath, string lockOwner, int timeOutInSecond, string lockToken);

    }

    public interface IRepoServiceContainer
    {
        void RegisterRepoService(IDCServices repoService);
        IDCServices GetRepoService(ResourcePath resourcePath);
        IEnumerable<string> ExistingRepos();
    }

    public interface IResourceExistsOperation
    {
        Task<bool> RunAsync(IUserInfo currentUser, EntryPath resource);
        Task<bool> RunAsync(IUserInfo currentUser, ContainerPath resource);
        /// <summary>
        /// Only the ResourcePath overloads return ExistResult; the EntryPath and ContainerPath
        /// overloads return bool.
        /// </summary>
        Task<ExistResult> RunAsync(IUserInfo currentUser, ResourcePath resource);
        Task<bool> RunAsync(EntryPath resource);
        Task<bool> RunAsync(ContainerPath resource);
        Task<ExistResult> RunAsync(ResourcePath resource);
    }

    /// <summary>
    /// Every operation is a settable property, so each one can be replaced on its own after the
    /// container is built.
    /// </summary>
    public interface IDCServices
    {
        /// <summary>
        /// Because ManagedPaths is a HashSet, it holds each path once; adding a duplicate is
        /// ignored and returns false.
        /// </summary>
        HashSet<string> ManagedPaths { get; }
        // available methods 
        IPutVersionOperation PutVersionOperation { get; set; }
        ILockOperation LockOperation { get; set; }
        IUnlockOperation UnlockOperation { get; set; }
        ICheckOutOperation CheckOutOperation { get; set; }
        ICheckInOperation CheckInOperation { get; set; }
        IUnCheckOutOperation UncheckoutOperation { get; set; }
        IGetVersionsOperation GetVersionsOperation { get; set; }
        IGetContentOperation GetContentOperation { get; set; }
        ICopyOperation CopyOperation { get; set; }
        IMoveOperation MoveOperation { get; set; }
        ICreateCollectionOperation CreateCollectionOperation { get; set; }
        IDeleteOperation DeleteOperation { get; set; }
        IPutNewOperation PutNewOperation { get; set; }
        IRefreshLockOperation RefreshLockOperation { get; set; }
        IGetLockInfoOperation GetLockInfoOperation { get; set; }
        IMetaDataOperations MetaDataOperations { get; set; }
        ISetCreationDateOperation SetCreationDateOperation { get; set; }
        ISetDescriptionOperation SetDescriptionOperation { get; set; }
        ISetHiddenAttributeOperation SetHiddenAttributeOperation { get; set; }
        ISetReadOnlyAttributeOperation SetReadOnlyAttributeOperation { get; set; }
        ISetOwnerOperation SetOwnerOperation { get; set; }
        IGetSubResourcesOperation GetSubResourcesOperation { get; set; }
        IResourceExistsOperation ResourceExistsOperation { get; set; }
        IReadAccessControlList ReadAccessControlList { get; set; }
        IWriteAccessControlList WriteAccessControlList { get; set; }
        IGetResourceOperation GetResourceOperation { get; set; }
        IEnableVersionControlOperation EnableVersionControlOperation { get; set; }
        IGetDescriptionOperation GetDescriptionOperation { get; set; }
        IGetOwnerOperation GetOwnerOperation { get; set; }
        IGetTitleOperation GetTitleOperation { get; set; }
        ISearchOperation SearchOperation { get; set; }
        IRestoreOperation RestoreOperation { get; set; }

        ISecurity SecurityService { get; set; }
        IActivityListener ActivityListener { get; set; }
        ICutOffOperations CutOffOperations { get; set; }
        IGetResourceInfoOperation GetResourceInfoOperation { get; set; }

    }

    /// <summary>
    /// Like copy and move, restore takes a temporary location as a string path.
    /// </summary>
    public interface IRestoreOperation
    {
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, ResourcePath entryPath, string tempLocation);
    }

    public interface ISearchOperation
    {
        /// <summary>
        /// Results are streamed, so the search stops when the token is cancelled or when
        /// enumeration ends early.
        /// </summary>
        IAsyncEnumerable<IResourceInfo> RunAsync(IUserInfo currentUser, SearchParameters searchParameters, CancellationToken cancellationToken);
    }

    public interface ISecurity
    {
        IBuiltInUser BuiltInUser { get; }
        IBuiltInRole BuiltInRole { get; }

        bool HasAdministrativeRole(IUserInfo userInfo);
        /// <summary>
        /// This returns nothing, so a refusal for the action can only surface as an exception.
        /// </summary>
        void CheckRoleForAction(int actionType, IUserInfo userInfo);
        void AddValidator(ISecurityValidator validator);
    }

    public interface ISecurityValidator
    {
        /// <summary>
        /// The action code is an int, as is actionType in CheckRoleForAction, not the UserAction
        /// type that other members use.
        /// </summary>
        int UserAction { get; }
        /// <summary>
        /// This returns nothing, so a validator can only refuse by throwing. The administrative
        /// check is passed in as a function rather than through ISecurity.
        /// </summary>
        void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole);
    }

    public interface ISetCreationDateOperation
    {
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, ResourcePath resourcePath, DateTime newCreationDate);
    }

    public interface ISetDescriptionOperation
    {
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, ResourcePath resourcePath, string newDescription);
    }

    public interface ISetHiddenAttributeOperation
    {
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, ResourcePath resourcePath, bool isHidden);
    }

    public interface ISetOwnerOperation
    {
        /// <summary>
        /// The new owner is passed as a string here, while IGetOwnerOperation returns a UserId.
        /// </summary>
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, ResourcePath resourcePath, string newOwner);
    }

    public interface ISetReadOnlyAttributeOperation
    {
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, ResourcePath resourcePath, bool isReadOnly);
    }

    /// <summary>
    /// A setting can be read and saved either as a raw string or as a dictionary under the same
    /// SettingName.
    /// </summary>
    public interface ISettingStore
    {
        (bool, string) AllowUploads();

        ServerInfo ServerInfo { get; }
        LicenseInfo.License License { get; }
        IStartupSettings StartupSettings { get; }
        ContainerPath[] SearchExclusionList { get; }
        string DefaultLanguage { get; }

        List<string> Languages { get; }

        IMimeTypes MimeTypes { get; }

        Task<string> ReadSettingAsync(SettingName settingName);
        Task SaveSettingAsync(SettingName settingName, string value);
        /// <summary>
        /// SettingExists and SettingSchemaExists are synchronous, unlike the read and save members.
        /// </summary>
        bool SettingExists(SettingName settingName);
        bool SettingSchemaExists(SettingName settingName);

        /// <summary>
        /// The schema is expected to be a JSON schema
        /// 
        /// </summary>
        /// <param name="settingName">The setting name</param>
        /// <returns>The schema string</returns>
        Task<string> ReadSettingSchemaAsync(SettingName settingName);

        /// <summary>
        /// The schema is saved as a string; the comment on ReadSettingSchemaAsync expects it to be
        /// a JSON schema.
        /// </summary>
        Task SaveSettingSchemaAsync(SettingName settingName, string value);
        Task<Dictionary<string, object>> ReadSettingsDictionaryAsync(SettingName settingName);
        Task SaveSettingAsync(SettingName settingName, Dictionary<string, object> value);

        IEnumerable<string> GetSettings(IUserInfo currentUser);
        Task<string> RenderFromTemplate(string language, SettingName templateName, Dictionary<string, string> model);

        /// <summary>
        /// Registered actions receive the settings as a dictionary, the same shape that
        /// ReadSettingsDictionaryAsync returns.
        /// </summary>
        void RegisterChangeAction(SettingName settingName, Action<Dictionary<string, object>> settingsChangedAction);

    }

    /// <summary>
    /// Every location is a settable string, so it can be changed after the startup settings are
    /// built.
    /// </summary>
    public interface IStartupSettings
    {
        string WebRoot { get; set; }
        string DataLocation { get; set; }
        string IndexLocation { get; set; }
        string ConfigLocation { get; set; }
        string LogsLocation { get; set; }
        string PlugInsLocation { get; set; }
        string CacheLocation { get; set; }
        string TempLocation { get; set; }
        IAuthorizationSettings AuthorizationSettings { get; set; }
    }

    public interface IUnCheckOutOperation
    {
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, EntryPath entryPath);
    }

    public interface IUnlockOperation
    {
        /// <summary>
        /// The lock to remove is named by lockToken.
        /// </summary>
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, ResourcePath resourcePath, string lockToken, CancellationToken cancellationToken);
    }

    public interface IVersioningMethods
    {
        /// <summary>
        /// The keys are strings, so versions sort as text: "1.10" comes before "1.9". The
        /// VersionNumber keys of IGetVersionsOperation do not sort this way.
        /// </summary>
        SortedList<string, IVersionInfo> GetAllVersions(IResourcePath resourcePath);

    }

    public interface IWriteAccessControlList
    {
        /// <summary>
        /// This method sets the resource's ACL
        /// </summary>
        Task<IResourceInfo> RunAsync(IUserInfo currentUser, ResourcePath resourcePath, IEnumerable<IAccessControlElement> accessControlList);

        /// <summary>
        /// Change all occurences of the given principal name for an other name. Preserve privileges.
        /// </summary>
        /// <param name="currentUser">The context user who want to replace a principal/remove a user</param>
        /// <param name="resourcePath">The root of subtree where we have to do the replacement</param>
        /// <param name="oldPrincipal">The principal we want to replace</param>
        /// <param name="newPrincipal">The principal who get into the ACL of files</param>
        /// <returns></returns>
        Task<IResourceInfo> ReplacePrincipalAsync(IUserInfo currentUser, ResourcePath resourcePath, PrincipalName oldPrincipal, PrincipalName newPrincipal, CancellationToken cancellationToken);
    }
}
