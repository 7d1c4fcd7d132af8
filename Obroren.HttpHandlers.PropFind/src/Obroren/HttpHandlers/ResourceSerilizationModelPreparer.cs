/*
 * Builds the ResourceSerilizationModel for one resource, asking the implementor only for the
 * properties the request calls for. When supported-privilege-set is named, only that set is
 * fetched. Otherwise meta data, current-user privileges, description, owner, lock info and, when
 * named, the ACL are fetched in turn. Each getter returns null when its property was not asked
 * for. Apart from lock info, each getter wraps an implementor exception in a failed Result, so one
 * failing property does not abort the resource's entry.
 */
using Obroren.Functional;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Serilizaition;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Obroren.HttpHandlers
{
    internal static class ResourceSerilizationModelPreparer
    {
        /// <summary>
        /// The fetches are awaited one after another. The MIME lookup runs for every resource,
        /// whether or not any property needs it.
        /// </summary>
        public static async Task<ResourceSerilizationModel> GetResourcePropsAsync(
            IDAVImplementor implementor, ClaimsPrincipal currentUser,
            IPropFindRequest propertyRq, IDavResourceInfo resourceInfo,
            System.Func<IDavResourcePath, string> mimeLookup
            )
        {
            Result<Dictionary<string, Dictionary<string, object>>> metaDataCollection = null;
            Result<IEnumerable<string>> currentUserPrivilegeSet = null;
            Result<string> desc = null;
            Result<string> owner = null;
            Result<IEnumerable<IACE>> aclResult = null;
            IDavLockInfo lockInfo = null;

            IEnumerable<IDavPrivilege> supportedPrivilegeSet = null;

            // This branch excludes all the others: when supported-privilege-set is named, every
            // other result stays null, even if more properties were named with it.
            if (propertyRq.IsPropRequested("supported-privilege-set", true))
            {
                supportedPrivilegeSet = await implementor.GetSupportedPrivilegeSet(currentUser, resourceInfo.Path);
            }
            else
            {
                metaDataCollection = await GetMetaAsync(propertyRq, implementor, currentUser, resourceInfo);
                currentUserPrivilegeSet = await GetCurrentUserPrivilegeSetAsync(propertyRq, implementor, currentUser, resourceInfo);
                desc = await GetDescriptionAsync(propertyRq, implementor, currentUser, resourceInfo);
                owner = await GetOwnerAsync(propertyRq, implementor, currentUser, resourceInfo);
                lockInfo = await GetLockInfoAsync(propertyRq, implementor, currentUser, resourceInfo);

                // The ACL is fetched only when named explicitly, never under allprop alone.
                if (propertyRq.IsPropRequested("acl", true))
                {
                    aclResult = await GetACLAsync(implementor, currentUser, resourceInfo);
                }
            }

            // A null field marks a property that was not fetched; a failed Result holds the
            // exception the implementor threw for that property.
            return new ResourceSerilizationModel(resourceInfo, mimeLookup(resourceInfo.Path))
            {
                AccessControlListResult = aclResult,
                MetaDataCollectionResult = metaDataCollection,
                CurrentUserPrivilegeSetResult = currentUserPrivilegeSet,
                DescriptionResult = desc,
                OwnerResult = owner,
                LockInfoResult = lockInfo,
                SupportedPrivilegeSet = supportedPrivilegeSet,
            };
        }

        private static async Task<Result<string>> GetOwnerAsync(IPropFindRequest propertyRq, IDAVImplementor implementor, ClaimsPrincipal currentUser, IDavResourceInfo resourceInfo)
        {
            Result<string> result = null;

            // owner must be named; allprop alone leaves the result null.
            if (propertyRq.IsPropRequested("owner", true))
            {
                try
                {
                    result = Result<string>.Ok(await implementor.GetOwnerAsync(currentUser, resourceInfo.Path));
                }
                catch (Exception ex)
                {
                    result = Result<string>.Fail(ex);
                }
            }

            return result;
        }

        private static async Task<IDavLockInfo> GetLockInfoAsync(IPropFindRequest propertyRq, IDAVImplementor implementor, ClaimsPrincipal currentUser, IDavResourceInfo resourceInfo)
        {
            IDavLockInfo result = null;

            // checked-out passes needSpesific false, so under allprop the lock info is fetched,
            // while checked-in and lockdiscovery must be named. One fetch serves all three.
            if (propertyRq.IsPropRequested("checked-out", false) || propertyRq.IsPropRequested("checked-in", true) || propertyRq.IsPropRequested("lockdiscovery", true))
            {
                try
                {
                    result = await implementor.GetLockInfoAsync(currentUser, resourceInfo.Path);
                }
                catch (Exception)
                {
                    // A lock lookup failure only leaves the model without lock info, unlike the
                    // other getters, which return a failed Result.
                    result = null;
                }
            }

            return result;
        }

        private static async Task<Result<string>> GetDescriptionAsync(IPropFindRequest propertyRq, IDAVImplementor implementor, ClaimsPrincipal currentUser, IDavResourceInfo resourceInfo)
        {
            Result<string> result = null;

            if (propertyRq.IsPropRequested("description", true))
            {
                try
                {
                    result = Result<string>.Ok(await implementor.GetDescriptionAsync(currentUser, resourceInfo.Path));
                }
                catch (Exception ex)
                {
                    result = Result<string>.Fail(ex);
                }
            }

            return result;
        }

        private static async Task<Result<IEnumerable<string>>> GetCurrentUserPrivilegeSetAsync(IPropFindRequest propertyRq, IDAVImplementor implementor, ClaimsPrincipal currentUser, IDavResourceInfo resourceInfo)
        {
            // current-user-privilege-set must be named; otherwise the result is null.
            if (propertyRq.IsPropRequested("current-user-privilege-set", true))
            {
                try
                {
                    return Result<IEnumerable<string>>.Ok(await implementor.GetCurrentUserPrivilegeSetAsync(currentUser, resourceInfo.Path));
                }
                catch (Exception ex)
                {
                    return Result<IEnumerable<string>>.Fail(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// No request check is made here, because the caller has already decided that the ACL is
        /// wanted.
        /// </summary>
        private static async Task<Result<IEnumerable<IACE>>> GetACLAsync(IDAVImplementor implementor, ClaimsPrincipal currentUser, IDavResourceInfo resourceInfo)
        {
            try
            {
                return Result<IEnumerable<IACE>>.Ok(await implementor.GetAccessControlListAsync(currentUser, resourceInfo.Path));
            }
            catch (Exception ex)
            {
                return Result<IEnumerable<IACE>>.Fail(ex);
            }
        }

        private static async Task<Result<Dictionary<string, Dictionary<string, object>>>> GetMetaAsync(IPropFindRequest propertyRq, IDAVImplementor implementor, ClaimsPrincipal currentUser, IDavResourceInfo resourceInfo)
        {
            try
            {
                // Under allprop, or when meta is named, every meta entry is fetched in one call
                // and the per-name path below is skipped.
                if (propertyRq.IsPropRequested("meta", false))
                {
                    return Result<Dictionary<string, Dictionary<string, object>>>.Ok(await implementor.GetMetaAllAsync(currentUser, resourceInfo.Path));
                }

                // Otherwise only names starting with "meta." select single entries. If there are
                // none, null is returned.
                var metaPropNames = propertyRq.PropertyNameList.Where(propName => propName.StartsWith("meta.")).ToList();
                if (metaPropNames.Count > 0)
                {
                    var metaCollection = new Dictionary<string, Dictionary<string, object>>();

                    foreach (var metaName in metaPropNames)
                    {
                        // NOTE: 
                        // Adding this checks about the name of the meta property is OK, because the method propertyRq.PropertyNameList above CAN find these properties only,
                        // but the design stops us to return results for a "meta.folder" or "meta.document" which do NOT exists as a real item in a PROPFIND
                        // response. This design decission was made earlier. Withoug this check, the call to GetMetaAsync with the result false. When false, the targeted item is searched in the hierarchy
                        // of the resource path from bottom to top, prohibiting to have such meta properties at a deeper level. 
                        // UPDATE: Maybe it is a good designission, even if it prohibits option to overwrite a folder properties with a document properties in case of the same property key which is used for both.
                        if (resourceInfo.IsCollection || !metaName.StartsWith("meta.folder", System.StringComparison.InvariantCulture))
                        {
                            // Together with the check above: on a document, "meta.folder.color" is
                            // skipped and "meta.document.color" is fetched; on a collection it is
                            // the reverse; "meta.color" is fetched on both.
                            if (!resourceInfo.IsCollection || !metaName.StartsWith("meta.document", System.StringComparison.InvariantCulture))
                            {
                                try
                                {
                                    var metaItem = await implementor.GetMetaAsync(currentUser, resourceInfo.Path, metaName);
                                    // A null entry is left out of the collection rather than
                                    // stored.
                                    if (metaItem != null)
                                    {
                                        // A name listed twice makes Add throw, which the catch
                                        // below turns into a failed Result.
                                        metaCollection.Add(metaName, metaItem);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The first failing name fails the whole meta result, and the
                                    // entries collected so far are discarded.
                                    return Result<Dictionary<string, Dictionary<string, object>>>.Fail(ex);
                                }
                            }
                        }
                    }

                    return Result<Dictionary<string, Dictionary<string, object>>>.Ok(metaCollection);
                }

                return null;
            }
            catch (Exception ex)
            {
                // Catches failures outside the loop, such as one thrown by GetMetaAllAsync.
                return Result<Dictionary<string, Dictionary<string, object>>>.Fail(ex);
            }
        }

    }
}
