/*
 * Writes one resource as a WebDAV response element: its href, then a single propstat and prop
 * holding the properties, then flushes the writer. SerializeAsync reads the resource model and the
 * request, hands the ACL, metadata, current-user privilege and lock parts to their own serializers
 * and writes the rest itself. Parts backed by a model result appear whenever that result is not
 * null, while fixed properties such as supportedlock appear only when the request asks for them.
 * WriteExceptionAsync is shared by the other serializers to turn a failed result into a status
 * element.
 */
using Obroren.Functional;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.ResponseWriters;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Obroren.WebDAV.Serilizaition
{
    public class Serialization
    {
        /// <summary>
        /// Decides from the path alone, so the resourcetype child follows IsCollectionPath rather
        /// than the resource info's IsCollection flag.
        /// </summary>
        public static string GetResourceTypeAsString(IDavResourcePath resourcePath) =>
            resourcePath.IsCollectionPath ?
                "collection" :
                "document";

        public static async Task SerializeAsync(IWebWriter rw, IPropFindRequest propertyRq, ResourceSerilizationModel resource, string adminRoleURI)
        {
            
            await rw.WriteStartObjectAsync("response", true);

            // The virtual directory and path are joined with no separator added, e.g. '/dav' and
            // '/docs/a.txt' give '/dav/docs/a.txt'.
            await rw.WriteElementStringAsync("href", propertyRq.VirtualDirectory + resource.Info.Path.Value);
            await rw.WriteStartObjectAsync("propstat", false);

            await rw.WriteStartObjectAsync("prop", false);
            if (propertyRq.IsPropRequested("resourcetype", false))
            {
                await rw.WriteStartObjectAsync("resourcetype", false);
                await rw.WriteStartObjectAsync(GetResourceTypeAsString(resource.Info.Path), false);
                await rw.WriteEndObjectAsync();
                await rw.WriteEndObjectAsync();
            }

            // The ACL, metadata and privilege parts check only for a non-null result, not the
            // request, so the caller controls them by what it puts in the model.
            if (resource.AccessControlListResult != null)
            {
                await ACLSerilization.SerializeAsync(rw, resource.Info.Path, resource.AccessControlListResult);
            }            

            if (resource.MetaDataCollectionResult != null)
            {
                await MetaSerilization.SerializeAsync(rw, resource.MetaDataCollectionResult);
            }

            if (resource.CurrentUserPrivilegeSetResult != null)
            {
                await CurrentUserPriviligeSerilization.SerializeAsync(rw, resource.CurrentUserPrivilegeSetResult);
            }

            // adminRoleURI is read only here; it is written unchanged as the required-principal
            // href.
            if (propertyRq.IsPropRequested("acl-restrictions", true))
            {
                await rw.WriteStartObjectAsync("acl-restrictions", false);
                await rw.WriteStartObjectAsync("required-principal", false);
                await rw.WriteElementStringAsync("href", adminRoleURI);
                await rw.WriteEndObjectAsync();//required-principal
                await rw.WriteEndObjectAsync();//acl-restrictions
            }

            if (propertyRq.IsPropRequested("principal-collection-set", true))
            {
                await rw.WriteStartObjectAsync("principal-collection-set", false);
                await rw.WriteStartArrayAsync("href");
                // The principal collections are fixed to /users/ and /roles/, whatever the
                // resource.
                await rw.WriteObjectWithValueAsync("href", true, "/users/");
                await rw.WriteObjectWithValueAsync("href", true, "/roles/");
                await rw.WriteEndArrayAsync();
                await rw.WriteEndObjectAsync();//principal-collection-set
            }

            // Only exclusive write locks are advertised, as a single lockentry.
            if (propertyRq.IsPropRequested("supportedlock", false))
            {
                await rw.WriteStartObjectAsync("supportedlock", false);

                await rw.WriteStartObjectAsync("lockentry", false);

                await rw.WriteStartObjectAsync("lockscope", false);
                await rw.WriteElementStringAsync("exclusive", "");
                await rw.WriteEndObjectAsync();//lockscope


                await rw.WriteStartObjectAsync("locktype", false);
                await rw.WriteElementStringAsync("write", "");
                await rw.WriteEndObjectAsync();//locktype

                await rw.WriteEndObjectAsync();//lockentry

                await rw.WriteEndObjectAsync();//supportedlock
            }

            // isroot is written for collections only and is taken from a new collection path built
            // from the path value.
            if (resource.Info.IsCollection)
            {
                await WriteStringElementAsync(rw, "isroot", new DavCollectionPath(resource.Info.Path.Value).IsRoot ? "1" : "0");
            }
            await rw.WriteElementStringAsync("iscollection", resource.Info.IsCollection ? "1" : "0");
            await WriteStringElementAsync(rw, "displayname", resource.Info.Path.ResourceName);
            if (resource.DescriptionResult != null)
            {
                // The lambda only stores the write task; it is awaited after IfSome returns, so
                // when IfSome does not call it the completed task makes this a no-op.
                Task descriptionTask = Task.CompletedTask;
                resource.DescriptionResult.IfSome(desc => descriptionTask = WriteStringElementAsync(rw, "description", desc));
                await descriptionTask;
            }
            // The constructor already turns null into empty text, but an object initializer can
            // still set ContentType to null, which this covers.
            await WriteStringElementAsync(rw, "getcontenttype", resource.ContentType??string.Empty);
            await WriteStringElementAsync(rw, "isreadonly", resource.Info.IsReadOnly ? "1" : "0");
            await WriteStringElementAsync(rw, "ishidden", resource.Info.IsHidden ? "1" : "0");
            await WriteDateElementAsync(rw, "creationdate", resource.Info.CreationDate);
            await WriteDateElementAsync(rw, "getlastmodified", resource.Info.LastWriteDate);

            if (resource.OwnerResult != null)
            {
                Task ownerTask = Task.CompletedTask;
                resource.OwnerResult.IfSome(owner => ownerTask = WriteStringElementAsync(rw, "owner", owner));
                await ownerTask;
            }

            if (!resource.Info.IsCollection)
            {
                // Checksum, content length and version-name apply only to non-collections; the
                // stored checksum is written after a SHA256: prefix.
                if (propertyRq.IsPropRequested("checksum", true))                    
                {
                    await WriteStringElementAsync(rw, "checksum", "SHA256:" + resource.Info.ContentCheckSum);                    
                }                
                await  WriteStringElementAsync(rw, "getcontentlength", resource.Info.ContentLength.ToString(CultureInfo.InvariantCulture)); 
                if (propertyRq.IsPropRequested("version-name", true))
                {
                    try
                    {
                        await WriteStringElementAsync(rw, "version-name", "");
                    }
                    catch(DAVException)
                    {}
                }
            }

            // Lock-related properties are written only when the model carries lock info.
            if (resource.LockInfoResult != null)
            {
                await ActiveLockSerilization.SerializeAsync(rw, propertyRq, resource.Info.Path, resource.LockInfoResult);
            }
           

            if (resource.Info.PreviewTypes != null)
            {
                // Preview types are joined with commas, e.g. png and pdf give 'png,pdf'.
                await WriteStringElementAsync(rw, "preview", string.Join(",", resource.Info.PreviewTypes));               
            }


            // The set is written only when both requested and supplied; each top-level privilege
            // is written recursively with its aggregated children.
            if (propertyRq.IsPropRequested("supported-privilege-set", true))
            {
                if (resource.SupportedPrivilegeSet != null)
                {
                    await rw.WriteStartObjectAsync("supported-privilege-set", false);
                    foreach (var privilege in resource.SupportedPrivilegeSet)
                    {
                        await WriteSupportedPrivilegeSetAsync(rw, privilege);
                    }
                    await rw.WriteEndObjectAsync();
                }
            }
            // For a property-names request the name list is appended after any values already
            // written, inside the same prop element.
            if (propertyRq.PropertyRequestType == PropertyRqType.PropertyNames)
            {
                await WritePropertyNamesAsync(rw);
            }
            // Closing in reverse order of opening keeps prop, propstat and response balanced
            // before the flush.
            await rw.WriteEndObjectAsync();//prop
            await rw.WriteEndObjectAsync();//propstat
            await rw.WriteEndObjectAsync();//response
            await rw.FlushAsync();
        }


        /// <summary>
        /// Turns a failure into a status line: a DAVException supplies its own HTTP code, any other
        /// exception reports 500, and the message follows, e.g. 'HTTP/1.1 500 Disk full'.
        /// </summary>
        internal static async Task WriteExceptionAsync(Exception ex, IWebWriter rw)
        {
            var davException = ex as DAVException;
            var httpStatusCode = davException != null ? ((int)davException.HttpStatusCode).ToString() : "500";            
            await rw.WriteElementStringAsync("status", $"HTTP/1.1 {httpStatusCode} {ex.Message}");
        }

        private static async Task WriteArchivePropertiesAsync(IWebWriter rw, DateTime archiveDate)
        {
            await rw.WriteStartObjectAsync("archive", false, "A", "ARCHIVE:", true);
            await WriteDateElementAsync(rw, "archiveDate", archiveDate, "ARCHIVE:");
            await rw.WriteEndObjectAsync();
        }


        /// <summary>
        /// Writes one supported-privilege holding the privilege name as an empty element, an
        /// abstract marker when set, a description, and then one nested supported-privilege per
        /// aggregated privilege, so the nesting depth follows the aggregate tree.
        /// </summary>
        private static async Task WriteSupportedPrivilegeSetAsync(IWebWriter rw, IDavPrivilege privilege)
        {
            await rw.WriteStartObjectAsync("supported-privilege", false);
            await rw.WriteStartObjectAsync("privilege", false);
            await rw.WriteStartObjectAsync(privilege.Value, false);
            await rw.WriteEndObjectAsync();
            await rw.WriteEndObjectAsync();


            if (privilege.IsAbstract)
            {
                await rw.WriteStartObjectAsync("abstract", false);
                await rw.WriteEndObjectAsync();
            }

            await rw.WriteElementStringAsync("description", privilege.Description());

            foreach (var subPrivilege in privilege.Aggregate)
            {
                await WriteSupportedPrivilegeSetAsync(rw, subPrivilege);
            }
            await rw.WriteEndObjectAsync();
        }

        /// <summary>
        /// Each name is written through the boolean overload, the same call PropStatSerilization
        /// uses for its property names.
        /// </summary>
        private static async Task WritePropertyNamesAsync(IWebWriter rw)
        {
            await rw.WriteElementStringAsync("displayname", true);
            await rw.WriteElementStringAsync("iscollection", true);
            await rw.WriteElementStringAsync("description", true);
            await rw.WriteElementStringAsync("owner", true);

            await rw.WriteElementStringAsync("getcontenttype", true);
            await rw.WriteElementStringAsync("getcontentlength", true);
            await rw.WriteElementStringAsync("creationdate", true);
            await rw.WriteElementStringAsync("getlastmodified", true);
            await rw.WriteElementStringAsync("isreadonly", true);
            await rw.WriteElementStringAsync("ishidden", true);

            await rw.WriteElementStringAsync("version-name", true);

            await rw.WriteElementStringAsync("lockdiscovery", true);

            await rw.WriteElementStringAsync("isroot", true);
            await rw.WriteElementStringAsync("checksum", true);
            await rw.WriteElementStringAsync("preview", true);
            await rw.WriteElementStringAsync("meta", true);
        }

        private static async Task WriteStringElementAsync(IWebWriter rw, string localName, string val)
        {
            await rw.WriteElementStringAsync(localName, val);            
        }

        private static Task WriteDateElementAsync(IWebWriter rw, string localName, DateTime dt)
             => WriteDateElementAsync(rw, localName, dt, "");
        /// <summary>
        /// Dates are converted to UTC and formatted with the invariant 'r' pattern, which ends in
        /// GMT; the shorter overload passes an empty namespace.
        /// </summary>
        private static async Task WriteDateElementAsync(IWebWriter rw, string localName, DateTime dt, string nameSpace)
        {
            await rw.WriteElementStringAsync(localName, dt.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture), nameSpace);
        }
    }
}
