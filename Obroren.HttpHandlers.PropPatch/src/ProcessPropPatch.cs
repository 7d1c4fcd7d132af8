/*
 * Applies each method block of a parsed PROPPATCH request to one resource and writes one propstat
 * entry per handled property into the writer it is given. ResponseAsync walks the blocks in order.
 * SetResourcePropertiesAsync routes each property name to a setter, and each setter calls the
 * implementor and then serializes either an OK status with a success message or the status and
 * message of a caught DAVException. The caller must already have opened the propstat array on the
 * writer and must close it afterwards, so that every entry written here lands inside that array.
 * Exceptions other than DAVException are not caught here and end the whole request.
 */
using System.Net;
using System.Security.Claims;

using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.ResponseWriters;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Serilizaition;
using Obroren.WebDAV.Base.Properties;
using Obroren.HelperLibrary;

namespace Obroren.HttpHandlers
{
    public static class ProcessPropPatch
    {
        /// <summary>
        /// Blocks are awaited one after another against the same resource, so a later block acts
        /// after an earlier one; a request with no blocks writes no propstat entries.
        /// </summary>
        public static async Task ResponseAsync(
            IDAVImplementor implementor,
            ClaimsPrincipal currentUser,
            PropPatchRequest ppRequest,
            IWebWriter ww)
        {
            foreach (PatchSection bw in ppRequest.PatchSections)
            {
                await SetResourcePropertiesAsync(implementor, currentUser, ppRequest.ResourcePath, bw, ww);
            }
        }

