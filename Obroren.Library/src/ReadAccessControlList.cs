/*
 * Builds access control lists and answers permission questions, handing its own
 * ReadResourceAclAsync and the inherited GetOwnerAsync to the authorization service as callbacks.
 * Most methods first require the resource to exist and otherwise throw NotFound with a folder or
 * document message. Every list built here starts with two protected root-level entries granting
 * all privileges to the built-in admin account and admin role. Entries read from the resource's
 * ACL property are then appended. ReadAllRelatedAclAsync also collects the ancestors' entries,
 * keeping only those that propagate to sub-elements.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Obroren.Abstractions;

using Obroren.Base;
using Obroren.Common;
using Obroren.SearchService.Abstractions;
using Obroren.Storage.Abstractions;
using Obroren.Types;

using Microsoft.Extensions.Logging;

using System.Net;
using Resources = Obroren.Base.Properties.Resources;

namespace Obroren.Library.DataLayer.Operations;

public sealed class ReadAccessControlList : ResourceOperation, Base.IReadAccessControlList
{
    private readonly IAuthorizationService _authorizationService;
    private readonly ISecurity _securityService;


    public ReadAccessControlList(ILogger logger,
        IStorageService storage,
        IAuthorizationService authorizationService,
        ISecurity securityService) : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _securityService = securityService;
    }

    async Task<bool> Base.IReadAccessControlList.UserHasRight(IUserInfo user, ResourcePath resourcePath,
        IPrivilege privilege)
    {
        // A collection path gets the folder-not-found message; any other path gets the document
        // message.
        if ((await Storage.IsExistsAsync(resourcePath)) == ExistResult.None)
        {
            throw new ObrorenException(HttpStatusCode.NotFound,
                resourcePath.IsCollectionPath ? Resources.FolderNotFound : Resources.DocumentNotFound);
        }

        return await _authorizationService.HasRightAsync(user, resourcePath,
            GetOwnerAsync,
            ((Base.IReadAccessControlList) this).ReadResourceAclAsync,
            privilege);
    }

    async Task<IEnumerable<IPrivilege>> Base.IReadAccessControlList.ReadCurrentUserPrivilegeSetAsync(
        IUserInfo currentUser, ResourcePath resourcePath)
    {
        if ((await Storage.IsExistsAsync(resourcePath)) == ExistResult.None)
        {
            throw new ObrorenException(HttpStatusCode.NotFound,
                resourcePath.IsCollectionPath ? Resources.FolderNotFound : Resources.DocumentNotFound);
        }

        return await _authorizationService.UserPrivilegeSetAsync(currentUser, resourcePath,
            GetOwnerAsync, ((Base.IReadAccessControlList) this).ReadResourceAclAsync);
    }

    async Task<IEnumerable<IAccessControlElement>> Base.IReadAccessControlList.ReadResourceAclAsync(
        ResourcePath resourcePath)
    {
        if ((await Storage.IsExistsAsync(resourcePath)) == ExistResult.None)
        {
            throw new ObrorenException(HttpStatusCode.NotFound,
                resourcePath.IsCollectionPath ? Resources.FolderNotFound : Resources.DocumentNotFound);
        }

        List<IAccessControlElement> acl = CreateDefaultAccesList();
        // A repository without ACE support has no stored entries to read, so only the two default
        // admin entries are returned.
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.Ace))
        {
            return acl;
        }

        await PopulateAccessControlElementsAsync(Logger, false, acl,
            resourcePath,
            Storage);
        return acl;
    }

    async Task<IEnumerable<IAccessControlElement>> Base.IReadAccessControlList.ReadAllRelatedAclAsync(
        IUserInfo currentUser, ResourcePath resourcePath)
    {
        // Here the feature check comes before the existence check. An unsupported repository
        // therefore returns an empty list, without the admin defaults, even for a path that does
        // not exist.
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.Ace))
        {
            return new List<IAccessControlElement>();
        }

        if ((await Storage.IsExistsAsync(resourcePath)) == ExistResult.None)
        {
            throw new ObrorenException(HttpStatusCode.NotFound,
                resourcePath.IsCollectionPath ? Resources.FolderNotFound : Resources.DocumentNotFound);
        }

        // Reading the full inherited list requires the ReadACL privilege on the resource itself.
        if (!await this._authorizationService.HasRightAsync(currentUser, resourcePath,
                GetOwnerAsync, ((Base.IReadAccessControlList) this).ReadResourceAclAsync, Privileges.ReadACL))
        {
            throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForReadOnSource);
        }

        List<IAccessControlElement> acl = CreateDefaultAccesList();

        // The resource's own entries are all kept, whether or not they propagate. The ancestors'
        // entries pass the filter flag true, so non-propagating ones are dropped.
        await PopulateAccessControlElementsAsync(Logger,
            false, acl, resourcePath, Storage);
        ContainerPath? parent = resourcePath.ParentPath();
        if (parent != null)
        {
            await GetParentAcesRecursivelyAsync(Logger,
                true,
                acl, parent, Storage);
        }

        return acl;
    }

    /// <summary>
    /// Both entries are marked protected and propagating at root "/", so they apply to every
    /// resource in every returned list.
    /// </summary>
    private List<IAccessControlElement> CreateDefaultAccesList()
    {
        var acl = new List<IAccessControlElement>
        {
            new AccessControlElement
            {
                PrincipalName = _securityService
                    .BuiltInUser
                    .AdminAccountURI,
                Granted = true,
                ProtectedAce = true,
                Privileges = new List<Privilege>
                {
                    Privileges.All
                },
                PropagateToSubElements = true,
                ResourcePath = ResourcePath.Create( "/")
            }
        };
        acl.Add(new AccessControlElement
        {
            PrincipalName = _securityService
                .BuiltInRole
                .AdminRoleURI,
            Granted = true,
            ProtectedAce = true,
            Privileges = new List<Privilege>
            {
                Privileges.All
            },
            PropagateToSubElements = true,
            ResourcePath = ResourcePath.Create( "/")
        });
        return acl;
    }

    private static async Task PopulateAccessControlElementsAsync(ILogger logger, bool filterUnprogatedAce,
        List<IAccessControlElement> acl, ResourcePath resourcePath, IStorageService storage)
    {
        // Each stored ACL property value is one serialized entry. They are appended in the order
        // the storage returns them, after any entries already in the list.
        IEnumerable<string?> aces =
            await storage.GetPropertyValuesAsync(resourcePath, PropertyNames.ACL);
        foreach (string serializedAce in aces)
        {
            // An entry that fails to deserialize is logged as a warning and skipped, so one
            // malformed value does not fail the whole read.
            AccessControlElement.Deserialize(serializedAce, resourcePath).Match(ace =>
            {
                // When filtering, only entries marked to propagate survive. This is how an
                // ancestor's entry that applies only to itself is excluded from a descendant's
                // list.
                if (filterUnprogatedAce && !ace.PropagateToSubElements)
                {
                    return;
                }

                acl.Add(ace);
            }, ex =>
            {
                logger.LogWarning(ex, "ignored ACE parsing issue on Resource " + resourcePath.Value);
            });
        }
    }

    /// <summary>
    /// Walks upward one container at a time until ParentPath returns null. The nearest ancestor's
    /// entries are added first and the topmost container's last.
    /// </summary>
    private static async Task GetParentAcesRecursivelyAsync(ILogger logger, bool filterUnprogatedAce,
        List<IAccessControlElement> acl, ContainerPath containerPath, IStorageService storage)
    {
        await PopulateAccessControlElementsAsync(logger, filterUnprogatedAce, acl, containerPath, storage);
        ContainerPath? parent = containerPath.ParentPath();
        if (parent != null)
        {
            await GetParentAcesRecursivelyAsync(logger, filterUnprogatedAce, acl, parent, storage);
        }
    }
}
