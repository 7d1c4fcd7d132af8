/*
 * Answers access-control questions about a stored resource: which privileges the current user
 * holds, whether a user may perform one action, and which access control entries apply to it. Each
 * public method confirms that the resource exists and raises NotFound if it does not. The
 * authorization checks receive this class's own ACL reader, so permission decisions rest on the
 * same entry list built here. Every list built here starts from two protected administrator
 * entries granting all privileges from the root. Stored entries are appended only when the
 * repository reports ReadACL support, and the related-ACL reader also walks up the parent chain,
 * keeping only ancestor entries that propagate.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;

public sealed class ReadAccessControlList : ResourceOperation, IReadAccessControlList
{
    private readonly IAuthorizationService _authorizationService;
    /// <summary>
    /// Supplies the built-in administrator user and role identifiers placed at the head of every
    /// list from CreateDefaultAccesList.
    /// </summary>
    private readonly ISecurity _securityService;

    public ReadAccessControlList(ILogger logger,
        IStorageService storage,
        IAuthorizationService authorizationService,
        ISecurity securityService) : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _securityService = securityService;
    }

    async Task<IEnumerable<Privilege>> IReadAccessControlList.ReadCurrentUserPrivilegeSetAsync(IUserInfo currentUser,
        ResourcePath resourcePath)
    {
        if (await Storage.IsExistsAsync(resourcePath) == ExistResult.NotExisted)
        {
            throw new ObrorenException(HttpStatusCode.NotFound,
                resourcePath.IsCollectionPath ? Obroren.Base.Properties.Resources.FolderNotFound : Obroren.Base.Properties.Resources.DocumentNotFound);
        }

        var result = new List<Privilege>();
        // Holding Create short-circuits the rest: the result is the single All privilege, and none
        // of the finer-grained checks run.
        var created = await _authorizationService.HasRightAsync(currentUser,
            resourcePath, GetOwnerAsync, ((IReadAccessControlList)this).ReadResourceAclAsync, UserAction.Create);

        if (created)
        {
            result.Add(Privileges.All);
            return result;
        }

        // Each listed privilege is added only when the user passes the check for its paired
        // action, so a user passing none of them gets an empty list, never null.
        var map = new Dictionary<Privilege, UserAction>
        {
            { Privileges.List, UserAction.List },
            { Privileges.Preview, UserAction.Preview },
            { Privileges.ReadContent, UserAction.ReadContent },
            { Privileges.ReadACL, UserAction.ReadACL },
            { Privileges.ReadProperties, UserAction.ReadProperties },
            { Privileges.Write, UserAction.Write },
            { Privileges.WriteContent, UserAction.WriteContent },
            { Privileges.WriteACL, UserAction.WriteAcl },
            { Privileges.WriteProperties, UserAction.WriteProperties }
        };

        // One authorization call per pair, so up to nine checks follow the Create check.
        foreach (var kvp in map)
        {
            if (await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
                    ((IReadAccessControlList)this).ReadResourceAclAsync,
                    kvp.Value))
            {
                result.Add(kvp.Key);
            }
        }
        return result;
    }

    async Task<bool> IReadAccessControlList.UserHasRight(IUserInfo user, ResourcePath resourcePath, UserAction userAction)
    {
        // Existence is checked first so that a missing resource reports NotFound rather than a
        // denied right.
        if (await Storage.IsExistsAsync(resourcePath) == ExistResult.NotExisted)
        {
            throw new ObrorenException(HttpStatusCode.NotFound,
                resourcePath.IsCollectionPath ? Obroren.Base.Properties.Resources.FolderNotFound : Obroren.Base.Properties.Resources.DocumentNotFound);
        }

        return await _authorizationService.HasRightAsync(user,
            resourcePath, GetOwnerAsync, ((IReadAccessControlList)this).ReadResourceAclAsync,
            userAction);
    }

    async Task<IEnumerable<IAccessControlElement>> IReadAccessControlList.ReadResourceAclAsync(ResourcePath resourcePath)
    {
        if (await Storage.IsExistsAsync(resourcePath) == ExistResult.NotExisted)
        {
            throw new ObrorenException(HttpStatusCode.NotFound,
                resourcePath.IsCollectionPath ? Obroren.Base.Properties.Resources.FolderNotFound : Obroren.Base.Properties.Resources.DocumentNotFound);
        }

        // Seeding with the administrator entries means even a repository with no stored ACLs
        // yields them.
        var acl = CreateDefaultAccesList();

        // Without ReadACL support only the defaults are returned, and the stored ACL property is
        // never read.
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.ReadACL))
        {
            return acl;
        }

        // Passing false keeps the resource's own entries whether or not they propagate, since they
        // apply to it directly.
        await PopulateAccessControlElementsAsync(Logger, false, acl, resourcePath, Storage);
        return acl;
    }

    async Task<IEnumerable<IAccessControlElement>> IReadAccessControlList.ReadAllRelatedAclAsync(IUserInfo currentUser,
        ResourcePath resourcePath)
    {
        // This support check runs before the existence check, so an unsupported repository returns
        // an empty list, without the administrator defaults and without NotFound even for a
        // missing path.
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.ReadACL))
        {
            return new List<IAccessControlElement>();
        }

        if (await Storage.IsExistsAsync(resourcePath) == ExistResult.NotExisted)
        {
            throw new ObrorenException(HttpStatusCode.NotFound,
                resourcePath.IsCollectionPath ? Obroren.Base.Properties.Resources.FolderNotFound : Obroren.Base.Properties.Resources.DocumentNotFound);
        }
        // Reading the combined list requires the ReadACL right on the resource itself; without it
        // Forbidden is thrown before any stored entry is read.
        var hasRightsOnSource =
            await _authorizationService.HasRightAsync(currentUser,
                resourcePath, GetOwnerAsync, ((IReadAccessControlList)this).ReadResourceAclAsync,
                UserAction.ReadACL);
        if (!hasRightsOnSource)
        {
            throw new ObrorenException(HttpStatusCode.Forbidden,
                Obroren.Base.Properties.Resources.AccessForbiddenForReadOnSource);
        }

        var acl = CreateDefaultAccesList();
        await PopulateAccessControlElementsAsync(Logger, false, acl, resourcePath, Storage);

        // The returned list holds the administrator defaults, then the resource's own entries,
        // then its parent's, then each further ancestor's until ParentPath returns null. Ancestors
        // pass filtering as true, so only entries with PropagateToSubElements set are kept from
        // them. Example: for a resource with two ancestors, its own entries come first, followed
        // by the propagating entries of its parent and then of the parent's parent.
        if (resourcePath.ParentPath() != null)
        {
            await GetParentAcesRecursivelyAsync(Logger, true, acl, resourcePath.ParentPath(), Storage);
        }
        return acl;
    }

    /// <summary>
    /// Builds a new list on every call so that callers can append to it freely; both entries are
    /// granted, protected, cover All privileges and propagate from the root path.
    /// </summary>
    private List<IAccessControlElement> CreateDefaultAccesList()
    {
        return new List<IAccessControlElement>
        {
            new AccessControlElement
            {
                PrincipalName = _securityService.BuiltInUser.AdminAccountURI,
                Granted=true,
                ProtectedAce=true,
                Privileges=new List<Privilege> { Privileges.All},
                PropagateToSubElements=true,
                ResourcePath=ResourcePath.Create("/")// all the repositories 
            },
            new AccessControlElement
            {
                PrincipalName = _securityService.BuiltInRole.AdminRoleURI,
                Granted=true,
                ProtectedAce=true,
                Privileges=new List<Privilege> { Privileges.All},
                PropagateToSubElements=true,
                ResourcePath=ResourcePath.Create("/")// all the repositories 
            }
        };
    }

    private static async Task PopulateAccessControlElementsAsync(
        ILogger logger, bool filterUnprogatedAce,
        List<IAccessControlElement> acl,
        ResourcePath resourcePath, IStorageService storage)
    {
        // Entries are stored as serialized values of the ACL property, and each is deserialized
        // with the path it was read from.
        var acePropertyValue = await storage.GetPropertyValuesAsync(resourcePath, PropertyNames.ACL);
        foreach (var serializedValue in acePropertyValue)
        {
            // filter each entry, ignored if deserialize fails
           
            AccessControlElement.Deserialize(serializedValue, resourcePath)
                .Match(ace =>
                {
                    if (filterUnprogatedAce && !ace.PropagateToSubElements)
                    {
                        return;
                    }
                    acl.Add(ace);
                }, ex =>
                {
                    // A malformed entry is logged as a warning and dropped, so one bad value does
                    // not fail the whole read.
                    logger.LogWarning(ex, "ignored ACE parsing issue on Resource " + resourcePath.Value);
                });
        }
    }

    private static async Task GetParentAcesRecursivelyAsync(ILogger logger,
        bool filterUnprogatedAce,
        List<IAccessControlElement> acl,
        ContainerPath containerPath,
        IStorageService storage)
    {
        // This container's entries are added before recursing, so nearer ancestors appear earlier
        // in the list, and recursion depth equals the number of ancestors.
        await PopulateAccessControlElementsAsync(logger, filterUnprogatedAce, acl,
            containerPath, storage);
        var parentPath = containerPath.ParentPath();
        if (parentPath != null)
        {
            await GetParentAcesRecursivelyAsync(logger, filterUnprogatedAce, acl, parentPath, storage);
        }
    }
}