        private static async Task SetResourcePropertiesAsync(
            IDAVImplementor implementor,
            ClaimsPrincipal currentUser,
            IDavResourcePath resourcePath,
            PatchSection patchSection,
            IWebWriter ww)
        {
            // logika jde primarne na PatchSection.Parameters, nikoliv na nazvy property..
            // tudiz se musim podivat, jestli existuje prime operace SET a jestli se parametry schovavaji v Parameters..
            foreach (string paramName in patchSection.Parameters.Keys)
            {
                // Matching is case-insensitive. A name that matches no case and lacks the meta.
                // prefix writes no propstat at all.
                switch (paramName.ToLowerInvariant())
                {
                    case "owner":
                    {
                        // Only the set method reaches this setter, so a remove of owner writes
                        // nothing.
                        if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
                        {
                            string s = patchSection.GetStringParameter(paramName);
                            await SetOwnerAsync(currentUser, resourcePath, implementor, ww, s);
                        }

                        break;
                    }
                    case "description":
                    {
                        // Description is written for every method type: a set passes the parsed
                        // text, and any other method, such as remove, passes an empty string.
                        string s = string.Empty;
                        if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
                        {
                            s = patchSection.GetStringParameter(paramName);
                        }

                        await SetDescriptionAsync(currentUser, resourcePath, implementor, ww, s);
                        break;
                    }
                    case "creationdate":
                    {
                        if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
                        {
                            string s = patchSection.GetStringParameter(paramName);
                            await SetCreationDateAsync(currentUser, resourcePath, implementor, ww, s);
                        }

                        break;
                    }
                    case "ishidden":
                    {
                        if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
                        {
                            string s = patchSection.GetStringParameter(paramName);
                            await SetHiddenAttributeAsync(currentUser, resourcePath, implementor, ww, s);
                        }

                        break;
                    }
                    case "isreadonly":
                    {
                        if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
                        {
                            string s = patchSection.GetStringParameter(paramName);
                            await SetReadOnlyAttributeAsync(currentUser, resourcePath, implementor, ww, s);
                        }

                        break;
                    }
                    case "win32fileattributes":
                    {
                        // Unlike the other cases, this one runs for any method type and passes the
                        // raw text to the setter, which does its own parsing.
                        await SetWin32fileAttributesAsync(currentUser, resourcePath, implementor, ww, patchSection.GetStringParameter(paramName));
                        break;
                    }
                }

                // This check sits after the switch because meta. names never equal a case label; a
                // method other than set or remove writes nothing for them.
                if (paramName.StartsWith("meta.", StringComparison.OrdinalIgnoreCase))
                {
                    if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
                    {
                        // The parser stores every meta. entry as a dictionary of child element
                        // name to text, so this cast holds for requests parsed by
                        // PropPatchRequestHelper.
                        Dictionary<string, object> metaValues = (Dictionary<string, object>)patchSection.Parameters[paramName];
                        await SetMetaAsync(currentUser, resourcePath, implementor, ww, paramName, metaValues);
                    }

                    if (patchSection.MethodType.Equals("remove", StringComparison.OrdinalIgnoreCase))
                    {
                        await RemoveMetaAsync(currentUser, resourcePath, implementor, ww, paramName);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the whole child-value dictionary under the single meta name and reports it as one
        /// propstat entry.
        /// </summary>
        private static async Task SetMetaAsync(
            ClaimsPrincipal currentUser,
            IDavResourcePath resourcePath,
            IDAVImplementor implementor,
            IWebWriter ww,
            string metaName,
            Dictionary<string, object> metaValues)
        {
            // A DAVException from the implementor becomes a propstat carrying its own status and
            // message, so one failing property does not stop the remaining ones; every setter
            // below follows this pattern.
            try
            {
                await implementor.SetMetaAsync(currentUser, resourcePath, metaName, metaValues);

                await PropStatSerilization.SerializeAsync(
                    ww,
                    HttpStatusCode.OK,
                    Resources.MetaDataSetSuccess,
                    new[] { metaName });
            }
            catch (DAVException ex)
            {
                await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, new[] { metaName });
            }
        }

        /// <summary>
        /// Same pattern as SetMetaAsync, but no values are sent, and the same success message is
        /// reported.
        /// </summary>
        private static async Task RemoveMetaAsync(
            ClaimsPrincipal currentUser,
            IDavResourcePath resourcePath,
            IDAVImplementor implementor,
            IWebWriter ww,
            string metaName)
        {
            try
            {
                await implementor.RemoveMetaAsync(currentUser, resourcePath, metaName);

                await PropStatSerilization.SerializeAsync(
                    ww,
                    HttpStatusCode.OK,
                    Resources.MetaDataSetSuccess,
                    new[] { metaName });
            }
            catch (DAVException ex)
            {
                await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, new[] { metaName });
            }
        }

        /// <summary>
        /// Passes the owner text unchanged, so an empty value element reaches the implementor as an
        /// empty string.
        /// </summary>
        private static async Task SetOwnerAsync(
            ClaimsPrincipal currentUser,
            IDavResourcePath resourcePath,
            IDAVImplementor implementor,
            IWebWriter ww,
            string newOwner)
        {
            try
            {
                await implementor.SetOwnerAsync(currentUser, resourcePath, newOwner);
                await PropStatSerilization.SerializeAsync(
                    ww,
                    HttpStatusCode.OK,
                    Resources.OwnerSetSuccess,
                    new[] { "owner" });
            }
            catch (DAVException ex)
            {
                await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, new[] { "owner" });
            }
        }

        private static async Task SetDescriptionAsync(
            ClaimsPrincipal currentUser,
            IDavResourcePath resourcePath,
            IDAVImplementor implementor,
            IWebWriter ww,
            string newDescription)
        {
            try
            {
                await implementor.SetDescriptionAsync(currentUser, resourcePath, newDescription);
                await PropStatSerilization.SerializeAsync(
                    ww,
                    HttpStatusCode.OK,
                    Resources.DescriptionSetSuccess,
                    new[] { "description" });
            }
            catch (DAVException ex)
            {
                await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, new[] { "description" });
            }
        }

        private static async Task SetCreationDateAsync(
            ClaimsPrincipal currentUser,
            IDavResourcePath resourcePath,
            IDAVImplementor implementor,
            IWebWriter ww,
            string newCreationdateText)
        {
            // The text is parsed with DateTime.TryParse under the current culture before the
            // implementor is called; text it rejects, including an empty value, yields a 412
            // propstat and no call.
            if (!DateTime.TryParse(newCreationdateText, out DateTime newCreationDate))
            {
                await PropStatSerilization.SerializeAsync(
                    ww,
                    HttpStatusCode.PreconditionFailed,
                    Resources.InvalidDate,
                    new[] { "creationdate" });
                return;
            }

            try
            {
                await implementor.SetCreationDateAsync(currentUser, resourcePath, newCreationDate);
                await PropStatSerilization.SerializeAsync(
                    ww,
                    HttpStatusCode.OK,
                    Resources.CreationDateSetSuccess,
                    new[] { "creationdate" });
            }
            catch (DAVException ex)
            {
                await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, new[] { "creationdate" });
            }
        }

