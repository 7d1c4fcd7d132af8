/*
 * Writes an access control list through an IWebWriter, so the same calls produce JSON or XML
 * depending on which writer WebWriters picked. Serialize opens an acl object holding an ace array
 * and hands each entry to SerializeAce. SerializeAce writes the protected marker, the principal, a
 * grant or deny privilege block, and optional inheritance, expiry and invitation data. Every start
 * call is paired with its end call within the same method.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;

namespace Obroren.Web.DAV.Server.ResponseWriters
{
    public static class ACLSerilization
    {
        #region Public Methods

        public static void Serialize(IWebWriter rw, IEnumerable<IAccessControlElement> acl, IDCServices services)
        {
            // A null list writes nothing at all, while an empty list still writes an empty acl
            // object with an empty ace array.
            if (acl == null)
            {
                return;
            }

            rw.WriteStartObject("acl");
            rw.WriteStartArray("ace");
            foreach (var ace in acl)
            {
                SerializeAce(rw, ace, services);
            }

            rw.WriteEndArray();
            rw.WriteEndObject();
        }

        #endregion Public Methods

        #region Private Methods

        private static void SerializeAce(IWebWriter rw, IAccessControlElement ace, IDCServices services)
        {
            rw.WriteStartObject("ace", true);
            // An entry is marked protected either by its own flag or when its principal equals the
            // administrators URI, compared while ignoring case. PrincipalName must be non-null at
            // this point.
            if (ace.ProtectedAce || ace.PrincipalName.Equals(services.SecurityService.BuiltInRole.AdministratorsURI, StringComparison.OrdinalIgnoreCase))
            {
                rw.WriteStartObject("protected");
                rw.WriteEndObject();
            }

            rw.WriteStartObject("principal");
            rw.WriteElementString("href", ace.PrincipalName);
            rw.WriteEndObject();

            rw.WriteStartObject(ace.Granted ? "grant" : "deny");
            rw.WriteStartArray("privilege");
            foreach (var privilege in ace.Privileges)
            {
                rw.WriteStartObject("privilege", true);
                rw.WriteStartObject((string)privilege, true);
                rw.WriteEndObject();
                rw.WriteEndObject();
            }

            rw.WriteEndArray();
            rw.WriteEndObject();

            if (ace.InheritedFrom != null)
            {
                rw.WriteStartObject("inherited");
                // A null InheritedFrom skips the element entirely, while an empty option still
                // writes inherited with an empty href.
                rw.WriteElementString("href", ace.InheritedFrom.Match(containerPath => containerPath.Value, () => string.Empty));
                rw.WriteEndObject();
            }

            ace.ExpirationDate.IfSome(dt => rw.WriteElementString("expirationdate", dt.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture)));

            if (!string.IsNullOrEmpty(ace.InvitationList))
            {
                rw.WriteStartObject("invitationlist");
                // Splitting keeps empty parts, so "a;b;" writes three email elements, the last of
                // them empty.
                var emailarr = ace.InvitationList.Split(';');
                foreach (var email in emailarr)
                {
                    rw.WriteElementString("email", email);
                }

                rw.WriteEndObject();
            }

            rw.WriteEndObject();
        }

        #endregion Private Methods
    }
}
