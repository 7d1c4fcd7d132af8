/*
 * Decides whether a user may perform an action on a resource by evaluating access control entries
 * from the resource up through its ancestors. HasRightAsync checks the resource's own entries,
 * then walks parent containers through CheckParentRightAsync until a level returns Granted or
 * Denied, or until no parent remains, which yields false. At each level, GetAclResultAsync applies
 * read shortcuts and drops expired entries and non-propagating entries set for other paths.
 * ProcessAclAsync then merges the remaining entries per principal category, with deny winning, and
 * takes the first decided category in a fixed order. Two privilege maps translate an action into
 * the privileges that grant or deny it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;

namespace Obroren.Library;
/// <summary>
/// This class is the authorization service. It is used to check if a user has a right to do an action on a resource.
/// </summary>
public sealed class AuthorizationService : IAuthorizationService
{

    /// <summary>
    /// Initializes a new instance of the <see cref="AuthorizationService"/> class.
    /// </summary>  
    public AuthorizationService() {}

    /// <inheritdoc />
    async Task<bool> IAuthorizationService.HasRightAsync(IUserInfo user,
      ResourcePath resourcePath,
      Func<ResourcePath, Task<UserId>> getOwnerAsync,
      Func<ResourcePath, Task<IEnumerable<IAccessControlElement>>> aclReaderAsync,
      UserAction userAction)
    {
        // Binds the owner lookup to the requested resource, so Owner entries inherited from an
        // ancestor are still compared with that resource's owner. The lookup runs only inside
        // ProcessAclAsync when an Owner entry has decided something, and it can run again at each
        // level.
        async Task<UserId> GetOwnerAsync() => await getOwnerAsync(resourcePath);
        // First retrieve the explicit acl for the resource path
        var aclResult = await GetAclResultAsync(user, resourcePath, resourcePath, GetOwnerAsync, aclReaderAsync, userAction);
        // If a positive or negative decision had been made we can return the result
        if (aclResult != DecisionType.Undecided)
        {
            // The same path is passed as both check and retrieval path, so even non-propagating
            // entries on the resource itself count. The first decided level wins, so an explicit
            // decision here is never overridden by an ancestor.
            return aclResult == DecisionType.Granted;
        }
        // Try get access from parent folder
        ContainerPath? parentPath = resourcePath.ParentPath();
        if (parentPath is not null)
        {
            // resourcePath stays the check path while parentPath becomes the ACL source.
            // Non-propagating entries on the parent are then ignored unless their ResourcePath is
            // the resource itself.
            return await CheckParentRightAsync(user, resourcePath, parentPath, GetOwnerAsync, aclReaderAsync, userAction);
        }
        // A resource without a parent and without a decision is denied.
        return false;
    }

    /// <summary>
    /// Recursive function to check the effective right by retrieving the acl from the parent folder and process this acl.
    /// </summary>
    /// <param name="checkPath">The path to check the acl changes for.</param>
    /// <param name="aclPath">The path to check the acl for.</param>
    private static async Task<bool> CheckParentRightAsync(IUserInfo user,
      ResourcePath checkPath,
      ResourcePath aclPath,
      Func<Task<UserId>> getOwnerAsync,
      Func<ResourcePath, Task<IEnumerable<IAccessControlElement>>> aclReaderAsync,
      UserAction userAction)
    {
        // Each call handles one ancestor and recurses on its parent, so the depth equals the
        // number of ancestors. For example, for a file two folders deep with no decision on the
        // file, the checks run on its folder, then that folder's parent, then the root, stopping
        // at the first Granted or Denied.
        var aclResult = await GetAclResultAsync(user, checkPath, aclPath, getOwnerAsync, aclReaderAsync, userAction);
        // If a positive or negative decision had been made we can return the result
        if (aclResult != DecisionType.Undecided)
        {
            return aclResult == DecisionType.Granted;
        }
        // Try get access from parent folder
        ContainerPath? parentPath = aclPath.ParentPath();
        if (parentPath is not null)
        {
            return await CheckParentRightAsync(user, checkPath, parentPath, getOwnerAsync, aclReaderAsync, userAction);
        }
        // Passing the top container without any decision denies the action.
        return false;
    }

    /// <summary>
    /// Retrieve the acl for a given path and process it.
    /// </summary>
    /// <param name="checkPath">The path to check the acl changes for.</param>
    /// <param name="aclRetrievalPath">The path to retrieve the acl from.</param>
    private static async Task<DecisionType> GetAclResultAsync(IUserInfo user,
      ResourcePath checkPath,
      ResourcePath aclRetrievalPath,
      Func<Task<UserId>> getOwnerAsync,
      Func<ResourcePath, Task<IEnumerable<IAccessControlElement>>> aclReaderAsync,
      UserAction userAction)
    {
        // First test a couple of things that overrule the acl
        var precheckResult = PreCheckAction(user, userAction, aclRetrievalPath);
        // A pre-check decision short-circuits this level entirely, so aclReaderAsync is not called
        // for it.
        if (precheckResult != DecisionType.Undecided)
        {
            return precheckResult;
        }

        // Entries with a null ExpirationDate never expire. Others count only while their date is
        // strictly later than this local-time value, which is taken once so every entry is
        // compared against the same instant.
        var currentDateTime = DateTime.Now;

        // Retrieve the acl from the given path
        var aclResult = (await aclReaderAsync(aclRetrievalPath)).
          Where(x => x.ExpirationDate == null || x.ExpirationDate > currentDateTime).
          Where(y => y.PropagateToSubElements || y.ResourcePath == checkPath); // only check for item specific acl if the acl is not propagated to sub elements

        // No acl saved for the resource so the filter will not change the result and the filter is passed completely
        if (aclResult is null)
        {
            return DecisionType.Undecided;
        }
        // An empty filtered sequence yields Undecided inside ProcessAclAsync, which sends the
        // caller on to the parent.
        return await ProcessAclAsync(user, aclResult, userAction, getOwnerAsync);
    }

    private static DecisionType PreCheckAction(IUserInfo currentUser, UserAction userAction, ResourcePath itemPath)
    {
        // Shortcuts exist only for Download and GetInfo; every other action goes straight to the
        // ACL.
        if (userAction is UserAction.Download or UserAction.GetInfo)
        {
            // If the item is in an area that it is granted in those area its granted
            if (itemPath.GetRoot().IsRootPath(Constants.ReadGrantedPaths))
            {
                // Granted here cannot be overridden by any entry at this level, because the ACL is
                // not read.
                return DecisionType.Granted;
            }
            // If the user is accessing or trying to get the info the trashed item that is his the right is granted
            if (itemPath.IsEqualOrSubResourceOf(Constants.RootContainers.Trash.AppendCollectionName((string)currentUser.UserId())))
            {
                // Matches the Trash container's sub-collection named by the current user's id
                // string, and anything below it.
                return DecisionType.Granted;
            }
        }
        return DecisionType.Undecided;
    }

    /// <summary>
    /// Combines two decisions for one principal category. Undecided yields to the other value, and
    /// Denied beats Granted in either order, so one denying entry outweighs any number of granting
    /// ones.
    /// </summary>
    private static DecisionType MergeDecisions(DecisionType d1, DecisionType d2)
    {
        if(d1 == DecisionType.Undecided)
        {
            return d2;
        }
        if (d2 == DecisionType.Undecided)
        {
            return d1;
        }
        if (d1 == DecisionType.Granted && d2 == DecisionType.Denied)
        {
            return DecisionType.Denied;
        }
        if (d1 == DecisionType.Denied && d2 == DecisionType.Granted)
        {
            return DecisionType.Denied;
        }
        if (d1 == DecisionType.Denied && d2 == DecisionType.Denied)
        {
            return DecisionType.Denied;
        }
        if (d1 == DecisionType.Granted && d2 == DecisionType.Granted)
        {
            return DecisionType.Granted;
        }
        return DecisionType.Undecided;
    }
    public static async Task<DecisionType> ProcessAclAsync(IUserInfo currentUser,
        IEnumerable<IAccessControlElement> acl,
        UserAction userAction,
        Func<Task<UserId>> getOwnerAsync)
    {
        if (currentUser is null)
        {
            throw new ArgumentNullException(nameof(currentUser));
        }
        if (getOwnerAsync is null)
        {
            throw new ArgumentNullException(nameof(getOwnerAsync));
        }
        // Each entry is evaluated on its own into an AceResult; EvaluateAce fills at most one
        // category per entry.
        var aceGroup = acl.Select(ace => EvaluateAce(currentUser, ace, userAction)).ToList();
        // An empty list gives Undecided, so the caller moves on to the parent path.
        if (aceGroup.Count == 0)
        {
            return DecisionType.Undecided;
        }
        // Folds the list pairwise through MergeDecisions, one category at a time; a single entry
        // is used as it is. For example, one entry granting Groups and one denying Groups gives
        // Groups = Denied.
        var aclResult = aceGroup.Count > 1 ? aceGroup.Aggregate((inp1, inp2) => new AceResult
        {
            Individual = MergeDecisions(inp1.Individual, inp2.Individual),
            All = MergeDecisions(inp1.All, inp2.All),
            Owner = MergeDecisions(inp1.Owner, inp2.Owner),
            Authenticated = MergeDecisions(inp1.Authenticated, inp2.Authenticated),
            Guest = MergeDecisions(inp1.Guest, inp2.Guest),
            Groups = MergeDecisions(inp1.Groups, inp2.Groups)
        }) : aceGroup[0];

        // Categories are tried in a fixed order: Individual, then Owner (only if the user is the
        // owner), Groups, Authenticated for non-guests, Guest for guests, and finally All.
        if (aclResult.Individual != DecisionType.Undecided)
        {
            return aclResult.Individual;
        }
        if (aclResult.Owner != DecisionType.Undecided)
        {
            // The owner is fetched only here, when an Owner entry decided something. If the user
            // is not the owner, evaluation falls through to Groups.
            var owner = await getOwnerAsync();
            if (currentUser.UserId().Equals((string)owner))
            {
                return aclResult.Owner;
            }
        }
        if (aclResult.Groups != DecisionType.Undecided)
        {
            return aclResult.Groups;
        }
        if (aclResult.Authenticated != DecisionType.Undecided && !currentUser.IsGuest())
        {
            return aclResult.Authenticated;
        }
        if (aclResult.Guest != DecisionType.Undecided && currentUser.IsGuest())
        {
            return aclResult.Guest;
        }
        if (aclResult.All != DecisionType.Undecided)
        {
            return aclResult.All;
        }
        // No category applies to this user, so the level stays Undecided and the caller climbs to
        // the parent.
        return DecisionType.Undecided;
    }

    public static AceResult EvaluateAce(IUserInfo currentUser, IAccessControlElement ace, UserAction userAction)
    {
        if (currentUser is null)
        {
            throw new ArgumentNullException(nameof(currentUser));
        }
        if (ace is null)
        {
            throw new ArgumentNullException(nameof(ace));
        }
        AceResult result = new AceResult();
        var principalName = currentUser.UserId().GetPrincipalName();
        // User entries match on the exact principal name. A role entry matches when the user is in
        // the role named by the entry's value part. In the else-if chain, the first matching kind
        // sets its category.
        if (ace.PrincipalName.IsUserPrincipal() && ace.PrincipalName == principalName)
        {
            result.Individual = GetAccessType(ace, userAction);
        }
        else if (ace.PrincipalName.IsRolePrincipal() && currentUser.IsInRole((RoleId)ace.PrincipalName.ValuePart()))
        {
            result.Groups = GetAccessType(ace, userAction);
        }
        else if (ace.PrincipalName == SpecialPrincipalNames.AllUsers)
        {
            result.All = GetAccessType(ace, userAction);
        }
        else if (ace.PrincipalName == SpecialPrincipalNames.Owner)
        {
            result.Owner = GetAccessType(ace, userAction);
        }
        else if (ace.PrincipalName == SpecialPrincipalNames.Authenticated)
        {
            result.Authenticated = GetAccessType(ace, userAction);
        }
        else if (ace.PrincipalName == SpecialPrincipalNames.Guest)
        {
            result.Guest = GetAccessType(ace, userAction);
        }

        // An entry that matches none of the kinds leaves every category at the AceResult default.
        return result;
    }

    /// <summary>
    /// The actions the operations check (Read = may see/list the resource); both maps start with them.
    /// </summary>
    private static readonly Dictionary<UserAction, HashSet<Privilege>> OperationPrivilegeMap = new(){
        { UserAction.Read, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.List }},
        { UserAction.List, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.List }},
        { UserAction.ListSubResources, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.List }},
        { UserAction.ReadContent, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.ReadContent }},
        { UserAction.Preview, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.Preview }},
        { UserAction.ReadProperties, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.ReadProperties }},
        { UserAction.ReadMeta, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.ReadProperties }},
        { UserAction.ReadACL, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.ReadACL }},
        { UserAction.Write, new HashSet<Privilege>{ Privileges.All, Privileges.Write }},
        { UserAction.WriteContent, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteContent }},
        { UserAction.ReplaceContent, new HashSet<Privilege>{ Privileges.All, Privileges.Add, Privileges.Write, Privileges.WriteContent }},
        { UserAction.WriteProperties, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteProperties }},
        { UserAction.WriteMeta, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteProperties }},
        { UserAction.EditMetadata, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteProperties }},
        { UserAction.SetOwner, new HashSet<Privilege>{ Privileges.All, Privileges.WriteACL }},
        { UserAction.WriteAcl, new HashSet<Privilege>{ Privileges.All, Privileges.WriteACL }},
        { UserAction.WriteAccessControlList, new HashSet<Privilege>{ Privileges.All, Privileges.WriteACL }},
        { UserAction.CreateCollection, new HashSet<Privilege>{ Privileges.All, Privileges.Add, Privileges.Write }},
        { UserAction.CreateFolder, new HashSet<Privilege>{ Privileges.All, Privileges.Add, Privileges.Write }},
        { UserAction.CreateFile, new HashSet<Privilege>{ Privileges.All, Privileges.Add, Privileges.Write }},
        { UserAction.ModifyClass, new HashSet<Privilege>{ Privileges.All, Privileges.Add, Privileges.Write }},
        { UserAction.AddEntryVersion, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteContent, Privileges.Add }},
        { UserAction.AgreeEntryVersionContent, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteContent, Privileges.Add }},
        { UserAction.RenameFile, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteProperties }},
        { UserAction.RenameFolder, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteProperties }}
    };
    /// <summary>
    /// Starts as a copy of OperationPrivilegeMap, and the initializer adds the remaining actions
    /// with Add. Listing an action that is already in the copy would throw during type
    /// initialization. A granting entry applies when any of its privileges is in the action's set.
    /// </summary>
    internal static readonly Dictionary<UserAction, HashSet<Privilege>> GrantedPrivilegeMap = new(OperationPrivilegeMap){
        { UserAction.Login, new HashSet<Privilege>{ Privileges.All }},
        { UserAction.Checkin, new HashSet<Privilege>{ Privileges.All, Privileges.List, Privileges.Preview, Privileges.Read, Privileges.ReadACL, Privileges.ReadCurrentUserPrivilegeSet, Privileges.Write, Privileges.WriteACL, Privileges.WriteProperties, Privileges.WriteContent, Privileges.UnLock }},
        { UserAction.GetDownloadToken, new HashSet<Privilege>{ Privileges.All, Privileges.Preview, Privileges.Read }},
        { UserAction.GetInfo, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.ReadProperties }},
        { UserAction.Download, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.ReadContent }},
        { UserAction.GetACL, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.ReadACL }},
        { UserAction.Upload, new HashSet<Privilege>{ Privileges.All, Privileges.Add,  Privileges.Write }},
        { UserAction.Create, new HashSet<Privilege>{ Privileges.All, Privileges.Add,  Privileges.Write }},
        { UserAction.Collect, new HashSet<Privilege>{ Privileges.All }},
        { UserAction.Delete, new HashSet<Privilege>{ Privileges.All }},
        { UserAction.Purge, new HashSet<Privilege>{ Privileges.All }},
        { UserAction.Checkout, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteContent, Privileges.WriteProperties }},
        { UserAction.Copy, new HashSet<Privilege>{ Privileges.All, Privileges.Add, Privileges.Write, Privileges.WriteContent, Privileges.WriteProperties }},
        { UserAction.Lock, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteACL }},
        { UserAction.Move, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteProperties }},
        { UserAction.NewVersion, new HashSet<Privilege>{ Privileges.All,  Privileges.Write, Privileges.WriteContent, Privileges.Add }},
        { UserAction.Unkock, new HashSet<Privilege>{ Privileges.All,  Privileges.Write, Privileges.WriteContent }}
    };
    /// <summary>
    /// A denying entry applies when any of its privileges is in the action's set here. Most sets
    /// equal the granted ones, but Checkin's holds only All and List. So a denied Write does not
    /// deny Checkin, while a granted Write allows it.
    /// </summary>
    internal static readonly Dictionary<UserAction, HashSet<Privilege>> RejectedPrivilegeMap = new(OperationPrivilegeMap){
        { UserAction.Login, new HashSet<Privilege>{ Privileges.All }},
        { UserAction.Checkin, new HashSet<Privilege>{ Privileges.All, Privileges.List }},
        { UserAction.GetDownloadToken, new HashSet<Privilege>{ Privileges.All, Privileges.Preview, Privileges.Read }},
        { UserAction.GetInfo, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.ReadProperties }},
        { UserAction.Download, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.ReadContent }},
        { UserAction.GetACL, new HashSet<Privilege>{ Privileges.All, Privileges.Read, Privileges.ReadACL }},
        { UserAction.Upload, new HashSet<Privilege>{ Privileges.All, Privileges.Add, Privileges.Write }},
        { UserAction.Create, new HashSet<Privilege>{ Privileges.All, Privileges.Add, Privileges.Write }},
        { UserAction.Collect, new HashSet<Privilege>{ Privileges.All }},
        { UserAction.Delete, new HashSet<Privilege>{ Privileges.All }},
        { UserAction.Purge, new HashSet<Privilege>{ Privileges.All }},
        { UserAction.Checkout, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteContent, Privileges.WriteProperties }},
        { UserAction.Copy, new HashSet<Privilege>{ Privileges.All, Privileges.Add, Privileges.Write, Privileges.WriteContent, Privileges.WriteProperties }},
        { UserAction.Lock, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteACL }},
        { UserAction.Move, new HashSet<Privilege>{ Privileges.All, Privileges.Write, Privileges.WriteProperties }},
        { UserAction.NewVersion, new HashSet<Privilege>{ Privileges.All,  Privileges.Write, Privileges.WriteContent, Privileges.Add }},
        { UserAction.Unkock, new HashSet<Privilege>{ Privileges.All,  Privileges.Write, Privileges.WriteContent }}
    };
    public static DecisionType GetAccessType(IAccessControlElement ace, UserAction userAction)
    {
        if (ace is null)
        {
            throw new ArgumentNullException(nameof(ace));
        }
        // The map indexer throws KeyNotFoundException for an action that is in neither map. For
        // example, a granting entry with Read, checked for Download, is Granted because Download's
        // set contains Read.
        if (ace.Granted && ace.Privileges.Any(definedPriviledge => GrantedPrivilegeMap[userAction].Contains(definedPriviledge)))
        {
            return DecisionType.Granted;
        }
        // Denying entries are checked against the rejected map. An entry whose privileges fall
        // outside the action's set stays Undecided.
        if (!ace.Granted && ace.Privileges.Any(deniedPriviledge => RejectedPrivilegeMap[userAction].Contains(deniedPriviledge)))
        {
            return DecisionType.Denied;
        }

        return DecisionType.Undecided;
    }
}