        private static async Task SetHiddenAttributeAsync(
            ClaimsPrincipal currentUser,
            IDavResourcePath resourcePath,
            IDAVImplementor implementor,
            IWebWriter ww,
            string attributeValue)
        {
            // StringOperations.ParseBool decides which texts count as true or false; a rejected
            // text yields a 412 propstat and the implementor is not called.
            if (!StringOperations.ParseBool(attributeValue, out bool hidden))
            {
                await PropStatSerilization.SerializeAsync(
                    ww,
                    HttpStatusCode.PreconditionFailed,
                    Resources.InvalidBoolValue,
                    new[] { "ishidden" });
                return;
            }

            try
            {
                await implementor.SetHiddenAttributeAsync(currentUser, resourcePath, hidden);
                await PropStatSerilization.SerializeAsync(
                    ww,
                    HttpStatusCode.OK,
                    Resources.ResourceAttributeSetSuccess,
                    new[] { "ishidden" });
            }
            catch (DAVException ex)
            {
                await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, new[] { "ishidden" });
            }
        }

        private static async Task SetReadOnlyAttributeAsync(
            ClaimsPrincipal currentUser,
            IDavResourcePath resourcePath,
            IDAVImplementor implementor,
            IWebWriter ww,
            string attributeValue)
        {
            // Same validation as for the hidden attribute, reported under isreadonly.
            if (!StringOperations.ParseBool(attributeValue, out bool readOnly))
            {
                await PropStatSerilization.SerializeAsync(
                    ww,
                    HttpStatusCode.PreconditionFailed,
                    Resources.InvalidBoolValue,
                    new[] { "isreadonly" });
                return;
            }

            try
            {
                await implementor.SetReadOnlyAttributeAsync(currentUser, resourcePath, readOnly);
                await PropStatSerilization.SerializeAsync(
                    ww,
                    HttpStatusCode.OK,
                    Resources.ResourceAttributeSetSuccess,
                    new[] { "isreadonly" });
            }
            catch (DAVException ex)
            {
                await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, new[] { "isreadonly" });
            }
        }

        private static async Task SetWin32fileAttributesAsync(
            ClaimsPrincipal currentUser,
            IDavResourcePath resourcePath,
            IDAVImplementor implementor,
            IWebWriter ww,
            string fileAttributesValue)
        {
            // je-li vstupem adresar, tak ignorujeme.
            if (resourcePath.IsCollectionPath)
            {
                // Returning here writes no propstat, so a collection path gets no entry for this
                // property.
                return;
            }

            // Only text that int.TryParse accepts as a whole number passes; the number is then
            // read as a FileAttributes bit mask.
            if (!int.TryParse(fileAttributesValue, out int ifa))
            {
                // jde o parsovani, nelze zavolat databazi..
                await PropStatSerilization.SerializeAsync(
                    ww,
                    HttpStatusCode.PreconditionFailed,
                    Resources.InvalidBoolValue,
                    new[] { "win32fileattributes" });
                return;
            }

            // Example: 3 holds ReadOnly (1) and Hidden (2), so both flags become true; 34 holds
            // Hidden plus Archive, giving hidden true and readOnly false. Bits other than these
            // two are ignored.
            FileAttributes fileAttributes = (FileAttributes)ifa;
            try
            {
                bool hidden = (fileAttributes & FileAttributes.Hidden) == FileAttributes.Hidden;
                // The two calls are separate: if the read-only call throws, the hidden call has
                // already been made, and the entry reports the exception's status.
                await implementor.SetHiddenAttributeAsync(currentUser, resourcePath, hidden);
                bool readOnly = (fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                await implementor.SetReadOnlyAttributeAsync(currentUser, resourcePath, readOnly);

                await PropStatSerilization.SerializeAsync(
                    ww,
                    HttpStatusCode.OK,
                    Resources.ResourceAttributeSetSuccess,
                    new[] { "win32fileattributes" });
            }
            catch (DAVException ex)
            {
                await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, new[] { "win32fileattributes" });
            }
        }
    }
}
