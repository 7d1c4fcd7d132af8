/*
 * Writes an access control list result as an acl element through the response writer.
 * SerializeAsync opens acl, then either writes each entry through SerializeAceAsync inside an ace
 * array or, on the failure branch, a status line from Serialization.WriteExceptionAsync, and then
 * closes acl. The requested resource path is passed down so each entry can tell whether it came
 * from another resource.
 */
using Obroren.Functional;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.ResponseWriters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Obroren.WebDAV.Serilizaition
{
    public static class ACLSerilization
    {
        public static async Task SerializeAsync(IWebWriter rw, IDavResourcePath resourcePath, Functional.Result<IEnumerable<IACE>> result)
        {
            await rw.WriteStartObjectAsync("acl", false);
            // The first branch handles a successful list and the second a failed lookup; an empty
            // list still writes an empty ace array.
            await result.Match(async (acl) =>
            {
                await rw.WriteStartArrayAsync("ace");
                foreach (var ace in acl)
                {
                    await SerializeAceAsync(rw, resourcePath, ace);
                }
                await rw.WriteEndArrayAsync();
            },
            async ex =>
            {
                await Serialization.WriteExceptionAsync(ex, rw);
            });
            await rw.WriteEndObjectAsync();// acl
        }

        /// <summary>
        /// Writes one entry in a fixed order: optional protected marker, principal, grant or deny
        /// with its privileges, optional inherited source, expiration, limited marker and
        /// invitation list.
        /// </summary>
        private static async Task SerializeAceAsync(IWebWriter rw, IDavResourcePath resourcePath, IACE ace)
        {
            await rw.WriteStartObjectAsync("ace", true);
            if (ace.ProtectedAce)
            {
                await rw.WriteStartObjectAsync("protected", false);
                await rw.WriteEndObjectAsync();
            }
            await rw.WriteStartObjectAsync("principal", false);
            await rw.WriteElementStringAsync("href", ace.PrincipalName);
            await rw.WriteEndObjectAsync();//principal

            // Granted picks the wrapper: true nests the privileges in grant, false in deny; each
            // privilege becomes an empty element named after its value.
            var ltagName = ace.Granted ? "grant" : "deny";
            await rw.WriteStartObjectAsync(ltagName, false);
            await rw.WriteStartArrayAsync("privilege");
            foreach (var privilege in ace.Privileges)
            {
                await rw.WriteStartObjectAsync("privilege", true);
                await rw.WriteStartObjectAsync(privilege, false);
                await rw.WriteEndObjectAsync();
                await rw.WriteEndObjectAsync();//privilege
            }
            await rw.WriteEndArrayAsync();
            await rw.WriteEndObjectAsync();//{grant|deny}

            // An entry whose own path differs from the path being listed belongs to another
            // resource, so that source path is written as inherited.
            if (!resourcePath.Equals(ace.ResourcePath))
            {
                await rw.WriteStartObjectAsync("inherited", false);
                await rw.WriteElementStringAsync("href", ace.ResourcePath.Value);
                await rw.WriteEndObjectAsync();//inherited
            }
            if (ace.ExpirationDate != null)
            {

                await rw.WriteElementStringAsync("expirationdate",
                    ace.ExpirationDate.Value.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture)
                    );
            }
            if (!ace.Propagated)
            {
                await rw.WriteStartObjectAsync("limited", false);
                await rw.WriteEndObjectAsync();
            }
            if (!string.IsNullOrEmpty(ace.InvitationList))
            {
                await rw.WriteStartObjectAsync("invitationlist", false);
                // Splitting on ; keeps empty pieces, so 'a;;b' writes three email elements, the
                // middle one empty.
                var emails = ace.InvitationList.Split(
                    ";",
                    StringSplitOptions.None
                    );
                foreach (var email in emails)
                {
                    await rw.WriteElementStringAsync("email", email);
                }
                await rw.WriteEndObjectAsync();//invitationlist
            }
            await rw.WriteEndObjectAsync();//ace
        }
    }
}
