/*
 * Writes and rewrites access-control lists on stored resources. Both public entry points require
 * the root repository to support principal ACLs (412 otherwise) and the caller to hold WriteACL
 * (403 otherwise). RunAsync stores a caller-supplied list and then mails share links for entries
 * that carry invitations. ReplacePrincipalAsync renames one principal in the stored list, then
 * walks collections recursively and repeats the checks for each child. Entries for the built-in
 * admin role are dropped before either path writes, and each call returns freshly read resource
 * info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.NotificationService.Abstractions;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Obroren.Abstractions;
using Newtonsoft.Json;
using System.Net;

namespace Obroren.Library.DataLayer.Operations
{
	public sealed class WriteAccessControlList : ResourceOperation, IWriteAccessControlList
	{
		private readonly IAuthorizationService _authorizationService;
		private readonly IReadAccessControlList _readAccessControlList;
		private readonly ISecurity _securityService;
		private readonly IGetSubResourcesOperation _getSubResourcesOperation;
		private readonly IGetResourceInfoOperation _getResourceOperation;
		private readonly INotificationService _notificationService;
		private readonly ISettingStore _settingStore;

		public WriteAccessControlList(ILogger logger,
			IStorageService storage,
			IAuthorizationService authorizationService,
			IReadAccessControlList readAccessControlList,
			IGetSubResourcesOperation getSubResourcesOperation,
			IGetResourceInfoOperation getResourceOperation,
			ISecurity securityService,
			INotificationService notificationService,
			ISettingStore settingStore)
			: base(logger, storage)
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
			if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.PrincipalACL))
			{
				throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceTypeDoesnotAcceptACL,
					Resources.ResourceTypeDoesnotAcceptACL);
			}

			if (
				!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
					_readAccessControlList.ReadResourceAclAsync, Privileges.WriteACL))
			{
				throw new ObrorenException(HttpStatusCode.Forbidden,
					Resources.AccessForbiddenForWriteACL);
			}

			var newACL = new List<string>();
			// Because of the explicit cast, every element must be an AccessControlElement at
			// runtime or an InvalidCastException is thrown before anything is stored. An empty
			// list stores an empty ACL.
			foreach (AccessControlElement ace in acl)
			{
				if (ace.PrincipalName != _securityService.BuiltInRole.AdminRoleURI)
				{
					newACL.Add(ace.Serialize());
				}
			}

			await Storage.SetPropertyValuesAsync(resourcePath, PropertyNames.ACL, newACL);

			// Mail is sent only after the ACL is stored and uses the unfiltered acl argument. A
			// mail failure therefore surfaces as a 424 even though the new ACL has already been
			// written.
			await SendShareLinksToUsersAsyc(_settingStore.ServerInfo.ServerUrl, resourcePath, acl);

			return (await _getResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
		}

		public async Task<IResourceInfo> ReplacePrincipalAsync(IUserInfo currentUser,
			ResourcePath resourcePath,
			PrincipalName oldPrincipal, PrincipalName newPrincipal, CancellationToken cancellationToken)
		{
			if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.PrincipalACL))
			{
				throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceTypeDoesnotAcceptACL,
					Resources.ResourceTypeDoesnotAcceptACL);
			}
			if (
				!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
					_readAccessControlList.ReadResourceAclAsync, Privileges.WriteACL))
			{
				throw new ObrorenException(HttpStatusCode.Forbidden,
					Resources.AccessForbiddenForWriteACL);
			}

			// Keeps only entries that are not for the admin role and whose ResourcePath differs
			// from this resource. The lazy Where chain is enumerated once, by the loop below.
			IEnumerable<IAccessControlElement> acl = (await _readAccessControlList.ReadResourceAclAsync(resourcePath))
				.Where(ace => ace.PrincipalName != _securityService.BuiltInRole.AdminRoleURI)
				.Where(ace => resourcePath != ace.ResourcePath);
			bool aclUpdated = false;
			var updatedValues = new List<string>();
			foreach (AccessControlElement ace in acl)
			{
				// Protected entries keep their principal. Every kept entry is serialized so the
				// write holds the whole filtered list, and nothing is written when no entry
				// matched.
				if (!ace.ProtectedAce && ace.PrincipalName == oldPrincipal)
				{
					ace.PrincipalName = newPrincipal;
					aclUpdated = true;
				}
				updatedValues.Add(ace.Serialize());
			}
			if (aclUpdated)
			{
				await Storage.SetPropertyValuesAsync(resourcePath, PropertyNames.ACL, updatedValues);
			}
			// Replace in subitem ACLs
			await ReplacePrincipalSubItemskAsync(currentUser, resourcePath, oldPrincipal, newPrincipal, cancellationToken);

			return (await _getResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
		}

		private async Task ReplacePrincipalSubItemskAsync(IUserInfo currentUser, ResourcePath resourcePath, string oldPrincipal, string newPrincipal, CancellationToken cancellationToken)
		{
			// Recursion ends at non-collections. Each child goes through the public
			// ReplacePrincipalAsync, so a child that fails the support or WriteACL check throws
			// and stops the rest of the walk.
			if (!resourcePath.IsCollectionPath)
			{
				return;
			}
			var container = new ContainerPath(resourcePath.Value);

			IAsyncEnumerable<ResourcePath> subResources = _getSubResourcesOperation.GetSubResourcesAsync(currentUser, container, cancellationToken);
			await foreach (ResourcePath childPath in subResources)
			{
				await ReplacePrincipalAsync(currentUser, childPath, oldPrincipal, newPrincipal, cancellationToken);
			}
		}

		private async Task SendShareLinksToUsersAsyc(Uri serverURI, ResourcePath resourcePath, IEnumerable<IAccessControlElement> acl)
		{
			var sharingAces = acl.Where(ace => ace.InvitationList.Length > 0).ToList();
			if (sharingAces.Count == 0)
			{
				return;
			}
			foreach (IAccessControlElement ace in sharingAces)
			{
				// Setting Path replaces any path on the server URL, so the link is the server's
				// scheme, host and port followed by users/ and the resource path value.
				var ub = new UriBuilder(serverURI)
				{
					Path = "users/" + resourcePath.Value
				};
				var permisions = string.Join(",", ace.Privileges.Select(p => p.Value.ToString()));
				// Expiration is one hour from now in the "u" pattern (yyyy-MM-dd HH:mm:ssZ). The
				// permissions value is the privilege values joined with commas.
				var linkSharingInfo = new Dictionary<string, string>() {
						{ "sharingURI", ub.Uri.ToString() },
						{ "expirationdate",  DateTime.UtcNow.AddHours(1).ToString("u") },
						{ "permissions", permisions }
					};
				// Entries are mailed one at a time in the default language, and the first failure
				// stops the remaining sends.
				await SendShareLinkToUserAsync(ace.InvitationList, _settingStore.DefaultLanguage, linkSharingInfo);
			}
		}

		private async Task SendShareLinkToUserAsync(string emailTo, string language, Dictionary<string, string> linkSharingInfo)
		{
			try
			{
				var subjectLine = (await _settingStore.RenderFromTemplate(language, "sharing-subject", linkSharingInfo)).Replace('\n', ' ');
				var body = await _settingStore.RenderFromTemplate(language, "sharing-body", linkSharingInfo);
				var to = new Dictionary<string, string>() { { "email", emailTo } };
				await _notificationService.NotifyAsync(to, "EMAIL", subjectLine, body);
			}
			catch (Exception ex)
			{
				// Any rendering or sending error becomes a 424 whose message is the resource text,
				// a space, and the inner message.
				throw new ObrorenException(HttpStatusCode.FailedDependency,
					Resources.ErrorOccuredWhilleSendingEmail + " " + ex.Message
				);
			}
		}
	}
}
