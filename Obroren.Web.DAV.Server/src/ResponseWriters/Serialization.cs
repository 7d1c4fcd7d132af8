/*
 * Writes a single PROPFIND response entry for a resource. It opens a response item with href,
 * propstat and prop, then adds each property that the request selects through HasProp.
 * Permission-dependent groups such as acl and current-user-privilege-set turn an ObrorenException
 * into a status element inside prop instead of aborting the entry. Failures in meta-collection,
 * version-name and lock info are dropped silently. A few elements, such as iscollection and
 * HasAdministrativeRole, are written whether or not they were requested. The method closes the
 * three opened objects and flushes.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;

using Obroren.Common;
using Obroren.HelperLibrary;
using Obroren.Web.DAV.Server.Handlers.PropFind;

using System;
using System.Globalization;
using System.Net;

namespace Obroren.Web.DAV.Server.ResponseWriters
{
    public class Serialization
    {
        public static void Serialize(UserInfo currentUser, IWebWriter rw, IPropFindRequest propertyRq, IDavResource resource, IDCServices services, Func<ResourcePath, string> mimeLookUp)
        {

            // The response item, propstat and prop opened here are closed in reverse order by the
            // three WriteEndObject calls at the end.
            rw.WriteStartObject("response", true);
            rw.WriteElementString("href", resource.Path.Value);
            rw.WriteStartObject("propstat", false);
            rw.WriteStartObject("prop", false);

            //resourcetype
            if (propertyRq.HasProp("resourcetype"))
            {
                rw.WriteStartObject("resourcetype", false);
                // The resource type is an empty child object named after the path's object type
                // string.
                rw.WriteStartObject(resource.Path.ObjectTypeAsString(), false);
                rw.WriteEndObject(); //Resource Type Object
                rw.WriteEndObject();
            }

            //ACL
            if (propertyRq.HasProp("acl", true))
            {
                try
                {
                    // This call will throw an exception, to catch properties that are assoicated with read acl permission
                    var acllist2 = services.ReadAccessControlList.ReadAllRelatedAcl(currentUser, resource.Path);
                    ACLSerilization.Serialize(rw, acllist2, services);
                }
                catch (ObrorenException ex)
                {
                    // On failure, the acl element is replaced by a status string inside prop. For
                    // example, a 403 exception yields "HTTP / 1.1 403" followed by its message.
                    rw.WriteElementString("status", "HTTP / 1.1 " + (int)ex.HttpStatusCode + " " + ex.Message);


                }
            }

            if (propertyRq.HasProp("meta-collection"))
            {
                try
                {
                    // This call will throw an exception, to catch properties that are assoicated with read acl permission
                    var metaCollection = services.GetMetaDataCollectionOperation.Run(resource.Path);
                    MetaSerilization.Serialize(rw, metaCollection);
                }
                catch (ObrorenException)
                {
                }
            }


            //Current user privilege set
            if (propertyRq.HasProp("current-user-privilege-set", true))
            {
                try
                {
                    var privlist = services.ReadAccessControlList.ReadCurrentUserPrivilegeSet(currentUser, resource.Path);
                    CurrentUserPriviligeSerilization.Serialize(rw, privlist);

                }
                catch (ObrorenException ex)
                {
                    rw.WriteElementString("status", "HTTP / 1.1 " + (int)ex.HttpStatusCode + " " + ex.Message);

                }
            }

            //acl - restrictions
            if (propertyRq.HasProp("acl-restrictions", true))
            {
                rw.WriteStartObject("acl-restrictions", false);

                rw.WriteStartObject("required-principal", false);
                // The required principal is the administrators URI, the same principal the ACL
                // handler refuses to change.
                rw.WriteElementString("href", services.SecurityService.BuiltInRole.AdministratorsURI);
                rw.WriteEndObject();

                rw.WriteEndObject();
            }

            //principal-collection-set
            if (propertyRq.HasProp("principal-collection-set", true))
            {
                rw.WriteStartObject("principal-collection-set", false);
                rw.WriteStartArray("href");
                // In JSON this gives an "href" array holding "/users/" and "/roles/". The XML
                // writer ignores array calls, so it produces two sibling href elements.
                rw.WriteObjectWithValue("href", true, "/users/");
                rw.WriteObjectWithValue("href", true, "/roles/");
                rw.WriteEndArray();
                rw.WriteEndObject();
            }

            if (resource.Path.IsCollectionPath())
            {
                
                // isroot is only reported for collection paths, as "1" or "0".
                WriteStringElement(rw, propertyRq, "isroot", new ContainerPath(resource.Path.Value).IsRootPath() ? "1" : "0");
            }
            else
            {
                //Check if the current user has admin role

                if (resource.Path.IsPrincipal() && resource.Path.ResourceName().Equals(currentUser.UserId, StringComparison.OrdinalIgnoreCase))
                {
                    rw.WriteElementString("HasAdministrativeRole", services.SecurityService.HasAdministrativeRole(currentUser) ? "1" : "0");
                }
            }

            // iscollection is always written, whatever properties were requested.
            rw.WriteElementString("iscollection", resource.Path.IsCollectionPath() ? "1" : "0");
            WriteStringElement(rw, propertyRq, "displayname", resource.Path.ResourceName());
            // Description and owner lookups run even when the property was not requested, because
            // WriteStringElement checks HasProp only after the value is computed. A failed result
            // becomes an empty string.
            WriteStringElement(rw, propertyRq, "description", services.GetDescriptionOperation.Run(currentUser, resource.Path).Match(s => s, dex => string.Empty));
            // Principals report the content type "principal" instead of using the MIME lookup.
            WriteStringElement(rw, propertyRq, "getcontenttype", resource.Path.IsPrincipal() ? "principal" : mimeLookUp(resource.Path));
            WriteStringElement(rw, propertyRq, "isreadonly", resource.IsReadOnly ? "1" : "0");
            WriteStringElement(rw, propertyRq, "ishidden", resource.IsHidden ? "1" : "0");
            // Dates go through WriteDateElement, which converts them to UTC and formats them as
            // RFC 1123 text.
            WriteDateElement(rw, propertyRq, "creationdate", resource.CreationDate);
            WriteDateElement(rw, propertyRq, "getlastmodified", resource.LastWriteDate);
            WriteStringElement(rw, propertyRq, "owner", services.GetOwnerOperation.Run(currentUser, resource.Path).Match(userId => userId.ToString(), dex => string.Empty));

            if (!resource.Path.IsCollectionPath())
            {
                // Content length is written only for non-collections, formatted with the invariant
                // culture.
                WriteStringElement(rw, propertyRq, "getcontentlength", resource.ContentLength.ToString(CultureInfo.InvariantCulture));
                if (propertyRq.HasProp("version-name", true))
                {
                    try
                    {
                        // version-name is always written empty here.
                        WriteStringElement(rw, propertyRq, "version-name", "");
                    }
                    catch (ObrorenException)
                    {
                        
                    }
                }
            }
            
            try
            {
                // Lock information is fetched for every resource, and ActiveLockSerilization
                // receives the request to decide what to write. Lock failures are swallowed, so
                // the lock property is left out.
                ActiveLockSerilization.Serialize(rw, propertyRq, resource.Path, services.GetLockInfoOperation.Run(currentUser, resource.Path));
            }
            catch (ObrorenException)
            {
            }

            if (propertyRq.HasProp("supported-privilege-set", true))
            {
                rw.WriteStartObject("supported-privilege-set", false);
                // Each top-level privilege is written recursively together with its aggregated
                // children.
                foreach (var sp in SupportedPrivilegeSet.GetHierarchy())
                {
                    WriteSupportedPrivilegeSet(rw, propertyRq, sp);
                }

                rw.WriteEndObject();
            }

            //if the request type is a propertyrqType.PropertyNames, just write all the propertry names
            //without the vaules.
            if (propertyRq.PropertyRequestType == PropertyRqType.PropertyNames)
            {
                // Property names come after any property values already written in this prop
                // object.
                WritePropertyNames(rw, resource.Path);
            }

            rw.WriteEndObject();
            rw.WriteEndObject();
            rw.WriteEndObject();

            rw.Flush();
        }

        /// <summary>
        /// Writes an archive object under prefix A in the "ARCHIVE:" namespace, declaring that
        /// namespace, with the archive date written in the same namespace.
        /// </summary>
        private void WriteArchiveProperties(IWebWriter rw, PropFindRequest propertyRq, DateTime archiveDate)
        {
            rw.WriteStartObject("archive", false, "A", "ARCHIVE:", true);
            WriteDateElement(rw, propertyRq, "archiveDate", archiveDate, "ARCHIVE:");
            rw.WriteEndObject();
        }

        /// <summary>
        /// Each call writes one supported-privilege: the privilege's value as an empty child of
        /// privilege, an abstract marker if set, the description, then one nested
        /// supported-privilege per aggregated privilege. Nesting depth therefore follows the
        /// aggregate hierarchy.
        /// </summary>
        private static void WriteSupportedPrivilegeSet(IWebWriter rw, IPropFindRequest propertyRq, Privilege privilege)
        {
            rw.WriteStartObject("supported-privilege", false);

            rw.WriteStartObject("privilege", false);
            rw.WriteStartObject(privilege.Value, false);
            rw.WriteEndObject();
            rw.WriteEndObject();

            if (privilege.IsAbstract)
            {
                rw.WriteStartObject("abstract", false);
                rw.WriteEndObject();
            }

            rw.WriteElementString("description", privilege.Description());

            foreach (var privilege2 in privilege.Aggregate)
            {
                WriteSupportedPrivilegeSet(rw, propertyRq, privilege2);
            }

            rw.WriteEndObject();
        }

        private static void WritePropertyNames(IWebWriter rw, ResourcePath resourcePath)
        {
            rw.WriteElementString("displayname", true);
            rw.WriteElementString("iscollection", true);
            rw.WriteElementString("description", true);
            rw.WriteElementString("owner", true);

            rw.WriteElementString("getcontenttype", true);
            rw.WriteElementString("getcontentlength", true);
            rw.WriteElementString("creationdate", true);
            rw.WriteElementString("getlastmodified", true);
            rw.WriteElementString("isreadonly", true);
            rw.WriteElementString("ishidden", true);
            // version-name is not listed for principals.
            if(!resourcePath.IsPrincipal())
            {
            rw.WriteElementString("version-name", true);
            }
            rw.WriteElementString("lockdiscovery", true);
            rw.WriteElementString("isroot", true);
        }

        /// <summary>
        /// Returns without writing when the request does not select this property.
        /// </summary>
        private static void WriteStringElement(IWebWriter rw, IPropFindRequest propertyRq, string localName, string val)
        {
            if (!propertyRq.HasProp(localName))
            {
                return;
            }

            rw.WriteElementString(localName, val);
        }

        private static void WriteDateElement(IWebWriter rw, IPropFindRequest propertyRq, string localName, DateTime dt)
        {
            WriteDateElement(rw, propertyRq, localName, dt, "");
        }

        /// <summary>
        /// The namespace is passed through to the writer. The XML writer turns an empty namespace
        /// into DAV:, and the JSON writer ignores it.
        /// </summary>
        private static void WriteDateElement(IWebWriter rw, IPropFindRequest propertyRq, string localName, DateTime dt, string nameSpace)
        {
            if (!propertyRq.HasProp(localName))
            {
                return;
            }

            rw.WriteElementString(localName, dt.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture), nameSpace);
        }

    }
}
