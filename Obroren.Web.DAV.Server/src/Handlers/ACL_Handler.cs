/*
 * Handles the WebDAV ACL method by writing a new access control list for the requested path. It
 * deserializes the posted body in the request's accept type and picks the service registered under
 * the path's lowercased root, or the "*" entry if there is none. LoadACL turns each posted ACE
 * into a grant element, a deny element, or both, and GetPrivileges with AddPriv flattens each
 * ACE's privilege flags into a list without duplicates. The service's write operation receives the
 * built list. An ObrorenException from any step becomes an error response, and success returns 200
 * with a resource message.
 */
using Obroren.Base;

using Obroren.Base.Interfaces;
using Obroren.Base.Properties;

using Obroren.Common;
using Obroren.HelperLibrary;

using LanguageExt;

using Microsoft.AspNetCore.Http;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Obroren.Web.DAV.Server.Handlers
{
    public class ACL_Handler : IDavHandler
    {
        public string HttpMethod => "ACL";
        public FuncResponse Run(HttpContext context, UserInfo currentUser, Dictionary<string, IDCServices> serviceList, Func<ResourcePath, string> mimeLookup)
        {
            // Only ObrorenException is turned into a response here. Any other exception
            // propagates to the caller.
            try
            {
                var path = ResourcePath.Create(WebDavHelper.GetRelativePath(context));

                var requestBody = WebDavHelper.GetRequestBody(context);
                var aclRequest = ACLRequest.Deserialize(WebDavHelper.GetAcceptType(context), requestBody);

                // The root is lowercased with the invariant culture, so paths whose roots differ
                // only in case resolve to the same service key.
                var rootKey = path.GetRoot().Value.ToLowerInvariant();

                // The "*" entry is the fallback for roots with no service of their own. If it is
                // also absent, the indexer throws KeyNotFoundException, which the catch below does
                // not handle.
                var service = serviceList.ContainsKey(rootKey) ? serviceList[rootKey] : serviceList["*"];

                // The list is fully built before the write runs. A body with no ACEs still reaches
                // the write operation, as an empty list.
                var aces = LoadACL(aclRequest, service);
                service.WriteAccessControlList.Run(currentUser, path, aces);

                return new FuncResponse(System.Net.HttpStatusCode.OK, Resources.ACLWriteSuccess);

            }
            catch (ObrorenException ex)
            {

                return FuncResponse.FromException(ex);

            }


        }
        /// <summary>
        /// Builds the element list in the order the ACEs were posted. It skips any ACE whose
        /// principal matches the administrators URI.
        /// </summary>
        private static IEnumerable<IAccessControlElement> LoadACL(ACLRequest aclreq, IDCServices service)
        {
            List<IAccessControlElement> acllist = new List<IAccessControlElement>();

            // A missing request, request data or ACE array at any level yields an empty list
            // rather than an exception.
            if (aclreq?.ACLRequestData?.aces == null)
            {
                return acllist;
            }

            foreach (var ace in aclreq.ACLRequestData.aces)
            {
                //Get the username from the posted username part
                string principal = ace.principal.PrincipalName;
                // A bare name gets the users prefix. For example "alice" becomes "/users/alice",
                // while "/Roles/editors" is kept unchanged because the prefix check ignores case.
                if (!principal.StartsWithAny(new[] { "/users/", "/roles/" }, StringComparison.OrdinalIgnoreCase))
                {
                    principal = "/users/" + principal;
                }

                //Administrator elements will not be changed by the ACL handler
                if (!principal.Equals(service.SecurityService.BuiltInRole.AdministratorsURI, StringComparison.OrdinalIgnoreCase))
                {
                    //Create grant element
                    if (ace.grant != null && ace.grant.privileges.Length > 0)
                    {
                        // The expiration date is parsed with DateTime.TryParse under the current
                        // culture. An empty or unparsable value becomes None rather than failing
                        // the request. Invitation emails are joined into one semicolon-separated
                        // string, or an empty string when there are none.
                        IAccessControlElement acg = new AccessControlElement
                        {
                            Granted = true,
                            PrincipalName = principal,
                            ExpirationDate = !string.IsNullOrEmpty(ace.ExpirationDate) ? DateTime.TryParse(ace.ExpirationDate, out var tmpexpdate) ? tmpexpdate : Option<DateTime>.None : Option<DateTime>.None,
                            InvitationList = ace.InvitationList?.Emails != null ? string.Join(";", ace.InvitationList.Emails) : string.Empty
                        };

                        // Only the grant side's privilege data feeds this element.
                        acg.AddPrivilegeMany(GetPrivileges(ace.grant.privileges));
                        acllist.Add(acg);
                    }



                    //Create deny element:
                    if (ace.deny != null && ace.deny.privileges.Length > 0)
                    {
                        // This mirrors the grant element with Granted set to false. An ACE that
                        // carries both grant and deny therefore produces two elements for the same
                        // principal, grant first.
                        IAccessControlElement acd = new AccessControlElement
                        {
                            Granted = false,
                            PrincipalName = principal,
                            ExpirationDate = !string.IsNullOrEmpty(ace.ExpirationDate) ? DateTime.TryParse(ace.ExpirationDate, out var tmpexpdate) ? tmpexpdate : Option<DateTime>.None : Option<DateTime>.None,
                            InvitationList = ace.InvitationList?.Emails != null ? string.Join(";", ace.InvitationList.Emails) : string.Empty
                        };

                        acd.AddPrivilegeMany(GetPrivileges(ace.deny.privileges));
                        acllist.Add(acd);
                    }

                }
            }


            return acllist;


        }

        /// <summary>
        /// Each PrivilegeData contributes one privilege per flag field that is non-null. If two
        /// entries both set read, the result still holds Read only once, because AddPriv drops
        /// repeats.
        /// </summary>
        private static IList<Privilege> GetPrivileges(PrivilegeData[] privilegedataset)
        {
            List<Privilege> privileges = new List<Privilege>();
            //There should only be one element in this list, but the input is an array, so loop through

            foreach (var privliegedata in privilegedataset)
            {
                //Check if the privilege is represented more than once (Level 1)
                AddPriv(privliegedata.all, Privileges.All, privileges);
                // The fixed order of these calls sets the order of the privileges in the result.
                AddPriv(privliegedata.list, Privileges.List, privileges);
                AddPriv(privliegedata.preview, Privileges.Preview, privileges);
                AddPriv(privliegedata.read, Privileges.Read, privileges);
                AddPriv(privliegedata.readacl, Privileges.ReadACL, privileges);
                AddPriv(privliegedata.write, Privileges.Write, privileges);
                AddPriv(privliegedata.writeacl, Privileges.WriteACL, privileges);
                AddPriv(privliegedata.writeproperties, Privileges.WriteProperties, privileges);
                AddPriv(privliegedata.writecontent, Privileges.WriteContent, privileges);
                AddPriv(privliegedata.unlock, Privileges.UnLock, privileges);
                AddPriv(privliegedata.readcurrentuserprivilegeset, Privileges.ReadCurrentUserPrivilegeSet, privileges);
            }


            return privileges;

        }

        /// <summary>
        /// Only the flag object's presence counts; its content is ignored. A privilege whose Value
        /// already appears in the list is not added again.
        /// </summary>
        private static void AddPriv(object obj, Privilege privilege, IList<Privilege> privileges)
        {
            if (obj == null)
            {
                return;
            }

            if (privileges.Any(p => p.Value == privilege.Value))
            {
                return;
            }


            privileges.Add(privilege);
        }



    }
}
