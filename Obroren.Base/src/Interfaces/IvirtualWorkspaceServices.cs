/*
 * Declares the workspace operation contracts, one small interface per action, along with the
 * ILockInfo record and helpers for content conversion and storage. Most operations take the acting
 * user first and come in overloads for an entry, a container or a bare path. Failure is reported
 * through an Either with ObrorenException on the left, through a Result, through an Option, or not
 * at all in the signature for void methods. IDCServices exposes many of these interfaces as its
 * properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obroren.Abstractions;
using Obroren.Common;
using LanguageExt;
using LanguageExt.Common;

namespace Obroren.Base.Interfaces
{
    /// <summary>
    /// Left holds the failure and Right holds the owner's id.
    /// </summary>
    public interface IGetOwnerOperation
    {
        /// <summary>
        /// Return the owner of the resource
        /// </summary>
        Either<ObrorenException, UserId> Run(UserInfo currentUser, ResourcePath resourcePath);
    }

    /// <summary>
    /// Offers two ways to read an entry's bytes: one returns them as an array, the other writes
    /// them into a stream the caller supplies. Options carry request settings as string pairs.
    /// </summary>
    public interface IGetContentOperation
    {
        byte[] GetContent(UserInfo currentUser, EntryPath entryPath, Dictionary<string, string> options);

        void GetContent(UserInfo currentUser, EntryPath entryPath, Dictionary<string, string> options, Stream streamToWrite);
    }

    /// <summary>
    /// The GetResource overloads report failure through Either, while the Run overloads return the
    /// resource directly with no error in the signature. Each lookup exists both with and without
    /// an acting user.
    /// </summary>
    public interface IGetResourceOperation
    {
        Either<ObrorenException, IEntry> GetResource(EntryPath entryPath);

        Either<ObrorenException, IContainer> GetResource(ContainerPath containerPath);

        /// <summary>
        /// Return the resource based on the resource path
        /// the resoure path can be the user,role etc
        /// </summary>
        Either<ObrorenException, IEntry> GetResource(UserInfo currentUser, EntryPath resourcePath);

        /// <summary>
        /// Return the resource based on the resource path
        /// the resoure path can be the user,role etc
        /// </summary>
        Either<ObrorenException, IContainer> GetResource(UserInfo currentUser, ContainerPath resourcePath);

        IEntry Run(EntryPath entryPath);

        IContainer Run(ContainerPath containerPath);

        IEntry Run(UserInfo currentUser, EntryPath entryPath);

        IContainer Run(UserInfo currentUser, ContainerPath containerPath);
    }

    /// <summary>
    /// The ItemType overload lets the caller say whether an entry or a container is expected at a
    /// general path. The typed path overloads carry that choice in the path type itself.
    /// </summary>
    public interface IResourceExistsOperation
    {
        bool Run(UserInfo currentUser, IResourcePath resourcePath, ItemType checkType);

        bool Run(UserInfo currentUser, ResourcePath resource);

        bool Run(UserInfo currentUser, EntryPath resource);

        bool Run(UserInfo currentUser, ContainerPath resource);

        bool Run(EntryPath resource);

        bool Run(ContainerPath resource);

        bool Run(ResourcePath resource);
    }

    /// <summary>
    /// Splits a container's children three ways: containers only, entries only, or general
    /// ResourcePath values.
    /// </summary>
    public interface IGetSubResourcesOperation
    {
        /// <summary>
        /// Get Sub resources of the folders only.
        /// Files are not included
        /// This method is used for tree expansion
        /// </summary>
        IEnumerable<ContainerPath> GetSubContainers(UserInfo currentUser, ContainerPath containerPath);

        IEnumerable<EntryPath> GetSubEntries(UserInfo currentUser, ContainerPath containerPath);

        IEnumerable<ResourcePath> GetSubResources(UserInfo currentUser, ContainerPath containerPath);
    }

    /// <summary>
    /// ReadResourceAcl needs no user. ReadAllRelatedAcl and ReadCurrentUserPrivilegeSet are
    /// evaluated for the acting user, and the last one returns Privilege values rather than access
    /// control elements.
    /// </summary>
    public interface IReadAccessControlList
    {
        IEnumerable<IAccessControlElement> ReadAllRelatedAcl(UserInfo currentUser, ResourcePath resourcePath);

        /// <summary>
        /// Read the ACLs for the given resource (like file or folder)
        /// </summary>
        IEnumerable<IAccessControlElement> ReadResourceAcl(ResourcePath resourcePath);

        IEnumerable<Privilege> ReadCurrentUserPrivilegeSet(UserInfo currentUser, ResourcePath resourcePath);
    }

    /// <summary>
    /// The result is a dictionary of named groups, each holding a dictionary of values. This
    /// matches the metaName and metaValues shape that ISetMetaOperation takes.
    /// </summary>
    public interface IGetMetaDataCollectionOperation
    {
        Dictionary<string, Dictionary<string, object>> Run(UserInfo currentUser, ResourcePath resourcePath);

        Dictionary<string, Dictionary<string, object>> Run(ResourcePath resourcePath);
    }

    /// <summary>
    /// Absence of lock information comes back as None, not null.
    /// </summary>
    public interface IGetLockInfoOperation
    {
        Option<ILockInfo> Run(UserInfo currentUser, IEntry resource);

        Option<ILockInfo> Run(UserInfo currentUser, IContainer resource);

        Option<ILockInfo> Run(UserInfo currentUser, ResourcePath resourcePath);
    }

    public interface ILockOperation
    {
        /// <summary>
        /// The lockOwner, forCheckout, timeOutInSecond and depth arguments correspond by name to
        /// fields of ILockInfo. Success is Unit on the right.
        /// </summary>
        Either<ObrorenException, Unit> Run(UserInfo currentUser, IEntry resource, string lockOwner, bool forCheckout, int timeOutInSecond, DepthType depth);
        
        Either<ObrorenException, Unit> Run(UserInfo currentUser, IContainer resource, string lockOwner, bool forCheckout, int timeOutInSecond, DepthType depth);
        
        Either<ObrorenException, Unit> Run(UserInfo currentUser, ResourcePath resourcePath, string lockOwner, bool forCheckout, int timeOutInSecond, DepthType depth);
    }

    /// <summary>
    /// The lock token names the lock to release, and the three overloads cover entry, container and
    /// path.
    /// </summary>
    public interface IUnlockOperation
    {
        void Run(UserInfo currentUser, IEntry resource, string lockToken);

        void Run(UserInfo currentUser, IContainer resource, string lockToken);

        void Run(UserInfo currentUser, ResourcePath resourcePath, string lockToken);
    }

    public interface ICheckInOperation
    {
        string Run(UserInfo currentUser, IEntry resource);
    }

    /// <summary>
    /// Check-out works from an entry path and reports failure through Either. Check-in and undoing
    /// a check-out take an IEntry that is already loaded.
    /// </summary>
    public interface ICheckOutOperation
    {
        Either<ObrorenException, string> Run(UserInfo user, EntryPath entryPath);
    }

    public interface IUnCheckOutOperation
    {
        void Run(UserInfo currentUser, IEntry resource);
    }

    /// <summary>
    /// GetTypesByOutput and GetTypesByInput return lists of type strings for a given output or
    /// input type. Convert takes a file name, a target type and a source stream, and returns a
    /// stream.
    /// </summary>
    public interface IContentConversionService
    {
        List<string> GetTypesByOutput(string outputType);

        List<string> GetTypesByInput(string inputType);

        Stream Convert(string fileName, string outputType, Stream stream);
    }

    public interface ISearchOperation
    {
        /// <summary>
        /// Results are nested. The outer Result can fail the whole search, while each inner Result
        /// carries one path or an error for that item alone.
        /// </summary>
        Result<IEnumerable<Result<ResourcePath>>> Run(UserInfo currentUser, SearchParameters searchParameters);
    }

    public interface IRestoreOperation
    {
        void Run(UserInfo currentUser, IEntry resource);

        void Run(UserInfo currentUser, IContainer resource);
    }

    /// <summary>
    /// Returns two ETag strings as a named tuple, one for a header and one for content.
    /// </summary>
    public interface IGetETag
    {
        (string ETagHeaderValue, string ETagContentValue) Run(UserInfo currentUse, ResourcePath resourcePath);
    }

    /// <summary>
    /// targetResourceName sets the name under the target container, and CopyOptions carries the
    /// remaining choices.
    /// </summary>
    public interface ICopyOperation
    {
        void Run(UserInfo currentUser, IEntry sourceResource, IContainer targetResource, string targetResourceName, CopyOptions copyOptions);

        void Run(UserInfo currentUser, IContainer sourceResource, IContainer targetResource, string targetResourceName, CopyOptions copyOptions);
    }

    public interface ICreateCollectionOperation
    {
        /// <summary>
        /// Creates a child container named newCollectionName under parentPath.
        /// </summary>
        void Run(UserInfo currentUser, ContainerPath parentPath, string newCollectionName);
    }

    public interface IDeleteOperation
    {
        /// <summary>
        /// Takes a general ResourcePath even though the parameter is named entryPath.
        /// </summary>
        void Run(UserInfo currentUser, ResourcePath entryPath);
    }

    public interface IEnableVersionControlOperation
    {
        void Run(UserInfo currentUser, IEntry doc);
    }

    public interface IGetDescriptionOperation
    {
        Either<ObrorenException, string> Run(UserInfo currentUser, ResourcePath entryPath);
    }

    public interface IGetVersionsOperation
    {
        /// <summary>
        /// Versions come back ordered by VersionNumber.
        /// </summary>
        SortedList<VersionNumber, IVersionInfo> Run(UserInfo currentUser, EntryPath entryPath);
    }

    /// <summary>
    /// Describes a held lock. Every member except TimeOutInSecond has a setter, and LockeduntilUTC
    /// is named as a UTC time.
    /// </summary>
    public interface ILockInfo
    {
        DepthType Depth { get; set; }

        bool ForCheckOut { get; set; }

        DateTime LockeduntilUTC { get; set; }

        IResourcePath Lockroot { get; set; }

        string Lockscope { get; set; }

        string Locktoken { get; set; }

        string Locktype { get; set; }

        UserId LockOwner { get; set; }

        UserId UserName { get; set; }

        int TimeOutInSecond { get; }
    }

    /// <summary>
    /// The path overload takes a ContainerPath target. The other overloads take loaded IEntry or
    /// IContainer objects.
    /// </summary>
    public interface IMoveOperation
    {
        void Run(UserInfo currentUser, IEntry sourceResource, IContainer targetFolder, string targetResourceName, bool overWrite);

        void Run(UserInfo currentUser, IContainer sourceResource, IContainer targetFolder, string targetResourceName, bool overWrite);

        void Run(UserInfo currentUser, ResourcePath sourcePath, ContainerPath targetpath, string targetResourceName, bool overWrite);
    }

    public interface IPutNewOperation
    {
        /// <summary>
        /// Two sources for a new entry: bytes already in memory, or a file at tempFilefullPath. The
        /// name, overwrite flag and description are passed the same way in both.
        /// </summary>
        void Run(UserInfo currentUser, IContainer parentResource, byte[] fileContent, string documentName, bool overWrite, string desc);

        void Run(UserInfo currentUser, IContainer parentResource, string tempFilefullPath, string documentName, bool overWrite, string desc);
    }

    public interface IPutVersionOperation
    {
        void Run(UserInfo currentUser, IEntry doc, byte[] fileContent);
    }

    public interface IRefreshLockOperation
    {
        /// <summary>
        /// Refreshing takes the existing lock token together with an owner and a new timeout in
        /// seconds.
        /// </summary>
        void Run(UserInfo currentUser, IEntry resource, string lockOwner, int timeOutInSecond, string lockToken);

        void Run(UserInfo currentUser, IContainer resource, string lockOwner, int timeOutInSecond, string lockToken);

        void Run(UserInfo currentUser, ResourcePath resourcePath, string lockOwner, int timeOutInSecond, string lockToken);
    }

    public interface IRemoveMetaOperation
    {
        void Run(UserInfo currentUser, IEntry resource, string metaName);

        void Run(UserInfo currentUser, IContainer resource, string metaName);

        void Run(UserInfo currentUser, ResourcePath resourcePath, string metaName);
    }

    /// <summary>
    /// T selects the Entry subtype to build and needs a parameterless constructor. Both overloads
    /// constrain T to Entry, even the one that returns an IContainer.
    /// </summary>
    public interface IResourceStorage
    {
        IEntry GetSingleResource<T>(EntryPath entryPath) where T : Entry, new();

        IContainer GetSingleResource<T>(ContainerPath containerPath) where T : Entry, new();
    }

    /// <summary>
    /// This interface and the setters after it share one shape: the same change offered for an
    /// IEntry, an IContainer or a bare ResourcePath.
    /// </summary>
    public interface ISetCreationDateOperation
    {
        void Run(UserInfo currentUser, IEntry resource, DateTime newCreationDate);

        void Run(UserInfo currentUser, IContainer resource, DateTime newCreationDate);

        void Run(UserInfo currentUser, ResourcePath resourcePath, DateTime newCreationDate);
    }

    public interface ISetDescriptionOperation
    {
        void Run(UserInfo currentUser, IEntry resource, string newDescription);

        void Run(UserInfo currentUser, IContainer resource, string newDescription);

        void Run(UserInfo currentUser, ResourcePath resourcePath, string newDescription);
    }

    public interface ISetHiddenAttributeOperation
    {
        void Run(UserInfo currentUser, IEntry resource, bool isHidden);

        void Run(UserInfo currentUser, IContainer resource, bool isHidden);

        void Run(UserInfo currentUser, ResourcePath resourcePath, bool isHidden);
    }

    public interface ISetMetaOperation
    {
        void Run(UserInfo currentUser, IEntry resource, string metaName, Dictionary<string, object> metaValues);

        void Run(UserInfo currentUser, IContainer resource, string metaName, Dictionary<string, object> metaValues);

        void Run(UserInfo currentUser, ResourcePath resourcePath, string metaName, Dictionary<string, object> metaValues);
    }

    public interface ISetOwnerOperation
    {
        void Run(UserInfo currentUser, IEntry resource, string newOwner);

        void Run(UserInfo currentUser, IContainer resource, string newOwner);

        void Run(UserInfo currentUser, ResourcePath resourcePath, string newOwner);
    }

    public interface ISetReadOnlyAttributeOperation
    {
        void Run(UserInfo currentUser, IEntry resource, bool isReadOnly);

        void Run(UserInfo currentUser, IContainer resource, bool isReadOnly);

        void Run(UserInfo currentUser, ResourcePath resourcePath, bool isReadOnly);
    }
}
