/*
 * Writes access control lists. RunAsync replaces a resource's stored ACL with the given entries,
 * leaving out any for the built-in administrator role, then e-mails share links for entries that
 * carry an invitation list. ReplacePrincipalAsync renames one principal in the resource's own
 * entries and repeats down a collection tree. Both require repository ACL support (412) and the
 * WriteAccessControlList right (403), and both return the resource read back from storage.
 */
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.NotificationService.Abstractions;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Properties = Obroren.Base.Properties;

namespace Obroren.Library.DataLayer.Operations;

public sealed class WriteAccessControlList : ResourceOperation, IWriteAccessControlList
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;
    private readonly ISecurity _securityService;
    private readonly IGetSubResourcesOperation _getSubResourcesOperation;
    private readonly IGetResourceOperation _getResourceOperation;
    private readonly INotificationService _notificationService;
    private readonly ISettingStore _settingStore;

    public WriteAccessControlList(ILogger logger, IStorageService storage, IAuthorizationService authorizationService,
        IReadAccessControlList readAccessControlList, IGetSubResourcesOperation getSubResourcesOperation,
        IGetResourceOperation getResourceOperation, ISecurity securityService, 
        INotificationService notificationService, ISettingStore settingStore) : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
        _getSubResourcesOperation = getSubResourcesOperation;
        _getResourceOperation = getResourceOperation;
        _securityService = securityService;
        _notificationService = notificationService;
        _settingStore = settingStore;
    }

    public async Task<IResourceInfo> RunAsync(IUserInfo currentUser, ResourcePath resourcePath,
        IEnumerable<IAccessControlElement> acl)
    {
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.SetACL))
        {
            var errorMessage = Properties.Resources.ResourceTypeDoesnotAcceptACL;
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.NotSupported, errorMessage);
        }

        var hasRight = await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
            _readAccessControlList.ReadResourceAclAsync, UserAction.WriteAccessControlList);
        if (!hasRight)
            throw new ObrorenException(HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForWriteACL);
        var aceStrings = new List<string>();
        // The foreach casts each element to AccessControlElement, so an element of another
        // IAccessControlElement type throws InvalidCastException.
        foreach (AccessControlElement ace in acl)
        {
            // Administrator entries are left out of the stored list; an empty acl passes an empty
            // list to storage.
            if (ace.PrincipalName != _securityService.BuiltInRole.AdminRoleURI)
            {
                aceStrings.Add(ace.Serialize());
            }
        }

        await Storage.SetPropertyValuesAsync(resourcePath, PropertyNames.ACL, aceStrings);
        // The ACL is stored before any mail is sent. A mail failure therefore surfaces as 424 even
        // though the new ACL is already saved, and the resource is not read back. Invitations are
        // taken from the full acl passed in, not the filtered list.
        await SendShareLinksToUsersAsyc(_settingStore.ServerInfo.ServerUrl, resourcePath, acl);
        return (await _getResourceOperation.RunAsync(resourcePath)).ValueOrThrow();
    }

    public async Task<IResourceInfo> ReplacePrincipalAsync(IUserInfo currentUser, ResourcePath resourcePath,
        PrincipalName oldPrincipal, PrincipalName newPrincipal, CancellationToken cancellationToken)
    {
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.SetACL))
        {
            var errorMessage = Properties.Resources.ResourceTypeDoesnotAcceptACL;
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.NotSupported, errorMessage);
        }

        var hasRight = await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
            _readAccessControlList.ReadResourceAclAsync, UserAction.WriteAccessControlList);
        if (!hasRight)
            throw new ObrorenException(HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForWriteACL);

        // Only entries whose ResourcePath equals this path are kept, so entries the reader reports
        // for any other path are neither renamed nor written back.
        var currentACL = (await _readAccessControlList.ReadResourceAclAsync(resourcePath))
            .Where(ace => ace.PrincipalName != _securityService.BuiltInRole.AdminRoleURI)
            .Where(ace => resourcePath == ace.ResourcePath);
        var updated = false;
        var aceStrings = new List<string>();
        foreach (AccessControlElement ace in currentACL)
        {
            // Protected entries keep their principal. For example, entries A (protected), A and B,
            // with A replaced by C, become A, C, B, and updated is set.
            if (!ace.ProtectedAce && ace.PrincipalName == oldPrincipal)
            {
                ace.PrincipalName = newPrincipal;
                updated = true;
            }

            aceStrings.Add(ace.Serialize());
        }

        // Storage is written only when some entry changed, so a resource with no matching entry is
        // left untouched, but its children are still visited.
        if (updated)
        {
            await Storage.SetPropertyValuesAsync(resourcePath,
                PropertyNames.ACL, aceStrings);
        }

        await ReplacePrincipalSubItemskAsync(currentUser, resourcePath, oldPrincipal, newPrincipal,
            cancellationToken);

        return (await _getResourceOperation.RunAsync(resourcePath)).ValueOrThrow();
    }

    private async Task ReplacePrincipalSubItemskAsync(IUserInfo currentUser, ResourcePath resourcePath,
        string oldPrincipal, string newPrincipal, CancellationToken cancellationToken)
    {
        // Only collections have children; for an entry the recursion stops here.
        if (!resourcePath.IsCollectionPath)
        {
            return;
        }

        var items = _getSubResourcesOperation.GetSubResourcesAsync(currentUser,
            new ContainerPath(resourcePath.Value), cancellationToken);
        await foreach (var item in items)
        {
            // Each child goes back through ReplacePrincipalAsync, so support and rights are
            // checked again for every child. A refusal on one child stops the walk for the rest,
            // and each child's read-back result is discarded.
            await ReplacePrincipalAsync(currentUser, item, oldPrincipal, newPrincipal, cancellationToken);
        }
    }
    
    /// <summary>
    /// Sends one mail per entry with a non-empty invitation list, in order; the first failure stops
    /// the rest.
    /// </summary>
    private async Task SendShareLinksToUsersAsyc(Uri serverURI, ResourcePath resourcePath, IEnumerable<IAccessControlElement> acl)
    {
        var withInvitationList = acl.Where(ace => ace.InvitationList.Length > 0).ToList();
        if (withInvitationList.Count == 0)
        {
            return;
        }

        foreach (var ace in withInvitationList)
        {
            // Setting Path replaces any path the server URL had; for the resource path
            // "/docs/a.txt" the link path becomes "users/docs/a.txt".
            var linkURL = new UriBuilder(serverURI) {Path = "users" + resourcePath.Value};
            // Privilege values are joined with commas and no spaces, for example "Read,Write" for
            // two privileges that render as Read and Write.
            var permissions = string.Join(',', ace.Privileges.Select(p => p.Value.ToString()));
            // The expiry is one hour from now in UTC, in the universal sortable "u" format. These
            // three keys are what the sharing templates receive.
            var sharingInfo = new Dictionary<string, string>
                {
                    { "sharingURI", linkURL.Uri.ToString() },
                    { "expirationdate", DateTime.UtcNow.AddHours(1).ToString("u") },
                    { "permissions", permissions }
                };
            await SendShareLinkToUserAsync(ace.InvitationList, _settingStore.DefaultLanguage, sharingInfo);
        }
    }
    
    private async Task SendShareLinkToUserAsync(string emailTo, string language,
        Dictionary<string, string> linkSharingInfo)
    {
        try
        {
            // Newlines in the rendered subject are replaced with spaces so it stays on one line.
            var subjectLine = (await _settingStore.RenderFromTemplate(language, "sharing-subject",
                linkSharingInfo)).Replace('\n', ' ');
            var bodyHTML = await _settingStore.RenderFromTemplate(language, "sharing-body",
                linkSharingInfo);

            var receiverDetail = new Dictionary<string, string>
            {
                {"email", emailTo}
            };

            var result = await _notificationService.NotifyAsync(receiverDetail, "EMAIL", subjectLine, bodyHTML);
            if (!result.IsSuccess) throw result.Error;
        }
        catch (Exception ex)
        {
            // Any failure in this method, template rendering included, becomes 424
            // FailedDependency with the inner message appended after a space.
            throw new ObrorenException(HttpStatusCode.FailedDependency, Properties.Resources.ErrorOccuredWhilleSendingEmail+" "+ex.Message);
        }
    }
}
